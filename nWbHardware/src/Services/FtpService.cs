/*
 * Keeps FTP server settings in the registry. The service key Comm\<Name> holds the enable switch,
 * default directory, anonymous-access settings and the UserList. Each user's key
 * Comm\Security\UserAccounts\<user>\<Name> holds a home directory and a permission mask. The
 * constructor writes the service defaults; AddUser creates the account through the base class and
 * then writes both keys. RemoveUser edits only the UserList, while SetHomeDirectory and
 * SetPermissions change single values. Every method writes only when cHardware.IsWebBox is true.
 */
using System;
using System.Text;
using nHardware;
using Microsoft.Win32;

namespace nWbHardware.Services
{
    public class FtpService : Service, IExternalService
    {
        /// <summary>
        /// User and installer accounts share this home; service accounts get its parent and
        /// developers the root.
        /// </summary>
        private const string UserHome = @"\temp\FTP\public";
        private const string InstallerHome = @"\temp\FTP\public";
        private const string ServiceHome = @"\temp\FTP";
        private const string DeveloperHome = @"\";

        /// <summary>
        /// Bit flags combined with OR into the Permissions DWORD: READ | WRITE | VROOTS = 7 and
        /// READ | WRITE | HIDDENFILES = 11.
        /// </summary>
        public uint ALLOW_READ = 1;            // /* Allow reads on this server */
        public uint ALLOW_WRITE = 2;           // /* Allow writes */
        public uint ALLOW_VROOTS = 4;          // /* Allow creation of virtual roots*/
        public uint ALLOW_HIDDENFILES = 8;     // /* Allow hidden files and directories to be seen*/

        public FtpService()
            : base("FTPD", "FTP")
        {
            if (cHardware.IsWebBox)
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Comm\" + Name);
                if (key != null)
                {
                    key.SetValue("IsEnabled", 1, RegistryValueKind.DWord);
                    key.SetValue("DefaultDir", UserHome, RegistryValueKind.String);

                    // Each new instance switches anonymous logins and uploads off and requires
                    // authentication, overwriting any earlier values.
                    key.SetValue("AllowAnonymous", 0, RegistryValueKind.DWord);
                    key.SetValue("AllowAnonymousUpload", 0, RegistryValueKind.DWord);
                    key.SetValue("UseAuthentication", 1, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Set home directory of the user or the Ftp service itself
        /// </summary>
        public override void SetHomeDirectory(string user, string path)
        {
            if (cHardware.IsWebBox)
            {
                // A null user changes the service-wide DefaultDir instead of a user's Home.
                if (user != null)
                {
                    string userKey = string.Format(@"Comm\Security\UserAccounts\{0}\{1}", user, Name);
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(userKey);
                    if (key != null)
                    {
                        key.SetValue("Home", path, RegistryValueKind.String);
                        key.Close();
                    }
                }
                else
                {
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Comm\" + Name);
                    if (key != null)
                    {
                        key.SetValue("DefaultDir", path, RegistryValueKind.String);
                        key.Close();
                    }
                }
            }
            return;
        }

        public void AddUser(string user, string password, string level)
        {
            if (cHardware.IsWebBox)
            {
                // The account is created through the base class before the FTP keys are written.
                base.AddUser(user, password);

                // User configuration
                RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Comm\Security\UserAccounts\" + user + @"\" + Name);
                if (key != null)
                {
                    // Level names match case-sensitively. USER, INSTALLER, SERVICE and any unknown
                    // level get read, write and virtual roots (7). DEVELOPER gets read, write and
                    // hidden files (11), with the root as home.
                    switch (level)
                    {
                        case "USER":
                            key.SetValue("Home", UserHome, RegistryValueKind.String);
                            key.SetValue("Permissions", ALLOW_READ | ALLOW_WRITE | ALLOW_VROOTS, RegistryValueKind.DWord);
                            break;
                        case "DEVELOPER":
                            key.SetValue("Home", DeveloperHome, RegistryValueKind.String);
                            key.SetValue("Permissions", ALLOW_READ | ALLOW_WRITE | ALLOW_HIDDENFILES, RegistryValueKind.DWord);
                            break;
                        case "SERVICE":
                            key.SetValue("Home", ServiceHome, RegistryValueKind.String);
                            key.SetValue("Permissions", ALLOW_READ | ALLOW_WRITE | ALLOW_VROOTS, RegistryValueKind.DWord);
                            break;
                        case "INSTALLER":
                            key.SetValue("Home", UserHome, RegistryValueKind.String);
                            key.SetValue("Permissions", ALLOW_READ | ALLOW_WRITE | ALLOW_VROOTS, RegistryValueKind.DWord);
                            break;
                        default:
                            key.SetValue("Home", UserHome, RegistryValueKind.String);
                            key.SetValue("Permissions", ALLOW_READ | ALLOW_WRITE | ALLOW_VROOTS, RegistryValueKind.DWord);
                            break;
                    }
                    key.Close();
                }

                // Comm configuration
                key = Registry.LocalMachine.CreateSubKey(@"Comm\" + Name);
                if (key != null)
                {
                    key.SetValue("IsEnabled", 1, RegistryValueKind.DWord);

                    // If the user is already in the list, the method ends here and leaves the list
                    // unchanged. Otherwise the name is appended after a semicolon, or becomes the
                    // whole list when there is none.
                    string usrList = key.GetValue("UserList") as string;
                    if (usrList != null)
                    {
                        string[] usr = usrList.Split(UserListDelim);
                        foreach (string s in usr)
                        {
                            if (s == user)
                                return; // user already exists in UserList
                        }
                        usrList = usrList + ";" + user;
                        key.SetValue("UserList", usrList, RegistryValueKind.String);
                    }
                    else 
                        key.SetValue("UserList", user, RegistryValueKind.String);
                    key.Close();
                }

            }
        }

        /// <summary>
        /// Remove a user 
        /// </summary>
        public override void RemoveUser(string user)
        {
            if (cHardware.IsWebBox)
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Comm\" + Name);
                if (key != null)
                {
                    string usrList = key.GetValue("UserList") as string;
                    if(usrList != null)
                    {
                        string[] usr = usrList.Split(UserListDelim);
                        // With several entries, the list is rebuilt without any entry equal to the
                        // user: A,B,A minus A leaves B. A single entry is cleared only when it is
                        // that user.
                        if(usr.Length > 1)
                        // more than one user: remove this user from user list
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (string s in usr)
                            {
                                if (user == s) continue;
                                if (sb.Length != 0)
                                    sb.Append(UserListDelim);
                                sb.Append(s);
                            }
                            key.SetValue("UserList", sb.ToString(), RegistryValueKind.String);
                            return;
                        }
                        // remove the last user (set an empty user list)
                        if (usr[0] == user)
                            key.SetValue("UserList", string.Empty, RegistryValueKind.String);
                    }
                }
            }
        }

        public void SetPermissions(string user, uint permissions)
        {
            if (cHardware.IsWebBox)
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Comm\Security\UserAccounts\" + user + @"\" + Name);
                if (key != null)
                {
                    // The mask replaces the previous value entirely; ALLOW_READ | ALLOW_VROOTS
                    // writes 5.
                    key.SetValue("Permissions", permissions, RegistryValueKind.DWord);
                    key.Close();
                }
            }
        }
    }
}
