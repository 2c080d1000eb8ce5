using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using RENMENO.Diagnostics;
using RENMENO.Data.Odb.Types.Generated;


namespace RENMENO.Update.Packager
{
    /// <summary>
    /// Update Pakcage Control class to load,save and validate
    /// xml and binary update packages.
    /// </summary>
    public class UpdatePackagerControl
    {
        /// <summary>
        /// Create a new UpdatePackagerControl object! 
        /// </summary>
        public UpdatePackagerControl()
        {
            EnableDebug = false;
        }

        private UpdatePackage _updatePackage;
        private UpdateElement _errorElement;
        private bool _enableDebug;
        private bool _enableCompMode;

        public UpdatePackage UpdatePackageRoot { get { return _updatePackage; } set { _updatePackage = value; } }
        public UpdateElement ErrorElement { get { return _errorElement; } }
        /// <summary>
        /// Also sets the static flag shared by every UpdateElement, so it affects all instances.
        /// </summary>
        public bool EnableDebug { get { return _enableDebug; } set { UpdateElement.EnableDebug = _enableDebug = value; } }
        public bool EnableCompMode { get { return _enableCompMode; } set { UpdateElement.EnableCompMode = _enableCompMode = value; } }

        /// <summary>
        /// Check if update package object is valid 
        /// checks all possible update elements in the object
        /// </summary>
        /// <returns></returns>
        private int CheckIsValid()
        {
            int returnVal = 0;

            // Each item is checked one by one only when the package-level check fails.
            returnVal = _updatePackage.CheckIsValid(ref _errorElement);
            if (returnVal < 0)
            {
                // An item error is reported in place of the package error; when all items pass,
                // the package error stands.
                foreach (Object elem in _updatePackage.Items)
                {
                    UpdateElement updatePackageElem = (UpdateElement)elem;
                    UpdateElement itemErrorElement = null;
                    int itemReturnVal = updatePackageElem.CheckIsValid(ref itemErrorElement);
                    if (itemReturnVal < 0)
                    {
                        returnVal = itemReturnVal;
                        _errorElement = itemErrorElement;
                        break;
                    }
                }
            }
            if (EnableDebug && (_errorElement != null) && (returnVal < 0))
            {
                string tempMsg;
                _errorElement.GetErrorMessage(returnVal, out tempMsg);
                Logging.WriteLine(MessageType.Error, tempMsg);
            }
            return returnVal;
        }

