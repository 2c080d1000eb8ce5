/*
 * Renders the service page and handles its form. ReplaceFields fills template tags with a table of
 * the device profiles in use, a checkbox showing the current test-server setting, and two submit
 * buttons. ProcessPostData acts on whichever button was posted, then clears the session's post
 * data.
 */
using System;
using System.Collections;
using System.Text;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Service page: the device profiles the plant uses, the choice of the portal's test server
	/// and the deletion of the event list.
	/// </summary>
	public class Service : WebPage
	{
		private static string ProfilesTable
		{
			get
			{
				Hashtable profiles = new Hashtable();
				// UsedProfiles fills the table by reference, and rows follow Hashtable enumeration
				// order, which is not sorted.
				PlantControl.UsedProfiles(ref profiles);

				cHtmlTable table = new cHtmlTable(string.Empty, "standard-table");
				table.AddHeadRow(2, string.Empty, cLanguage.t("service.Profiles.Caption.Profile"), cLanguage.t("service.Profiles.Caption.Devices"));
				foreach (DictionaryEntry profile in profiles)
				{
					// Each key must be a string or the cast throws; values are shown through their
					// ToString.
					table.AddBodyRow(2, string.Empty, (string)profile.Key, profile.Value.ToString());
				}
				return table.ToHtmlString();
			}
		}

		private static string CheckboxTestPortal
		{
			get
			{
				cHtmlCheckbox box = new cHtmlCheckbox("CheckboxTestPortal");
				box.Checked = cWebExchange.UseTestPortalServer;
				return box.ToHtmlString();
			}
		}

		private static string Button(string name, string key)
		{
			cHtmlInput button = new cHtmlInput(name, "submit");
			button.Value = cLanguage.t(key);
			return button.ToHtmlString();
		}

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			_metaTags["service.Form"] = new cHtmlFormOpener(string.Empty, "post", "service.htm", string.Empty).ToHtmlString();
			_metaTags["service.ProfilesTable"] = ProfilesTable;
			_metaTags["service.lblTestPortal"] = cLanguage.t("service.lblTestPortal");
			_metaTags["service.CheckboxTestPortal"] = CheckboxTestPortal;
			_metaTags["service.ButtonSave"] = Button("BSave", "Buttons.Save");
			_metaTags["service.ButtonDeleteEvents"] = Button("BDeleteEvents", "service.ButtonDeleteEvents");
		}

		protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
		{
			try
			{
				// Save is tested first, so if both buttons arrive, only the setting is stored.
				if (cAsp.GetPostValue(null, "BSave") != null)
				{
					// Browsers send nothing for an unchecked checkbox, so only the value "on"
					// enables the test server.
					cWebExchange.UseTestPortalServer = cAsp.GetPostValue("off", "CheckboxTestPortal") == "on";
					cWebExchange.StoreConfig();
				}
				else if (cAsp.GetPostValue(null, "BDeleteEvents") != null)
				{
					PlantControl.DeleteEventList();
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged; the page gets no error.
				cWebExchange.Exception("cService.ProcessPostData", ex.Message);
			}
			finally
			{
				// Cleared whether or not the action succeeded.
				cSession.PostData.Clear();
			}
		}
	}
}
