#region Imports
using System;
using System.Xml;
using System.Xml.Serialization;
using RENMENO.Diagnostics;
using System.Collections.Generic;
using RENMENO.Data.Odb.Types.Generated;

#endregion

// ReSharper disable once CheckNamespace

namespace RENMENO.Update.Packager
{
    /// <summary> This class is a text element of the xml structure. </summary>
    /// <remarks></remarks>
    public class Text : UpdateElement
    {
        #region members

        // variables
        private string _lang;
        private const int LanguageLength = 2;
        private string _label;

        #endregion


        /// <summary> <para> This property contains the "languages code". </para>
        /// <para> The format is according ISO 639-1:2002. </para>
        /// </summary>
        /// <value>String of length 2</value>
        /// <remarks></remarks>
        [XmlAttribute("lang")]
        public string Lang
        {
            get { return _lang; }
            set { _lang = value; }
        }


        /// <summary> This property is the currently active language for the text that will be 
        /// presented to the end user. 
        /// </summary> 
        /// <value>String</value>
        /// <remarks></remarks>
        [XmlAttribute("label")]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <summary>
        /// When creating the this element, this method will be called to check if it is valid.
        /// </summary>
        public override int CheckIsValid(ref UpdateElement errorElement)
        {
            // Set first so every early return reports this element.
            errorElement = this;

            // Both attributes are required.
            if ((Lang == null) || (Label == null))
            {
                return INVALID_NUMBER_OF_ARGUMENTS;
            }

            // Check language length
            if (Lang.Length > LanguageLength)
            {
                return VALUE_EXCEEDS_VALID_BOUNDARIES;
            }
            DebugMessageCw(SUCCESS);
            return SUCCESS;
        }

        /// <summary>
        /// Get text Error Message.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public override void GetErrorMessage(int errorCode, out string errorMessage)
        {
            string str;

            if (GetErrorText(errorCode, out str))
            {
                try
                {
                    errorMessage = string.Format("<Label>:{0} lang:{1} label:{2}", str, Lang, Label);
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
        /// Create package modules.
        /// </summary>
        /// <param name="updatePackageList"></param>
        /// <param name="transactionElement">the parent transaction element.</param>
        /// <returns> Error code:
        /// <para>* '-9' Error creating modules</para>
        /// </returns>
        public override int CreateModules(ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement)
        {
            try
            {
                // A missing parent is reported as a module error rather than as an argument error.
                if (transactionElement == null)
                {
                    return CREATE_MODULES;
                }

                // The cast throws if the parent is not a Transaction; the catch turns that into
                // CREATE_MODULES.
                Transaction tmpTransaction = (Transaction)transactionElement;

                TextModule textElement = new TextModule(tmpTransaction.SusyIdNbr, Lang, Label);
                updatePackageList.Add(textElement);

                return SUCCESS;
            }
            catch (Exception)
            {
                return CREATE_MODULES;
            }
        } // CreateModules
    }
}
