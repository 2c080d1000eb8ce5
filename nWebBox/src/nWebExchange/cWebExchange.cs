/*
 * Exposes the device's settings and actions to the web interface as one static class, so pages can
 * read and write values by property. Most properties forward to MainClass.Config under a CfgKey,
 * with a getter and setter for each key. Some setters also act on the running system: they unpack
 * a language package, set FTP user permissions, recompute daylight saving, or reconfigure the
 * modem PIN. InitWebExchange must run first, because it wires the event handlers that fill the
 * debug buffer, which DebugMessages then empties. Action methods forward to
 * MainClass.PortalExchange and turn its result codes and exceptions into a bool, while reset and
 * shutdown are delayed by one-shot timers.
 */
using System;
using nWebBox;
using static nWebBox.Info;
using nWebBox.Config;

namespace nWebExchange
{
	/// <summary>
	/// This class is the only one which is visible to the SunnyControl.
	/// 
	/// The SunnyControl-GUI can call all functions which are marked as "public static" and
	/// can access all public member variables directly.
	///  Example: cWebExchange.FunctionName(); 
	///           cWebExchange.VariableName;
	/// </summary>

	public class cWebExchange
	{
		public const int MAX_USER=1;

		public static void InitWebExchange()
		{
			// Each call adds another subscription to both events, so calling this twice would
			// deliver every debug event twice and duplicate every entry in the debug buffer.
			MainClass.ComManager.EvComMessage += new nWebBox.Communication.cComManager.ComMessage(PlantControl.PvComMessage);
			// OnDebMsg is the only writer of _debMsgList, so DebugMessages stays empty until this
			// subscription exists.
			nWbLogging.cEventLog.EvNewDebugMsg += new nWbLogging.cEventLog.EventItem( OnDebMsg );
		}

		public static void StoreConfig()
		{
			// Setters in this class only change the in-memory configuration, and this call is what
			// stores it.
			MainClass.Config.StoreConfig();
		}


		public static void Exception(string source, string msgFormat, params object[] msgArgs)
		{
			// Every source name gets the "WebServer:" prefix, so these entries can be told apart
			// from the entries of other callers in the event log.
			nWbLogging.cEventLog.Exception("WebServer:"+source, msgFormat, msgArgs);
		}

		public static void DebugMsg(string source, string msgFormat, params object[] msgArgs)
		{
			nWbLogging.cEventLog.DebugMsg("WebServer:"+source, msgFormat, msgArgs);
		}

		#region "Device informations"

		public static string RenmenoComEquipment
		{
			get 
			{
				// The same pattern repeats for each COM device: if it is present, its type is run
				// through Translation.TValue; otherwise the placeholder "---" is returned.
				if ( cHwCom.SMACOM_Available ) 
				{
					return Translation.TValue(cHwCom.SMACOM_Type);
				}
				else
				{
					return "---";
				}
			}
		}

		public static string AuxComEquipment
		{
			get 
			{
				if ( cHwCom.AUXCOM_Available ) 
				{
					return Translation.TValue(cHwCom.AUXCOM_Type);
				}
				else
				{
					return "---";
				}
			}
		}

		// Get the information about a optional third COM device
		public static string ModemEquipment
		{
			get 
			{ 
				if ( cHwCom.MODEM_Available ) 
				{
					return Translation.TValue(cHwCom.MODEM_Type);
				}
				else
				{
					return "---";
				}
			}
		}

		public static bool ModemInstalled
		{
			get
			{
				return cHwCom.MODEM_Available;
			}
		}

		public static string ModemState
		{
			get
			{
				// Returns the ToString text of the RAS manager's current modem state as it is; no
				// translation is applied.
				string modemStateStr = nWbRas.RasManager.CurrentModemState.ToString();
				return modemStateStr;
			}
		}

		public static string UsbEquipment
		{
			get 
			{
				// The USB type is compared only with string.Empty and is returned untranslated,
				// unlike the other device types. A null type is not equal to string.Empty, so null
				// would be returned as it is.
				if ( cHwCom.USBCOM_Type==string.Empty ) 
				{
					return "---";
				}
				else
				{
					return cHwCom.USBCOM_Type;
				}
			}
		}
		#endregion

		#region "Developer"

		/// <summary>
		/// Holds formatted debug lines from OnDebMsg until DebugMessages drains them. The list
		/// object itself is the lock that the event thread and the reading thread share.
		/// </summary>
		private static readonly System.Collections.ArrayList _debMsgList = new System.Collections.ArrayList();
		/// <summary>
		/// Each read returns the buffered lines and empties the buffer in one step under the lock,
		/// so each line is delivered to exactly one reader.
		/// </summary>
		public static string[] DebugMessages
		{
			get 
			{
				lock(_debMsgList)
				{
					// ToArray with typeof(string) needs every element to be a string; OnDebMsg
					// adds only strings.
					string[] MsgArray =  (string[])_debMsgList.ToArray(typeof(string));
					_debMsgList.Clear();
					return MsgArray;
				}
			}
		}

		public static void OnDebMsg(nWbLogging.cEventLog.Event oneEvent)
		{
			lock(_debMsgList)
			{
				// The prefix is the ISO sortable timestamp ("s" format) followed by the event
				// type, device and category, separated by tabs.
				string firstPart = string.Format("{0} -\t{1}\t{2}\t{3}", oneEvent.TimeStamp.ToString("s"), oneEvent.EventType, oneEvent.Device, oneEvent.Category);
				// MessageArgs holds all arguments in one string separated by '|'. For example,
				// "12|COM1" becomes two arguments for the {0} and {1} placeholders in Message.
				string[] argsArr = oneEvent.MessageArgs.Split("|".ToCharArray());
				// The string[] is passed to the params object[] parameter of string.Format. If
				// Message refers to more placeholders than the split produced, string.Format
				// throws a FormatException.
				string toLog = string.Format(oneEvent.Message, argsArr);
				// The check runs before the add, so the buffer reaches at most 101 lines. On the
				// next event it is cleared, and it then holds the overrun marker and the new line.
				// This keeps memory bounded when nobody polls DebugMessages.
				if ( _debMsgList.Count>100 )
				{
					_debMsgList.Clear();
					_debMsgList.Add("************** Debug-Message-Overrun **************");
				}
				_debMsgList.Add(firstPart + " " + toLog);
			}
		}

		public static bool UseTestPortalServer
		{
			get 
			{ 
				// A special RENMENO version will always use the test-server!! (no matter if this config-flag is set or not)
				nWbHardware.Configuration.RENMENOVersion version = new nWbHardware.Configuration.RENMENOVersion( cWebBox.APP_Version );
				// A build whose APP_Version parses to revision T always reports true, whatever the
				// stored flag says. The setter still stores the flag in that case.
				if ( version.Revision == nWbHardware.Configuration.SWRevision.T ) 
				{
					return true;
				}
				return (MainClass.Config.GetBool(CfgKey.Developer_UseTestsystem));
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.Developer_UseTestsystem, value);
			}
		}

		public static bool EnableFtdiAdapter
		{
			get 
			{ 
				// always enabled
				return true;
			}
			set 
			{ 
			}
		}

