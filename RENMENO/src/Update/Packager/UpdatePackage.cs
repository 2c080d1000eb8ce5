using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Utilities.Checksum;

namespace RENMENO.Update.Packager
{
  /// <summary>
  /// Default and global settings.
  /// </summary>
  [XmlRoot(ElementName = "updatepackage", IsNullable = false)]
  public class UpdatePackage : UpdateElement
  {
    /// <summary>
    ///  The vendor identifier tag is defined as 0x3A414D53
    /// </summary>
    public const uint RENMENOHeaderId = 0x3A414D53;
    #region Public properties

    /// <summary>
    /// Vendor name.
    /// </summary>
    [XmlAttribute("vendor")]
    public string Vendor { get; set; }

    /// <summary>
    /// Version byte.
    /// </summary>
    [XmlAttribute("major")]
    public byte Major { get; set; }

    /// <summary>
    /// Version byte.
    /// </summary>
    [XmlAttribute("minor")]
    public byte Minor { get; set; }

    /// <summary>
    /// Version byte.
    /// </summary>
    [XmlAttribute("build")]
    public byte Build { get; set; }

    /// <summary>
    /// Version byte.
    /// </summary>
    [XmlAttribute("revision")]
    public byte Revision { get; set; }

    /// <summary>
    /// List of elements.
    /// </summary>
    [XmlElement(typeof(Transaction), ElementName = "transaction")]
    public ArrayList Items 
    {
      // XmlSerializer fills this list through the setter, so the setter must stay public even
      // though the constructor already creates a list.
      get { return _items; }

      // we must add a set accessor because the XmlSerializer does use it
      set { _items = value; }
    }

    /// <summary>
    /// Derived in CheckIsValid from the vendor text and never serialized, so it only holds a value
    /// after validation has run.
    /// </summary>
    [XmlIgnore]
    public uint VendorInt { get; set; }

    #endregion

    /// <summary>
    /// Initialize and set all defaults.
    /// </summary>
    public UpdatePackage()
    {
      // 0xff in every version byte marks "attribute not given", and CheckIsValid rejects it. The
      // list starts empty so that Items.Count can be tested without a null check.
      _items = new ArrayList();
      Major = 0xff;
      Minor = 0xff;
      Build = 0xff;
      Revision = 0xff;
    }

    /// <summary>
    /// Update related settings.
    /// </summary>
    public override int CheckIsValid(ref UpdateElement errorElement)
    {
      // This element is reported as the failing one unless CheckArray replaces it with a child.
      errorElement = this;
      if ((Major == 0xff) || (Minor == 0xff) || (Build == 0xff) || (Revision == 0xff) || null == Vendor)
        return -1;
      // Each character becomes one byte, so the length limits below count characters: the vendor
      // must have 3 or 4 of them.
      ASCIIEncoding asciiEncoding = new ASCIIEncoding();
      byte[] vendor = asciiEncoding.GetBytes(Vendor);
      if ((vendor.GetLength(0) < 3) || (vendor.GetLength(0) > 4) || (Revision < 0) || (Revision > 0x5) ||
          (Major > 99) || (Minor > 99))
        return -1;
      // Little Endian
      switch (vendor.GetLength(0))
      {
        // Four characters are packed little endian, so the first character ends up in the lowest
        // byte.
        case 4:
          VendorInt = (uint)vendor[3] << 24 | (uint)vendor[2] << 16 | (uint)vendor[1] << 8 | (uint)vendor[0];
          break;
        default:
          // With three characters the top byte is fixed to 0x3a, so a three-character vendor can
          // match the same header id as its four-character form.
          VendorInt = 0x3a000000 | (uint)vendor[2] << 16 | (uint)vendor[1] << 8 | (uint)vendor[0];
          break;
      }
      // vendor tag must match the header id
      if (VendorInt != RENMENOHeaderId)
        return -1;
      // Major and Minor are rewritten in place as packed BCD: 12 becomes 0x12 and 99 becomes 0x99.
      // Build and Revision keep their plain binary value.
      byte tens;
      byte ones;
      // major
      tens = (byte)(System.Math.Floor((double)Major / 10));
      ones = (byte)(Major % 10);
      Major = (Byte)((tens << 4) + ones);
      //minor
      tens = (byte)(System.Math.Floor((double)Minor / 10));
      ones = (byte)(Minor % 10);
      Minor = (Byte)((tens << 4) + ones);
      // items
      if (Items.Count == 0)
        return -3;
      // Any item that is not a Transaction fails the whole package with code -5.
      foreach (object _object in Items)
      {
        if (!(_object is Transaction))
          return -5;
      }
      // Children are checked only after this element's own fields have passed.
      DebugMessageCw(0);
      return CheckArray(ref errorElement);
    }
    /// <summary>
    /// Builds the text from the base error text plus this element's attributes. An unknown code
    /// gives an empty string. Major and Minor print in hex because after validation they hold BCD.
    /// </summary>
    public override void GetErrorMessage(int errorCode, out string errorMessage)
    {
      // serach the regular error in base class
      string text;
      if( GetErrorText(errorCode, out text) )
      {
        try
        {
          // A formatting failure yields an empty message rather than an exception.
          errorMessage = string.Format("<UpdatePackage>:{0} vendor:{1} major:0x{2:X} minor:0x{3:X} build:{4} revision:{5}",
                                      text, Vendor, Major, Minor, Build, Revision);
        }
        catch (Exception)
        {
          errorMessage = "";
        }
      }
      else
       errorMessage="";
    }
    /// <summary>
    /// Instantiate update tables from this set of packages.
    /// </summary>
    public override int CreateModules( ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement )
    {
      // The compatibility flag is copied into the module class before any module is built, because
      // the module constructors read it from there.
      UpdatePackageModule.EnableCompMode = UpdateElement.EnableCompMode;
      // Modules are appended in item order, and the first negative result stops the build and is
      // passed on unchanged.
      int packagepos = 0;
      // start with header
      foreach (Object _object in Items)
      {
        // Transaction
        if(_object != null )
        {
          // The package itself is passed down as the parent, while the transaction element given
          // here is forwarded as is.
          packagepos = ((UpdateElement)_object).CreateModules(ref updatePackageList, transactionElement);
          if (packagepos < 0)
            return packagepos;
        }
      }
      // done
      return 0;
    }
  }
}
