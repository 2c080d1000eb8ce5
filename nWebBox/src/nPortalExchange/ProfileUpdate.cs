/*
 * Checks the portal for a newer device profile package and installs it. DoUpdate wraps a
 * cPortalExchange in a ProfileUpdate. GetProfile asks the portal about two binaries, the running
 * application and the profile set, and returns the result entry whose Identifier is PROFILE.
 * GetProfileFromPortal downloads that entry to profile.upd on flash and then runs
 * InstallProfileFile. That method parses the package header, extracts an embedded zip, checks
 * Requirements.xml against the application and hardware versions, and hands the unpacked profiles
 * to ProfileManager.
 */
namespace nPortalExchange
{

using System;
using nWbHardware;
using nWbHardware.Configuration;
using nWbLogging;
using nWebBox;
using static nWebBox.Info;
using nWebBox.MelroBex.RegisterI2;
using nWebBox.DeviceProfiles;
using nFileManager;

/// <summary>
/// Summary description for ProfileUpdate.
/// </summary>
public class ProfileUpdate
{
    private const String LogModule = "ProfileUpdate";
    /// <summary>
    /// The same identifier is sent in the request, matched in the portal's answer and passed to
    /// DownloadFile.
    /// </summary>
    private const string Identifier = "PROFILE";
    /// <summary>
    /// This is the fixed download target in the flash root; InstallProfileFile reads it and its
    /// finally block deletes it.
    /// </summary>
    public  const string UpdFile    = "profile.upd";
    private cPortalExchange _portalExchange;
	
    public ProfileUpdate(cPortalExchange portalExchange)
    {
        _portalExchange = portalExchange;
    }
    
    /// <summary>
    /// A null portal does nothing, and nothing is downloaded unless the portal's answer contains a
    /// PROFILE entry.
    /// </summary>
    static public void DoUpdate(cPortalExchange portalExchange)
    {
        if (portalExchange != null)
        {
            ProfileUpdate pu = new ProfileUpdate(portalExchange);
            BinaryI2 prof = pu.GetProfile();
            if (prof != null)
                pu.GetProfileFromPortal(prof.BinaryVersion, prof.Length);
        }
    }
  
    public BinaryI2 GetProfile()
    {  
        // This one-slot array is passed by ref, so CheckForUpdates can replace it with the
        // portal's list.
        BinaryI2[] updateCheckResultI2 = new BinaryI2[1];
        BinaryI2[] updateRequestList = new BinaryI2[2];
      
        // The application's version string is split into numeric parts, and SWRev2BinRev maps its
        // revision to the enum used on the wire.
        RENMENOVersion renmenoVersionApplication = new RENMENOVersion(cWebBox.APP_Version);
        BINARYREVISION appRivision = _portalExchange.SWRev2BinRev(renmenoVersionApplication.Revision);
        BinaryVersion v = new BinaryVersion();
        v.MajorVersion = renmenoVersionApplication.Major;
        v.MinorVersion = renmenoVersionApplication.Minor;
        v.BuildNumber  = renmenoVersionApplication.Build;
        v.Revision     = appRivision;
                                                     
        updateRequestList[0] = new BinaryI2();
        updateRequestList[0].Version       = cWebBox.APP_Version;
        updateRequestList[0].Device        = _portalExchange.DeviceClass;
        updateRequestList[0].BinaryVersion = v;
        updateRequestList[0].Identifier    = "APPLICATION"; 
              
                                                     
        BinaryVersion v2     = new BinaryVersion();   
        v2.MajorVersion      = ProfileManager.MajorVersion;
        v2.MinorVersion      = ProfileManager.MinorVersion;
        // profiles have release as revision because only release VERSIONS get distributed to customers.
        v2.Revision          = BINARYREVISION.RELEASE;
        v2.BuildNumber       = 0; // regardless of what revision the webbox is on.
                     
        // The second entry describes the installed profile set. Its Version string still carries
        // the application version.
        updateRequestList[1] = new BinaryI2();
        updateRequestList[1].Version        = cWebBox.APP_Version;
        updateRequestList[1].Device         = _portalExchange.DeviceClass;
        updateRequestList[1].BinaryVersion  = v2;

        // profiles have to be resquested as "PROFILE" identifier.
        updateRequestList[1].Identifier     = Identifier;
        
        // Results are searched only when CheckForUpdates returns true. The match ignores case, and
        // the first PROFILE entry wins; otherwise the method returns null.
        if (_portalExchange.CheckForUpdates(cWebBox.SUSyId, updateRequestList, ref updateCheckResultI2) == true)
            for (int index = 0; index < updateCheckResultI2.Length; index ++)
            {
                if (string.Compare (Identifier, updateCheckResultI2[index].Identifier, true) == 0)
                    return updateCheckResultI2[index];
            }

        return null;
    }

