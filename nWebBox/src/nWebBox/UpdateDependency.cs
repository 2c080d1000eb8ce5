/*
 * Decides whether an update package fits this box by reading a dependency XML file and comparing
 * its required software version and hardware revision bounds with the installed values. Check
 * returns 1 at the first unmet requirement, after logging an event, and 0 otherwise, including
 * when the file does not exist.
 */
using System;
using System.IO;
using System.Xml;
using nFileManager;
using nWbLogging;
using nWbHardware.Configuration;

namespace nWebBox
{
    public class UpdateDependency
    {
        private const string LogDevice = "WebBox";
        private const string LogModule = "UpdateDependency";
        private const string LogCategory = "Update";

        private UpdateDependency() { }

        public static int Check(Drive drive, string path, string file, string installedVersion, string hwRevision)
        {
            if (cFileManager.cFile.Exists(drive, path, file))
            {
                byte[] data;
                cFileManager.cFile.Read(drive, path, file, out data);

                XmlTextReader reader = new XmlTextReader(new MemoryStream(data));
                HwVersion rev;

                // A hardware revision of "PC", in any letter case, is compared as revision A1.
                if (null != hwRevision && 0 == String.Compare(hwRevision, "PC", true)) rev = new HwVersion("A1");
                else rev = new HwVersion(hwRevision);

                string name = String.Empty;
                string value = String.Empty;

                // Remembers the name of the latest node at depth 1 and tests the value of each
                // depth-2 node beneath it, such as that element's text; nodes with other names are
                // ignored.
                while (reader.Read())
                {
                    switch (reader.Depth)
                    {
                        case 1:
                            name = reader.Name;
                            break;
                        case 2:
                            value = reader.Value;

                            if (name == "RequiredSW")
                            {
                                RENMENOVersion required = new RENMENOVersion(value);
                                RENMENOVersion installed = new RENMENOVersion(installedVersion);

                                // Required software newer than the installed version fails the
                                // check.
                                if (required > installed)
                                {
                                    cEventLog.Service.Information(LogDevice, LogCategory, LogModule, evt.UpdateRequiredSWInstalled);
                                    return 1;
                                }
                            }
                            else if (name == "RequiredHWMin")
                            {
                                HwVersion required = new HwVersion(value);

                                // RequiredHWMin fails when it is above the box revision and
                                // RequiredHWMax when it is below it, so an equal revision passes
                                // both.
                                if (required > rev)
                                {
                                    cEventLog.Service.Information(LogDevice, LogCategory, LogModule, evt.UpdateRequiredSWInstalled);
                                    return 1;
                                }
                            }
                            else if (name == "RequiredHWMax")
                            {
                                HwVersion required = new HwVersion(value);

                                if (required < rev)
                                {
                                    cEventLog.Service.Information(LogDevice, LogCategory, LogModule, evt.UpdateRequiredSWInstalled);
                                    return 1;
                                }
                            }
                            break;
                    }
                }
            }

            return 0;
        }
    }
}
