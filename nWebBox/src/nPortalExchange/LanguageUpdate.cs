/*
 * Checks the portal, through a cPortalExchange, for language packages newer than the installed
 * ones, then downloads one package to FFS1 and unpacks it into the web folder on FFS0. The static
 * DoUpdate methods wrap the exchange object in an instance, then call the matching Get…FromPortal
 * method, which downloads the package and then calls InstallLanguageFile. Every version query
 * sends an "APPLICATION" entry in slot 0, followed by the language entries. Installation reads a
 * binary package header, pulls out an embedded zip, and unpacks it only if the bundled
 * requirements check passes. The temporary files are removed afterwards.
 */
using System;
using System.Text;

using nWebBox.MelroBex.RegisterI2;
using nWebBox.Webserver.Culture;
using nWbLogging;
using nFileManager;
using nWebBox;

namespace nPortalExchange
{
	public class LanguageUpdate
	{
		/// <summary>
		/// Module tag passed with every debug message written by InstallLanguageFile.
		/// </summary>
		private const string LogModule = "LanguageUpdate";
		/// <summary>
		/// Names the combined all-languages package, both in the version query of
		/// GetSiteVersionInfo and in the download of GetLanguagesFromPortal.
		/// </summary>
		private const String Identifier = "LANGUAGES";

		/// <summary>
		/// Set only by the constructor, and used by every instance method for version checks,
		/// revision conversion and downloads.
		/// </summary>
		private cPortalExchange portalExchange;

		public LanguageUpdate(cPortalExchange portalExchange)
		{
			this.portalExchange = portalExchange;
		}

