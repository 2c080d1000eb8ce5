/*
 * Represents a twelve-field logger record: a leading LogTimestamp, an LRI and AccCtrl header, a
 * second Timestamp, five V32 statistics, then ObjectId, SusyID and SerNum. The constructor creates
 * each field object. Serialize and Deserialize hand one ref position through the fields in
 * declaration order, which is the byte layout, and ToString prints each one as name=value.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class LoggerFormatC0 : OdbRecord
	{
		public LoggerFormatC0()
		{
			LogTimestamp = new U32();
			LRI = new U24();
			AccCtrl = new U08();
			Timestamp = new U32();
			Min = new V32();
			Max = new V32();
			Sum = new V32();
			Avg = new V32();
			Weight = new V32();
			ObjectId = new U16();
			SusyID = new U16();
			SerNum = new U32();
		}
		
		/// <summary>
		/// Two distinct timestamps sit at different offsets. Swapping their calls in only one of
		/// the two methods would silently exchange their values on a round trip.
		/// </summary>
		public U32 LogTimestamp;
		public U24 LRI;
		public U08 AccCtrl;
		public U32 Timestamp;
		public V32 Min;
		public V32 Max;
		public V32 Sum;
		public V32 Avg;
		public V32 Weight;
		public U16 ObjectId;
		public U16 SusyID;
		public U32 SerNum;
		
		public override int Size()
		{
			// Constant 40 is 12 more than LoggerFormatC2. That record shares the same head and
			// tail but replaces the five V32 values with one U64 Sum.
			return 40;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			LogTimestamp.Serialize(buffer, ref pos);
			LRI.Serialize(buffer, ref pos);
			AccCtrl.Serialize(buffer, ref pos);
			Timestamp.Serialize(buffer, ref pos);
			// The five statistics go out as Min, Max, Sum, Avg, Weight; Deserialize must keep
			// exactly that order.
			Min.Serialize(buffer, ref pos);
			Max.Serialize(buffer, ref pos);
			Sum.Serialize(buffer, ref pos);
			Avg.Serialize(buffer, ref pos);
			Weight.Serialize(buffer, ref pos);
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
			Min.Deserialize(buffer, ref pos);
			Max.Deserialize(buffer, ref pos);
			Sum.Deserialize(buffer, ref pos);
			Avg.Deserialize(buffer, ref pos);
			Weight.Deserialize(buffer, ref pos);
			ObjectId.Deserialize(buffer, ref pos);
			SusyID.Deserialize(buffer, ref pos);
			SerNum.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("LogTimestamp={0}; ", LogTimestamp.ToString()));
			sb.Append(string.Format ("LRI={0}; ", LRI.ToString()));
			sb.Append(string.Format ("AccCtrl={0}; ", AccCtrl.ToString()));
			sb.Append(string.Format ("Timestamp={0}; ", Timestamp.ToString()));
			sb.Append(string.Format ("Min={0}; ", Min.ToString()));
			sb.Append(string.Format ("Max={0}; ", Max.ToString()));
			sb.Append(string.Format ("Sum={0}; ", Sum.ToString()));
			sb.Append(string.Format ("Avg={0}; ", Avg.ToString()));
			sb.Append(string.Format ("Weight={0}; ", Weight.ToString()));
			sb.Append(string.Format ("ObjectId={0}; ", ObjectId.ToString()));
			sb.Append(string.Format ("SusyID={0}; ", SusyID.ToString()));
			sb.Append(string.Format ("SerNum={0}; ", SerNum.ToString()));
		
			return sb.ToString();
		}
	}
}
