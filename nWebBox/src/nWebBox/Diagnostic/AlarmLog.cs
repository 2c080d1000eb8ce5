/*
 * Keeps a log of text messages in one raw flash block and returns the most recent one. The block
 * starts with a 12-byte ASCII id, followed by packed messages made of a 6-byte header, ASCII text
 * and a one-byte sum checksum. On construction the block is scanned to find where the last valid
 * message starts and how much room is left. AddLog appends after that point and erases the whole
 * block when a message no longer fits. The members lock on the AlarmLog type, so all instances
 * share one lock.
 */
using System;
using System.Text;
using nHardware;

namespace nWebBox.Diagnostic
{
  class AlarmLog
  {
    /*
    00     12         String ALARMLOG-101.
    12      n         Messages: 6 Bytes header plus n Bytes for Error String plus 1 Byte to easy check data consistency.
    */

    private const string BLOCK_ID = "ALARMLOG-101";
    private const int BLOCK_ID_LEN = 12;
    private const int BLOCK_DAT_START = 12;
    private const Int16 HEADER_ID = 0x424D;
    private const int HEADER_LENGTH = 6;
    private const int DATA_START = 6;

    /// <summary>
    /// Block offset of the start of the last valid message, counting the 12-byte id; 0 means there
    /// is no message.
    /// </summary>
    private int ValidBlockAddress;
    public int iBLOCK_SIZE = cHardware.GetFlash().BlockSize;
    private int BLOCK_DAT_SIZE = cHardware.GetFlash().BlockSize - 12;

    private uint uiBlock_Idx;
    private bool IsInit;

    /// <summary>
    /// Bytes left in the data area after the last scanned or written message; the used bytes are
    /// BLOCK_DAT_SIZE minus this.
    /// </summary>
    private uint freeBlockMem;

    /// <summary>
    /// Set when the scan hits a bad checksum; GetLastLog then erases the block after reading.
    /// </summary>
    private bool ReInitAfterRead;

    public AlarmLog(uint RawBlockNo)
    {
      uiBlock_Idx = RawBlockNo;
      Init();
    }

    private void Init()
    {
      lock (typeof(AlarmLog))
      {
        //CheckBlockID, if block is not initialized erase it
        if (CheckBlockID() != 0)
        {
          // A block with a different id is erased and given the id, which drops whatever it held.
          InitBlock();
        }

        if (CheckBlockContent() != 0)
        {
          InitBlock();
        }
        IsInit = true;
      }
    }

    private int CheckBlockID()
    {
      lock (typeof(AlarmLog))
      {
        int iRet = -1;
        byte[] ucBlockHeader = new byte[BLOCK_ID_LEN];

        cHardware.GetFlash().Read(uiBlock_Idx, 0, BLOCK_ID_LEN, ref ucBlockHeader);
        string sBlockID = Encoding.ASCII.GetString(ucBlockHeader, 0, BLOCK_ID_LEN);

        iRet = String.Compare(sBlockID, 0, BLOCK_ID, 0, BLOCK_ID.Length);

        return iRet;
      }
    }

    private int CheckBlockContent()
    {
      byte[] cuBlockContent = new byte[BLOCK_DAT_SIZE];
      int iOffset = 0;
      Int16 iHeaderID = 0;
      int iMsgLen = 0;
      ValidBlockAddress = 0;

      cHardware.GetFlash().Read(uiBlock_Idx, BLOCK_DAT_START, (uint)cuBlockContent.Length, ref cuBlockContent);

      do
      {
        // Header layout: bytes 0-1 hold the header id and bytes 2-5 the total message length
        // including header and checksum, both read in the machine's byte order.
        iHeaderID = BitConverter.ToInt16(cuBlockContent, iOffset);
        if (iHeaderID != HEADER_ID)
        {
          break;
        }
        iMsgLen = BitConverter.ToInt32(cuBlockContent, iOffset + 2);

        //check if possible length
        if (iMsgLen < HEADER_LENGTH + 1 || iMsgLen > BLOCK_DAT_SIZE - iOffset)
        {
          // A length below 7, or one that runs past the data area, means no further message
          // follows.
          break;
        }

        //check checksum of string, if wrong break because block must be erased 
        if (cuBlockContent[iOffset + iMsgLen - 1] != GenerateEasyCheckSum
            (ref cuBlockContent, iOffset, iMsgLen - 1))
        {
          ReInitAfterRead = true;
          break;
        }
        // Example: after messages of 9 and 12 bytes, the second starts at data offset 9.
        // ValidBlockAddress is then 21, and iOffset is 21 when the loop ends.
        ValidBlockAddress = iOffset + BLOCK_DAT_START;
        iOffset += iMsgLen;
      }
      while ((iOffset + HEADER_LENGTH + BLOCK_DAT_START) < iBLOCK_SIZE);

      //update blockmemory
      freeBlockMem = (uint)(BLOCK_DAT_SIZE - iOffset);

      return 0;
    }

