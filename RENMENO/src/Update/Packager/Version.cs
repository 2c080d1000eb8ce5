#region Imports
using System;
using System.Xml;
using System.Xml.Serialization;
using RENMENO.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using RENMENO.Data.Odb.Types.Generated;

#endregion

// ReSharper disable once CheckNamespace

namespace RENMENO.Update.Packager
{
    /// <summary> This class is the version element of the xml structure. </summary>
    /// <remarks></remarks>
    public class Version : UpdateElement
    {
        #region Class Version
        #region Private fields
        /// <summary> Major version number.</summary>
        /// <remarks></remarks>
        private byte _major;

        /// <summary> Minor version number.</summary>
        /// <remarks></remarks>
        private byte _minor;

        /// <summary> Build number.</summary>
        /// <remarks></remarks>
        private byte _build;

        /// <summary> Revision code.</summary>
        /// <remarks></remarks>
        private byte _revision;
        #endregion


        #region Public properties

        /// <summary> <para> This property is the major version number. </para>
        /// <para> Range: 0-99 </para>
        /// </summary>
        /// <value>Byte</value>
        /// <remarks></remarks>
        [XmlAttribute("major")]
        public byte Major
        {
            get { return _major; }
            set { _major = value; }
        }

        /// <summary> <para> This property is the minor version number. </para>
        /// <para> Range: 0-99 </para>
        /// </summary> 
        /// <value>Byte</value>
        /// <remarks></remarks>
        [XmlAttribute("minor")]
        public byte Minor
        {
            get { return _minor; }
            set { _minor = value; }
        }

        /// <summary> Range: 0-99</summary>
        /// <value>Byte</value>
        /// <remarks></remarks>
        [XmlAttribute("build")]
        public byte Build
        {
            get { return _build; }
            set { _build = value; }
        }

        /// <summary> 
        /// <para> This property is the revision code. Possible values for these versions: </para>
        /// <para> 0 - FIELD </para>
        /// <para> 1 - RELEASE_CANDIDATE </para>
        /// <para> 2 - BETA </para>
        /// <para> 3 - ALPHA </para>
        /// <para> 4 - PRE_ALPHA </para>
        /// <para> 5 - DEVELOPMENT	</para>
        /// </summary>
        /// <value>Byte</value>
        /// <remarks></remarks>
        [XmlAttribute("revision")]
        public byte Revision
        {
            get { return _revision; }
            set { _revision = value; }
        }

        [XmlElement(typeof(Text), ElementName = "text")]
        [XmlElement(typeof(Loop), ElementName = "loop")]
        [XmlElement(typeof(FwChk), ElementName = "fwchk")]
        public ArrayList Items
        {
            get { return _items; }
            set { _items = value; }
        }
        #endregion

        /// <summary>
        /// 255 marks an attribute that was not given in the XML; CheckIsValid rejects any part
        /// still at 255.
        /// </summary>
        public Version()
        {
            _items = new ArrayList();
            Major = 255;
            Minor = 255;
            Build = 255;
            Revision = 255;
        }

        /// <summary>
        /// When creating the this element, this method will be called to check if it is valid.
        /// </summary>
        public override int CheckIsValid(ref UpdateElement errorElement)
        {
            // Set first so every early return reports this element.
            errorElement = this;

            if (Major == 255 || Minor == 255 || Build == 255 || Revision == 255)
            {
                return INVALID_NUMBER_OF_ARGUMENTS;
            }
            // Revision is a byte, so only the upper bound of 5 can fail here.
            if (Revision < 0 || Revision > 5 || Major > 99 || Minor > 99)
            {
                return VALUE_EXCEEDS_VALID_BOUNDARIES; //invalid number
            }

            // Packs the decimal value as BCD: 42 becomes 0x42, that is (4 << 4) + 2 = 66. Values
            // up to 99 fit in one byte as 0x99.
            byte tmp = (byte)Math.Floor((double)(Major / 10));
            byte tmp1 = (byte)(Major % 10);
            // Major and Minor are overwritten in place, so running CheckIsValid twice would encode
            // them again; 12 would become 0x12 and then 0x18.
            Major = System.Convert.ToByte((tmp << 4) + tmp1);



            tmp = (byte)Math.Floor((double)(Minor / 10));
            tmp1 = (byte)(Minor % 10);
            Minor = System.Convert.ToByte((tmp << 4) + tmp1);

            // At least one nested element is needed, and each of text, loop and fwchk may appear
            // at most once.
            if (Items.Count == 0)
            {
                return INVALID_NUMBER_OF_NESTED_ELEMENTS;
            }

            UInt16 textLen = 0;
            UInt16 loopLen = 0;
            UInt16 fwChkLen = 0;
            foreach (var item in _items)
            {
                if (item is Text)
                {
                    textLen++;
                }
                if (item is Loop)
                {
                    loopLen++;
                }
                if (item is FwChk)
                {
                    fwChkLen++;
                }
            }
            if ((textLen > 1) || (loopLen > 1) || (fwChkLen > 1))
            {
                return INVALID_NUMBER_OF_NESTED_ELEMENTS;
            }
            DebugMessageCw(SUCCESS);
            return CheckArray(ref errorElement);
        }

        /// <summary>
        /// Get version Error Message.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public override void GetErrorMessage(int errorCode, out string errorMessage)
        {
            string str;
            if (GetErrorText(errorCode, out str))
            {
                // Major and Minor are shown in hex because they hold BCD at this point, so 0x12
                // reads as version 12.
                errorMessage = string.Format("<version>:{0} mayor:0x{1:X} minor:0x{2:X} build:{3} revision:{4}",
                                              str, Major, Minor, Build, Revision);
            }
            else
            {
                errorMessage = "";
            }
        }

        /// <summary> 
        /// All update elements must implement this method. If the xml file is valid, this
        /// method will be called to generate update package modules.
        /// </summary>
        /// <param name="updatePackageList">the list of update package modules</param>
        /// <param name="transactionElement">the parent transaction element.</param>
        /// <returns> Error code:
        /// <para>* '-1' Missing transaction element</para>
        /// </returns>
        public override int CreateModules(ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement)
        {
            int ret = SUCCESS;
            if (transactionElement == null)
            {
                return INVALID_NUMBER_OF_ARGUMENTS;
            }
            // The cast throws if the parent element is not a Transaction.
            Transaction tmpTransaction = (Transaction)transactionElement;

            // Create and add unique label passion the level-count module
            uint uniqueLabel;
            // The same label goes into the level-start and level-end modules so the pair can be
            // matched around the nested modules.
            uniqueLabel = UpdatePackageModule.GenerateUniqueLabel();
            LevelStartModule lvlStart = new LevelStartModule(tmpTransaction.SusyIdNbr, uniqueLabel);
            updatePackageList.Add(lvlStart);

            // Firmware version module
            FirmwareversionModule fwVersion = new FirmwareversionModule(tmpTransaction.SusyIdNbr, Major, Minor, Build, Revision);
            updatePackageList.Add(fwVersion);

            foreach (UpdateElement element in Items)
            {
                if (element != null)
                {
                    // Nested modules go between the version module and the level end; on error the
                    // list keeps what was already added and no level end is written.
                    ret = element.CreateModules(ref updatePackageList, transactionElement);
                    if (ret < 0)
                    {
                        return ret;
                    }
                }
            }

            // Close level with a unique de-referencer stored with the level-end module
            LevelEndModule lvlEnd = new LevelEndModule(tmpTransaction.SusyIdNbr, uniqueLabel);
            updatePackageList.Add(lvlEnd);

            return ret;
        }
        #endregion Class Version
    }
}
