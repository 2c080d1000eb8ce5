/*
 * Byte-order choices and fixed group codes, as plain constants with no logic.
 */
namespace RENMENO.Data.Odb.Types
{
	public enum Endianness
	{
		BigEndian = 0,
		LittleEndian = 1,
	}

	public static class GroupDef
	{
		/// <summary>
		/// The seventeen codes are distinct and fill 1 to 17 with no gaps, so a new code must not
		/// reuse one of these values.
		/// </summary>
		public const byte LriGrpAc = 6;
		public const byte LriGrpAcs = 4;
		public const byte LriGrpApp = 14;
		public const byte LriGrpBat = 9;
		public const byte LriGrpBrglry = 16;
		public const byte LriGrpCmp = 17;
		public const byte LriGrpDatSto = 12;
		public const byte LriGrpDc = 5;
		public const byte LriGrpDev = 3;
		public const byte LriGrpExCom = 11;
		public const byte LriGrpGn = 8;
		public const byte LriGrpGuard = 7;
		public const byte LriGrpMtrlgy = 15;
		public const byte LriGrpNameplate = 2;
		public const byte LriGrpPlntCom = 10;
		public const byte LriGrpPortal = 13;
		public const byte LriGrpStt = 1;
	}
}
