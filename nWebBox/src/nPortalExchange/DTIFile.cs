/*
 * Builds an XML device specification for one device type from a binary channel-list file.
 * BuildStream first loads the list through the nested ChannelInfo helper, which reads the file
 * from flash and turns each fixed-layout record into a channel info object. It then writes a
 * header, a DeviceType element, and the channels grouped into parameter and process-data sections.
 * The XML writer is kept in a field shared by the Write helpers, so they depend on BuildStream
 * having created it. Failures are logged and rethrown as ApplicationException.
 */
using nWebBox.DeviceProfiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace nPortalExchange
{
  public class DTIFile
  {
    readonly string user;
    readonly string language;
    readonly string commentData;
    /// <summary>
    /// Not readonly because GetPortalDeviceType strips any '@' part from it in place.
    /// </summary>
    string deviceTypeName;

    /// <summary>
    /// Filled by BuildStream from the deserialized channel list; WriteChannelList iterates over it.
    /// </summary>
    nRenmenoData.RenmenoData.cChInfo[] channelInfos;
    XmlTextWriter xmlWr;

    // XML-Structure TAGs
    private const string tagDeviceSpecificationFile = "DeviceSpecificationFile";
    private const string tagDeviceType = "DeviceType";
    private const string tagParameter = "Parameter";
    private const string tagProcessData = "ProcessData";
    private const string tagDataObject = "DataObject";
    private const string tagName = "Name";
    private const string tagValue = "Value";
    private const string tagRange = "Range";
    private const string tagState = "State";
    private const string tagRecord = "Record";
    private const string tagMaxValue = "MaxValue";
    private const string tagMinValue = "MinValue";

    // XML-Structure Attributes
    private const string attribID = "id";
    private const string attribLanguageID = "languageID";
    private const string attribLevel = "level";
    private const string attribUnit = "unit";
    private const string attribValueType = "valueType";

    // XML-File Constant
    private static readonly Encoding DtiEncoding = Encoding.Unicode;

    // Logging-Constants
    private const string LogDevice = "WebBox";
    private const string LogCategory = "Portal";

    /// <summary>
    /// Constructor of DTIFile
    /// </summary>
    /// <param name="deviceTypeName">Name of the device type</param>
    /// <param name="user">Name of the user</param>
    /// <param name="language">Language of DTI File</param>
    /// <param name="commentData">Comment of DTI File</param>
    public DTIFile(string deviceTypeName, string user, string language, string commentData)
    {
      this.deviceTypeName = deviceTypeName;
      this.user = user;
      this.language = language;

      // An empty comment is left as null, so BuildStream writes no XML comment.
      if (!string.IsNullOrEmpty(commentData))
      {
        this.commentData = commentData;
      }
    }

    private string GetPortalDeviceType()
    {
      if (this.deviceTypeName == null) return string.Empty;

      // Example: "ABC@X1" becomes "ABC" in the field and "ABC@WEBBOX" is returned. A name without
      // '@' only gets the suffix appended. The field stays stripped for every later use.
      int startIdx = this.deviceTypeName.IndexOf('@');
      if (-1 != startIdx)
      {
        this.deviceTypeName = this.deviceTypeName.Remove(startIdx, this.deviceTypeName.Length - startIdx);
      }

      return this.deviceTypeName + '@' + "WEBBOX";
    }

    /// <summary>
    /// Builds the XML-Stream
    /// </summary>
    public void BuildStream(ref MemoryStream dtiXmlStream)
    {
      try
      {
        byte[] cinfo;
        // The channel-list file is looked up with the full device type name, before any '@' part
        // is stripped further down.
        if (!ChannelInfo.ReadBinary(this.deviceTypeName, out cinfo))
        {
          throw new ApplicationException(this.deviceTypeName + ": Can not read channellist!");
        }

        if (!ChannelInfo.Deserialize(cinfo, out this.channelInfos))
        {
          throw new ApplicationException(this.deviceTypeName + ": Can not deserialize channellist!");
        }

        // The writer encodes UTF-16 into the caller's stream. It is only flushed, never closed, so
        // the stream stays open for the caller.
        this.xmlWr = new XmlTextWriter(dtiXmlStream, DtiEncoding);
        this.xmlWr.Formatting = Formatting.Indented;
        /* Write XML Header File */
        this.xmlWr.WriteStartDocument(true);
        if (this.commentData != null)
        {
          this.xmlWr.WriteComment(commentData);
        }

        this.xmlWr.WriteStartElement(tagDeviceSpecificationFile);
        this.xmlWr.WriteElementString("Version", "1.0");
        this.xmlWr.WriteElementString("Date", DateTime.Now.ToString("yyyy-MM-dd"));
        this.xmlWr.WriteElementString("User", this.user);
        this.xmlWr.WriteElementString("Language", this.language);

        this.xmlWr.WriteStartElement(tagDeviceType);

        // Attribute order matters. The device class is looked up with the unstripped name, and
        // name and typeID both call GetPortalDeviceType. The release attribute is written after
        // the strip, so it receives the name without its '@' part.
        this.xmlWr.WriteAttributeString("deviceclass", GetPortalDeviceClass());
        this.xmlWr.WriteAttributeString("name", GetPortalDeviceType());
        this.xmlWr.WriteAttributeString("vendor", "Example Vendor Corp");
        this.xmlWr.WriteAttributeString("typeID", GetPortalDeviceType());
        this.xmlWr.WriteAttributeString("release", this.deviceTypeName);

        WriteChannelList();
        //Close TAG: DeviceType
        this.xmlWr.WriteEndElement();
        //Close TAG: DeviceSpecificationFile
        this.xmlWr.WriteEndElement();
        this.xmlWr.WriteEndDocument();

        /* Close XmlTextWriter */
        this.xmlWr.Flush();
      }
      catch (Exception ex)
      {
        nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Error, nWbLogging.cEventLog.AccessLevel.Installer,
              LogCategory, LogDevice, "DTIFile::BuildStream", evt.DEBUG_LOGGING_TRACE,
              "Error building dti file: " + ex.Message);
        // The inner exception keeps the original cause, while the log entry carries only its
        // message.
        throw new ApplicationException("Error building dti file", ex);
      }
    }

    /************************************************************************************************
     * DTI-FILE Functions
     ************************************************************************************************/

    /// <summary>
    /// Method to write attrib data
    /// </summary>
    /// <param name="curChannel">Current Channelinfo</param>
    private void WriteChannAttribute(nRenmenoData.RenmenoData.cChInfo curChannel)
    {
      xmlWr.WriteAttributeString(attribID, curChannel.Name);

      string valueType;
      // The first matching flag wins, in the order analog, digital, counter, status. A channel
      // with none of these flags is written as TEXT.
      if (curChannel.IsAnalog)
      {
        valueType = "ANALOG";
      }
      else if (curChannel.IsDigital)
      {
        valueType = "DIGITAL";
      }
      else if (curChannel.IsCounter)
      {
        valueType = "COUNTER";
      }
      else if (curChannel.IsStatus)
      {
        valueType = "RECORD";
      }
      else
      {
        valueType = "TEXT";
      }
      xmlWr.WriteAttributeString(attribValueType, valueType);
      // Access rights are derived from the level and type words as a six-character string.
      string level = WriteLevel(curChannel.usLevel, curChannel.usType);
      
      xmlWr.WriteAttributeString(attribLevel, level);
      if (!string.IsNullOrEmpty(curChannel.Unit))
      {
        xmlWr.WriteAttributeString(attribUnit, curChannel.Unit);
      }
    }

    /// <summary>
    /// Method to write channel level data
    /// </summary>
    /// <param name="wLevel">Channelinfo.WLevel</param>
    /// <param name="wCTyp">Channelinfo.WCTyp</param>
    /// <returns>string</returns>
    private string WriteLevel(ushort wLevel, ushort wCTyp)
    {
      // Even positions hold read flags and odd positions hold write flags for three slots. Bits 4
      // to 7 of wLevel select how many slots may read and bits 0 to 3 how many may write. Write is
      // only granted when bit 1024 of the type word is set. Example: wLevel 0x12 with bit 1024 set
      // gives "rwr---".
      char[] LevStr = new char[6];

      short level1 = (short)((wLevel & 0xF0) >> 4);

      switch (level1)
      {
        case 0:
          LevStr[0] = LevStr[2] = LevStr[4] = 'r';
          break;

        case 1:
          LevStr[0] = LevStr[2] = 'r';
          LevStr[4] = '-';
          break;

        case 2:
          LevStr[0] = 'r';
          LevStr[2] = '-';
          LevStr[4] = '-';
          break;

        // Values 3 to 15 deny read in all three slots.
        default:
          LevStr[0] = LevStr[2] = LevStr[4] = '-';
          break;
      }
      short level2 = (short)(wLevel & 0x000f);
      wCTyp = (ushort)(wCTyp & 1024);
      if (wCTyp != 0)
      {
        switch (level2)
        {
          case 0:
            LevStr[1] = LevStr[3] = LevStr[5] = 'w';
            break;

          case 1:
            LevStr[1] = LevStr[3] = 'w';
            LevStr[5] = '-';
            break;

          case 2:
            LevStr[1] = 'w';
            LevStr[3] = LevStr[5] = '-';
            break;

          default:
            LevStr[1] = LevStr[3] = LevStr[5] = '-';
            break;
        }
        return new string(LevStr);
      }
      // Without bit 1024 every write slot is '-', whatever the low bits of wLevel say.
      LevStr[1] = LevStr[3] = LevStr[5] = '-';
      return new string(LevStr);
    }

    /// <summary>
    /// Write Min/Max or value list in DTI File
    /// </summary>
    /// <param name="curChannel">Current channelinfo</param>
    private void WriteValueTag(nRenmenoData.RenmenoData.cChInfo curChannel)
    {
      // State texts are stored joined by '|'. Each part becomes a State element whose id is its
      // zero-based position, so "Off|On" gives ids 0 and 1. A channel with state text gets no
      // Range, even if it is a parameter.
      if (!string.IsNullOrEmpty(curChannel.StatTxt))
      {
        xmlWr.WriteStartElement(tagValue);
        xmlWr.WriteStartElement(tagRecord);
        string[] strLst = curChannel.StatTxt.Split(new char[] { '|' });
        for (int i = 0; i < strLst.Length; i++)
        {
          xmlWr.WriteStartElement(tagState);
          xmlWr.WriteAttributeString(attribID, i.ToString());
          this.xmlWr.WriteAttributeString(attribLanguageID, this.language);
          SetXmlText(strLst[i]);
          xmlWr.WriteEndElement();
        }
        xmlWr.WriteEndElement();
        xmlWr.WriteEndElement();
        return;
      }

      double paraHi = curChannel.fParaHi;
      double paraLo = curChannel.fParaLo;

      // Only parameters without state text get a Range, and other such channels get no Value
      // element at all. The numbers are formatted with the current culture.
      if (curChannel.IsParameter)
      {
         xmlWr.WriteStartElement(tagValue);
         xmlWr.WriteStartElement(tagRange);
         xmlWr.WriteElementString(tagMaxValue, paraHi.ToString());
         xmlWr.WriteElementString(tagMinValue, paraLo.ToString());
         xmlWr.WriteEndElement();
         xmlWr.WriteEndElement();
      }
    }

    /// <summary>
    /// Write Channel information
    /// </summary>
    private void WriteChannelList()
    {

      // Write Channels of type Parameter and Process Data
      bool isChild = false;
      // Makes two passes over the same list. Pass 0 writes parameter channels inside Parameter,
      // and pass 1 writes all others inside ProcessData. The group element is opened at the first
      // matching channel, so a pass with no matches writes no empty group.
      for (int outIdx = 0; outIdx < 2; outIdx++)
      {
        foreach (nRenmenoData.RenmenoData.cChInfo currentChan in this.channelInfos)
        {
          if (!isChild)
          {
            if (outIdx == 0 && currentChan.IsParameter)
            {
              isChild = true;
              xmlWr.WriteStartElement(tagParameter);
            }
            else if (outIdx == 1 && !currentChan.IsParameter)
            {
              isChild = true;
              xmlWr.WriteStartElement(tagProcessData);
            }
          }
          if (outIdx == 0 && currentChan.IsParameter || (outIdx == 1 && !currentChan.IsParameter))
          {
            xmlWr.WriteStartElement(tagDataObject);
            WriteChannAttribute(currentChan);
            WriteValueTag(currentChan);
            xmlWr.WriteEndElement();
          }
        }
        if (isChild)
        {
          xmlWr.WriteEndElement();
        }
        // Reset so the next pass can open its own group element.
        isChild = false;
      }
    }

    private string GetPortalDeviceClass()
    {
      string ret;
      // Looks up the profile by the current deviceTypeName. At the call in BuildStream this name
      // still has any '@' part.
      DeviceProfile profile = ProfileManager.GetProfile(deviceTypeName);
      ret = profile.Family;
      return ret;
    }

    /// <summary>
    /// Helper method to get proper xml text
    /// >> CData is written for text with trimable whitespaces at front/back and
    ///    xml tag characters are included
    /// </summary>
    /// <param name="text"></param>
    private void SetXmlText(string text)
    {
      // Null or empty text is written as plain text, without CDATA.
      if (string.IsNullOrEmpty(text))
      {
        xmlWr.WriteString(text);
        return;
      }

      // CDATA is chosen for text with leading or trailing whitespace, or containing any character
      // in XmlChars. Such text is then stored verbatim in a CDATA section instead of being
      // escaped.
      if (Char.IsWhiteSpace(text[0]))
      {
        xmlWr.WriteCData(text);
      }
      else if (Char.IsWhiteSpace(text[text.Length - 1]))
      {
        xmlWr.WriteCData(text);
      }
      else if (-1 != text.IndexOfAny(XmlChars))
      {
        xmlWr.WriteCData(text);
      }
      else
      {
        xmlWr.WriteString(text);
      }
    }
    private readonly static char[] XmlChars = new char[] { '<', '>', '&', '\'', '°', '^' };

    private class ChannelInfo
    {
      /// <summary>
      /// Channel-list files are looked up as the type name plus ".cinfo" in this folder on the
      /// flash disk.
      /// </summary>
      private const string CInfoStorePath = @"\data\cinfo";
      private const string CInfoFileExtension = ".cinfo";
      private const nFileManager.Drive CInfoStoreDrive = nFileManager.Drive.FlashDisk;

      public static bool ReadBinary(string name, out byte[] binDat)
      {
        string filename = name + CInfoFileExtension;

        // lets try to read the precompiled file ...
        try
        {
          // first check, if precompiled file exists
          if (nFileManager.cFileManager.cFile.Exists(CInfoStoreDrive, CInfoStorePath, filename))
          {
            nFileManager.cFileManager.cFile.Read(CInfoStoreDrive, CInfoStorePath, filename, out binDat);
            return true;
          }
        }
        catch { }

        // Reached when the file does not exist or reading throws; the caller then gets an empty
        // array and false.
        binDat = new byte[0];
        return false;
      }

      /// <summary>
      /// Records are read one after another until the stream ends. Each begins with a 23-byte head:
      /// a number byte, then the type, format and level words, a 15-byte name and one pad byte. A
      /// tail follows whose layout depends on the group in the low four bits of the type word. Any
      /// exception, including reading past the end or an unknown data type, makes the method return
      /// false with a null list.
      /// </summary>
      public static bool Deserialize(byte[] binCInfo, out nRenmenoData.RenmenoData.cChInfo[] ChInfoList)
      {
        try
        {
          MemoryStream ms = new MemoryStream(binCInfo);
          BinaryReader binRd = new BinaryReader(ms);

          List<nRenmenoData.RenmenoData.cChInfo> cilist = new List<nRenmenoData.RenmenoData.cChInfo>();

          // Counter that gives duplicate or empty names a unique "Replaced N" name, starting at 1.
          int cntDouble = 1;
          int statSize = 0;

          // reset stream position because the BeginRead of BinaryReader set the streamposition
          // to end of stream
          binRd.BaseStream.Position = 0;

          while (binRd.BaseStream.Position < binRd.BaseStream.Length)
          {
            StringBuilder sb = new StringBuilder();
            nRenmenoData.RenmenoData.cChInfo chInfo = new nRenmenoData.RenmenoData.cChInfo();
            statSize = 0;

            chInfo.bNo = binRd.ReadByte();
            chInfo.usType = binRd.ReadUInt16();
            chInfo.usFormat = binRd.ReadUInt16();
            chInfo.usLevel = binRd.ReadUInt16();

            chInfo.Name = ToString(binRd.ReadBytes(15), 0, 15);

            binRd.ReadBytes(1);		// unused byte

            chInfo.Unit = string.Empty;
            chInfo.fGain = 1;
            chInfo.fOffset = 0;

            // Sets the default range from the data type; the group-specific tail below may scale
            // or replace it.
            switch (chInfo.DataType)
            {
              case nRenmenoData.RenmenoData.DataType.BYTE:
                chInfo.fParaLo = 0;
                chInfo.fParaHi = 255;
                break;
              case nRenmenoData.RenmenoData.DataType.WORD:
                chInfo.fParaLo = 0;
                chInfo.fParaHi = 65535;
                break;
              case nRenmenoData.RenmenoData.DataType.DWORD:
                chInfo.fParaLo = 0;
                chInfo.fParaHi = (uint)0xFFFFFFFF;
                break;
              case nRenmenoData.RenmenoData.DataType.FLOAT:
                chInfo.fParaLo = float.MinValue;
                chInfo.fParaHi = float.MaxValue;
                break;
              default:
                throw new Exception("Unknown chInfo.DataType");
            }

            // A group value not listed here reads no tail bytes, keeps the default range and
            // produces empty state text.
            switch ((nRenmenoData.RenmenoData.DataGroup)(ushort)(chInfo.usType & 0x000Fu))
            {
              case nRenmenoData.RenmenoData.DataGroup.ANALOG:
                // Analog tail: a 7-byte unit, a pad byte, then two floats.
                chInfo.Unit = ToString(binRd.ReadBytes(7), 0, 7);
                chInfo.Unit = chInfo.Unit.Trim();
                binRd.ReadBytes(1);		// unused byte

                // fParaMin and fParaMax are always contained in CID file without applying gain
                // and offset on them. In contrast to other parameters ....
                if ((chInfo.usType & 1024) == 0)
                {
                  // Without bit 1024 the two floats are gain and offset, applied to the default
                  // range. Example: a WORD channel with gain 0.1 and offset -10 gets a range of
                  // about -10 to 6543.5.
                  chInfo.fGain = binRd.ReadSingle();
                  chInfo.fOffset = binRd.ReadSingle();
                  chInfo.fParaLo = (chInfo.fParaLo*chInfo.fGain) + chInfo.fOffset;
                  chInfo.fParaHi = (chInfo.fParaHi*chInfo.fGain) + chInfo.fOffset;
                }
                else
                {
                  // With bit 1024 set the two floats are the range itself, and gain and offset
                  // stay neutral.
                  chInfo.fParaLo = binRd.ReadSingle();	// Range, not gain
                  chInfo.fParaHi = binRd.ReadSingle();	// Range, not offset
                  chInfo.fGain = 1.0F;
                  chInfo.fOffset = 0.0F;
                }
                break;

              case nRenmenoData.RenmenoData.DataGroup.DIGITAL:
                // Digital tail: two 15-byte state texts, each followed by a pad byte. They are
                // joined as "first|second", and the range is 0 to 1.
                sb.Append(ToString(binRd.ReadBytes(15), 0, 15));
                sb.Append('|');
                statSize++;

                binRd.ReadBytes(1);		// unused byte

                sb.Append(ToString(binRd.ReadBytes(15), 0, 15));
                statSize++;
                
                binRd.ReadBytes(1);		// unused byte

                chInfo.fParaLo = 0;
                chInfo.fParaHi = 1;
                break;

              case nRenmenoData.RenmenoData.DataGroup.COUNTER:
                chInfo.Unit = ToString(binRd.ReadBytes(7), 0, 7);
                chInfo.Unit = chInfo.Unit.Trim();
                binRd.ReadBytes(1);		// unused byte

                // Counter tail: a 7-byte unit, a pad byte and one gain float that scales the
                // default range; the offset stays 0.
                chInfo.fGain = binRd.ReadSingle();

                chInfo.fParaLo *= chInfo.fGain;
                chInfo.fParaHi *= chInfo.fGain;
                break;

              case nRenmenoData.RenmenoData.DataGroup.STATUS:

                // Status tail: a length word, then that many bytes of zero-terminated texts. Each
                // zero byte ends one state, empty states become a single space, and bytes after
                // the last zero are not used. Example: bytes 'A',0,0,'B',0 give "A| |B", three
                // states and a range of 0 to 2.
                ushort lcount = binRd.ReadUInt16();
                byte[] chinfo = binRd.ReadBytes(lcount);
                ushort i1 = 0;
                for (ushort i = 0; i < lcount; i++)
                {
                  if (chinfo[i] == 0)
                  {
                    if (statSize > 0) sb.Append('|');

                    string val = ToString(chinfo, i1, i - i1);
                    if (val == string.Empty) val = " ";
                    sb.Append(val);
                    statSize++;
                    i1 = (ushort)(i + 1);
                  }
                }
                chInfo.fParaLo = 0;
                chInfo.fParaHi = statSize - 1;
                break;
            }

            // StatTxt stays empty for groups that produced no states; WriteValueTag uses this to
            // choose between a Record and a Range.
            if (statSize > 0)
            {
              chInfo.StatTxt = sb.ToString();
            }
            else
            {
              chInfo.StatTxt = string.Empty;
            }

            // look, if twans (same SPOT code) channel exists ...
            foreach (nRenmenoData.RenmenoData.cChInfo c in cilist)
            {
              if ((c.Name == chInfo.Name) || (chInfo.Name == string.Empty))
              {
                chInfo.Name = "Replaced " + cntDouble;
                cntDouble++;
                break;
              }
            }

            cilist.Add(chInfo);
          }
          ChInfoList = cilist.ToArray();

          return true;
        }
        catch (Exception)
        {
          ChInfoList = null;
          return false;
        }
      }

      /// <summary>
      /// Decodes with code page 1252 up to the first zero byte within count, then trims the result.
      /// The count bytes must exist from index onward.
      /// </summary>
      private static string ToString(byte[] bytes, int index, int count)
      {
        Encoding enc = Encoding.GetEncoding(1252);
        int realCount = count;
        for (int i = 0; i < count; i++)
        {
          if (bytes[index + i] == 0)
          {
            realCount = i;
            break;
          }
        }
        string txt = enc.GetString(bytes, index, realCount);
        return txt.Trim();
      }
    }
  }
}
