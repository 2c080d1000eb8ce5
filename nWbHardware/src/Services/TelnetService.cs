using System;
using Microsoft.Win32;


namespace nWbHardware.Services
{
	/// <summary>
	/// Telnet service that keeps its registry settings and UserList in step with the NTLM users.
	/// </summary>
	public class TelnetService 
		: Service, nHardware.IExternalService
	{
		public TelnetService()
			: base("TELNETD", "TEL")
		{
		}

		public override void Start()
		{
			if (nHardware.cHardware.IsWebBox)
			{
				// first setup the registry
				RegistryKey redirKey 
					= Registry.LocalMachine.CreateSubKey("Comm\\Redir");
				if (redirKey != null)
				{
					// The registry values are written before base.Start, so that the service reads
					// them when it activates.
					redirKey.SetValue("AllowedAuthMethods", 2, RegistryValueKind.DWord);
				}

				RegistryKey key 
					= Registry.LocalMachine.CreateSubKey("Comm\\" + Name);
				if (key != null)
				{
					key.SetValue("IsEnabled", 1, RegistryValueKind.DWord);
					key.SetValue("UseAuthentication", 1, RegistryValueKind.DWord);
					key.SetValue("AllowAnonymous", 0, RegistryValueKind.DWord);
				}
				
				// then start the service
				base.Start();
			}
		}

		public override void AddUser(string user, string password)
		{
			if (nHardware.cHardware.IsWebBox)
			{
				// first, add user to password system
				base.AddUser(user, password);

				RegistryKey key 
					= Registry.LocalMachine.CreateSubKey("Comm\\" + Name);
				if (key != null)
				{
					// enable
					key.SetValue("IsEnabled", 1, RegistryValueKind.DWord);
					
					// now add the user to the accepted user list
					string userList = key.GetValue("UserList") as string;
					// A UserList is matched exactly and case-sensitively; a duplicate name is
					// skipped, and the NTLM password is still updated.
					if (userList != null)
					{
						// must be multiple users
						string [] users = userList.Split(UserListDelim);
						
						// we need to iterate over each user to see if it exists
						foreach(string u in users)
						{
							if (user == u) { return; } // already in list
						}

						userList = userList + ";" + user;
						key.SetValue("UserList", userList, RegistryValueKind.String);
					}
					else
					{
						key.SetValue("UserList", user, RegistryValueKind.String);
					}
				}
			}
		}
		
		/// <summary>
		/// Removes the name only from UserList; the NTLM account is left in place.
		/// </summary>
		override public void RemoveUser(string user)
		{
			if (nHardware.cHardware.IsWebBox)
			{
				RegistryKey key 
					= Registry.LocalMachine.CreateSubKey("Comm\\" + Name);
				if (key != null)
				{
					// now remove the user from the accepted user list
					string userList = key.GetValue("UserList") as string;
					if (userList != null)
					{
						string[] users = userList.Split(UserListDelim);
						// A single-entry list is cleared only when it names this user.
						if (users.Length > 1 || users[0] != user)
						{
							System.Text.StringBuilder userListStr
								= new System.Text.StringBuilder();
							
							foreach(string u in users)
							{
								if (user == u) { continue; }
								
								if (userListStr.Length != 0) { userListStr.Append(UserListDelim); }
								userListStr.Append(u);
							}
							key.SetValue("UserList", userListStr.ToString(), RegistryValueKind.String);
						}
						else
						{
							key.SetValue("UserList", string.Empty, RegistryValueKind.String);
						}
					}
				}
			}
		}
	}
}
