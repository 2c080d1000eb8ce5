/*
 * Saves and restores export bookkeeping through a settings XML file on a given drive and path.
 * ReadSdCardInfoFile imports every setting but acts only on the "Export" table, copying its values
 * into static fields of ExportCSV and ExportXml. WriteSdCardInfoFile collects installed package,
 * profile, language, portal and network values from MainClass.Config, adds those same export
 * fields, and writes everything in one ExportSettings call. Timestamps are written in the sortable
 * "s" format, which DateTime.Parse reads back on the next import.
 */
using System;
using RENMENO.Update.Packager;
using nHardware;
using nWebBox;

namespace nWebBox.Export
{
	public class ExportInfo
	{
		public static void ReadSdCardInfoFile(nFileManager.Drive drive, string path, string fileName)
		{
			nFileManager.SettingsXml.SettingObj[] settings;

			nFileManager.SettingsXml.ImportSettings(drive, path, fileName, out settings);

			foreach (nFileManager.SettingsXml.SettingObj setting in settings)
			{
				// Rows in the "Settings" table, which the write method produces for device
				// information, are skipped here, so importing never changes configuration.
				if (setting.Table == "Export")
				{
					// Unknown keys fall through silently. A malformed value makes Parse throw, and
					// fields assigned earlier in the loop keep their new values.
					switch (setting.Key)
					{
						case "CsvTimestamp":
							ExportCSV.LastExportFiletime = DateTime.Parse(setting.Value);
							break;
						case "CsvConfig":
							// Holds the number written from UsedCsvConfigHash.ToString(), so
							// int.Parse restores the same value.
							ExportCSV.UsedCsvConfigHash =
								int.Parse(setting.Value);
							break;
						case "CsvFilename":
							ExportCSV.UsedCsvFilename = setting.Value;
							break;
						case "XmlTimestamp":
							ExportXml.LastExportFiletime = DateTime.Parse(setting.Value);
							break;
					}
				}
			}
		}


		public static void WriteSdCardInfoFile(nFileManager.Drive drive, string path, string fileName)
		{
			System.Collections.ArrayList settings = new System.Collections.ArrayList();
			
			string strIpAddr;
			string strSubnetMask;
			string strGateway;
			string strDns;
			// Either branch fills the same four variables, so the file always carries one IP,
			// mask, gateway and DNS entry under fixed key names, taken from the DHCP keys or the
			// static keys.
			if(nHardware.cHardware.DhcpEnabled){
				strIpAddr = MainClass.Config.Get(Config.CfgKey.NetworkSettings_DhcpIpAddr);
				strSubnetMask = MainClass.Config.Get(Config.CfgKey.NetworkSettings_DhcpSubnetMask);
				strGateway = MainClass.Config.Get(Config.CfgKey.NetworkSettings_DhcpGateway);
				strDns = MainClass.Config.Get(Config.CfgKey.NetworkSettings_DhcpDnsIpAddr);
			}else{
				strIpAddr = MainClass.Config.Get(Config.CfgKey.NetworkSettings_IpAddr);
				strSubnetMask = MainClass.Config.Get(Config.CfgKey.NetworkSettings_SubnetMask);
				strGateway = MainClass.Config.Get(Config.CfgKey.NetworkSettings_Gateway);
				strDns = MainClass.Config.Get(Config.CfgKey.NetworkSettings_DnsIpAddr);
			}
			
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Version", MainClass.Config.Get(Config.CfgKey.SysInfo_InstalledPacket)));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Profile", MainClass.Config.Get(Config.CfgKey.SysInfo_InstalledProfile)));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Language", MainClass.Config.Get(Config.CfgKey.SysInfo_InstalledLanguage)));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Plant-ID",  MainClass.Config.Get(Config.CfgKey.PortalSettings_PlantID)));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "User-ID",  MainClass.Config.Get(Config.CfgKey.PortalSettings_OperatorEmail)));
			// Lower-casing gives this flag one spelling in the file whatever case the config
			// holds; the Modbus flag below is handled the same way.
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "DHCP", MainClass.Config.Get(Config.CfgKey.NetworkSettings_DhcpUsage).ToLower()));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "IP-Address", strIpAddr));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "SubNetMask",  strSubnetMask));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Gateway", strGateway));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "DNS-Server", strDns));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "NAT-Port", MainClass.Config.Get(Config.CfgKey.NetworkSettings_NatPort)));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Webserver-Port", MainClass.Config.Get(Config.CfgKey.NetworkSettings_WebserverPort)));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Webservice-Port", MainClass.Config.Get(Config.CfgKey.NetworkSettings_WebservicePort)));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Modbus", MainClass.Config.Get(Config.CfgKey.NetworkSettings_ModbusUsage).ToLower()));
			settings.Add(new nFileManager.SettingsXml.SettingObj("Settings", "Modbus-Port", MainClass.Config.Get(Config.CfgKey.NetworkSettings_ModbusPort)));

			//schreibe LastExportFiletime
			if (ExportCSV.LastExportFiletime != DateTime.MinValue)
			{
				// Only reached when a CSV export has set a timestamp, so all three CSV entries
				// appear together or not at all; a file without them leaves the fields untouched
				// on import.
				settings.Add(new nFileManager.SettingsXml.SettingObj("Export", "CsvTimestamp", ExportCSV.LastExportFiletime.ToString("s")));
				settings.Add(new nFileManager.SettingsXml.SettingObj("Export", "CsvConfig", ExportCSV.UsedCsvConfigHash.ToString()));
				settings.Add(new nFileManager.SettingsXml.SettingObj("Export", "CsvFilename", ExportCSV.UsedCsvFilename));
			}

			if (ExportXml.LastExportFiletime != DateTime.MinValue)
			{
				// Written on its own condition, so the XML timestamp can be present without the
				// CSV entries and the other way round.
				settings.Add(new nFileManager.SettingsXml.SettingObj("Export", "XmlTimestamp", ExportXml.LastExportFiletime.ToString("s")));
			}

			// ExportSettings takes a typed SettingObj array, so the untyped ArrayList is copied
			// into one of exactly its size.
			nFileManager.SettingsXml.SettingObj[] settingsArray =
				new nFileManager.SettingsXml.SettingObj[settings.Count];
			settings.CopyTo(settingsArray);

			nFileManager.SettingsXml.ExportSettings(drive, path,
				fileName, settingsArray);
		}
	}
}