        /// <summary>
        /// Update the website language files
        /// </summary>
        /// <param name="portalExchange"></param>
        /// <param name="isoLettercode">Iso lettercode for the language</param>
        public static void DoUpdate(cPortalExchange portalExchange, string isoLettercode)
        {
            // Without an exchange object nothing is queried or downloaded, and the method returns
            // silently.
            if (null == portalExchange)
                return;
            LanguageUpdate langUpdate = new LanguageUpdate(portalExchange);
            BinaryI2[] availableLanguages = langUpdate.GetLanguageList();
            // A null result means the portal check failed, and an empty one means no updates, so
            // both skip the download.
            if ((null != availableLanguages) && (0 != availableLanguages.Length))
            {
                foreach (BinaryI2 availableLanguage in availableLanguages)
                {
                    // The first portal entry whose identifier ends with the given code wins, and
                    // the break ensures at most one download per call.
                    if (availableLanguage.Identifier.EndsWith(isoLettercode))
                    {
                        // The version and length come from the portal entry, so the download asks
                        // for exactly the binary the portal offered.
                        langUpdate.GetLanguageFromPortal(isoLettercode, availableLanguage.BinaryVersion, availableLanguage.Length);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Download the language package to the webbox
        /// </summary>
        /// <param name="portalExchange">Update object</param>
        /// <param name="availableLanguage">Entire language package</param>
        public static void DoUpdate(cPortalExchange portalExchange, BinaryI2 availableLanguage)
        {
            if (null == portalExchange)
                return;
            LanguageUpdate langUpdate = new LanguageUpdate(portalExchange);
            // A null package means nothing is downloaded, although the instance is still created.
            if (null != availableLanguage)
            {
                langUpdate.GetLanguagesFromPortal(availableLanguage.BinaryVersion, availableLanguage.Length);
            }
        }

		/// <summary>
		/// Get a list of all available languages
		/// </summary>
		/// <returns>List of all available languages</returns>
		public BinaryI2[] GetLanguageList()
		{
            cLanguage.LanguageInfo[] webBoxLanguages = (cLanguage.LanguageInfo[])cLanguage.AvailableLanguages.ToArray(typeof(cLanguage.LanguageInfo));
			BinaryI2[] retval = new BinaryI2[1];
			// Slot 0 holds the application entry and slots 1..n hold one entry per installed
			// language, so an instance with two languages sends three entries.
			BinaryI2[] reqInfo = new BinaryI2[webBoxLanguages.Length + 1];

			nWbHardware.Configuration.RENMENOVersion appVersion = new nWbHardware.Configuration.RENMENOVersion(nWebBox.Info.cWebBox.APP_Version);
			// The software revision is mapped to the portal's BINARYREVISION form before it goes
			// into the application entry.
			BINARYREVISION appVersionRevision = this.portalExchange.SWRev2BinRev(appVersion.Revision);

			BinaryVersion appBinVersion = new BinaryVersion();
			appBinVersion.MajorVersion = appVersion.Major;
			appBinVersion.MinorVersion = appVersion.Minor;
			appBinVersion.BuildNumber = appVersion.Build;
			appBinVersion.Revision = appVersionRevision;

			reqInfo[0] = new BinaryI2();
			reqInfo[0].Version = nWebBox.Info.cWebBox.APP_Version;
			reqInfo[0].Device = this.portalExchange.DeviceClass;
			reqInfo[0].BinaryVersion = appBinVersion;
			reqInfo[0].Identifier = "APPLICATION";

            for (int ii=0;ii<webBoxLanguages.Length;ii++)
			{
				// A catalog version "3.7" gives MajorVersion 3 and MinorVersion 7, and "4" gives
				// 4.0. Build is always 0 and Revision always RELEASE. A non-numeric part makes
				// int.Parse throw to the caller.
				string[] versionInfo = webBoxLanguages[ii].CatalogVersion.Split('.');
				BinaryVersion langBinVersion = new BinaryVersion();
				langBinVersion.MajorVersion = 0;
				langBinVersion.MinorVersion = 0;
				langBinVersion.BuildNumber = 0;
				langBinVersion.Revision = BINARYREVISION.RELEASE;
				if (null != versionInfo)
				{
					if (1 <= versionInfo.Length)
						langBinVersion.MajorVersion = int.Parse(versionInfo[0]);
					if (2 <= versionInfo.Length)
						langBinVersion.MinorVersion = int.Parse(versionInfo[1]);

					reqInfo[ii+1] = new BinaryI2();
					reqInfo[ii+1].Version = nWebBox.Info.cWebBox.APP_Version;
					reqInfo[ii+1].Device = this.portalExchange.DeviceClass;
					reqInfo[ii+1].BinaryVersion = langBinVersion;
					// The code "de" becomes "LANGUAGE-DE", the same form GetLanguageFromPortal
					// uses as the download identifier.
					reqInfo[ii+1].Identifier = "LANGUAGE-" + webBoxLanguages[ii].IsoLetterCode.ToUpper();
				}
			}

			// The portal fills retval through the ref parameter. On a failed check the method
			// returns null instead of the initial one-slot array.
			if (this.portalExchange.CheckForUpdates(nWebBox.Info.cWebBox.SUSyId, reqInfo, ref retval))
			{
				return retval;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Get web language version if update is available
		/// </summary>
		/// <returns>Information about available language from MelroBex</returns>
		public BinaryI2 GetSiteVersionInfo()
		{
            cLanguage.LanguageInfo[] webBoxLanguages = (cLanguage.LanguageInfo[])cLanguage.AvailableLanguages.ToArray(typeof(cLanguage.LanguageInfo));
			BinaryI2[] retval = new BinaryI2[1];
			// Only two entries are sent: the application in slot 0 and the combined language
			// catalog, identified by Identifier, in slot 1.
			BinaryI2[] reqInfo = new BinaryI2[2] {new BinaryI2(), new BinaryI2()};

			nWbHardware.Configuration.RENMENOVersion appVersion = new nWbHardware.Configuration.RENMENOVersion(nWebBox.Info.cWebBox.APP_Version);
			BINARYREVISION appVersionRevision = this.portalExchange.SWRev2BinRev(appVersion.Revision);

			BinaryVersion appBinVersion = new BinaryVersion();
			appBinVersion.MajorVersion = appVersion.Major;
			appBinVersion.MinorVersion = appVersion.Minor;
			appBinVersion.BuildNumber = appVersion.Build;
			appBinVersion.Revision = appVersionRevision;

			reqInfo[0] = new BinaryI2();
			reqInfo[0].Version = nWebBox.Info.cWebBox.APP_Version;
			reqInfo[0].Device = this.portalExchange.DeviceClass;
			reqInfo[0].BinaryVersion = appBinVersion;
			reqInfo[0].Identifier = "APPLICATION";

			// The version comes from cLanguage.Version rather than from the per-language catalogs,
			// so it describes the whole language set.
			string[] versionInfo = cLanguage.Version.Split('.');
			BinaryVersion langBinVersion = new BinaryVersion();
			langBinVersion.MajorVersion = 0;
			langBinVersion.MinorVersion = 0;
			langBinVersion.BuildNumber = 0;
			langBinVersion.Revision = BINARYREVISION.RELEASE;
			if (null != versionInfo)
			{
				if (1 <= versionInfo.Length)
					langBinVersion.MajorVersion = int.Parse(versionInfo[0]);
				// A non-numeric minor part is swallowed and leaves MinorVersion at 0, but a bad
				// major part still throws from int.Parse above.
				try
				{
					if (2 <= versionInfo.Length)
						langBinVersion.MinorVersion = int.Parse(versionInfo[1]);
				}
				catch{}

				reqInfo[1] = new BinaryI2();
				reqInfo[1].Version = nWebBox.Info.cWebBox.APP_Version;
				reqInfo[1].Device = this.portalExchange.DeviceClass;
				reqInfo[1].BinaryVersion = langBinVersion;
				reqInfo[1].Identifier = Identifier;
			}

			if (this.portalExchange.CheckForUpdates(nWebBox.Info.cWebBox.SUSyId, reqInfo, ref retval))
			{
				foreach (BinaryI2 binaryI2 in retval)
				{
					// Returns the first entry named "LANGUAGES", ignoring case. It returns null
					// when the check fails or no entry matches.
					if (0 == String.Compare(Identifier, binaryI2.Identifier, true))
						return binaryI2;
				}
			}
			return null;
		}

        public void GetLanguageFromPortal(string isoLettercode, BinaryVersion version, int size)
        {
            string downloadIdentifier = "LANGUAGE-" + isoLettercode.ToUpper();

            string updateFile = "www_" + isoLettercode + ".upd";

            // The download result is not checked. InstallLanguageFile then acts only if the
            // expected package file exists on FFS1.
            this.portalExchange.DownloadFile(Drive.FFS1, "", updateFile, nWebBox.Info.cWebBox.SUSyId, downloadIdentifier, version, size);
            this.InstallLanguageFile(isoLettercode.ToUpper(), updateFile);
        }

		/// <summary>
		/// Download web language from MelroBex
		/// </summary>
        public void GetLanguagesFromPortal(BinaryVersion version, int size)
		{
            string updateFile = "www_all.upd";

            this.portalExchange.DownloadFile(Drive.FFS1, "", updateFile, nWebBox.Info.cWebBox.SUSyId, Identifier, version, size);
            // Passing "ALL" makes InstallLanguageFile look for the package under the "www_ALL.upd"
            // name.
            this.InstallLanguageFile("ALL", updateFile);                
        }

		/// <summary>
		/// Saves the language files in the fast flash
		/// </summary>
		/// <param name="isoLettercode">Isocode of saved language file</param>
		/// <param name="updateFile">Saved language file</param>
        private void InstallLanguageFile(string isoLettercode, string updateFile)
        {
            // The package name is rebuilt from the code. If no such file exists on FFS1, the
            // method does nothing.
            string localFileName = "www_" + isoLettercode + ".upd";

            if (cFileManager.cFile.Exists(Drive.FFS1, "", localFileName))
            {
                byte[] packageFile;
                cFileManager.cFile.Read(Drive.FFS1, "", localFileName, out packageFile);

                // Header layout as read here: byte 20 is the format version, which must be 16, and
                // byte 25 is the file count. The 28 fixed bytes plus 8 per file come before the
                // dynamic part, so 2 files give startOfDynamic 44. This return runs before the
                // try, so the finally cleanup is skipped and the package stays on FFS1.
                byte majorVersion = packageFile[20];
                int fileCount = packageFile[25];
                int startOfDynamic = 28 + (8 * fileCount);
                string zipFileName = null;
                if (16 != majorVersion)
                {
                    nWbLogging.cEventLog.DebugMsg(LogModule, "InstallLanguageFile: Invalid updatefile version {0}", majorVersion);
                    return;
                }

                try
                {
                    // The dynamic part is a 16-bit name length in host byte order, then the ASCII
                    // name, then the zip data up to the end. With startOfDynamic 44 and length 5,
                    // the name fills bytes 46–50 and the data starts at 51.
                    int fileNameLength = (int)BitConverter.ToUInt16(packageFile, startOfDynamic);
                    int startOfFile = startOfDynamic + 2 + fileNameLength;

                    string packageName = Encoding.ASCII.GetString(packageFile, startOfDynamic + 2, fileNameLength);
                    // Names with path separators or a drive colon are rejected, so the zip is only
                    // ever written in the FFS1 root. This return is inside the try, so the cleanup
                    // still runs.
                    if (packageName.IndexOfAny(new char[] { '\\', '/', ':' }) >= 0)
                    {
                        nWbLogging.cEventLog.DebugMsg(LogModule, "InstallLanguageFile: Invalid file name in updatefile {0}", packageName);
                        return;
                    }
                    zipFileName = packageName + ".zip";
                    cFileManager.cFile.Write(Drive.FFS1, "", zipFileName, packageFile, startOfFile, packageFile.Length - startOfFile);
                    // The outer zip is unpacked into a staging folder that holds Requirements.xml
                    // and the inner zips.
                    cFileManager.UnzipFiles(Drive.FFS1, "", zipFileName, Drive.FFS1, "language_updates_zips");

                    // A result of 0 means the requirements fit the running application and
                    // hardware versions. Only then is each inner zip unpacked into the web folder
                    // on FFS0, and otherwise nothing is installed.
                    if (0 == nWebBox.UpdateDependency.Check(Drive.FFS1, "language_updates_zips", "Requirements.xml", nWebBox.Info.cWebBox.APP_Version, nWebBox.Info.cWebBox.HW_Version))
                    {
                        String[] zipFiles = cFileManager.cDirectory.GetFiles(Drive.FFS1, "language_updates_zips", "*.zip");
                        foreach (string zipFile in zipFiles)
                        {
                            nWbLogging.cEventLog.DebugMsg(LogModule, "InstallLanguageFile: {0}", zipFile);
                            cFileManager.UnzipFiles(Drive.FFS1, "language_updates_zips", zipFile, Drive.FFS0, "web");
                        }
                    }
                }
                finally
                {
                    // Delete requirements file
                    cFileManager.cFile.Delete(Drive.FFS0, "web", "Requirements.xml");
                    // Delete zip file containing the website
                    if (null != zipFileName)
                        cFileManager.cFile.Delete(Drive.FFS1, "", zipFileName);
                    // Delete the update package file
                    cFileManager.cFile.Delete(Drive.FFS1, "", localFileName);
                    // The finally block runs on success, on rejection and on exceptions, which
                    // still propagate after it. Removing the staging directory keeps its content
                    // from mixing with the next update.
                    cFileManager.cDirectory.Delete(Drive.FFS1, "language_updates_zips");
                }
            }
        }
	}
}
