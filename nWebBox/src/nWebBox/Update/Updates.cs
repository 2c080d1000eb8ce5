using System;

using nWbLogging;
using nHardware;
using nWbHardware.Configuration;

using nWebExchange.DataLogging;


namespace nWebBox.Update
{
	internal class Updates
	{
        /// <summary>
        /// Prüft die Konfigurationsversion, wenn sie von der neuen WebBox-Version abweicht, passt es an
        /// und gibt true zurück, wenn eine Änderung gemacht wurde.
        /// </summary>
        /// <returns></returns>
        internal static bool Check()
        {
            // Compares the stored package version with the running firmware and migrates settings
            // once per version change, both for upgrades and downgrades.
            bool Changed = false;

            RENMENOVersion installedVersion = new RENMENOVersion(MainClass.Config.Get(nWebBox.Config.CfgKey.SysInfo_InstalledPacket));
            RENMENOVersion webBoxVersion    = new RENMENOVersion(nWebBox.Info.cWebBox.APP_Version);

            // Only check if versions are different
            if (installedVersion != webBoxVersion)            
            {
                // Any version difference counts as a change, even when no migration step applies.
                Changed = true;// return true

                cEventLog.User.Information(
                  (evt)UserFileInformations.FirmwareUpdate,
                  installedVersion.ToString(), 
                  webBoxVersion.ToString());

                #region Update to v1.50
                // Settings for SW version < v1.50.0.70
                if (installedVersion < new RENMENOVersion(1, 50, 0, SWRevision.Release))
                {
                    // Update e-mail configuration
                    //   If no e-mail address is set, use the operator e-mail address and
                    //   store as device alarm e-mail address. If the device alarm is 
                    //   allowed to send e-mails
                    if (MainClass.Config.Get(nWebBox.Config.CfgKey.DeviceMonitoring_EMailAddress).Trim() == "")
                    {
                        string OperatorMail = MainClass.Config.Get(nWebBox.Config.CfgKey.PortalSettings_OperatorEmail);

                        if (OperatorMail.Length > 0 &&
                            nWebBox.Webserver.Tools.IsEmail(OperatorMail))
                        {
                            MainClass.Config.Set(nWebBox.Config.CfgKey.DeviceMonitoring_EMailAddress, OperatorMail);
                            MainClass.Config.Set(nWebBox.Config.CfgKey.DeviceMonitoring_EMailUse, true);
                        }
                    }
                }
                #endregion

                #region Update to v1.51
                // Settings for SW version < v1.51.0.70
                if (installedVersion < new RENMENOVersion(1, 51, 0, SWRevision.Release))
                {
                    // Update export to CSV file settings (Export units as number/text)
                    //   always write units as number as before
                    MainClass.Config.Set(nWebBox.Config.CfgKey.ExportCsv_WriteStatChanNumeric, true);
                }
                #endregion

                // Log new installed version
                MainClass.Config.Set(nWebBox.Config.CfgKey.SysInfo_InstalledPacket, webBoxVersion.ToString());
                MainClass.Config.StoreConfig();
            }
            return Changed;
        }
	}
}
