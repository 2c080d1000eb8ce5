/*
 * Packs and unpacks one fixed 32-byte record of fifteen numeric fields and formats it for display.
 * The constructor creates every field object, then Serialize and Deserialize walk the same field
 * order and pass one shared position through each field's own call. That position ends just past
 * the record, and each method returns it. ToString lists the fields in that same order.
 */
namespace RENMENO.Data.Odb.Types.Generated
{
	public class Format04 : RENMENO.Data.Odb.Types.OdbRecord
	{
		public RENMENO.Data.Odb.Types.U16 Status;
		public RENMENO.Data.Odb.Types.U16 Pred;
		public RENMENO.Data.Odb.Types.U08 VisAcc;
		public RENMENO.Data.Odb.Types.U08 Res1;
		public RENMENO.Data.Odb.Types.U16 SusyID;
		public RENMENO.Data.Odb.Types.U32 SerNr;
		public RENMENO.Data.Odb.Types.U08 FwRev;
		public RENMENO.Data.Odb.Types.U08 FwBuild;
		public RENMENO.Data.Odb.Types.U08 FwMin;
		public RENMENO.Data.Odb.Types.U08 FwMaj;
		public RENMENO.Data.Odb.Types.U32 BlkFirst;
		public RENMENO.Data.Odb.Types.U32 BlkLast;
		public RENMENO.Data.Odb.Types.U16 Adapter;
		public RENMENO.Data.Odb.Types.U16 RxMbx;
		public RENMENO.Data.Odb.Types.U32 Functions;
		/// <summary>
		/// Every field gets an instance here, so that Serialize and Deserialize, which call into
		/// each field without a null check, work on a new record.
		/// </summary>
		public Format04 ()
		{
			Status = new RENMENO.Data.Odb.Types.U16();
			Pred = new RENMENO.Data.Odb.Types.U16();
			VisAcc = new RENMENO.Data.Odb.Types.U08();
			Res1 = new RENMENO.Data.Odb.Types.U08();
			SusyID = new RENMENO.Data.Odb.Types.U16();
			SerNr = new RENMENO.Data.Odb.Types.U32();
			FwRev = new RENMENO.Data.Odb.Types.U08();
			FwBuild = new RENMENO.Data.Odb.Types.U08();
			FwMin = new RENMENO.Data.Odb.Types.U08();
			FwMaj = new RENMENO.Data.Odb.Types.U08();
			BlkFirst = new RENMENO.Data.Odb.Types.U32();
			BlkLast = new RENMENO.Data.Odb.Types.U32();
			Adapter = new RENMENO.Data.Odb.Types.U16();
			RxMbx = new RENMENO.Data.Odb.Types.U16();
			Functions = new RENMENO.Data.Odb.Types.U32();
		}
		/// <summary>
		/// A fixed constant, not computed. If each U16, U08 and U32 field takes 2, 1 and 4 bytes,
		/// the fields sum to 2+2+1+1+2+4+1+1+1+1+4+4+2+2+4 = 32.
		/// </summary>
		public override int Size ()
		{
			return 32;
		}
		/// <summary>
		/// Writes the fields at pos in declaration order, with each call moving pos on by its ref
		/// argument, and returns the position after Functions. The caller must supply room for
		/// Size() bytes from pos onward.
		/// </summary>
		public override int Serialize (byte[] buffer, ref int pos)
		{
			Status.Serialize(buffer, ref pos);
			Pred.Serialize(buffer, ref pos);
			VisAcc.Serialize(buffer, ref pos);
			Res1.Serialize(buffer, ref pos);
			SusyID.Serialize(buffer, ref pos);
			SerNr.Serialize(buffer, ref pos);
			FwRev.Serialize(buffer, ref pos);
			FwBuild.Serialize(buffer, ref pos);
			FwMin.Serialize(buffer, ref pos);
			FwMaj.Serialize(buffer, ref pos);
			BlkFirst.Serialize(buffer, ref pos);
			BlkLast.Serialize(buffer, ref pos);
			Adapter.Serialize(buffer, ref pos);
			RxMbx.Serialize(buffer, ref pos);
			Functions.Serialize(buffer, ref pos);
			return pos;
		}
		/// <summary>
		/// Reads the fields in exactly the order Serialize writes them, so a change to one order
		/// must be made to the other. The values land in the existing field objects and the method
		/// returns the position just after the record.
		/// </summary>
		public override int Deserialize (byte[] buffer, ref int pos)
		{
			Status.Deserialize(buffer, ref pos);
			Pred.Deserialize(buffer, ref pos);
			VisAcc.Deserialize(buffer, ref pos);
			Res1.Deserialize(buffer, ref pos);
			SusyID.Deserialize(buffer, ref pos);
			SerNr.Deserialize(buffer, ref pos);
			FwRev.Deserialize(buffer, ref pos);
			FwBuild.Deserialize(buffer, ref pos);
			FwMin.Deserialize(buffer, ref pos);
			FwMaj.Deserialize(buffer, ref pos);
			BlkFirst.Deserialize(buffer, ref pos);
			BlkLast.Deserialize(buffer, ref pos);
			Adapter.Deserialize(buffer, ref pos);
			RxMbx.Deserialize(buffer, ref pos);
			Functions.Deserialize(buffer, ref pos);
			return pos;
		}
		public override string ToString ()
		{
			// Each entry ends with "; ", so the text ends with a trailing separator.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(string.Format("Status={0}; ", Status.ToString()));
			sb.Append(string.Format("Pred={0}; ", Pred.ToString()));
			sb.Append(string.Format("VisAcc={0}; ", VisAcc.ToString()));
			sb.Append(string.Format("Res1={0}; ", Res1.ToString()));
			sb.Append(string.Format("SusyID={0}; ", SusyID.ToString()));
			sb.Append(string.Format("SerNr={0}; ", SerNr.ToString()));
			sb.Append(string.Format("FwRev={0}; ", FwRev.ToString()));
			sb.Append(string.Format("FwBuild={0}; ", FwBuild.ToString()));
			sb.Append(string.Format("FwMin={0}; ", FwMin.ToString()));
			sb.Append(string.Format("FwMaj={0}; ", FwMaj.ToString()));
			sb.Append(string.Format("BlkFirst={0}; ", BlkFirst.ToString()));
			sb.Append(string.Format("BlkLast={0}; ", BlkLast.ToString()));
			sb.Append(string.Format("Adapter={0}; ", Adapter.ToString()));
			sb.Append(string.Format("RxMbx={0}; ", RxMbx.ToString()));
			sb.Append(string.Format("Functions={0}; ", Functions.ToString()));
			return sb.ToString();
		}
	}
}
