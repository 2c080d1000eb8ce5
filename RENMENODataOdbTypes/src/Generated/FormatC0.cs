/*
 * Holds a 28-byte periodic statistics record: recorder identifier, access byte and timestamp,
 * followed by five four-byte slots for minimum, maximum, sum, average and count. The slots are raw
 * V32 bytes, so the record does not decide whether they hold integers or floats; the caller picks
 * the reading through V32's conversion properties. Serialize and Deserialize pass one buffer
 * position through the fields in declaration order.
 */
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class FormatC0 : OdbRecord
    {
        /// <summary>Who are we? 4.2.2 LRI (Logical Recorder Identifier)</summary>
        public U24 LRI;
        /// <summary>How do we deal with it? 4.2.4 ACC (Access Control)</summary>
        public U08 AccCtrl;
        /// <summary>When was it? 4.1.3 TmStmp (UTC Timestamp)</summary>
        public U32 Timestamp;
        /// <summary>
        /// Min and Max, like the other statistics, are raw four-byte slots whose number type is
        /// chosen only when read.
        /// </summary>
        public V32 Min;
        public V32 Max;
        /// <summary>Sum of all values in this period</summary>
        public V32 Sum;
        /// <summary>Averaged value for the period</summary>
        public V32 Avg;
        /// <summary>Nr. of values</summary>
        public V32 Weight;

        public FormatC0()
        {
            LRI = new U24();
            AccCtrl = new U08();
            Timestamp = new U32();
            Min = new V32();
            Max = new V32();
            Sum = new V32();
            Avg = new V32();
            Weight = new V32();
        }

        public override int Size()
        {
            // 28 = 3 for LRI + 1 for AccCtrl + 4 for Timestamp + 5 × 4 for the V32 slots, taking
            // U24 and U08 as three and one bytes.
            return 28;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            LRI.Serialize(buffer, ref pos);
            AccCtrl.Serialize(buffer, ref pos);
            Timestamp.Serialize(buffer, ref pos);
            Min.Serialize(buffer, ref pos);
            Max.Serialize(buffer, ref pos);
            Sum.Serialize(buffer, ref pos);
            Avg.Serialize(buffer, ref pos);
            Weight.Serialize(buffer, ref pos);
            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            LRI.Deserialize(buffer, ref pos);
            AccCtrl.Deserialize(buffer, ref pos);
            Timestamp.Deserialize(buffer, ref pos);
            Min.Deserialize(buffer, ref pos);
            Max.Deserialize(buffer, ref pos);
            Sum.Deserialize(buffer, ref pos);
            Avg.Deserialize(buffer, ref pos);
            Weight.Deserialize(buffer, ref pos);
            return pos;
        }

        /// <summary>
        /// Each V32 slot prints as "U:... S:... F:...", so every statistic appears in all three
        /// readings.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("LRI={0}; ", LRI.ToString() ));
            s.Append(string.Format("AccCtrl={0}; ", AccCtrl.ToString() ));
            s.Append(string.Format("Timestamp={0}; ", Timestamp.ToString() ));
            s.Append(string.Format("Min={0}; ", Min.ToString() ));
            s.Append(string.Format("Max={0}; ", Max.ToString() ));
            s.Append(string.Format("Sum={0}; ", Sum.ToString() ));
            s.Append(string.Format("Avg={0}; ", Avg.ToString() ));
            s.Append(string.Format("Weight={0}; ", Weight.ToString() ));
            return s.ToString();
        }
    }
}