    public int AddLog(string msg)
    {
      lock (typeof(AlarmLog))
      {
        int iRet = 0;
        ASCIIEncoding enc = new ASCIIEncoding();

        if (!IsInit) Init();

        // Total length is the text plus 6 header bytes plus 1 checksum byte, so "AB" takes 9
        // bytes.
        int iMsgLen = msg.Length + HEADER_LENGTH + 1;

        uint BlockMemUsage = (uint)(BLOCK_DAT_SIZE - freeBlockMem);

        //check if mem is available
        if (BLOCK_DAT_SIZE < ((long)BlockMemUsage + iMsgLen))
        {
          // When there is not enough room, the block is erased and the message is written at the
          // start of an empty data area.
          InitBlock();
          BlockMemUsage = (uint)(BLOCK_DAT_SIZE - freeBlockMem);
        }
        byte[] msgdat = new byte[iMsgLen];
        // Write Message to msgdat
        enc.GetBytes(msg).CopyTo(msgdat, HEADER_LENGTH);

        // Write Header to msgdat
        byte[] head = BitConverter.GetBytes(HEADER_ID);
        Array.Copy(head, 0, msgdat, 0, 2);
        // The length field counts the whole message. The last byte then receives the byte sum of
        // everything before it, wrapping at 256.
        byte[] cLen = BitConverter.GetBytes(iMsgLen);
        Array.Copy(cLen, 0, msgdat, 2, 4);

        //Write easy checksum
        msgdat[iMsgLen - 1] = GenerateEasyCheckSum(ref msgdat, iMsgLen - 1);

        //Write msgdat
        iRet = cHardware.GetFlash().Write(uiBlock_Idx, (uint)BLOCK_DAT_START + BlockMemUsage, (uint)iMsgLen, msgdat);

        // Free space and the last-message position only advance when the flash write returns 0.
        if (iRet == 0)
        {
          freeBlockMem = (uint)(BLOCK_DAT_SIZE - ((long)BlockMemUsage + iMsgLen));
          ValidBlockAddress = BLOCK_DAT_START + (int)BlockMemUsage;
        }
        return iRet;
      }
    }

    public int GetLastLog(ref string LastLog)
    {
      lock (typeof(AlarmLog))
      {

        ASCIIEncoding enc = new ASCIIEncoding();
        int iRet = -1;

        if (!IsInit) Init();

        uint LastMsgInFlash = (uint)ValidBlockAddress;

        // Returns 0 with an empty string when the block holds no message; a successful read
        // returns 1 and a failing read returns -1.
        if (LastMsgInFlash == 0)
        {
          LastLog = "";
          return 0;
        }

        // Reads from just after the last message's header to the end of the used area. The
        // absolute end of used data is iBLOCK_SIZE minus freeBlockMem, so this covers the text
        // plus its checksum byte, which the next step drops.
        byte[] data = new byte[iBLOCK_SIZE - freeBlockMem - LastMsgInFlash - DATA_START];

        // read data, if an exception occurs return no valid string 
        try
        {
          cHardware.GetFlash().Read(uiBlock_Idx, LastMsgInFlash + DATA_START, (uint)data.Length, ref data);
          //remove CRC, make easy string return
          LastLog = enc.GetString(data, 0, data.Length - 1);

          if (ReInitAfterRead)
          {
            InitBlock();
          }
          iRet = 1;
        }
        catch
        {
          LastLog = "";
        }
        return iRet;
      }
    }

    public int ClearBlock()
    {
      lock (typeof(AlarmLog))
      {
        if (!IsInit) Init();
        return InitBlock();
      }
    }

    private int InitBlock()
    {
      lock (typeof(AlarmLog))
      {
        int iResult = -1;
        iResult = cHardware.GetFlash().Erase(uiBlock_Idx);

        if (iResult == 0)
        {
          byte[] BlockIdent = new byte[BLOCK_ID_LEN];
          Encoding.ASCII.GetBytes(BLOCK_ID).CopyTo(BlockIdent, 0);

          iResult = cHardware.GetFlash().Write(uiBlock_Idx, 0, (uint)BLOCK_ID_LEN, BlockIdent);

          if (iResult == 0)
          {
            freeBlockMem = (uint)BLOCK_DAT_SIZE;
            ValidBlockAddress = 0;
          }
        }

        return iResult;
      }
    }

    public int FreeMemSize
    {
      get
      {
        lock (typeof(AlarmLog))
        {
          if (!IsInit) Init();
          return (int)freeBlockMem;
        }
      }
    }

    private byte GenerateEasyCheckSum(ref byte[] data, int length)
    {
      return GenerateEasyCheckSum(ref data, 0, length);
    }

    /// <summary>
    /// Byte-wise sum, modulo 256, of length bytes starting at index.
    /// </summary>
    private byte GenerateEasyCheckSum(ref byte[] data, int index, int length)
    {
      byte iChechSum = 0;
      for (Int32 i = 0; i < length; i++)
      {
        iChechSum += data[index + i];
      }
      return iChechSum;
    }
  }
}
