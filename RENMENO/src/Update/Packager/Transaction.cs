/*
 * Models one transaction read from XML, made of its attributes and a list of child items.
 * CheckIsValid must run before CreateModules, because it parses the susyid and sn text into the
 * numbers that SusyIdNbr and SerNbr return; until then they keep 0xFFFF and 0xFFFFFFFF.
 * CreateModules wraps the items' modules in login/logout and level start/end modules.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace RENMENO.Update.Packager
{
    /// <summary>
    /// Transaction for the update package.
    /// </summary>
    public class Transaction : UpdateElement
    {
        /// <summary>
        /// Create a new Transaction object.
        /// </summary>
        public Transaction()
        {
            // A missing level, mode or routing attribute leaves one of these values, which
            // CheckIsValid then rejects: routing at the sentinel test, level and mode at the range
            // test.
            _items = new System.Collections.ArrayList();
            Level = 0x7FFFFFFF;
            Time = 0x7FFFFFFF;
            Mode = 0x7FFFFFFF;
            _susyId = 0xFFFF;
            _serNbr = 0xFFFFFFFF;
            Routing = 0xFFFF;
        }

        private UInt32 _level;
        private UInt32 _time;
        private UInt32 _mode;
        private string _password;
        /// <summary>
        /// Raw susyid and sn text from the XML. _susyId and _serNbr hold the parsed numbers and are
        /// set only by CheckIsValid.
        /// </summary>
        private string _susyIdStr;
        private string _snStr;
        private UInt16 _routing;
        private UInt16 _susyId;
        private UInt32 _serNbr;

        [XmlAttribute("level")]
        public UInt32 Level { get { return _level; } set { _level = value; } }
        [XmlAttribute("time")]
        public UInt32 Time { get { return _time; } set { _time = value; } }
        [XmlAttribute("mode")]
        public UInt32 Mode { get { return _mode; } set { _mode = value; } }
        [XmlAttribute("password")]
        public string Password { get { return _password; } set { _password = value; } }
        [XmlAttribute("susyid")]
        public string SusyId { get { return _susyIdStr; } set { _susyIdStr = value; } }
        [XmlAttribute("sn")]
        public string Sn { get { return _snStr; } set { _snStr = value; } }
        [XmlAttribute("routing")]
        public UInt16 Routing { get { return _routing; } set { _routing = value; } }

        /// <summary>
        /// Each child element named loop, text, fwchk or version is deserialized into the matching
        /// type and appended to Items in document order.
        /// </summary>
        [XmlElement(ElementName = "loop", Type = typeof(Loop)),
         XmlElement(ElementName = "text", Type = typeof(Text)),
         XmlElement(ElementName = "fwchk", Type = typeof(FwChk)),
         XmlElement(ElementName = "version", Type = typeof(Version))]
        public System.Collections.ArrayList Items { get { return _items; } set { _items = value; } }

        [XmlIgnore]
        public UInt32 SerNbr { get { return _serNbr; } }
        [XmlIgnore]
        public UInt16 SusyIdNbr { get { return _susyId; } }

        /// <summary>
        /// Check if the transaction object is valid.
        /// </summary>
        /// <param name="errorElement"></param>
        /// <returns></returns>
        public override int CheckIsValid(ref UpdateElement errorElement)
        {
            errorElement = this;
            if ((Level == 0xFFFFFFFF) ||
                (Time == 0xFFFFFFFF) ||
                (Mode == 0xFFFFFFFF) ||
                (Routing == 0xFFFF) ||
                (Password == null) ||
                (Sn == null) ||
                (SusyId == null))
            {
                return (int)CheckError.InvalidTransactionError;
            }
            // Password is non-null here because of the check above. Only mode 3 requires exactly
            // 24 characters.
            if ((Password.Length != 24) && (Mode == 3))
            {
                return (int)CheckError.TransactionPasswordError;                
            }
            // After this test Level is 1, Mode is 0 to 3 and Routing is 0 or 1. For example, Mode
            // 4 or Routing 2 yields TransactionValueError.
            if ((Level != 1) || (Mode > 3) || (Mode < 0) || (Routing < 0) || (Routing > 1))
            {
                return (int)CheckError.TransactionValueError;
            }
            try
            {
                // A 0x or 0X prefix is stripped and the rest is read as hex; otherwise the text is
                // read as decimal, so "0x1F4" and "500" both give 500. Text that is not a number
                // or exceeds 65535, such as "70000", throws and returns TransactionSusyIdError.
                if (SusyId.StartsWith("0x") || SusyId.StartsWith("0X"))
                {
                    string hexSusyId = SusyId;
                    hexSusyId = hexSusyId.Remove(0, 2);
                    _susyId = UInt16.Parse(hexSusyId, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    _susyId = UInt16.Parse(SusyId);
                }
            }
            catch (Exception)
            {
                return (int)CheckError.TransactionSusyIdError;
            }
            try
            {
                // The same prefix rule applies to the serial number, parsed as an unsigned 32-bit
                // value.
                if (Sn.StartsWith("0x") || Sn.StartsWith("0X"))
                {
                    string hexSerNbr = Sn;
                    hexSerNbr = hexSerNbr.Remove(0, 2);
                    _serNbr = UInt32.Parse(hexSerNbr, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    _serNbr = UInt32.Parse(Sn);
                }
            }
            catch (Exception)
            {
                return (int)CheckError.TransactionSusyIdError;
            }
            if (Items.Count == 0)
            {
                return (int)CheckError.TransactionError;
            }
            UInt16 textCounter = 0;
            UInt16 versionCounter = 0;
            UInt16 loopCounter = 0;
            UInt16 fwCheckCounter = 0;

            foreach (Object element in Items)
            {
                if (element is Text) textCounter++;
                if (element is Version) versionCounter++;
                if (element is Loop) loopCounter++;
                if (element is FwChk) fwCheckCounter++;
            }
            // At most one text item is allowed, and at least one version, loop or fwchk item is
            // needed. Two text items, or a lone text item, fail here.
            if ((textCounter > 1) ||
                ((versionCounter + loopCounter + fwCheckCounter) == 0))
            {
                return (int)CheckError.TransactionError;
            }
            DebugMessageCw(0);
            return CheckArray(ref errorElement);
        }

        /// <summary>
        /// Returns an error messages string.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        public override void GetErrorMessage(int errorCode, out string errorMessage)
        {
            string temp;
            if (GetErrorText(errorCode, out temp))
            {
                try
                {
                    // The password appears as asterisks when set and as empty text when null, so
                    // its real value never reaches the message.
                    errorMessage = string.Format("<transaction>:{0} level:{1} time:{2} mode:{3} password:{4} susyid:{5} sn:{6} routing:{7}",
                        temp, Level, Time, Mode, (Password == null) ? null : "********", SusyId, Sn, Routing);
                }
                catch (Exception)
                {
                    errorMessage = "";
                }
            }
            else
            {
                errorMessage = "";
            }
        }

        /// <summary>
        /// Create the update package modules for this transaction
        /// </summary>
        /// <param name="updatePackageList">The update package.</param>
        /// <param name="transactionElement">Parent element (MUST BE NULL)</param>
        /// <returns></returns>
        public override int CreateModules(ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement)
        {
            int returnCode = 0;
            try
            {
                /* create level start module for stack/branch/level counting */
                uint levelCnt = UpdatePackageModule.GenerateUniqueLabel();
                // The same levelCnt goes into the start and end modules, so the pair brackets
                // everything this transaction adds.
                LevelStartModule levelStart = new LevelStartModule(SusyIdNbr, levelCnt);
                updatePackageList.Add(levelStart);

                /* create login module for this transaction */
                LoginModule login = new LoginModule(Routing, SusyIdNbr, _serNbr, 0, Level, Time, Mode, Password);
                updatePackageList.Add(login);

                /* add modules of all items */
                foreach (UpdateElement element in Items)
                {
                    if (element != null)
                    {
                        // Passing this lets each item read Routing, SusyIdNbr and SerNbr from its
                        // parent transaction.
                        returnCode = element.CreateModules(ref updatePackageList, this);

                        if (returnCode < 0)
                        {
                            // Modules already appended stay in the list, and no logout or level
                            // end module is added.
                            return returnCode;
                        }
                    }
                }
                /* create logout module for this transaction */
                LogoutModule logout = new LogoutModule(Routing, SusyIdNbr, _serNbr, 0, Level);
                updatePackageList.Add(logout);

                /* create level end module for stack/branch/level counting */
                LevelEndModule levelEnd = new LevelEndModule(SusyIdNbr, levelCnt);
                updatePackageList.Add(levelEnd);
            }
            catch (Exception)
            {
                // Any exception, including a cast failure when an item is not an UpdateElement,
                // becomes CheckError.Exception.
                return (int)CheckError.Exception;
            }
            // This is the last item's non-negative code, or 0 when Items holds no non-null items.
            return returnCode;
        }
    }
}
