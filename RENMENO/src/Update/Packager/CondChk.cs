using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENMENO.Data.Odb.Types;
using RENMENO.Data.Odb.Types.Generated;

namespace RENMENO.Update.Packager
{
  /// <summary>
  /// Definition of CondChk entry.
  /// </summary>
  public class CondChk : UpdateElement
  {
    #region Definitions
    // A 3bit field can hold values of: 0b111 .. 0b0 (binary values 7 to 0) 
    private const uint ThreeBitMax = 7;
    #endregion

    #region Private Variables
    /// <summary>
    /// Numeric value parsed from BitMask during validation. CreateModules sends this value, so
    /// validation has to run first.
    /// </summary>
    private UInt32 _bitMask;
    #endregion

    #region Public properties
    /// <summary>Object number</summary>
    [XmlAttribute("objnr")]
    public UInt16 ObjNr { get; set; }
    /// <summary>Indes of the first 32Bit record</summary>
    [XmlAttribute("recdwfirst")]
    public UInt16 RecDwFirst { get; set; }
    /// <summary>Index of the first value in one of the 32Bit records starting at RecDwFirst</summary>
    [XmlAttribute("idxfirst")]
    public UInt32 IdxFirst { get; set; }
    /// <summary>Mask on the Bits of the 32Bit record, 0=>ignore</summary>
    [XmlAttribute("bitmask")]
    public string BitMask { get; set; }
    /// <summary>Lower bound</summary>
    [XmlAttribute("lobound")]
    public UInt32 LoBound { get; set; }
    /// <summary>Upper Bound</summary>
    [XmlAttribute("hibound")]
    public UInt32 HiBound { get; set; }
    /// <summary>Number of Objects checked*-1</summary>
    [XmlAttribute("noobj")]
    public byte NoObj { get; set; }
    /// <summary>Max number of Values beeing checked OR'ed with bits 7 - 6 => 0: max 3 values beeing checked at a time, 1: max 2 values, 2: max 1 value, 3: max 0 objects</summary>
    [XmlAttribute("datvalid")]
    public byte DatValid { get; set; }
    /// <summary>Inverter device ID</summary>
    [XmlIgnore]
    public byte Device { get; set; }
    /// <summary>p0 parameter</summary>
    [XmlIgnore]
    public UInt32 P0 { get; set; }
    #endregion

    #region Constructors
    /// <summary>
    /// Default constructor
    /// </summary>
    public CondChk()
    {
      ObjNr = 0x0;
      RecDwFirst = 0x0;
      IdxFirst = 0x0;
      LoBound = 0x0;
      HiBound = 0x0;
      // 0xff marks a NoObj or DatValid that is not set, and validation rejects it as a parse
      // error.
      NoObj = 0xff;
      DatValid = 0xff;
      // Default P0 when the parent FwChk does not number this check. FwChk overwrites it with the
      // running index.
      P0 = 0xFFFFFFFE; // only 1 cond. check per command package
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Parses BitMask and checks the ranges. NoObj and DatValid must fit in 3 bits (0–7).
    /// </summary>
    public override int CheckIsValid(ref UpdateElement errorElement)
    {
      errorElement = this;
      if ((0xff == NoObj) || (0xff == DatValid))
        return -1;  // parse error
      try
      {
        // A "0x" or "0X" prefix selects hex parsing; otherwise the text is parsed as decimal. A
        // null or unparsable BitMask gives -4.
        if (BitMask.StartsWith("0x") || BitMask.StartsWith("0X"))
        {
          string text = BitMask;
          text = text.Remove(0, 2);
          _bitMask = UInt32.Parse(text, System.Globalization.NumberStyles.HexNumber);
        }
        else
        {
          _bitMask = UInt32.Parse(BitMask);
        }
      }
      catch (Exception)
      {
        return -4;  // unknown error - conversion failed
      }

      // ObjNr must stay at or below 0xFFFE.
      if ((ObjNr > 0xFFFE) || (ObjNr < 0) ||
          (RecDwFirst > 0xFFFF) || (RecDwFirst < 0) ||
          (NoObj < 0) || (NoObj > ThreeBitMax) ||
          (DatValid < 0) || (DatValid > ThreeBitMax))
        return -2;
      DebugMessageCw(0);
      return 0; // all done and ready for creating binary
    }
    /// <summary>
    /// An unknown error code leaves the message empty.
    /// </summary>
    public override void GetErrorMessage(int errorCode, out string errorMessage)
    {
      errorMessage = "";
      // serach the regular error in base class
      string text;
      if( GetErrorText(errorCode, out text) )
      {
        try
        {
          errorMessage = string.Format("<condchk>:{0} objnr:{1} recdwfirst:{2} idxfirst:{3} bitmask:{4} lobound:{5} hibound:{6} noobj:{7} datvalid:{8}",
                                      text, ObjNr, RecDwFirst, IdxFirst, BitMask, LoBound, HiBound, NoObj, DatValid);
        }
        catch (Exception)
        {
          errorMessage = "";
        }
      }
    }
    /// <summary>
    /// Instantiate update tables from this set of packages.
    /// </summary>
    public override int CreateModules(ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement)
    {
      // A parent that is not a Transaction throws during the cast and is reported as -9, while a
      // null parent gives -1.
      try
      {
        if (null == transactionElement)
          return -1;  // no parent element specified
        Transaction transaction = (Transaction)transactionElement;
        CondChkModule condChkModule = new CondChkModule(
                                          transaction.Routing,
                                          transaction.SusyIdNbr,
                                          transaction.SerNbr,
                                          Device,
                                          ObjNr,
                                          P0,
                                          RecDwFirst,
                                          IdxFirst,
                                          _bitMask,
                                          LoBound,
                                          HiBound,
                                          NoObj,
                                          DatValid);
        updatePackageList.Add(condChkModule);
      }
      catch (Exception)
      {
        return -9; // unknown error
      }
      return 0; // creating binary done
    }
    #endregion
  }
}
