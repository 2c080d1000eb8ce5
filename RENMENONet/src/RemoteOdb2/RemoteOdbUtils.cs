/*
 * Helpers for reading ODB2 data through the shared ODB2 instance and the current Session.
 * GetLriListFromObject reads object info, opens an operation over the whole object and reads every
 * record into a byte buffer. It then decodes each 4-byte record with GetLri using the object's
 * RecForm. DeviceId formats a device id and serial number as a fixed-width hex string.
 */
using System;

using RENMENO.Net.OdbCom;

namespace RENMENO.Net.RemoteOdb2
{
    /// <summary>
    /// some useful methods for the ODB2
    /// </summary>
    public static class RemoteOdbUtils
    {
        /// <summary>
        /// Gets the LRI list from LRI-Object.
        /// </summary>
        /// <param name="devSId">The Device Object ID.</param>
        /// <param name="devSN">The Device Serial Number.</param>
        /// <param name="objectId">The LRI Object ID.</param>
        /// <param name="lriList">The LRI list</param>
        /// <returns>True if the list was read successfully.</returns>
        public static bool GetLriListFromObject(UInt16 devSId, UInt32 devSN, UInt16 objectId, ref UInt32[] lriList)
        {
            // Reports only whether the operation could be opened. When the read returns no data,
            // lriList is left as the caller passed it.
            bool success = false;

            // init
            ushort opHdl = 0;
            UInt32 recStart = 0;
            UInt32 recEnd = 0;
            UInt32 recSize = 0;

            // get database oject info
            odb_ObjectStruct objInf;
            // objInf is filled by the out parameter. HasLRIs decides whether any read is
            // attempted.
            ODB2.Instance.GetObjectInfo(Session.SessionID, devSId, devSN, objectId, out objInf);

            if (objInf.HasLRIs)
            {
                // The ref arguments receive the actual record range and size, and the buffer below
                // is sized from them.
                success = ODB2.Instance.BeginOperation(Session.SessionID, devSId, devSN, objectId, 15, 0, 0, 0xffffffff, ref opHdl, ref recStart, ref recEnd, ref recSize) == 0;
                // end of if objInf.HasLris
            }

            if (success)
            {
                // For recStart 0 and recEnd 9, the buffer holds 10 records and is 40 bytes long.
                byte[] buffer = new byte[((recEnd - recStart) + 1) * 4]; // each LRI has 4 byte + 4 for reading into last row

                // read Data
                uint read_size = 0;
                ODB2.Instance.ReadRec(Session.SessionID, opHdl, recStart, recEnd, 0, 0, ref buffer, (uint)buffer.Length, ref read_size);
                // The operation is ended whether or not ReadRec returned data.
                ODB2.Instance.EndOperation(Session.SessionID, opHdl);

                if (read_size > 0)
                {
                    // Any trailing bytes that do not make up a full 4-byte record are ignored. For
                    // example, read_size 42 gives 10 entries.
                    int cnt = (int)read_size / 4;
                    //  store received LRI-values
                    lriList = new UInt32[cnt];
                    int pos = 0;
                    for (int row = 0; row < cnt; row++)
                    {
                        // GetLri advances pos by 4 on each call, so the rows are read one after
                        // another.
                        lriList[row] = GetLri(buffer,ref pos, objInf.RecForm);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Gets the LRI.
        /// </summary>
        /// <param name="buffer">The serialized data.</param>
        /// <param name="pos">The position.</param>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public static UInt32 GetLri(byte[] buffer, ref int pos, byte format)
        {
            UInt32 mask=0;
			// Only the top two bits of format select the mask. When both are clear, the mask stays
			// 0 and the result is 0.
			switch(format & 0xC0)
			{
				case 0x40:
				case 0xC0:
					mask = 0x00FFFFFF;
					break;
				case 0x80:
					mask = 0xFFFFFFFF;
					break;
			}
			// Reads 4 bytes little-endian and advances pos by 4. For bytes 01 02 03 04 with format
			// 0x40, the result is 0x04030201 & 0x00FFFFFF = 0x00030201.
			return (UInt32)(buffer[pos++] | (buffer[pos++] << 8) | (buffer[pos++] << 16) | (buffer[pos++] << 24)) & mask;
        }

        /// <summary>
        /// createts a string hex-value from devSId and devSN
        /// </summary>
        /// <param name="devSId"></param>
        /// <param name="devSN"></param>
        /// <returns>device id-string</returns>
        public static string DeviceId(ushort devSId, uint devSN)
        {
            string _strDevicetId = string.Empty;

			try
			{
                // Lowercase hex padded to fixed widths. For devSId 0x12 and devSN 0xABC, the
                // result is "0012-00000abc".
                _strDevicetId = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x4}-{1:x8}", devSId, devSN);
			}
			catch (Exception)
			{
				throw;
			}

			return _strDevicetId;
        }
    }
}
