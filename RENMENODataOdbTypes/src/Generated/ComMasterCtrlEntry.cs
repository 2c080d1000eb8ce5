/*
 * Wraps a single Ctrl value as a record and hands its size, byte conversion and text to that one
 * field.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class ComMasterCtrlEntry : OdbRecord
   {
      /// <summary>
      /// The field is set up inline, so the empty constructor still leaves it ready to read into or
      /// write from.
      /// </summary>
      public U32 Ctrl = new U32();
      public ComMasterCtrlEntry()
      {
      }

      /// <summary>
      /// Unlike the other records, the size is added up from the field, so it follows Ctrl's own
      /// Size.
      /// </summary>
      public override int Size()
      {
         int tmp = 0;
         tmp += Ctrl.Size();

         return tmp;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
        Ctrl.Serialize(buffer, ref pos);

        return pos;
      }

      public override int Deserialize(byte[] buffer, ref int pos)
      {
        Ctrl.Deserialize(buffer, ref pos);

        return pos;
      }

      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("Ctrl={0}; ", Ctrl.ToString()));

        return s.ToString();
      }
   }
} //namespace
