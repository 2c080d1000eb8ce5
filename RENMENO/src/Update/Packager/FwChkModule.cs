/*
 * Builds the firmware-check packet and the XML element that drives a firmware update. FwChk reads
 * condchk and firmware children from XML; its CheckIsValid checks the attributes and counts
 * CondChk children into _CondChkCnt, which CreateModules later writes into the packet, so
 * validation has to run first. CreateModules concatenates the firmware files into _fwBinaries,
 * padded with 0xFF to 128-byte blocks, and computes CRC16 and Adler32 over that buffer. It then
 * emits modules in this order: the FwChkModule, one module per CondChk, one firmware module for
 * the combined data, and the same FwChkModule again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Utilities.Checksum;

namespace RENMENO.Update.Packager
{
  public class FwChkModule : UpdatePackageModule
  {
    /// <summary>
    /// Fills the FwChkFmt fields from the arguments and serializes them into _data sized by
    /// FwChkFmt.Size(); crc16 and adler32 arrive as 0 when FwChk found no firmware data.
    /// </summary>
    public FwChkModule(
      UInt16 ctrl,
      UInt16 dstSusy,
      UInt32 dstSer,
      Byte dstDev,
      UInt32 blkFirst,
      UInt32 blkLast,
      UInt16 condCnt,
      UInt16 crc16,
      UInt32 adler32)
    : base(RENMENO.Update.Packager.ModuleType.FwChkMt, dstSusy)
    {
      //-------------------------------
      // Serialize and build the package
      //-------------------------------
      FwChkFmt data = new FwChkFmt();
      data.Ctrl.Value = ctrl;
      data.DstSusy.Value = dstSusy;
      data.DstSer.Value = dstSer;
      data.DstDev.Value = dstDev;
      data.DstFkt.Value = 1;
      data.SrcSusy.Value = 0;
      data.SrcSer.Value = 0;
      data.SrcDev.Value = 0;
      data.SrcFkt.Value = 1;
      data.Cmd.Value = 0xE; // SetParameter service
      // Compatibility mode sends packet id 0 instead of 1; unlike CondChkModule, P0 stays
      // 0xFFFFFFFF either way.
      if (UpdatePackageModule.EnableCompMode == true)
        data.PCnt.Value = 0x00; // Pkt ID
      else
        data.PCnt.Value = 0x01; // Pkt ID
      data.ObjNum.Value = 0xFFFB; // global id
      data.DatLen.Value = 0x20; // 32 octets of data
      data.P0.Value = 0xFFFFFFFF;
      data.BlkFirst.Value = blkFirst;
      data.BlkLast.Value = blkLast;
      data.CondCnt.Value = condCnt;
      data.CRC.Value = crc16;
      data.ADLER32.Value = adler32;
      // No MD4 digest is computed here; the field gets 16 zero bytes.
      byte[] emptyMD4 = new byte[16];
      data.MD4.Value = emptyMD4;
      int pos = 0;
      _length = (UInt32)(data.Size());
      _data = new byte[_length];
      data.Serialize(_data, ref pos);
    }

    // this is some sort of a utility function to make the print output more readable
    public static string ToString(ref byte[] byteArrary, ref int pos)
    {
      FwChkFmt data = new FwChkFmt();
      data.Deserialize(byteArrary, ref pos);
      return data.ToString();
    }
  }

  #region FwChk
  /// <summary>
  /// Definition of FwChk entry.
  /// </summary>
  public class FwChk : UpdateElement
  {
    #region Definitions

    #endregion

    #region Private Variables
    /// <summary>
    /// Number of condition checks elements.
    /// </summary>
    private UInt16 _CondChkCnt;
    /// <summary>
    /// Array of concatinated firmware binaries.
    /// </summary>
    private byte[] _fwBinaries;
    #endregion

    #region Public properties

    /// <summary>
    /// Blockdata range start.
    /// </summary>
    [XmlAttribute("blkfirst")]
    public uint BlkFirst { get; set; }

    /// <summary>
    /// Blockdata range end.
    /// </summary>
    [XmlAttribute("blklast")]
    public uint BlkLast { get; set; }

    /// <summary>
    /// Inverter device.
    /// </summary>
    [XmlAttribute("device")]
    public byte Device { get; set; }
    /// <summary>
    /// Delay
    /// </summary>
    [XmlAttribute("delay")]
    public uint Delay { get; set; }

    /// <summary>
    /// List of elements.
    /// </summary>
    [XmlElement(typeof(CondChk), ElementName = "condchk")]
    [XmlElement(typeof(Firmware), ElementName = "firmware")]
    public ArrayList Items
    {
      // Holds CondChk and Firmware children in XML order; CreateModules relies on that order when
      // numbering the CondChk elements.
      get { return _items; }

      // we must add a set accessor because the XmlSerializer does use it
      set { _items = value; }
    }

    #endregion

    #region Contructors

    /// <summary>
    /// Initialize all elements.
    /// </summary>
    public FwChk()
    {
      // All-ones values mark attributes missing from the XML; CheckIsValid returns -1 while any of
      // them remains, so 0xffffffff can't serve as a real block number or delay, nor 0xff as a
      // device.
      _items = new ArrayList();
      BlkFirst = 0xffffffff;
      BlkLast = 0xffffffff;
      Device = 0xff;
      Delay = 0xffffffff;
      _CondChkCnt = 0;
    }

    #endregion

    #region Public Functions

    public override int CheckIsValid(ref UpdateElement errorElement)
    {
      errorElement = this;
      // Access class - not applied or not in range
      if ((BlkFirst == 0xffffffff) || (BlkLast == 0xffffffff) || (Device == 0xff) || (Delay == 0xffffffff)) 
        return -1;  // Parsing error
      if ((BlkFirst < 0) || (BlkLast < 0) || (Device < 0) || (Delay < 0))
        return -2;  // Validation error
      // An empty list and a list with no Firmware child both give -3.
      if (Items.Count == 0)
        return -3;  // missing elements
      // check the contents
      bool fwFound = false;
      // Reset before counting so a second validation doesn't add to an earlier count; the result
      // goes into the packet's CondCnt field.
      _CondChkCnt = 0;
      foreach (Object _object in Items)
      {
        if (_object is Firmware)
          fwFound = true;
        if (_object is CondChk)
          _CondChkCnt++;
      }
      // no secure firmware / data
      if (!fwFound)
        return -3;
      DebugMessageCw(0);
      // Once this element's own checks pass, the final result is whatever CheckArray returns.
      return CheckArray(ref errorElement);
    }
    public override void GetErrorMessage(int errorCode, out string errorMessage)
    {
      // search the regular error in base class
      string text;
      // Only codes known to GetErrorText produce a message; any other code leaves it empty.
      if( GetErrorText(errorCode, out text) )
      {
        try
        {
          errorMessage = string.Format("<fwchk>:{0} blkfirst:{1} blklast:{2} device:{3} delay:{4}",
                                      text, BlkFirst, BlkLast, Device, Delay);
        }
        catch (Exception)
        {
          errorMessage = "";
        }
      }
      else
       errorMessage = "";
    }

    /// <summary>
    /// Instantiate update tables from this set of packages.
    /// </summary>
    public override int CreateModules(ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement)
    {
      // Ends as the result of the last child CreateModules call, or 0 when there was none.
      int packagepos = 0;
      try
      {
        if (null == transactionElement)
          return -9;  // unknown error - no parent element specified
        Transaction transaction = (Transaction)transactionElement;
        // first loop is for collecting all firmware binaries
        foreach (UpdateElement cell in Items)
        {
          // Each firmware file is appended and the whole buffer padded right away, so every
          // following file starts on a 128-byte boundary: a 200-byte file then a 100-byte file
          // give 256 + 100 = 356 bytes, padded to 384.
          if (null != cell && (cell is Firmware))
          {
            ((Firmware)cell).Device = Device;
            ((Firmware)cell).Delay = Delay;
            // add it to the _programBinaries
            CollectFwBinaries(((Firmware)cell).SrcFile);
            ExpandFwBinaries();
          }
        }
        FwChkModule fwChkModule = null;
        // Without readable firmware data the check packet still goes out, with both checksums 0.
        if (null == _fwBinaries)
        {
          fwChkModule = new FwChkModule(
                                 transaction.Routing,
                                 transaction.SusyIdNbr,
                                 transaction.SerNbr,
                                 Device,
                                 BlkFirst,
                                 BlkLast,
                                 _CondChkCnt,
                                 0,
                                 0);
        }
        else
        {
          // Checksums cover the padded buffer, 0xFF fill bytes included.
          UInt32 adler32 = Adler32.GetChecksum10(_fwBinaries);
          UInt16 crc = Crc16.Build(_fwBinaries);
          fwChkModule = new FwChkModule(
                                         transaction.Routing,
                                         transaction.SusyIdNbr,
                                         transaction.SerNbr,
                                         Device,
                                         BlkFirst,
                                         BlkLast,
                                         _CondChkCnt,
                                         crc,
                                         adler32);
        }
        // The same module instance is added again after the firmware data, so the modules for this
        // element begin and end with it.
        updatePackageList.Add(fwChkModule);
        // second loop is for creating the elements
        UInt32 condChkNo = 0;
        // CondChk children get P0 values 0, 1, 2 and so on in Items order, replacing their
        // default; the first negative result is returned at once.
        foreach (UpdateElement cell in Items)
        {
          if (null != cell && (cell is CondChk))
          {
            ((CondChk)cell).Device = Device;
            ((CondChk)cell).P0 = condChkNo;
            packagepos = cell.CreateModules(ref updatePackageList, transactionElement);
            if (packagepos < 0)
              return packagepos;
            condChkNo++;
          }
        }

        //  build the firmware data now
        if (null != _fwBinaries)
        {
          // One firmware module is built from the combined buffer; the Firmware children
          // themselves add no modules here.
          Firmware firmware = new Firmware(Device, Delay, _fwBinaries, BlkFirst, BlkLast);
          packagepos = firmware.CreateModules(ref updatePackageList, transactionElement);
          if (packagepos < 0)
            return packagepos;
        }
        // Last step FwChk module
        updatePackageList.Add(fwChkModule);
      }
      catch (Exception)
      {
        // Any exception yields -9, and whatever modules were added before it stay in the list.
        return -9;  // unknown error - no parent element specified
      }
      return packagepos;
    }
    #endregion

    #region Internal functions
    /// <summary>
    /// Reads the whole file and appends it to _fwBinaries; a missing file, a short read or an empty
    /// file returns with _fwBinaries left as it was.
    /// </summary>
    void CollectFwBinaries(string path)
    {
      Int32 dataDepth = 0;
      Int32 oldDataDepth = 0;
      byte[] oldFwBinaries = null;

      if (System.IO.File.Exists(path))
      {

        // open the firmware binary file
        byte[] fileArray;
        using (System.IO.FileStream fileStream = System.IO.File.OpenRead(path))
        {
          fileArray = new byte[fileStream.Length];
          if (fileStream.Read(fileArray, 0, fileArray.Length) != fileStream.Length)
            return;
        }
        // Copy the current contents before _fwBinaries is replaced by the larger array.
        if (null != _fwBinaries)
          oldFwBinaries = (byte[])_fwBinaries.Clone();

        // get a new array for concatinated binaries
        dataDepth = fileArray.GetLength(0);
        if (dataDepth == 0)
          return;

        if (null != oldFwBinaries)
          oldDataDepth = oldFwBinaries.GetLength(0);

        _fwBinaries = new byte[dataDepth + oldDataDepth];

        if (oldDataDepth > 0)
          oldFwBinaries.CopyTo(_fwBinaries, 0);
        if (dataDepth > 0)
          fileArray.CopyTo(_fwBinaries, oldDataDepth);
      }
    }

    /// <summary>
    /// Pads _fwBinaries with 0xFF up to the next multiple of 128, the same fill byte FirmwareModule
    /// uses; a null buffer or a length already on a multiple is left alone.
    /// </summary>
    private void ExpandFwBinaries()
    {
      if (null != _fwBinaries)
      {
        if (0 != (_fwBinaries.Length % 128))
        {
          double length = (double)_fwBinaries.Length;
          double expanded = length / 128;
          // For 300 bytes: 300 / 128 = 2.34, rounded up to 3 blocks, so the array grows to 384 and
          // bytes 300 to 383 become 0xFF.
          int numBlocks = (int)Math.Ceiling(expanded);

          byte[] fwBackup = new byte[_fwBinaries.Length];
          _fwBinaries.CopyTo(fwBackup, 0);

          int newArrayDepth = numBlocks * 128;
          _fwBinaries = new byte[newArrayDepth]; 

          fwBackup.CopyTo(_fwBinaries, 0);

          for (int iter = fwBackup.Length; iter < newArrayDepth; iter++)
            _fwBinaries[iter] = 0xFF;
        }
      }
    }
    #endregion
  }
  #endregion
}
