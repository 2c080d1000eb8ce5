using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Menue of the WebBox settings page system: WebBox, Settings and System are marked. The
	/// menues of the other settings tabs differ only in their location and marked tab.
	/// </summary>
	public class WB_System_Menue : WebMenue
	{
		/// <summary>Catalogue key of the location shown above the menue.</summary>
		protected virtual string Location
		{
			get { return "wb_system.Location"; }
		}

		/// <summary>True when the Network tab is marked rather than System.</summary>
		protected virtual bool NetworkMarked
		{
			get { return false; }
		}

		protected override string menueTable
		{
			get
			{
				int column;
				DynMenue menue = new DynMenue(cLanguage.t(Location));
				//1st Row
				menue[0,menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());
				menue[0,menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString(), true);
				menue[0,menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_devices_frameset.htm?DevKey=" + nWebExchange.PlantControl.WebBoxDevKey, "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString(), "gray");

				//2nd Row
				menue[1,menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings")).ToHtmlString(), true);
				menue[1,menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_recording_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Recording")).ToHtmlString(), "gray");
				menue[1,menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_eventlog_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Events")).ToHtmlString(), "gray");
				menue[1,menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_info_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Info")).ToHtmlString(), "gray");

				//3rd Row: without a modem the tabs start one column further right
				column = nWebExchange.cWebExchange.ModemInstalled ? menue.HomeCol - 1 : menue.HomeCol;
				menue[2,column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_system_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.System")).ToHtmlString(), !NetworkMarked);
				menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_network_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Network")).ToHtmlString(), NetworkMarked);
				if (nWebExchange.cWebExchange.ModemInstalled)
				{
					menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_modem_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Modem")).ToHtmlString());
				}
				menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_portal_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Upload")).ToHtmlString());
				menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_security_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Security")).ToHtmlString());

				return menue.MenueTable;
			}
		}
	}
}
