/*
 * Writes and parses the fixed header of a firmware update file. The header holds a 20-byte Id
 * field, a format version byte, a four-byte BCD firmware version, a one-byte device count, one
 * 8-byte record per device and a two-byte CRC. A caller either constructs it with a firmware
 * version and calls AddDevice once per device before ToByteArray, or calls Read to fill it from a
 * file. The nested Device class packs and unpacks each record, and AddDevice numbers records by
 * their position in the list.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

using nWbHardware.Tools;

namespace nWbSUSy
{
  public class UpdateFileHeader
  {
    public const string Id = "RENMENO:SBCO/P FW01";
    
    public const int IdLen = 20;
    
    public const byte Version = 0x10;

    private string id;

    private byte version;

    private int firmwareVersion;

    private ArrayList devices;

    private ushort crc = 0xFFFF;

    /// <summary>
    /// Size in bytes that ToByteArray produces: 28 fixed bytes plus 8 per device, so two devices
    /// give 28 + 16 = 44.
    /// </summary>
    public int Length
    {
      get
      {
        int length = UpdateFileHeader.IdLen;
        length += 1; // Version
        length += 4; // Firmware Version
        length += 1; // Devicecount      
        if(devices != null)
        {
          length += devices.Count * 8;
        }
        length += 2; // CRC      

        return length;
      }
    }

    //---------------------------------------------------------------
    public UpdateFileHeader(int firmwareVersion)
    //---------------------------------------------------------------
    {
      this.firmwareVersion = firmwareVersion;
    }

    //---------------------------------------------------------------
    public void AddDevice(uint susyId)
    //---------------------------------------------------------------
    {
      // The list is created lazily, so a header with no devices keeps it null and serializes a
      // zero count.
      if(this.devices == null)
      {
        this.devices = new ArrayList();
      }
      // Indices are 1-based and follow insertion order, so the third device added gets 3.
      this.devices.Add(
        new Device((ushort)(this.devices.Count + 1), susyId));
    }

    //---------------------------------------------------------------
    public int Read(string file)
    //---------------------------------------------------------------
    {
      // Returns 0 on success, -1 if the file is missing, -2 if it is shorter than the fixed part,
      // -3 on a wrong Id, -4 on a wrong version and -5 if any exception is raised while opening or
      // parsing.
      FileStream stream = null;

      if(!File.Exists(file))
      {
        return -1;
      }

      try
      {
        stream = new FileStream(file, FileMode.Open);
        
        int headerSize = 28; // without SUSy Devices Matrix

        if(stream.Length < headerSize)
        {
          return -2;
        }

        Byte[] size = new byte[headerSize];
        // Only the 26 bytes up to and including the device count are read here, and the device
        // records follow directly in the stream.
        stream.Read(size, 0, headerSize - 2);

        // Read Data
        this.id = Encoding.ASCII.GetString(size, 0, UpdateFileHeader.IdLen);
        
        // The comparison ignores case.
        if(String.Compare(this.id, UpdateFileHeader.Id, true) != 0)
        {
          return -3;
        }
        
        this.version = size[UpdateFileHeader.IdLen];
        
        if(this.version != UpdateFileHeader.Version)
        {
          return -4;
        }
        
        // Pad the four BCD bytes to eight for the conversion
        byte[] firmwareByte = new byte[8];
        Array.Copy(size, 21, firmwareByte, 4, 4);
        this.firmwareVersion = (int)BCDConverter.ToULong(firmwareByte);
        
        // Byte 25 holds the number of 8-byte device records that follow.
        byte count = size[25];

        if(count != 0)
        {
          int index = 0;
          size = new byte[8 * count];
          stream.Read(size, 0, size.Length);
          for(int i = 0; i < count; i++)
          {
            Device device = new Device();

            device.Read(size, index);

            index += 8;

            // Only the id of each record is kept, and AddDevice renumbers it from the current
            // list, so calling Read on a header that already has devices appends to them.
            this.AddDevice(device.SusyId);
          }
        }

        return 0;
      }
      catch
      {
        return -5;
      }

      finally
      {
        if(stream != null)
        {
          stream.Close();
        }
      }
    }

    //---------------------------------------------------------------
    public byte[] ToByteArray()
    //---------------------------------------------------------------
    {
      ArrayList data = new ArrayList();
      ASCIIEncoding e = new ASCIIEncoding();

      data.AddRange(e.GetBytes(UpdateFileHeader.Id.PadRight(UpdateFileHeader.IdLen, '\0'))); // the id field is IdLen bytes
      data.Add(UpdateFileHeader.Version);
      byte[] firmware = BCDConverter.ToBCD((ulong)this.firmwareVersion);
      // If ToBCD returns more than four bytes, the array size is negative and this throws.
      data.AddRange(new byte[4 - firmware.Length]); // the field is four BCD bytes, a shorter number gets leading zeros
      data.AddRange(firmware);
      if(this.devices != null)
      {
        // The count is cast to a byte, so 256 devices would write a count of 0 while still writing
        // all 256 records.
        data.Add((byte)this.devices.Count);
        foreach(Device device in this.devices)
        {
          data.AddRange(device.ToByteArray());
        }
      }

      else
      {
        data.Add((byte)0);
      }

      // The CRC runs over every byte before it, from the Id through the last device record.
      this.crc = 0xFFFF; // each serialization starts the CRC afresh
      foreach(byte temp in data)
      {
        this.crc = cCrc.Update(this.crc, temp);
      }
      // BitConverter writes the CRC in host byte order, low byte first on a little-endian machine,
      // unlike the reversed device fields.
      data.AddRange(BitConverter.GetBytes(this.crc));

      return (byte[])data.ToArray(typeof(byte));
    }

    //---------------------------------------------------------------
    private class Device
    //---------------------------------------------------------------
    {
      private uint susyId;
      private ushort idx;
      /// <summary>
      /// Fills the last two bytes of every record, and Read skips them.
      /// </summary>
      private static readonly byte[] EndMark = new byte[]{0, 0xFF};

      public uint SusyId
      {
        get
        {
          return this.susyId;
        }
      }

      //-------------------------------------------------------------
      public Device()
      //-------------------------------------------------------------
      {
        this.susyId = 0;
        this.idx = 0;
      }

      //-------------------------------------------------------------
      public Device(ushort idx, uint susyId)
      //-------------------------------------------------------------
      {
        this.susyId = susyId;
        this.idx = idx;
      }

      //-------------------------------------------------------------
      public byte[] ToByteArray()
      //-------------------------------------------------------------
      {
        byte[] data = new byte[8];

        byte[] tempId = BitConverter.GetBytes(this.susyId);
        byte[] tempIdx = BitConverter.GetBytes(this.idx);

        // Reversing BitConverter's host-order bytes gives big-endian fields on a little-endian
        // host, so id 0x01020304 at index 1 becomes 01 02 03 04 00 01 00 FF.
        Array.Reverse(tempId, 0, tempId.Length);
        Array.Reverse(tempIdx, 0, tempIdx.Length);

        tempId.CopyTo(data, 0);
        tempIdx.CopyTo(data, 4);
        Device.EndMark.CopyTo(data, 6);

        return data;
      }

      //-------------------------------------------------------------
      public void Read(byte[] data, int offset)
      //-------------------------------------------------------------
      {
        byte[] tempId = new byte[4];
        byte[] tempIdx = new byte[2];

        Array.Copy(data, offset, tempId, 0, tempId.Length);
        Array.Copy(data, offset + tempId.Length, tempIdx, 0, tempIdx.Length);
        // Undoes the reversal done in ToByteArray, so records written and read on the same host
        // give back the same id and index.
        Array.Reverse(tempId, 0, tempId.Length);
        Array.Reverse(tempIdx, 0, tempIdx.Length);

        this.susyId = BitConverter.ToUInt32(tempId, 0);          
        this.idx = BitConverter.ToUInt16(tempIdx, 0);
      }
    }
  }
}