    /// <summary>
    /// The download is always followed by the install attempt; the install does nothing if
    /// profile.upd is not on flash.
    /// </summary>
    public void GetProfileFromPortal(BinaryVersion version, int size)
    {
        _portalExchange.DownloadFile (Drive.Flash, string.Empty, UpdFile, cWebBox.SUSyId, Identifier, version, size);
        InstallProfileFile (UpdFile);
    }

	public static void InstallProfileFile(string updateFile)
	{
	    // Unpack profile files from UpdFile
    	if (cFileManager.cFile.Exists(Drive.Flash, string.Empty, UpdFile) == true)
    	{
    		byte[] rawFile;
    		cFileManager.cFile.Read (Drive.Flash, string.Empty, UpdFile, out rawFile);
    	
    	    // Fixed header offsets are used: the byte at 22-2 = 20 must be 16, byte 25 holds the
    	    // entry count, and each entry adds 8 bytes before a 2-byte name length. With 2
    	    // entries, that length field sits at 22+6+16 = 44.
    	    byte id                  = rawFile[22-2];
    	    int nrOfUpdFiles         = rawFile[25];
    	    int offsetFilenameLength = 22+6+8*nrOfUpdFiles;
    	    
    		string zipFile = null;
    		
    		if (16 != id)
    		{
    			cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.Administrator, LogModule, "WebBox", LogModule, evt.INVALID_UPDGETFILE, "Invalid updatefile version {0}", id);
    			return;
    		}
    		
    		try
    		{
        		// BitConverter reads the length in the platform's byte order. The name bytes
        		// follow the length, and the zip data follows the name. For a length field at 44
        		// with a name of 10 bytes, the name spans 46 to 55 and offsetData is 44+2+10 = 56.
        		ushort offsetFilename                = BitConverter.ToUInt16(rawFile, offsetFilenameLength);
        	 	int    offsetData                    = offsetFilenameLength + 2 + offsetFilename;
        	 	string zipName                       = System.Text.Encoding.ASCII.GetString(rawFile, offsetFilenameLength+2, offsetFilename)+ ".zip";
        	 	// Rejecting path separators and the drive colon keeps the written zip in the flash
        	 	// root.
        	 	if (zipName.IndexOfAny(new char[] { '\\', '/', ':' }) >= 0)
        	 	{
        	 		cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.Administrator, LogModule, "WebBox", LogModule, evt.INVALID_UPDGETFILE, "Invalid updatefile name {0}", zipName);
        	 		return;
        	 	}
        	 	// zipFile is set only after the name check, so the finally block deletes only a
        	 	// file this method wrote.
        	 	zipFile                              = zipName;
        	 

        		// Everything from offsetData to the end of the buffer is the zip payload.
        		cFileManager.cFile.Write (Drive.Flash, string.Empty, zipFile, rawFile, offsetData, rawFile.Length-offsetData);
        		cFileManager.UnzipFiles(Drive.Flash, string.Empty, zipFile, Drive.Flash, "profile_updates_zips");
        	
        	    // Profiles are installed only when the dependency check returns 0. On any other
        	    // result nothing changes, but the cleanup still runs.
        	    if (UpdateDependency.Check(Drive.Flash, "profile_updates_zips", "Requirements.xml", cWebBox.APP_Version, cWebBox.HW_Version) == 0)
        	    {
            	    string[] files = cFileManager.cDirectory.GetFiles (Drive.Flash, "profile_updates_zips", "*.zip");
                    foreach (string file in files)
                    {
            		    // Each inner zip is unpacked into the RAM profiles directory, which
            		    // UpdateProfiles then reads.
            		    cFileManager.UnzipFiles(Drive.Flash, "profile_updates_zips", file, Drive.RAM, "profiles");
                    }
    
                    ProfileManager.UpdateProfiles(Drive.RAM, @"\profiles", Drive.Flash, @"\wwwroot\profiles");
            		// Only the first four characters of ProfileManager's version string are
            		// stored.
            		cWebBox.Profile_Version = ProfileManager.GetVersion().Substring(0,4);

                    // A pending update version is cleared once the installed version equals it.
                    if (cWebBox.Profile_Version == cWebBox.Profile_VersionUpdate)
            		   cWebBox.Profile_VersionUpdate = string.Empty;
            		
                	cEventLog.Add(cEventLog.EvType.Info, cEventLog.AccessLevel.Administrator, LogModule, "WebBox", LogModule, evt.MSG_NODE, "profile update to version {0}", cWebBox.Profile_Version);       	    
                }
    		}
           	finally
           	{
                // This cleanup runs on success, on a failed dependency check and on exceptions,
                // which still propagate because there is no catch.
                cFileManager.cFile.Delete(Drive.RAM, "profiles", "Requirements.xml");
    	    	if (zipFile != null)
    	       	    cFileManager.cFile.Delete(Drive.Flash, string.Empty, zipFile);
    	       	cFileManager.cFile.Delete(Drive.Flash, string.Empty, UpdFile);
    	       	cFileManager.cDirectory.Delete(Drive.Flash, "profile_updates_zips");
    	    }
	    } 
	}

}
}
