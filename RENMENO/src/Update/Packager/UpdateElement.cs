/////////////////////////////////////////////////////////////////////////////////////////
// The UpdateElement class is the root class for all other update elements.
/////////////////////////////////////////////////////////////////////////////////////////
#region Imports
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using RENMENO.Diagnostics;
#endregion

// ReSharper disable once CheckNamespace

namespace RENMENO.Update.Packager
{
    /// <summary> This class is the root class for all other update elements</summary>
    /// <remarks></remarks>
    abstract public partial class UpdateElement
    {
        #region Protected fields

        [XmlIgnore]
        protected ArrayList _items;

        /// <summary>
        /// Static and shared by all elements; every constructor rewrites the same entries, so the
        /// table holds one text per code.
        /// </summary>
        private static Dictionary<int, string> _errCodesDictonary = new Dictionary<int, string>();

        #endregion

        #region Abstract members

        /// <summary> Each update element must implement this method.  The method is used to check if
        /// the attributes and the nested elements for this element is valid input.
        /// </summary>
        /// <param name="errorElement">If an error has occured this parameter contains the UpdateElement 
        /// that failed.</param>
        /// <returns> Error code:
        /// <para>* '0' Success</para>
        /// <para>* '-1' Invalid number of arguments</para>
        /// <para>* '-2' Value exceeds valid boundaries</para>
        /// <para>* '-3' Invalid number of nested elements</para>
        /// <para>* '-4' Invalid mask
        /// </para>
        /// <para>* '-5' Contains invalid element type</para>
        /// <para>* '-6' Invalid serial number</para>
        /// <para>* '-7' Invalid susyid</para>
        /// </returns>
        abstract public int CheckIsValid(ref UpdateElement errorElement);

        /// <summary> Each update element must implement this method. If the xml file is valid, this
        /// method will be called to create a list of update package modules. </summary>
        /// <param name="updatePackageList">the list of update package modules</param>
        /// <param name="transactionElement">the parent transaction element.</param>
        /// <returns> Error code:
        /// <para>* '0' Success</para>
        /// <para>* '-9' Error creating modules</para>
        /// </returns>
        abstract public int CreateModules(ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement);

        /// <summary>Get a descripton associated with the resulting error code.</summary>
        /// <param name="errorCode">The error code returned.</param>
        /// <param name="errorMessage">The message associated with the specified error code.</param>
        /// <returns></returns>
        abstract public void GetErrorMessage(int errorCode, out string errorMessage);

        #endregion

        /// <summary>
        /// Codes are registered on every construction; repeated writes replace the text rather than
        /// throwing on duplicate keys.
        /// </summary>
        protected UpdateElement()
        {
            PutErrorText(SUCCESS, "Success");
            PutErrorText(INVALID_NUMBER_OF_ARGUMENTS, "Invalid number of arguments");
            PutErrorText(VALUE_EXCEEDS_VALID_BOUNDARIES, "Value exceeds valid boundaries");
            PutErrorText(INVALID_NUMBER_OF_NESTED_ELEMENTS, "Invalid number of nested elements");
            PutErrorText(INVALID_BITMASK, "Invalid bitmask");
            PutErrorText(CONTAINS_INVALID_ELEMENT_TYPE, "Contains invalid element type");
            PutErrorText(INVALID_SERIAL_NUMBER, "Invalid serial number");
            PutErrorText(INVALID_SUSYID, "Invalid susyid");
            PutErrorText(INVALID_PASSWORD_LENGTH, "Invalid password length");
            PutErrorText(CREATE_MODULES, "Error creating modules");
        }

        #region Protected methods

        protected static bool GetErrorText(int errorCode, out string errorMessage)
        {
            try
            {
                // Returns false and a null message for an unregistered code.
                return _errCodesDictonary.TryGetValue(errorCode, out errorMessage);
            }
            catch (Exception)
            {
                errorMessage = "Exception";
                return false;
            }
        }

        protected static void PutErrorText(int errorCode, string errorMessage)
        {
            if (_errCodesDictonary != null)
            {
                _errCodesDictonary[errorCode] = errorMessage;
            }
        }

        /// <summary>
        /// A null list counts as an error, but null entries inside it are skipped; the first
        /// negative result stops the check.
        /// </summary>
        protected int CheckArray(ref UpdateElement errorElement)
        {
            if (_items == null)
                return INVALID_NUMBER_OF_NESTED_ELEMENTS;

            foreach (UpdateElement item in _items)
            {
                if (item != null)
                {
                    // errorElement is overwritten by each nested check, so on failure it names the
                    // deepest element that failed.
                    int ret = item.CheckIsValid(ref errorElement);

                    if (ret < 0)
                        return ret;
                }
            }
            return SUCCESS;
        }

        #endregion

        #region Static fields
        [XmlIgnore]
         public static bool EnableDebug
        {
            get
            {
                return _enableDebug;
            }
            set
            {
                _enableDebug = value;
            }
        }

        [XmlIgnore]
        public static bool EnableCompMode
        {
            get
            {
                return _enableCompMode;
            }
            set
            {
                _enableCompMode = value;
            }
        }
        #endregion

        #region Debugging methods

        /// <summary>Write debug output depending on flag EnableDebug 
        /// </summary>
        /// <param name="code">Error code</param>
        public void DebugMessageCw(int code)
        {
            // GetErrorMessage returns an empty string for an unknown code, so Split yields one
            // empty line rather than throwing.
            if (EnableDebug)
            {
                string errMessage;
                GetErrorMessage(code, out errMessage);
                string[] strTmp = errMessage.Split(' ');
				foreach (string tmp in strTmp)
				{
                     Logging.WriteLine(MessageType.Debug, tmp);
                }
            }
        }
        #endregion

        #region Private fields

        private static bool _enableDebug;

        private static bool _enableCompMode;
        #endregion
    }
}