        /// <summary>
        /// Load xml update package from file
        /// </summary>
        /// <param name="xmlPath">path to xml update package</param>
        /// <returns>Returns 0 on success, isValid error on error (&lt; 0)</returns>
        public int LoadXml(string xmlPath)
        {
            TextReader reader = null;
            try
            {
                // A missing file returns 0 without loading anything, so the package root keeps its
                // previous value.
                if (File.Exists(xmlPath))
                {
                    reader = new StreamReader(xmlPath);
                    XmlSerializer se = new XmlSerializer(typeof(UpdatePackage));
                    _updatePackage = (UpdatePackage)se.Deserialize(reader);
                    return CheckIsValid();
                }
            }
            catch (Exception e)
            {
                if (EnableDebug)
                {
                    if (e.InnerException == null)
                    {
                        Logging.WriteLine(MessageType.Error, "UpdatePackagerControl: " + e.Message);
                    }
                    else
                    {
                        string errMsg = string.Format("Exception: {0} - {1}", e.Message, e.InnerException.Message);
                        Logging.WriteLine(MessageType.Error, errMsg);
                    }
                }
                // The error is logged only when debugging, and is always rethrown to the caller.
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return 0;
        }

        /// <summary>
        /// Transforms the xml update package to
        /// a binary file of the specified path (compatible to UpdatePackageProcessesor)
        /// </summary>
        /// <param name="up2Path">path to destination binary package (up2)</param>
        /// <returns></returns>
        public int SaveUp2(string up2Path) 
        {
            try
            {
                UpdateElement errorElement = null;
                UpdatePackageHeader updatePackageHeader = new UpdatePackageHeader(_updatePackage.VendorInt, 
                    _updatePackage.Major, _updatePackage.Minor, _updatePackage.Build, _updatePackage.Revision);

                // create the update package modules
                int returnVal = _updatePackage.CreateModules(ref updatePackageHeader._moduleList, errorElement);
                if (returnVal < 0) return returnVal;
                // get the up2 bin and save it into an array
                byte[] upPackageBuf = updatePackageHeader.GetModules();                
                // Creating the file first lets FileMode.Truncate open it, because Truncate
                // requires an existing file.
                if (!File.Exists(up2Path))
                {
                    using (FileStream stream = File.Create(up2Path)) { }
                }
                using (FileStream stream = File.Open(up2Path, FileMode.Truncate, FileAccess.Write))
                {
                    stream.Write(upPackageBuf, 0, upPackageBuf.Length);
                }

            }
            catch (Exception e)
            {
                if (EnableDebug)
                {
                    if (e.InnerException == null)
                    {
                        Logging.WriteLine(MessageType.Error, "UpdatePackagerControl: " + e.Message);
                    }
                    else
                    {
                        string errMsg = string.Format("UpdatePackagerControl: {0} - {1}", e.Message, e.InnerException.Message);
                        Logging.WriteLine(MessageType.Error, errMsg);
                    }
                }
                throw;
            }
            return 0;
        }

        /// <summary>
        /// Validates the given binary update package.
        /// </summary>
        /// <param name="up2Path">path to binary package to validate</param>
        /// <returns></returns>
        public bool Validate(string up2Path)
        {
            List<string> dummyList = null;
            return Validate(up2Path, ref dummyList);
        }

        /// <summary>
        /// Validates the given binary update package.
        /// </summary>
        /// <param name="up2Path">path to binary package to validate</param>
        /// <param name="FwTextInfoList">firmware text information list</param>
        /// <returns>true if the package is valid, otherwise false</returns>
        public bool Validate(string up2Path, ref List<string> FwTextInfoList)
        {
            try
            {
                // pos is the read cursor; readPos remembers where the current header or module
                // started, for offsets and skipping.
                int pos = 0, readPos = 0;
                if (!File.Exists(up2Path))
                {
                    return false;
                }
                byte[] buffer;
                using (FileStream stream = File.OpenRead(up2Path))
                {
                    buffer = new byte[stream.Length];
                    // A short read counts as invalid rather than allowing a partly parsed buffer.
                    if (stream.Read(buffer, 0, buffer.Length) != stream.Length)
                    {
                        return false;
                    }
                }
                // create and de-serialize the update package header
                UpdatePackageHeaderFmt header = new UpdatePackageHeaderFmt();
                // conversion validation is in the update package module class!
                header.Deserialize(buffer, ref pos);
                // validate the HeaderId!
                if (0x3A414D53u != header.HeaderId.Value)
                {
                    return false;
                }
                string record = string.Format("Header: Offset 0x{0:X}", readPos);
                Logging.WriteLine(MessageType.Notification, record);
                string[] text = header.ToString().Split(' ');
                foreach (string temp in text)
                {
                    record = string.Format("{0}", temp.Trim());
                    Logging.WriteLine(MessageType.Notification, record);

                }
                // create and de-serialize the module headers and contents
                UpdatePackageModuleFmt moduleHeader = new UpdatePackageModuleFmt();
                // Parsing stops once fewer bytes remain than a module header needs, so trailing
                // bytes are ignored.
                while (pos < (buffer.GetLength(0) - moduleHeader.Size()))
                {
                    readPos = pos;
                    moduleHeader.Deserialize(buffer, ref pos);
                    record = string.Format("Module: Offset 0x{0:X} Type {1}", readPos, ((ModuleType)moduleHeader.Type.Value).ToString());
                    Logging.WriteLine(MessageType.Notification, record);
                    string[] modText = moduleHeader.ToString().Split(' ');
                    foreach (string temp in modText)
                    {
                        // Skips the empty or one-character fragments left by the split.
                        if (temp.Length > 1)
                        {
                            record = string.Format("{0}", temp.Trim());
                            Logging.WriteLine(MessageType.Notification, record);
                        }
                    }
                    // The module length is counted from the end of its header, and skipping below
                    // uses this point.
                    readPos = pos;
                    // each module contains odb-records
                    string odbRecord = UpdatePackageModule.ModuleToString(ref buffer, ref pos, (ModuleType)moduleHeader.Type.Value, moduleHeader.Len.Value);
                    string[] odbRecText = odbRecord.Split(' ');
                    foreach (string temp in odbRecText)
                    {
                        record = string.Format("{0}", temp.Trim());
                        Logging.WriteLine(MessageType.Notification, record);
                    }
                    if ((FwTextInfoList != null) && (moduleHeader.Type.Value == (uint)ModuleType.TextMt))
                    {
                        // pos has already been advanced by ModuleToString, so the text read starts
                        // at that position and not at the start of the module.
                        string fwTextRecord = TextModule.TextToString(ref buffer, ref pos, moduleHeader.Len.Value);
                        if (fwTextRecord.Length > 0)
                        {
                            FwTextInfoList.Add(fwTextRecord);
                        }
                    }
                    // inc pos to next module header
                    pos = readPos + (int)moduleHeader.Len.Value;
                }
            }
            catch (Exception e)
            {
                if (EnableDebug)
                {
                    if (e.InnerException == null)
                    {
                        Logging.WriteLine(MessageType.Error, "UpdatePackagerControl: " + e.Message);
                    }
                    else
                    {
                        string errMsg = string.Format("UpdatePackagerControl: {0} - {1}", e.Message, e.InnerException.Message);
                        Logging.WriteLine(MessageType.Error, errMsg);
                    }
                }
                // Any exception, including reads past the buffer end, makes the package count as
                // invalid.
                return false;
            }
            return true;
        }
    }
}
