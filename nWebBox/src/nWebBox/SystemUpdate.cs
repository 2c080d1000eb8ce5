using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

using nHardware;
using nWbLogging;
using nWebBox.Config;

namespace nWebBox
{
	/// <summary>
	/// Hands the device over to the update program WbSUSy.
	/// </summary>
	public class SystemUpdate
	{
		/// <summary>
		/// Writes the appSettings of WbSUSy.exe.config (next to the program) from the configuration:
		/// mode (WWW, SUSY or EXTERNAL_MEMORY), version, portal identity, installer password,
		/// network and dial-up settings; then the WebBox shuts down, and WbSUSy starts in its place
		/// as the device boots into it.
		/// </summary>
		public static void Switch2UpdateMode(string mode, cConfig config)
		{
			bool dhcp = config.GetBool(CfgKey.NetworkSettings_DhcpUsage);
			string[] settings = new string[] {
				"updateMode", mode,
				"currentVersion", Info.cWebBox.APP_Version,
				"plantId", config.Get(CfgKey.PortalSettings_PlantID),
				"userId", config.Get(CfgKey.PortalSettings_OperatorEmail),
				"installerPwd", config.Get(CfgKey.Security_InstallerPassword),
				"dhcp", dhcp.ToString(),
				"ipAddress", config.Get(dhcp ? CfgKey.NetworkSettings_DhcpIpAddr : CfgKey.NetworkSettings_IpAddr),
				"subNetMask", config.Get(dhcp ? CfgKey.NetworkSettings_DhcpSubnetMask : CfgKey.NetworkSettings_SubnetMask),
				"gateway", config.Get(dhcp ? CfgKey.NetworkSettings_DhcpGateway : CfgKey.NetworkSettings_Gateway),
				"dns", config.Get(dhcp ? CfgKey.NetworkSettings_DhcpDnsIpAddr : CfgKey.NetworkSettings_DnsIpAddr),
				"dialup", (config.Get(CfgKey.PortalSettings_Interface1) == "MOD").ToString(),
				"gsmPin", config.Get(CfgKey.Modem_GsmPin),
				"gprsApn", config.Get(CfgKey.Modem_GprsApn),
				"dialupUser", config.Get(CfgKey.Modem_IspId),
				"dialupPwd", config.Get(CfgKey.Modem_IspPw),
				"dialupPhone", config.Get(CfgKey.Modem_IspPhone),
				"webServiceUrl", nPortalExchange.cPortalExchange.PortalServerUrl + "/" + cConfig.PortalUpdateService,
				"externalPath", @"\SDMMC" };

			// The other sections of the file (runtime settings of WbSUSy) stay as they are.
			string file = cHardware.GetCurrentDir() + "/WbSUSy.exe.config";
			XmlDocument doc = new XmlDocument();
			if (File.Exists(file))
			{
				doc.Load(file);
			}
			else
			{
				doc.AppendChild(doc.CreateElement("configuration"));
			}
			XmlNode appSettings = doc.DocumentElement.SelectSingleNode("appSettings");
			if (appSettings == null)
			{
				appSettings = doc.DocumentElement.PrependChild(doc.CreateElement("appSettings"));
			}
			appSettings.RemoveAll();
			for (int i = 0; i < settings.Length; i += 2)
			{
				XmlElement add = doc.CreateElement("add");
				add.SetAttribute("key", settings[i]);
				add.SetAttribute("value", settings[i + 1]);
				appSettings.AppendChild(add);
			}
			doc.Save(file);
			cEventLog.Installer.Information("WebBox", "SYSUPD", "SystemUpdate", evt.FREE_MESSAGE, "Switch to update mode " + mode);

			// The program ends after the shut-down (MainClass.Main); as the device boots into WbSUSy
			// then, WbSUSy starts as the WebBox's process ends; on this machine in a session of its own
			// (setsid), so that it outlives the terminal the WebBox ran in.
			AppDomain.CurrentDomain.ProcessExit += delegate
			{
				string program = cHardware.GetCurrentDir() + "/WbSUSy.exe";
				ProcessStartInfo wbSUSy = cHardware.IsWebBox ? new ProcessStartInfo(program) : new ProcessStartInfo("setsid", "mono \"" + program + "\"");
				wbSUSy.UseShellExecute = false;
				Process.Start(wbSUSy);
			};
			// On a thread of its own, so that the caller (a web request, the secure port) can finish
			// while the web server and the communication stop.
			new Thread(delegate () { MainClass.WebBoxShutDown("SystemUpdate", "Update mode " + mode); }).Start();
		}
	}
}