		public static string MeanValueInterval
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.DataStorage_MeanInterval);
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.DataStorage_MeanInterval, value);
			}
		}
		public static bool Bin2LogEnabled
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.Bin2Log_Usage);
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.Bin2Log_Usage, value);
				// Besides storing the flag, the running master is told at once to start or stop
				// fetching binary data automatically, so the change takes effect without a
				// restart.
				MainClass.ComManager.MngMaster.SetAutoGetBinData(value);
			}
		}

		#endregion

		#region "Developer Datastorage"

		public static bool SendAllTestChan
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.DataStorage_SendAllTestChan);
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.DataStorage_SendAllTestChan, value);

			}
		}

		public static bool SendRENMENOMeanChan
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.DataStorage_SendRENMENOMeanChan);
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.DataStorage_SendRENMENOMeanChan, value);
			}
		}

		
		public static bool SendDeveloperLog
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.DataStorage_SendDeveloperLog);
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.DataStorage_SendDeveloperLog, value);
			}
		}

		public static bool Recording_XmlUsage
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.ExportXml_Usage);
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.ExportXml_Usage, value);
			}
		}

		public static bool Recording_CsvUsage
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.ExportCsv_Usage);
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.ExportCsv_Usage, value);
			}
		}

		public static bool Recording_ExternalRecorder
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.Export_Data1Recorder);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Export_Data1Recorder, value);
			}
		}

		public static string[] ExportCsvFilenameFormatOptions
		{
			get 
			{ 
				return nWebBox.Export.ExportCSV.FileNameFormats;
			}
		}

		public static string[] ExportCsvColumnSeparatorOptions
		{
			get 
			{ 
				// unfortunately we have to call translation here
				string[] stringArray = nWebBox.Export.ExportCSV.ColumnSeparators;
				// The returned array has the same length and order as ExportCSV.ColumnSeparators,
				// so the position the user picks matches the untranslated entry that
				// ExportCsvColumnSeparatorIndex stores.
				string[] translatedStringArray = new string[stringArray.Length];
				for ( int i=0 ; i<stringArray.Length ; i++ )
				{
					translatedStringArray[i] = Translation.TValue(stringArray[i]);
				}
				return translatedStringArray;
			}
		}

		public static string[] ExportCsvNumberFormatOptions
		{
			get 
			{ 
				return nWebBox.Export.ExportCSV.NumericFormats;
			}
		}

		public static string[] ExportCsvTimestampFormatOptions
		{
			get 
			{ 
				return nWebBox.Export.ExportCSV.TimeStampFormats;
			}
		}

		public static bool ExportCsvWriteHeader
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.ExportCsv_WriteColumnHeader);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.ExportCsv_WriteColumnHeader, value);
			}
		}

		public static bool ExportCsvStatChanNumeric
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.ExportCsv_WriteStatChanNumeric);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.ExportCsv_WriteStatChanNumeric, value);
			}
		}


		// -----
		// helpers for translation from "INDEX" to "STRING" and from "STRING" to "INDEX"
		private static int GetStringArrayIndex(string[] stringArray, string member)
		{
			// Returns the position of the first entry that matches exactly (the comparison is
			// case-sensitive). If nothing matches, including when member is null, the result is 0,
			// so a stored value that is unknown shows up as the first option.
			for ( int i=0 ; i<stringArray.Length ; i++ )
			{
				if ( stringArray[i].Equals(member) )
				{
					return i;
				}
			}
			return 0;
		}

		private static string GetStringByIndex(string[] stringArray, int index)
		{
			// Only indexes from 1 to Length-1 are looked up; 0, negative numbers and numbers past
			// the end all give entry 0. For example, index 2 of a three-entry array returns its
			// last entry, and index 5 returns the first. Both sides of the non-short-circuit & are
			// evaluated, which has no side effects here.
			if ( index<stringArray.Length  & index>0 )
			{
				return stringArray[index];
			}
			return stringArray[0];
		}
		// ------

		public enum ExportCsvEndOfLineTags
		{
			/// <summary>
			/// The numbers must follow the order of ExportCSV.EndOfLineTags, because
			/// ExportCsvEndOfLineTagIndex converts between array positions and these values by
			/// casting.
			/// </summary>
			Windows=0,
			Unix,
			Mac
		}

		public static ExportCsvEndOfLineTags ExportCsvEndOfLineTagIndex
		{
			get 
			{ 
				// Reads the stored tag string, finds its position in EndOfLineTags and casts that
				// position to the enum. For example, a stored value that equals EndOfLineTags[1]
				// yields Unix.
				return (ExportCsvEndOfLineTags)(GetStringArrayIndex(
				nWebBox.Export.ExportCSV.EndOfLineTags, MainClass.Config.Get(CfgKey.ExportCsv_EndOfLineTag)));
			}
			set 
			{
				// Stores the tag string, not the number, so the configuration keeps the actual
				// end-of-line tag text.
				MainClass.Config.Set(CfgKey.ExportCsv_EndOfLineTag,
					GetStringByIndex(nWebBox.Export.ExportCSV.EndOfLineTags, (int)value)
					);
			}
		}
		
		/// <summary>
		/// This and the index properties that follow share one scheme: the configuration stores the
		/// option string, and the GUI works with positions in the option arrays. An unknown stored
		/// string reads back as 0, and an out-of-range index is written as entry 0.
		/// </summary>
		public static int ExportCsvFilenameFormatIndex
		{
			get 
			{ 
				return GetStringArrayIndex(
				nWebBox.Export.ExportCSV.FileNameFormats, MainClass.Config.Get(CfgKey.ExportCsv_FileNameFormat));
			}
			set 
			{
				MainClass.Config.Set(CfgKey.ExportCsv_FileNameFormat,
					GetStringByIndex(nWebBox.Export.ExportCSV.FileNameFormats, value)
					);
			}
		}
		
		public static int ExportCsvColumnSeparatorIndex
		{
			get 
			{ 
				return GetStringArrayIndex(
					nWebBox.Export.ExportCSV.ColumnSeparators, MainClass.Config.Get(CfgKey.ExportCsv_ColumnSeparator));
			}
			set 
			{
				MainClass.Config.Set(CfgKey.ExportCsv_ColumnSeparator,
					GetStringByIndex(nWebBox.Export.ExportCSV.ColumnSeparators, value)
					);
			}
		}
		
		public static int ExportCsvNumberFormatIndex
		{
			get 
			{ 
				return GetStringArrayIndex(
					nWebBox.Export.ExportCSV.NumericFormats, MainClass.Config.Get(CfgKey.ExportCsv_NumberFormat));
			}
			set 
			{
				MainClass.Config.Set(CfgKey.ExportCsv_NumberFormat, 
					GetStringByIndex(nWebBox.Export.ExportCSV.NumericFormats, value)
					);
			}
		}
		
		public static int ExportCsvTimestampFormatIndex
		{
			get 
			{ 
				return GetStringArrayIndex(
					nWebBox.Export.ExportCSV.TimeStampFormats, MainClass.Config.Get(CfgKey.ExportCsv_TimestampFormat));
			}
			set 
			{
				MainClass.Config.Set(CfgKey.ExportCsv_TimestampFormat,
					GetStringByIndex(nWebBox.Export.ExportCSV.TimeStampFormats, value)
					);
			}
		}

		#endregion

		#region "Native"

		public static string Language
		{
			get 
			{ 
				// The value is always lowercased, both here and in the setter, so comparisons and
				// package file names do not depend on case.
				return MainClass.Config.Get(CfgKey.NativeSettings_Language).ToLower();
			}
			set
			{
				// Nothing happens when the language is already set.
				if ( Language != value.ToLower() )
				{
					// The old value is saved before writing so that the language can be put back
					// if no package for the new language exists. Passing null would throw a
					// NullReferenceException from ToLower before anything is changed.
					string oldLang = Language;
					MainClass.Config.Set(CfgKey.NativeSettings_Language, value.ToLower());
					// The name is read back from the configuration, so the file name and the
					// letter code use the value that was actually stored. For example, "EN" is
					// stored as "en" and the file looked up is "WWW_en.zip".
					string newLang = MainClass.Config.Get(CfgKey.NativeSettings_Language);
					string newLangFilename = String.Format( "WWW_{0}.zip", newLang );
					// The package is searched for in the \web folder of the flash disk. If it is
					// missing, the stored language is reset to the old value and the web pages
					// stay as they were.
					if ( nFileManager.cFileManager.cFile.Exists(nFileManager.Drive.FlashDisk, @"\web", newLangFilename) )
					{
						// The package is unpacked into \wwwroot on the root drive before the
						// translation table is reloaded, so the pages and the runtime messages
						// switch together.
						nFileManager.cFileManager.UnzipFiles(nFileManager.Drive.FlashDisk, @"\web", newLangFilename, nFileManager.Drive.Root, "\\wwwroot");
						// The letter code has to be set before ReadFile, because ReadFile loads
						// the translations for the code that is set at that moment.
						MainClass.International.IsoLetterCode = newLang;
						MainClass.International.ReadFile();
					}
					else
					{
						// new language is not available, switch back!
						MainClass.Config.Set(CfgKey.NativeSettings_Language, oldLang);
					}
				}
			}
		}

		public static bool ObserveDaylightSaving
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.NativeSettings_DaylightSaving);
			}
			set 
			{ 
				bool onSet = value;
				// Writes only when the value changes, which avoids recomputing the time offset on
				// every form submit.
				if ( MainClass.Config.GetBool(CfgKey.NativeSettings_DaylightSaving)!=onSet)
				{
					// The offset is recomputed right after the flag is stored, so the clock uses
					// the new setting at once instead of at the next periodic check.
					MainClass.Config.Set(CfgKey.NativeSettings_DaylightSaving, onSet);
					// set new offset immediately
					nWebBox.Configuration.TimeZone.cTimeZones.CheckDaylightSaving(DateTime.Now);
				}
			}
		}

		/// <summary>
		/// The display name and the key are stored as a pair, but GetTimezone returns only the key.
		/// </summary>
		public static void SetTimezone(string name, string key)
		{
			MainClass.Config.Set(CfgKey.NativeSettings_TimezoneName, name);
			MainClass.Config.Set(CfgKey.NativeSettings_TimezoneKey, key);
		}

		public static string GetTimezone()
		{
			return MainClass.Config.Get(CfgKey.NativeSettings_TimezoneKey);
		}
		#endregion

		#region "Network"

		public static bool NW_DhcpUsage 
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.NetworkSettings_DhcpUsage); 
			}
			set 
			{ 
				MainClass.Config.Set(CfgKey.NetworkSettings_DhcpUsage, value);
			}
		}
			
		public static string NW_IpAddr 
		{
			get 
			{ 		
				return MainClass.Config.Get(CfgKey.NetworkSettings_IpAddr);
			}
			set 
			{ 
				// The address setters go through Config.SetIP rather than Config.Set; the string
				// is passed to it as it is.
				MainClass.Config.SetIP(CfgKey.NetworkSettings_IpAddr, value);
			}
		}
			
		public static string NW_SubnetMask 
		{ 
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_SubnetMask);
			}
			set 
			{
				MainClass.Config.SetIP(CfgKey.NetworkSettings_SubnetMask, value);
			}
		}

		public static string NW_Gateway
		{ 
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_Gateway);
			}
			set 
			{
				MainClass.Config.SetIP(CfgKey.NetworkSettings_Gateway, value);
			}
		}

		public static string NW_DnsIpAddr 
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_DnsIpAddr);
			}
			set 
			{
				MainClass.Config.SetIP(CfgKey.NetworkSettings_DnsIpAddr, value);
			}
		}
		
		public static string NW_NatPort
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_NatPort);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NetworkSettings_NatPort, value);
			}
		}

		/// <summary>
		/// The four NW_Dhcp* properties are read-only; they only report the values kept under the
		/// DHCP keys, and the GUI cannot change them.
		/// </summary>
		public static string NW_DhcpIpAddr 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.NetworkSettings_DhcpIpAddr);
			}
		}

		public static string NW_DhcpSubnetMask
		{ 
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_DhcpSubnetMask);
			}
		}
		
		public static string NW_DhcpGateway 
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_DhcpGateway);
			}
		}
		
		public static string NW_DhcpDnsIpAddr 
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_DhcpDnsIpAddr);
			}
		}

		public static string NW_WebserverPort
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_WebserverPort);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NetworkSettings_WebserverPort, value);
			}
		}

		public static string NW_WebservicePort
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_WebservicePort);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NetworkSettings_WebservicePort, value);
			}
		}
			
		public static bool NW_ModbusUsage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.NetworkSettings_ModbusUsage);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NetworkSettings_ModbusUsage, value);
			}
		}

		public static string NW_ModbusPort
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_ModbusPort);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NetworkSettings_ModbusPort, value);
			}
		}

		public static bool NW_SunnyDNS_Usage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.NetworkSettings_SunnyDnsUsage);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NetworkSettings_SunnyDnsUsage, value);
			}
		}

		public static string NW_SunnyDNS_Password
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NetworkSettings_SunnyDnsPassword);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NetworkSettings_SunnyDnsPassword, value);
			}
		}
				
		#endregion

		#region "Portal"

		public static string SP_Interface1
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_Interface1);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_Interface1, value);
			}
		}

		public static string SP_PlantID
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_PlantID); 
			}
			set 
			{
				// The plant ID is trimmed before it is stored, so spaces copied around it do not
				// end up in the configuration. PlantIdentifier writes the same key in the same
				// way.
				MainClass.Config.Set(CfgKey.PortalSettings_PlantID, value.Trim());
			}
		}

		public static string SP_Plantname
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.NativeSettings_Plantname); 
			}
			set 
			{
				// Shares the NativeSettings_Plantname key with NS_Plantname, and both setters pass
				// 30 as the third argument, so either property stores the name the same way.
				MainClass.Config.Set(CfgKey.NativeSettings_Plantname, value, 30 );
			}
		}

		public static string SP_OperatorEmail
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_OperatorEmail);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_OperatorEmail, value);
			}
		}
		
		
		// register proxy server
		public static bool SP_ProxyServerUsage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.PortalSettings_ProxyServerUse);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_ProxyServerUse, value);
			}
		}

		public static string SP_ProxyServerUrl
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_ProxyServerUrl);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_ProxyServerUrl, value);
			}
		}

		public static string SP_ProxyServerPort
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_ProxyServerPort);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_ProxyServerPort, value);
			}
		}

		public static bool SP_ProxyServerAuthenticationUsage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.PortalSettings_ProxyServerAuthenticationUse);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_ProxyServerAuthenticationUse, value);
			}
		}

		public static string SP_ProxyServerAuthenticationUser
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_ProxyServerAuthenticationUser);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_ProxyServerAuthenticationUser, value);
			}
		}

		public static string SP_ProxyServerAuthenticationPassword
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_ProxyServerAuthenticationPassword);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_ProxyServerAuthenticationPassword, value);
			}
		}

		public static bool UL_FTPPushServerCreateTestFile
		{
			// Backed by the static field __ftpTestFile rather than by the configuration, so the
			// value is never stored and is false again each time the process starts.
			get {return __ftpTestFile;}
			set {__ftpTestFile = value;}
		}

		public static bool UL_FTPPushUsage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.UploadSettings_FTPPushUse);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushUse, value);
			}
		}

		public static string UL_FTPPushServerUrl
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.UploadSettings_FTPPushServerUrl);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushServerUrl, value);
			}
		}

		public static string UL_FTPPushServerPort
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.UploadSettings_FTPPushServerPort);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushServerPort, value);
			}
		}

		public static bool UL_FTPPushServerAuthenticationUsage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.UploadSettings_FTPPushServerAuthenticationUse);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushServerAuthenticationUse, value);
			}
		}

		public static string UL_FTPPushServerAuthenticationUser
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.UploadSettings_FTPPushServerAuthenticationUser);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushServerAuthenticationUser, value);
			}
		}

		public static string UL_FTPPushServerAuthenticationPassword
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.UploadSettings_FTPPushServerAuthenticationPassword);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushServerAuthenticationPassword, value);
			}
		}

		public static string UL_FTPPushServerPath
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.UploadSettings_FTPPushServerPath);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushServerPath, value);
			}
		}
		
		public static DateTime UL_FTPPushLasttime
		{
			get 
			{
				return MainClass.Config.GetDateTime(CfgKey.UploadSettings_FTPPushLastTime);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.UploadSettings_FTPPushLastTime, value);
			}
		}
		
		public static bool DM_Usage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.DeviceMonitoring_Use);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.DeviceMonitoring_Use, value);
			}
		}
		
		public static bool DM_Escalation
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.DeviceMonitoring_EscalationUse);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.DeviceMonitoring_EscalationUse, value);
			}
		}
		
		public static bool DM_EMailUsage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.DeviceMonitoring_EMailUse);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.DeviceMonitoring_EMailUse, value);
			}
		}
		
		public static string DM_EMailAddress
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.DeviceMonitoring_EMailAddress);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.DeviceMonitoring_EMailAddress, value);
			}
		}
		
		public static bool DM_SMSUsage
		{
			get 
			{
				return MainClass.Config.GetBool(CfgKey.DeviceMonitoring_SMSUse);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.DeviceMonitoring_SMSUse, value);
			}
		}
		
		public static string DM_SMSNumber
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.DeviceMonitoring_SMSNumber);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.DeviceMonitoring_SMSNumber, value);
			}
		}

			
		public static string SP_UploadCycle 
		{
			get 
			{
				return MainClass.Config.Get(CfgKey.PortalSettings_UploadCycle);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_UploadCycle, value);
			}
		}
		// this one is the INTERNAL name!!
		public static string NS_Operator
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.NativeSettings_Operator); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.NativeSettings_Operator, value);
			}
		}

		// this one is the INTERNAL name!!
		public static string NS_Plantname
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.NativeSettings_Plantname); 
			}
			set 
			{
				// Same key and the same third argument as the SP_Plantname setter; the two
				// properties always show one value.
				MainClass.Config.Set(CfgKey.NativeSettings_Plantname, value, 30);
			}
		}

		// this one is the UNIQUE name!!
		public static string PlantIdentifier
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.PortalSettings_PlantID); 
			}
			set 
			{
				// Same key and trimming as SP_PlantID, so the two properties always agree.
				MainClass.Config.Set(CfgKey.PortalSettings_PlantID, value.Trim());
			}
		}

		/// <summary>
		/// Pairs the label shown in the GUI with the string stored in the configuration; ToString
		/// joins the two with a space.
		/// </summary>
		public struct structInterface
		{
			public string Name;
			public string ConfigValue;
			public structInterface(string name, string configValue)
			{
				this.Name       = name;
				this.ConfigValue = configValue;
			}
			public override string ToString()
			{
				return this.Name + " " + this.ConfigValue;
			}
		}

		/// <summary>
		/// Ethernet is always in the list, and the modem entry is added only when ModemInstalled is
		/// true, so the selection never offers an interface that is missing.
		/// </summary>
		public static structInterface[] Interfaces
		{
			get 
			{ 
				if ( ModemInstalled ) 
				{
					return new structInterface[] 
						{
							new structInterface("Ethernet","ETH"),
							new structInterface("Modem","MOD")
						};
				}
				else 
				{
					return new structInterface[] 
						{
							new structInterface("Ethernet","ETH")
						};
				}
			}
		}

		public static bool PortalUsage
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.PortalSettings_PortalUse); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_PortalUse, value);
			}
		}
	
		public static bool AutoUpdate
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.PortalSettings_AutoUpdate); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_AutoUpdate, value);
			}
		}

		public static string PortalIspPhoneNumber 
		{
			get 
			{ 
				// Spaces are removed both when reading and when writing, so a number typed as "0
				// 12 34" is stored and shown as "01234", and older stored values with spaces also
				// come out without them.
				return MainClass.Config.Get(CfgKey.Modem_IspPhone).Replace(" ", string.Empty); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Modem_IspPhone, value.Replace(" ", string.Empty));
			}
		}

		public static string PortalIspUserName 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Modem_IspId); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Modem_IspId, value);
			}
		}

		public static string PortalIspPassword 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Modem_IspPw); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Modem_IspPw, value);
			}
		}

		public static string PortalGsmPin 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Modem_GsmPin);
			}
			set 
			{
				try 
				{
					// The PIN is stored and sent on only when it really changes and
					// cModem.PinRequired() reports that a PIN is needed. In any other case the old
					// PIN stays stored, and the new value is dropped without notice.
					string oldPin = MainClass.Config.Get(CfgKey.Modem_GsmPin);
					if ( oldPin!=value && cModem.PinRequired() ) 
					{
						MainClass.Config.Set(CfgKey.Modem_GsmPin, value);
						System.Collections.Specialized.ListDictionary parameter = new System.Collections.Specialized.ListDictionary();
						// The PIN is read back from the configuration after it is stored, so RAS
						// gets the value the configuration actually holds.
						parameter["pin"] = MainClass.Config.Get(CfgKey.Modem_GsmPin);
						// Any exception in this block is swallowed. If Configure throws, the new
						// PIN stays stored even though the modem was not reconfigured.
						nWbRas.RasManager.Configure(parameter);
					}
				}
				catch 
				{
					// do nothing
				}
			}
		}

		public static string PortalGprsApn 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Modem_GprsApn).Replace(" ", string.Empty);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Modem_GprsApn, value.Replace(" ", string.Empty));
			}
		}

		public static string PortalRasStaticIPAddrStart
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Modem_StaticIPAddressStart); 
			}
			set 
			{
				// An invalid address is ignored without any error, and the previous address stays
				// stored.
				if ( nWebBox.Webserver.Tools.IsValidIpAddr(value) )
				{
					MainClass.Config.Set(CfgKey.Modem_StaticIPAddressStart, value);
				}
			}
		}

		public static string PortalNumberOfRings 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Modem_NumberOfRings);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Modem_NumberOfRings, value);
			}
		}

		// this variable apparently is the counter for the attempts
		// to connect succesfully to the PortalServer
		public static string PortalUploadAttempts 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.PortalSettings_UploadAttempts); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_UploadAttempts, value);
			}
		}

		// ";" delimiter
		public static string PortalUploadStartTime
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.PortalSettings_UploadStartTime);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_UploadStartTime, value);
			}
		}

		// ";" delimiter
		public static string PortalUploadEndTime
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.PortalSettings_UploadEndTime);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_UploadEndTime, value);
			}
		}

		public static string PortalDialOutAttempts 
		{
			get 
			{ 
				// Reads and writes PortalSettings_UploadAttempts, the same key as
				// PortalUploadAttempts, so the two properties always show the same value.
				return MainClass.Config.Get(CfgKey.PortalSettings_UploadAttempts);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.PortalSettings_UploadAttempts, value);
			}
		}

		public static string PortalRegisterResMsg
		{
			get 
			{ 
				return GetPortalResString(cPortalAccess.RegisterResMsg, cPortalAccess.RegisterResArgs);
			}
		}

		public static string PortalTimeSyncResMsg
		{
			get 
			{ 
				return GetPortalResString(cPortalAccess.TimeSyncResMsg, cPortalAccess.TimeSyncResArgs);
			}
		}

		public static string PortalUploadResMsg
		{
			get 
			{ 
				return GetPortalResString(cPortalAccess.UploadResMsg, cPortalAccess.UploadResArgs);
			}
		}

		public static string PortalUpdateResMsg
		{
			get 
			{ 
				return GetPortalResString(cPortalAccess.UpdateResMsg, cPortalAccess.UpdateResArgs);
			}
		}

		public static string PortalUplChListResMsg
		{
			get 
			{ 
				return GetPortalResString(cPortalAccess.UplChListResMsg, cPortalAccess.UplChListResArgs);
			}
		}

		/// <summary>
		/// Turns a portal status message key and its arguments into display text. Every
		/// Portal*ResMsg property, FtpUploadResMsg, EmailTestResMsg and WebBoxOsVersion go through
		/// this method.
		/// </summary>
		public static string GetPortalResString(string msg, params object[] args)
		{
			// The raw key is the fallback: a null or empty msg is returned unchanged, and if an
			// exception occurs, the untranslated key is returned.
			string resultMsg = msg;
			try 
			{
				if ( !string.IsNullOrEmpty(msg) )
				{
					string translatedMsg = Translation.TLowLevelMsg(msg);
					if ( args != null )
					{
						// Arguments are filled into the translated text. If the translation has
						// more placeholders than there are arguments, string.Format throws, and
						// the catch below returns the raw key.
						resultMsg = string.Format(translatedMsg, args);
					}
					else
					{
						resultMsg = translatedMsg;
					}
				}
			}
			catch ( Exception excp )  
			{
				// The failure is logged with the key and the exception, and the caller still gets
				// a string.
				nWbLogging.cEventLog.Exception("WebExchange:GetPortalResString", "Can not translate message {0} : {1}", msg, excp);
			}
			return resultMsg;
		}

		public static string FtpUploadResMsg
		{
			get 
			{ 
				return GetPortalResString(cFtpUpload.FtpUploadResMsg, cFtpUpload.FtpUploadResArgs);
			}
		}

		public static string EmailTestResMsg
		{
			get 
			{ 
				return GetPortalResString(cSendEMail.SendEMailResMsg, cSendEMail.SendEMailResArgs);
			}
		}

		public static bool InvokePortalRegistration()
		{ 
			try
			{
				// The portal handlers report success as 0. Any exception is also turned into
				// false, so the caller cannot tell a failed action apart from an exception.
				return (MainClass.PortalExchange.OnBtnRegister() == 0);
			}
			catch 
			{
				return false;
			} 
		}

		public static bool InvokePortalUpload()
		{
			try
			{
				return (MainClass.PortalExchange.OnBtnUpload() == 0);
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokePortalChListUpload()
		{
			try
			{
				return (MainClass.PortalExchange.OnBtnUploadChList() == 0);
			}
			catch 
			{
				return false;
			}
		}


		public static bool InvokeFtpUploadNow()
		{
			try
			{
				// Unlike the portal handlers, the FTP upload handler counts as successful only
				// when it returns 1.
				return (1 ==	MainClass.PortalExchange.OnBtnFtpUpload());
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokeEmailTest()
		{
			try
			{
				// The e-mail test also counts as successful only when it returns 1, like the FTP
				// upload.
				return (1 == MainClass.PortalExchange.OnBtnEMailTest());
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokePortalAppUpdate()
		{
			try
			{
				return (MainClass.PortalExchange.OnBtnUpdate() == 0);
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokePortalOSUpdate()
		{
			try
			{
				// Calls the same OnBtnUpdate handler as InvokePortalAppUpdate, so both methods
				// start the same action.
				return (MainClass.PortalExchange.OnBtnUpdate() == 0);
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokeAppUpload()
		{
			try
			{
				return (MainClass.PortalExchange.OnBtnUploadApp() == 0);
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokePortalProfileUpdate()
		{
			try
			{
				return (MainClass.PortalExchange.OnBtnProfileUpdate() == 0);
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokePortalLanguageUpdate()
		{
			try
			{
				return (MainClass.PortalExchange.OnBtnLanguageUpdate() == 0);
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokePortalTimeSync()
		{
			try
			{
				return (MainClass.PortalExchange.OnBtnSyncPortalTime() == 0);
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokeRegisterSunnyDNS()
		{
			try
			{
				// The handler's result is not checked; the method returns true whenever no
				// exception was thrown.
				MainClass.PortalExchange.OnBtnRegisterSunnyDNS();
				return true;
			}
			catch 
			{
				return false;
			}
		}

		public static bool InvokeDeRegisterSunnyDNS()
		{
			try
			{
				MainClass.PortalExchange.OnBtnDeRegisterSunnyDNS();
				return true;
			}
			catch 
			{
				return false;
			}
		}
		#endregion

		#region "Security"

		public static nSecurity.AccessLevels AccessLevel
		{
			get 
			{
				// Reports the login level of the current session's peer manager.
				// WebBoxFirmwareVersion and InternalMemoryLoad use it to decide how much detail to
				// show.
				return nWebBox.Webserver.Session.cSession.PeerManager.LoginLevel;
			}
		}

		public static string UserPassword 
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Security_UserPassword); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Security_UserPassword, value);
			}
		}
		
		public static string InstPassword
		{
			get 
			{ 
				return MainClass.Config.Get(CfgKey.Security_InstallerPassword); 
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Security_InstallerPassword, value);
			}
		}

		/// <summary>
		/// These constants are the exact strings that FtpServerUsage returns and accepts.
		/// </summary>
		public class FtpAccessLevels
		{
			public const string OFF			= "off";
			public const string READ_ONLY	= "r";
			public const string READ_WRITE	= "rw";
		}

		public static string FtpServerUsage
		{
			get 
			{
				// The two stored flags map to three states. FTP on with write gives "rw", FTP on
				// without write gives "r", and FTP off gives "off" whatever the write flag says.
				bool ftpOn = MainClass.Config.GetBool(CfgKey.Security_AccessFTP);
				bool ftpWriteOn = MainClass.Config.GetBool(CfgKey.Security_AccessWriteFTP);
				if ( ftpOn ) 
				{
					if ( ftpWriteOn ) return "rw";
				}
				if ( ftpOn && !ftpWriteOn )
				{
					return "r";
				}
				return "off";
			}
			set 
			{ 
				// Write access through FTP also depends on the external flash, which must be ready
				// and writeable when this setter runs.
				nFileManager.cVolumeInfo volInfo = new nFileManager.cVolumeInfo(nFileManager.Drive.ExternalFlash);
				bool ready = volInfo.IsReady && volInfo.IsWriteable;
				switch ( value )
				{
					case "rw":
						MainClass.Config.Set(CfgKey.Security_AccessFTP, true);
						MainClass.Config.Set(CfgKey.Security_AccessWriteFTP, true);
						// In the "rw" case, all three FTP accounts (User, Installer, Service) get
						// write permission only when external memory use is on and the volume is
						// ready. When external memory use is on but the volume is not ready, the
						// stored write flag stays true while the accounts get read permission
						// only.
						if ( ExtMemUsage )
						{
							if ( ready )
							{
								nHardware.cHardware.Ftp.SetPermissions("User", nHardware.cHardware.Ftp.ALLOW_VROOTS |
									nHardware.cHardware.Ftp.ALLOW_READ | nHardware.cHardware.Ftp.ALLOW_WRITE);
								nHardware.cHardware.Ftp.SetPermissions("Installer", nHardware.cHardware.Ftp.ALLOW_VROOTS |
									nHardware.cHardware.Ftp.ALLOW_READ | nHardware.cHardware.Ftp.ALLOW_WRITE);
								nHardware.cHardware.Ftp.SetPermissions("Service", nHardware.cHardware.Ftp.ALLOW_VROOTS |
									nHardware.cHardware.Ftp.ALLOW_READ | nHardware.cHardware.Ftp.ALLOW_WRITE);
							}
							else
							{
								nHardware.cHardware.Ftp.SetPermissions("User", nHardware.cHardware.Ftp.ALLOW_VROOTS |
									nHardware.cHardware.Ftp.ALLOW_READ);
								nHardware.cHardware.Ftp.SetPermissions("Installer", nHardware.cHardware.Ftp.ALLOW_VROOTS |
									nHardware.cHardware.Ftp.ALLOW_READ);
								nHardware.cHardware.Ftp.SetPermissions("Service", nHardware.cHardware.Ftp.ALLOW_VROOTS |
									nHardware.cHardware.Ftp.ALLOW_READ);
							}
						}
						else
						{
							// When external memory use is off, the write flag is cleared again
							// right after it was set, so a later read of FtpServerUsage returns
							// "r" instead of "rw".
							MainClass.Config.Set(CfgKey.Security_AccessWriteFTP, false);
							nHardware.cHardware.Ftp.SetPermissions("User", nHardware.cHardware.Ftp.ALLOW_VROOTS |
								nHardware.cHardware.Ftp.ALLOW_READ);
							nHardware.cHardware.Ftp.SetPermissions("Installer", nHardware.cHardware.Ftp.ALLOW_VROOTS |
								nHardware.cHardware.Ftp.ALLOW_READ);
							nHardware.cHardware.Ftp.SetPermissions("Service", nHardware.cHardware.Ftp.ALLOW_VROOTS |
								nHardware.cHardware.Ftp.ALLOW_READ);
						}
						break;
					case "r":
						MainClass.Config.Set(CfgKey.Security_AccessFTP, true);
						MainClass.Config.Set(CfgKey.Security_AccessWriteFTP, false);
						nHardware.cHardware.Ftp.SetPermissions("User", nHardware.cHardware.Ftp.ALLOW_VROOTS |
							nHardware.cHardware.Ftp.ALLOW_READ);
						nHardware.cHardware.Ftp.SetPermissions("Installer", nHardware.cHardware.Ftp.ALLOW_VROOTS |
							nHardware.cHardware.Ftp.ALLOW_READ);
						// The Service account's permissions are set only when external memory use
						// is off or the volume is not ready. In every other case its permissions
						// stay as they were.
						if ( !ExtMemUsage || !ready )
						{
							nHardware.cHardware.Ftp.SetPermissions("Service", nHardware.cHardware.Ftp.ALLOW_VROOTS |
								nHardware.cHardware.Ftp.ALLOW_READ);
						}
						break;
					default:
						MainClass.Config.Set(CfgKey.Security_AccessFTP, false);
						MainClass.Config.Set(CfgKey.Security_AccessWriteFTP, false);
						// Permission 0 removes all FTP access for User and Installer; Service is
						// handled like in the "r" case.
						nHardware.cHardware.Ftp.SetPermissions("User", 0);
						nHardware.cHardware.Ftp.SetPermissions("Installer", 0);
						if ( !ExtMemUsage || !ready )
						{
							nHardware.cHardware.Ftp.SetPermissions("Service", nHardware.cHardware.Ftp.ALLOW_VROOTS |
								nHardware.cHardware.Ftp.ALLOW_READ);
						}
						break;
				}
			}
		}
		
		public static bool ExtMemUsage
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.Security_AccessExternalMemory);
			
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Security_AccessExternalMemory, value);
			}
		}
		
		/// <summary>
		/// Forwards to cSecurity and returns the resulting access level unchanged.
		/// </summary>
		public static nSecurity.AccessLevels Login(string username, string password)
		{ 
			nSecurity.AccessLevels returnVal = nSecurity.cSecurity.Login(username, password);
			return returnVal;
		}

		public static bool Logout(string username) 
		{
			return nSecurity.cSecurity.Logout(username);
		}
		#endregion

		#region Broadcast-Update

		private static bool __ftpTestFile=false;

		///<summary>
		///This static property returns if an online update of BroadcastUpdate-Package is available
		///</summary>
		public static bool BU_IsAvailable
		{
			get 
			{ 
				// PlantControl fills the table with the profiles in use; the keys are the profile
				// names that ProfileManager looks up below.
				System.Collections.Hashtable devices = new System.Collections.Hashtable();
				PlantControl.UsedProfiles(ref devices);
				foreach ( System.Collections.DictionaryEntry de in devices )
				{
					// loop through all connected devices and search for
					// the one which supports this BU function
					nWebBox.DeviceProfiles.DeviceProfile profile = nWebBox.DeviceProfiles.ProfileManager.GetProfileByName( (string)de.Key );
					if ( profile != null )
					{
						// A device counts only when its profile property is exactly the string
						// "true", compared case-sensitively. The loop stops at the first such
						// device, and an empty plant gives false.
						if ( profile.GetPropertie("BuSupport")=="true" )
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		///<summary>
		///This static property returns if Bin2Log is availbale
		///</summary>
		public static bool Bin2Log_IsAvailable
		{
			get 
			{ 
				System.Collections.Hashtable devices = new System.Collections.Hashtable();
				PlantControl.UsedProfiles(ref devices);
				foreach ( System.Collections.DictionaryEntry de in devices )
				{
					// loop through all connected devices and search for
					// the one which supports the Bin2Log function
					nWebBox.DeviceProfiles.DeviceProfile profile = nWebBox.DeviceProfiles.ProfileManager.GetProfileByName( (string)de.Key );
					if ( profile != null )
					{
						if ( profile.GetPropertie("BInfo2LogSupport")=="true" )
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		///<summary>
		///This static property returns the number of devices for DataMaster-COM
		///</summary>
		public static byte PvComDevices
		{
			// The stored number is cast to byte for the GUI, and the setter stores the byte as a
			// decimal again.
			get {return (byte) MainClass.Config.GetNum(CfgKey.RenmenoDataMaster_Devices);}
			set {MainClass.Config.Set(CfgKey.RenmenoDataMaster_Devices, (decimal)value);}
		}

		///<summary>
		///This static property returns the protocol frame of DataMaster-COM
		///</summary>
		public static string PvComFraming
		{
			get {return MainClass.Config.Get(CfgKey.RenmenoDataMaster_ProtocolFrame);}
			set {MainClass.Config.Set(CfgKey.RenmenoDataMaster_ProtocolFrame, value);}
		}

		public class PvComInterfaces
		{
			public const string RENMENO_COM		= "SMACOM";
			public const string ETHERNET	= "ETHERNET";
		}
	
		public class PvComFramings
		{
			public const string RENMENO_NET		= "RENMENO-NET";
			public const string SUNNY_NET	= "SUNNY-NET";
		}

		///<summary>
		///This static property returns the interface of DataMaster-COM
		///</summary>
		public static string PvComInterface
		{
			get {return MainClass.Config.Get(CfgKey.RenmenoDataMaster_Interface);}
			set {MainClass.Config.Set(CfgKey.RenmenoDataMaster_Interface, value);}
		}

		///<summary>
		///This static property returns the baudrate of DataMaster-COM
		///</summary>
		public static string PvComBaudrate
		{
			get {return MainClass.Config.Get(CfgKey.RenmenoDataMaster_BaudRate);}
			set {MainClass.Config.Set(CfgKey.RenmenoDataMaster_BaudRate, value);}
		}

		///<summary>
		///This static property returns the times for searching collisions of Webbox-request and RENMENO-request
		///</summary>
		public static string[] PvComMasterCollisionIdleTimes
		{
			get 
			{
				// A new array is built on each call, so the texts follow the active language.
				// Position i stands for i*5 minutes, with 0 meaning off.
				string[] times = new string[4];
				times[0] = Translation.TChannelStati("off");
				times[1] = "5 " +Translation.TValue("minutes");
				times[2] = "10 " +Translation.TValue("minutes");
				times[3] = "15 " +Translation.TValue("minutes");
				return times;
			}
		}

		///<summary>
		///This static property returns the time for searching collisions of Webbox-request and RENMENO-request
		///</summary>
		public static string PvComMasterCollisionIdleTime
		{
			get 
			{
				// The stored minutes are mapped to a position by integer division. For example, 10
				// gives 2 ("10 minutes"), 7 gives 1, and 20 gives 4, which is out of range and
				// falls back to 0 ("off").
				int value = (int) MainClass.Config.GetNum(CfgKey.RenmenoDataMaster_MasterCollisionIdleTime);
				int index = value / 5;
				if ( index<0 || index>3 ) index = 0;
				return PvComMasterCollisionIdleTimes[index];
			}
			set 
			{
				// If the text matches no option, 0 is stored, which turns the collision search
				// off.
				int val = 0;
				foreach ( string time in PvComMasterCollisionIdleTimes )
				{
					if ( time == value )
					{
						// The position of the matching text times 5 gives the minutes. For
						// example, the third option ("10 minutes") is at position 2 and is stored
						// as 10.
						val = ( Array.IndexOf(PvComMasterCollisionIdleTimes, time) ) * 5;
						break;
					}
				}
				MainClass.Config.Set(CfgKey.RenmenoDataMaster_MasterCollisionIdleTime, (decimal) val);
			}
		}

		///<summary>
		///This static property returns the subnetmask of DataMaster-COM for Ethernet
		///</summary>
		public static string PV_SubnetMask
		{
			get { return MainClass.Config.Get(CfgKey.RenmenoDataMaster_IP_SubnetMask); }
			set 
			{
				MainClass.Config.SetIP(CfgKey.RenmenoDataMaster_IP_SubnetMask, value);
			}
		}

		///<summary>
		///This static property returns the BroadcastUpdate manager
		///</summary>
		public static WebBox.PlantControl.BroadcastUpdate.BuManager BuManager
		{
			get 
			{ 
				return nWebBox.MainClass.BU_Manager;
			}
		}

		///<summary>
		///This static property returns true if there are searching for periphery-updates
		///Read from and save to library
		///</summary>
		public static bool SearchPeripheryUpdatesOnline
		{
			get { return MainClass.Config.GetBool(CfgKey.Plant_SearchPeripheryUpdatesOnline); }
			set { MainClass.Config.Set(CfgKey.Plant_SearchPeripheryUpdatesOnline, value); }
		}

		///<summary>
		///This static property returns the version-number of SolarTracker which was lastly importet
		///</summary>
		public static string BU_LastSpreadedSolTrkVersion
		{
			get { return MainClass.Config.Get(CfgKey.Plant_LastSpreadedSolTrkVersion); }
			set { MainClass.Config.Set(CfgKey.Plant_LastSpreadedSolTrkVersion, value); }
		}

		public static void InvokePeripheryUpdate(nPortalExchange.PeripheryBinaryInfo binaryInfo)
		{
			try 
			{
				MainClass.BU_Manager.CheckForUpdates();
			}
			catch{}
		}

		/// <summary>
		/// The timers are kept in static fields so they are not garbage-collected before they fire.
		/// Once a timer has been created, the field stays set for the life of the process.
		/// </summary>
		private static System.Threading.Timer resetTimer = null;
		private static System.Threading.Timer shutdownTimer = null;

	
		private static void ResetToFactorySettingsCallback(object state)
		{
			MainClass.ResetFactoryDefaults();
		}

		public static bool ResetToFactorySettings()
		{
			// Only the first call creates the timer and returns true. Every later call returns
			// false, so the reset can be scheduled at most once per process run.
			if ( resetTimer==null )
			{
				// let the Webbrowser some time to receive the HTTP-Get-Response
				System.Threading.TimerCallback resetCb = new System.Threading.TimerCallback(ResetToFactorySettingsCallback);
				// The timer fires once, 3000 ms later, because its period is Timeout.Infinite; the
				// delay gives the browser time to receive the HTTP response before the reset
				// starts.
				resetTimer = new System.Threading.Timer(resetCb, null, 3000, System.Threading.Timeout.Infinite);
				return true;
			}
			return false;
		}

		private static void ShutDownCallback(object state)
		{
			MainClass.WebBoxShutDown("WebExchange", "Invoke SystemShutdown");
		}

		public static bool InvokeSystemShutdown()
		{
			if ( shutdownTimer==null )
			{
				// let the Webbrowser some time to receive the HTTP-Get-Response
				System.Threading.TimerCallback shutdownCb = new System.Threading.TimerCallback(ShutDownCallback);
				// Works like ResetToFactorySettings: a single 3000 ms one-shot timer, and every
				// call after the first returns false.
				shutdownTimer = new System.Threading.Timer(shutdownCb, null, 3000, System.Threading.Timeout.Infinite);
				return true;
			}
			return false;
		}
		#endregion

		#region "Info"
		
		public static string WebBoxOsVersion
		{
			get 
			{ 
				int iPos;
				// get rid of FC or FO
				string os = cWebBox.OS_Version;
				// Everything from the first 'F' on is cut off. For example, "1.23F4" becomes
				// "1.23", and a version that starts with 'F' becomes an empty string.
				iPos = os.IndexOf('F');
				if ( -1 != iPos )
				{
					os = os.Substring(0, iPos);
				}
				string osUpdate = cWebBox.OS_VersionUpdate;
				iPos = osUpdate.IndexOf('F');
				if ( -1 != iPos )
				{
					osUpdate = osUpdate.Substring(0, iPos);
				}

				// now look for "PortalAccess_Deferred" ... in that case, NEITHER OS_Version NOR OS_VersionUPDATE will contain
				// the correct information and we simply return this message
				if ( cPortalAccess.RefreshResMsg == nPortalExchange.cPortalExchange.msg.PortalAccess_Deferred.ToString() )
				{
					return GetPortalResString(cPortalAccess.RefreshResMsg, cPortalAccess.RefreshResArgs);
				}

				// now look if we have the correct OS version
				if ( cWebBox.OS_VersionUpdate == string.Empty )
				{
					// Whether an update is pending is decided from the raw OS_VersionUpdate, not
					// from the shortened copy.
					return os;
				}
				else
				{
					// While an update is running, only the target version is shown; otherwise the
					// installed version and the available version are shown together.
					if ( MainClass.PortalExchange.UpdateInProgress )
					{
						return string.Format(Translation.TLowLevelMsg(PlantControl.msg.Update_to_xy_in_progress), osUpdate);
					}
					else
					{
						return string.Format(Translation.TLowLevelMsg(PlantControl.msg.Update_xy_installed_ab_available), os, osUpdate);
					}
				}
			}
		}

		/// <summary>
		/// we need a special treatment for firmware-version-information
		/// </summary>
		public static string WebBoxFirmwareVersion
		{
			get 
			{ 
				string appUpdate = cWebBox.APP_VersionUpdate;
				string app = cWebBox.APP_Version;

				// -- Remove release notes for users
				if ( app.IndexOf('B') > 0 && AccessLevel != nSecurity.AccessLevels.SERVICE && AccessLevel != nSecurity.AccessLevels.DEVELOPER ) 
				{
					// Users below SERVICE and DEVELOPER see the version cut at the first 'B' and
					// then at the first 'F'. For example, "2.10B5F3" becomes "2.10". Because the
					// test is > 0, a letter at position 0 is never cut.
					app = app.Substring(0, app.IndexOf('B') );
				}

				// -- Remove factory release build number for users
				if ( app.IndexOf('F') > 0 && AccessLevel != nSecurity.AccessLevels.SERVICE && AccessLevel != nSecurity.AccessLevels.DEVELOPER ) 
				{
					app = app.Substring(0, app.IndexOf('F') );
				}

				// -- Remove factory release build number for users
				if ( appUpdate.IndexOf('F') > 0 && AccessLevel != nSecurity.AccessLevels.SERVICE && AccessLevel != nSecurity.AccessLevels.DEVELOPER ) 
				{
					appUpdate = appUpdate.Substring(0, appUpdate.IndexOf('F') );
				}

				// Here the shortened appUpdate is tested, so an update version that becomes empty
				// after cutting is treated as no update.
				if ( appUpdate == string.Empty )
				{
					return app;
				}
				else
				{
					if ( MainClass.PortalExchange.UpdateInProgress )
					{
						return string.Format(Translation.TLowLevelMsg(PlantControl.msg.Update_to_xy_in_progress), appUpdate);
					}
					else
					{
						return string.Format(Translation.TLowLevelMsg(PlantControl.msg.Update_xy_installed_ab_available), app, appUpdate);
					}
				}

			}
		}

		public static string WebBoxProfileVersion
		{
			get 
			{ 
				// The "installed/available" text is shown only when both the installed and the
				// update version are set; otherwise only the installed version is returned, which
				// may be null or empty.
				if ( !string.IsNullOrEmpty(cWebBox.Profile_Version) && !string.IsNullOrEmpty(cWebBox.Profile_VersionUpdate) )
				{
					return string.Format(Translation.TLowLevelMsg(PlantControl.msg.Update_xy_installed_ab_available), cWebBox.Profile_Version, cWebBox.Profile_VersionUpdate);
				}
				else
				{
					return cWebBox.Profile_Version;
				}
			}
		}

		public static string WebBoxLanguageVersion
		{
			get 
			{ 
				// Same rule as for the profile version: both strings must be non-empty before the
				// update text is shown.
				if ( !string.IsNullOrEmpty(cWebBox.Language_VersionUpdate) && !string.IsNullOrEmpty(cWebBox.Language_Version) )
				{
					return string.Format(Translation.TLowLevelMsg(PlantControl.msg.Update_xy_installed_ab_available), cWebBox.Language_Version, cWebBox.Language_VersionUpdate);
				}
				else
				{
					return cWebBox.Language_Version;
				}
			}
		}

		public static string InternalMemoryLoad
		{ 
			get 
			{
				try
				{
					// Any exception, whether from the volume lookup, from a missing translation or
					// from dividing by a total of zero, ends in the "---" placeholder below.
					nFileManager.cVolumeInfo volInfoTemp = nFileManager.cFileManager.Volumes[nFileManager.Drive.InternalFlash];
					// Developers get the used percentage, the total size in MB and the free size
					// in MB. For example, 31457280 used and 94371840 free out of 125829120 bytes
					// gives 25, 120 and 90.
					if ( AccessLevel == nSecurity.AccessLevels.DEVELOPER )
					{
						return string.Format(Translation.TLowLevelMsg("Info_MemoryLoad"), 
							(volInfoTemp.UsedMem*100)/volInfoTemp.TotalMem,
							volInfoTemp.TotalMem/1024/1024,
							volInfoTemp.FreeMem/1024/1024
							);
					}
					else
					{
						// Other users get only the used percentage, passed through the translator
						// as a "{0}%" format string.
						return string.Format(Translation.TLowLevelMsg("{0}%"), (volInfoTemp.UsedMem*100)/volInfoTemp.TotalMem);
					}
				}
				catch 
				{}
				return "---";
			}
		}

		
		public static string ExternalMemoryLoad
		{ 
			get 
			{
				try
				{
					nFileManager.cVolumeInfo volInfoTemp = nFileManager.cFileManager.Volumes[nFileManager.Drive.ExternalFlash];
					// A volume that is not ready, for example when no external card is present,
					// shows "---" instead of figures.
					if ( volInfoTemp.IsReady )
					{
						return string.Format(Translation.TLowLevelMsg("Info_MemoryLoad"), 
							(volInfoTemp.UsedMem*100)/volInfoTemp.TotalMem,
							volInfoTemp.TotalMem/1024/1024,
							volInfoTemp.FreeMem/1024/1024
							);
					}
				}
				catch 
				{}
				return "---";
			}
		}

		public static bool RasDialInEnabled
		{
			get 
			{ 
				// RasDialInEnabled and GprsAlwayOn are plain flag properties stored under Security
				// keys; setting them does not act on the modem at once.
				return MainClass.Config.GetBool(CfgKey.Security_AccessRAS);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Security_AccessRAS, value);
			}
		}

		public static bool GprsAlwayOn
		{
			get 
			{ 
				return MainClass.Config.GetBool(CfgKey.Security_GprsAlwaysOn);
			}
			set 
			{
				MainClass.Config.Set(CfgKey.Security_GprsAlwaysOn, value);
			}
		}

		#endregion
	}
}
