/*
 * Converts a fixed 40-byte record to and from a buffer. It holds an LRI, an AccCtrl byte, a
 * Timestamp, six V32 values and two U32 values, Res1 and Res2. The constructor allocates all
 * eleven fields. Serialize and Deserialize then walk them in declaration order; each call reads or
 * writes at pos and advances it, so this order is the record's byte layout. Multi-byte fields use
 * the static OdbRecord.endianness, which every record in the process shares.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class FormatC1Scalar : OdbRecord
   {
        public U24 LRI;
        public U08 AccCtrl;
        public U32 Timestamp;
        public V32 MinLL;
        public V32 MaxLL;
        public V32 MinUL;
        public V32 MaxUL;
        public V32 MinActual;
        public V32 MaxActual;
        /// <summary>
        /// Res1 and Res2 are part of both conversions and of ToString, so they keep their place in
        /// the layout.
        /// </summary>
        public U32 Res1;
        public U32 Res2;

      public FormatC1Scalar()
      {
        LRI = new U24();
        AccCtrl = new U08();
        Timestamp = new U32();
        MinLL = new V32();
        MaxLL = new V32();
        MinUL = new V32();
        MaxUL = new V32();
        MinActual = new V32();
        MaxActual = new V32();
        Res1 = new U32();
        Res2 = new U32();
      }

      /// <summary>
      /// A constant that is not derived from the field sizes. Any change to the V32 fields or to
      /// the field list must be made here too.
      /// </summary>
      public override int Size()
      {
        return 40;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
        LRI.Serialize(buffer, ref pos);
        AccCtrl.Serialize(buffer, ref pos);
        Timestamp.Serialize(buffer, ref pos);
        MinLL.Serialize(buffer, ref pos);
        MaxLL.Serialize(buffer, ref pos);
        MinUL.Serialize(buffer, ref pos);
        MaxUL.Serialize(buffer, ref pos);
        MinActual.Serialize(buffer, ref pos);
        MaxActual.Serialize(buffer, ref pos);
        Res1.Serialize(buffer, ref pos);
        Res2.Serialize(buffer, ref pos);

        return pos;
      }

      /// <summary>
      /// Overwrites every field from the buffer starting at pos. The buffer must extend at least
      /// Size() bytes past pos.
      /// </summary>
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        LRI.Deserialize(buffer, ref pos);
        AccCtrl.Deserialize(buffer, ref pos);
        Timestamp.Deserialize(buffer, ref pos);
        MinLL.Deserialize(buffer, ref pos);
        MaxLL.Deserialize(buffer, ref pos);
        MinUL.Deserialize(buffer, ref pos);
        MaxUL.Deserialize(buffer, ref pos);
        MinActual.Deserialize(buffer, ref pos);
        MaxActual.Deserialize(buffer, ref pos);
        Res1.Deserialize(buffer, ref pos);
        Res2.Deserialize(buffer, ref pos);

        return pos;
      }

      /// <summary>
      /// Lists all eleven fields as "Name=value; " pairs, Res1 and Res2 included.
      /// </summary>
      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("LRI={0}; ", LRI.ToString()));
        s.Append(String.Format("AccCtrl={0}; ", AccCtrl.ToString()));
        s.Append(String.Format("Timestamp={0}; ", Timestamp.ToString()));
        s.Append(String.Format("MinLL={0}; ", MinLL.ToString()));
        s.Append(String.Format("MaxLL={0}; ", MaxLL.ToString()));
        s.Append(String.Format("MinUL={0}; ", MinUL.ToString()));
        s.Append(String.Format("MaxUL={0}; ", MaxUL.ToString()));
        s.Append(String.Format("MinActual={0}; ", MinActual.ToString()));
        s.Append(String.Format("MaxActual={0}; ", MaxActual.ToString()));
        s.Append(String.Format("Res1={0}; ", Res1.ToString()));
        s.Append(String.Format("Res2={0}; ", Res2.ToString()));

        return s.ToString();
      }
   }
} //namespace
