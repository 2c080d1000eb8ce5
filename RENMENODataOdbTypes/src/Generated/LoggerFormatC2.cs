/*
 * Handles a logger record with the same leading LogTimestamp, LRI, AccCtrl and Timestamp, and the
 * same trailing ObjectId, SusyID and SerNum, as LoggerFormatC0, with a single U64 Sum in between.
 * Each field object is made in the constructor. Serialize and Deserialize move one ref position
 * through the eight fields in declaration order, and ToString lists them as name=value pairs.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class LoggerFormatC2 : OdbRecord
	{
		public LoggerFormatC2()
		{
			LogTimestamp = new U32();
			LRI = new U24();
			AccCtrl = new U08();
			Timestamp = new U32();
			Sum = new U64();
			ObjectId = new U16();
			SusyID = new U16();
			SerNum = new U32();
		}
		
		public U32 LogTimestamp;
		public U24 LRI;
		public U08 AccCtrl;
		public U32 Timestamp;
		public U64 Sum;
		public U16 ObjectId;
		public U16 SusyID;
		public U32 SerNum;
		
		public override int Size()
		{
			// 28 is a literal; it must be revised by hand if Sum's type or any other field
			// changes.
			return 28;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			LogTimestamp.Serialize(buffer, ref pos);
			LRI.Serialize(buffer, ref pos);
			AccCtrl.Serialize(buffer, ref pos);
			Timestamp.Serialize(buffer, ref pos);
			Sum.Serialize(buffer, ref pos);
			ObjectId.Serialize(buffer, ref pos);
			SusyID.Serialize(buffer, ref pos);
			SerNum.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			LogTimestamp.Deserialize(buffer, ref pos);
			LRI.Deserialize(buffer, ref pos);
			AccCtrl.Deserialize(buffer, ref pos);
			Timestamp.Deserialize(buffer, ref pos);
			Sum.Deserialize(buffer, ref pos);
			ObjectId.Deserialize(buffer, ref pos);
			SusyID.Deserialize(buffer, ref pos);
			SerNum.Deserialize(buffer, ref pos);

			// Returns the position just past SerNum, the same value left in pos.
			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("LogTimestamp={0}; ", LogTimestamp.ToString()));
			sb.Append(string.Format ("LRI={0}; ", LRI.ToString()));
			sb.Append(string.Format ("AccCtrl={0}; ", AccCtrl.ToString()));
			sb.Append(string.Format ("Timestamp={0}; ", Timestamp.ToString()));
			sb.Append(string.Format ("Sum={0}; ", Sum.ToString()));
			sb.Append(string.Format ("ObjectId={0}; ", ObjectId.ToString()));
			sb.Append(string.Format ("SusyID={0}; ", SusyID.ToString()));
			sb.Append(string.Format ("SerNum={0}; ", SerNum.ToString()));
		
			return sb.ToString();
		}
	}
}
