/*
 * Wraps a Windows CE service for starting, stopping and managing its users through imports from
 * coredll.dll and ntlmssp.dll. A subclass passes a service name and prefix, which are upper-cased.
 * Start deregisters any instance found under the prefix with index 0, then activates the service
 * by name and keeps the handle for Stop. AddUser and RemoveUser set or delete a user in the NTLM
 * store and throw when the call does not return 1. Every operation does nothing unless
 * cHardware.IsWebBox is true.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace nWbHardware.Services
{
	public class Service
	{
		/// <summary>
		/// Separator between user names in a stored user list.
		/// </summary>
		public static readonly char []	UserListDelim = new char[] {';'};
		
		#region API_IMPORTS

		private const string ServiceApiDll		= "coredll.dll";
			
		[DllImport(ServiceApiDll, CharSet=CharSet.Auto, SetLastError=true)]
			protected static extern uint ActivateService(string lpszDevKey, uint dwClientInfo);
		
		[DllImport(ServiceApiDll, CharSet=CharSet.Auto, SetLastError=true)]
			protected static extern uint GetServiceHandle(string szPrefix, string szDllName, uint pdwDllBuf);

		[DllImport(ServiceApiDll, CharSet=CharSet.Auto, SetLastError=true)]
			protected static extern uint RegisterService(string lpszType, uint dwIndex, string lpszLib, uint dwInfo);

		[DllImport(ServiceApiDll, CharSet=CharSet.Auto, SetLastError=true)]
			protected static extern uint DeregisterService(uint hDevice);

		[DllImport(ServiceApiDll, CharSet=CharSet.Auto, SetLastError=true)]
			private static extern int EnumServices(byte []pBuffer, out uint pdwServiceEntries, ref uint pdwBufferLen);

		[DllImport("ntlmssp.dll", CharSet=CharSet.Auto, SetLastError = true)]
			protected static extern uint NTLMSetUserInfo(string pszUser, string pszPassword);
		
		[DllImport("ntlmssp.dll", CharSet=CharSet.Auto, SetLastError = true)]
			protected static extern uint NTLMDeleteUser(string pszUser);
		#endregion
		#region INVALID_SERVICE_HANDLE
		/// <summary>
		/// Value of handle before any activation, and the value compared against GetServiceHandle's
		/// result.
		/// </summary>
		public const uint INVALID_HANDLE_VALUE = 0xffffffff;
		#endregion
		#region ServiceEnumInfo
		/// <summary>
		/// Managed copy of one service entry as EnumServices decodes it.
		/// </summary>
		public struct ServiceEnumInfo
		{
			public string szPrefix;
			public string szDllName;
			public uint hServiceHandle;
			public uint dwServiceState;
		}
		#endregion
		#region SERVICE STATES
		public enum State
		{
			OFF = 0,
			ON = 1,
			STARTING_UP = 2,
			SHUTTING_DOWN = 3,
			SERVICE_STATE_UNLOADING = 4,
			UNINITIALIZED = 5,
			UNKNOWN = int.MinValue
		}
		#endregion
		
		private string name;
		private string prefix;
		private uint handle;

		protected Service(string name, string prefix)
		{
			// Upper-cased so that Name and the prefix passed to GetServiceHandle always have one
			// case.
			this.name = name.ToUpper();
			this.prefix = prefix.ToUpper();
			handle  = INVALID_HANDLE_VALUE;
		}
		
		public string Name
		{
			get { return name; }
		}
		public string Prefix
		{
			get { return prefix; }
		}
		
		/// <summary>
		/// Calls the API twice: first with no buffer to learn the needed size, then with a buffer
		/// of that size. Each entry is read as six UTF-16 prefix characters, a 32-bit pointer to
		/// the DLL name, the handle and the state, 24 bytes per entry. Returns null when the
		/// reported size is 0.
		/// </summary>
		protected static ServiceEnumInfo [] EnumServices()
		{
			uint	numberOfEntries;    
			uint	numberOfBytes = 0;

			// get buffer size
			EnumServices(null, out numberOfEntries, ref numberOfBytes);
			if (numberOfBytes > 0)
			{
				byte[] buffer = new byte[numberOfBytes];
				EnumServices(buffer , out numberOfEntries, ref numberOfBytes);    
                
				ServiceEnumInfo[] services = new ServiceEnumInfo[numberOfEntries];

				BinaryReader	reader = new BinaryReader(new MemoryStream(buffer), System.Text.Encoding.Unicode);

				for (int i=0; i < numberOfEntries; i++)
				{
					services[i] = new ServiceEnumInfo();

					services[i].szPrefix = new string(reader.ReadChars(6));

					IntPtr	pStr = (IntPtr) reader.ReadUInt32();
					services[i].szDllName = Marshal.PtrToStringUni(pStr);
					services[i].hServiceHandle = reader.ReadUInt32();
					services[i].dwServiceState = reader.ReadUInt32();
				}
				return services;
			}
			return null;
		}

		/// <summary>
		/// Looks up the instance with index 0 under the prefix (prefix TEL gives TEL0:) and
		/// deregisters it before activation, so the service starts from a new registration.
		/// </summary>
		virtual public void Start()
		{
			if (nHardware.cHardware.IsWebBox)
			{
				EnumServices();
				handle = GetServiceHandle(prefix + "0:", null, 0);
				if (Service.INVALID_HANDLE_VALUE != handle)
				{
					DeregisterService(handle);
				}
			
				// The handle from ActivateService is kept for Stop.
				handle = ActivateService(Name, 0);
			}
		}
		
		/// <summary>
		/// Deregisters the stored handle and throws ApplicationException if the call returns 0;
		/// with no stored handle it does nothing.
		/// </summary>
		virtual public void Stop()
		{
			if (nHardware.cHardware.IsWebBox)
			{
				if (Service.INVALID_HANDLE_VALUE != handle)
				{
					if (0 == DeregisterService(handle))
					{
						throw new System.ApplicationException("DeregisterService Error");
					}
				}
			}
		}
		/// <summary>
		/// Adds or updates the user's password in the NTLM store; any result other than 1 throws.
		/// </summary>
		virtual public void AddUser(string user, string password)
		{
			if (nHardware.cHardware.IsWebBox)
			{
				if (1 != NTLMSetUserInfo(user, password))
				{
					throw new System.ApplicationException("NTLMSetUserInfo FAILED!");
				}
			}
		}
		virtual public void RemoveUser(string user)
		{
			if (nHardware.cHardware.IsWebBox)
			{
				if (1 != NTLMDeleteUser(user))
				{
					throw new System.ApplicationException("NTLMDeleteUser FAILED!");
				}
			}
		}

		/// <summary>
		/// Does nothing here; as a virtual method, a subclass can supply it.
		/// </summary>
		virtual public void SetHomeDirectory(string user, string path)
		{
		}
	}
}
