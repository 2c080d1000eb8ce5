/*
 * Stores a seven-field status record and converts it to and from bytes. Unlike the logger and
 * Format42 records, LRI here is a full U32 rather than a U24 followed by AccCtrl. The constructor
 * creates the fields, and Serialize and Deserialize process them in declaration order at a shared
 * ref position.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class LoggerReaderStatusEntry : OdbRecord
	{
		public LoggerReaderStatusEntry()
		{
			LRI = new U32();
			SN = new U32();
			SusyID = new U16();
			Status = new U16();
			BlockNr = new U32();
			BlocksRead = new U32();
			Internal = new U32();
		}
		
		public U32 LRI;
		public U32 SN;
		public U16 SusyID;
		public U16 Status;
		public U32 BlockNr;
		public U32 BlocksRead;
		public U32 Internal;
		
		public override int Size()
		{
			// A literal size that is not checked against the fields, so keep it in step with them
			// by hand.
			return 24;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			LRI.Serialize(buffer, ref pos);
			SN.Serialize(buffer, ref pos);
			SusyID.Serialize(buffer, ref pos);
			Status.Serialize(buffer, ref pos);
			BlockNr.Serialize(buffer, ref pos);
			BlocksRead.Serialize(buffer, ref pos);
			Internal.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			// Reads LRI first, matching Serialize. Both methods must list the same fields in the
			// same order for a round trip to restore each value.
			LRI.Deserialize(buffer, ref pos);
			SN.Deserialize(buffer, ref pos);
			SusyID.Deserialize(buffer, ref pos);
			Status.Deserialize(buffer, ref pos);
			BlockNr.Deserialize(buffer, ref pos);
			BlocksRead.Deserialize(buffer, ref pos);
			Internal.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("LRI={0}; ", LRI.ToString()));
			sb.Append(string.Format ("SN={0}; ", SN.ToString()));
			sb.Append(string.Format ("SusyID={0}; ", SusyID.ToString()));
			sb.Append(string.Format ("Status={0}; ", Status.ToString()));
			sb.Append(string.Format ("BlockNr={0}; ", BlockNr.ToString()));
			sb.Append(string.Format ("BlocksRead={0}; ", BlocksRead.ToString()));
			sb.Append(string.Format ("Internal={0}; ", Internal.ToString()));
		
			return sb.ToString();
		}
	}
}
