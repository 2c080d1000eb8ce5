/*
 * Builds the HTML for the device tree frame from an array of tree devices: a fixed WebBox entry
 * first, then one indented, linked line for each device. Each line's image, target page, label and
 * query parameters depend on whether the device is an orphan, on its profile and on the grouping
 * criterion read from cSession's current query. The fragments collect in a cHtmlText whose
 * ToHtmlString gives the result, and HtmlEncode escapes device keys and class names before they go
 * into links or labels.
 */
using System;

using cTreeDevice = nWebExchange.PlantControl.cTreeDevice;

using nWebBox.DeviceProfiles;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Session;

namespace nWebBox.Webserver.TreeView
{
	/// <summary>
	/// This class builds the .htm for one specific tree-brownser frame.
	/// </summary>
	public class cHtmlBuilder
	{
		private const uint indentSize = 4;
		private cTreeDevice[] treeDevices = null;
		/// <summary>
		/// This is never cleared, so every call to BuildTree appends another full copy; build only
		/// once per instance.
		/// </summary>
		private cHtmlText text = new cHtmlText();

		// constructor
		public cHtmlBuilder(ref cTreeDevice[] TreeDevices)
		{
			// Keeps the caller's array itself, and null entries in it are skipped while building.
			treeDevices = TreeDevices;
		}

		// Interface
		// Tree-Layout: [num][tabs][img][Key]

		public string BuildTree()
		{
			cTreeDevice device;		// device-info object
			string imgHtml;			// html image string
			string urlHtml;			// html hyperlink (url) string
			string targetUrl;		// url, hyperlink
			string linkName = "";	// hyperlink's name

			// print webbox with link as first entry
			string webName = "WebBox";
			imgHtml = new cHtmlImage(ProfileManager.WebBox.Image.Neutral, "0", "").ToHtmlString();
			// The WebBox entry links to its own frame page with the WebBox device key and targets
			// the devfrm frame, just as the device entries do.
			urlHtml = new cHtmlLink("", String.Format("plant_devices_devfrm_webbox.htm?DevKey={0}", nWebExchange.PlantControl.WebBoxDevKey), "devfrm", String.Format("{0}&nbsp;<b>{1}</b><br>\r\n", imgHtml, webName)).ToHtmlString();
			this.text.Add(urlHtml);

			// device tree
			uint alignSize;			// alignment size
			for (int i = 0; i < this.treeDevices.Length; i++)
			{
				device = this.treeDevices[i];

				if (device != null)
				{
					if (device.IsOrphan)
					{
						// Orphans get a fixed one-level indent of 4 spaces; other devices get
						// Column times 4, so a device in column 2 is preceded by 8 &nbsp;.
						alignSize = indentSize;
					}
					else
					{
						alignSize = (uint)device.Column * indentSize;
					}

					// calculate horizontal tab marks
					for (byte space = 0;space < alignSize;space++)
					{
						text.Add("&nbsp;");
					}

					// determine images to use
					if (device.IsOrphan)
					{
						imgHtml = new cHtmlImage(device.Profile.Image.Error, "0", "").ToHtmlString();
					}
					else if(cSession.CurrentGroupCriterion == cTreeDevice.GroupCriteria.CLASS && device.IsLogicalTopLevelDevice)
					{
						imgHtml = new cHtmlImage(device.Profile.Image.Neutral, "0", "").ToHtmlString();
					}
					else
					{
						imgHtml = new cHtmlImage(device.Image, "0", "").ToHtmlString();
					}

					// determine hyperlinks and names
					string targetSubFrame;	// output-frame
					// A device whose key equals its profile name is sent to the multi-device page,
					// and every other device to the single-device page.
					if (device.Profile.Name == device.Key)
					{
						targetSubFrame = "plant_devices_devfrm_multi.htm";
					}
					else
					{
						targetSubFrame = "plant_devices_devfrm.htm";
					}
					// Parameters are joined with &amp; because the URL is placed inside an HTML
					// attribute.
					targetUrl = String.Format("{0}?DevKey={1}&amp;DevClass={2}&amp;group={3}", targetSubFrame, HtmlEncode(device.Key), HtmlEncode(device.Profile.Name), cSession.CurrentGroupCriterion.ToString());


					// group info
					switch (cSession.CurrentGroupCriterion)
					{
						case cTreeDevice.GroupCriteria.PARENT:
							if (device.HasChildren)
							{
								linkName = string.Format("{0}&nbsp;{1}&nbsp;(<b>{2}</b>)", imgHtml, HtmlEncode(device.Key), device.ChildCount);
							} 
							else
							{
								linkName = string.Format("{0}&nbsp;{1}", imgHtml, HtmlEncode(device.Key));
							}
							break;

						// Under CLASS grouping a logical top-level device is labeled by its
						// profile class instead of its key; the bold count in parentheses appears
						// only when the device has children.
						case cTreeDevice.GroupCriteria.CLASS:
							if (device.IsLogicalTopLevelDevice)
							{
								if (device.HasChildren)
								{
									linkName = string.Format("{0}&nbsp;{1}&nbsp;(<b>{2}</b>)", imgHtml, HtmlEncode(device.Profile.Class), device.ChildCount);
								} 
								else
								{
									linkName = string.Format("{0}&nbsp;{1}", imgHtml, HtmlEncode(device.Profile.Class));
								}
							}
							else
							{
								if (device.HasChildren)
								{
									linkName = string.Format("{0}&nbsp;{1}&nbsp;(<b>{2}</b>)", imgHtml, HtmlEncode(device.Key), device.ChildCount);
								} 
								else
								{
									linkName = string.Format("{0}&nbsp;{1}", imgHtml, HtmlEncode(device.Key));
								}
							}
							break;						
					}

					// build tree entries
					urlHtml = new cHtmlLink("", targetUrl, "devfrm", linkName).ToHtmlString();
					if (device.IsOrphan)
					{
						// Orphans keep their link but get a trailing (ORPHAN) marker.
						this.text.Add(string.Format("{0}&nbsp;(ORPHAN)<br>\r\n", urlHtml));
					}
					else
					{
						this.text.Add(string.Format("{0}<br>\r\n", urlHtml));
					}
				}
			}
			return this.text.ToHtmlString();
		}

		// encodes plain text for output in html content and attribute values
		private static string HtmlEncode(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			// & is replaced first so the entities added by the later replacements are not escaped
			// again: "A<B" becomes "A&lt;B", not "A&amp;lt;B".
			return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
		}
	}
}
