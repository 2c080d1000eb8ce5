/*
 * Renders the plant device tree page and answers its Ajax refreshes. ReplaceFields reads the
 * device list and builds a tree grouped by the session's criterion and sorted by key. It then
 * writes tree.js for that tree and fills the page's tree, grouping-toggle and refresh
 * placeholders. The built tree is kept in static fields, so GetChildren, GetMembers and
 * GetSingleDevice query whatever tree the latest render produced and need a render to have run
 * first. GetAjax instead reads a fresh device list and reports only each device's image.
 */
using nWebBox.DeviceProfiles;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.TreeView;
using nWebExchange;
using static nWebExchange.PlantControl;
using System;
using System.Collections;
using System.Text;
namespace nWebBox.Webserver.Html.Pages
{
	public class PlantDevicesTreeFrm : WebPage
	{
	    /// <summary>
	    /// Static, so one tree is shared by every request and replaced on each render; it is null
	    /// until the first ReplaceFields, and the lookup methods below throw NullReferenceException
	    /// before then.
	    /// </summary>
	    private static cTreeStructure _treeStructure;
	    private static cTreeDevice[] _treeDevices;
	    public static cTreeDevice[] TreeDevices
	    {
	        get
	        {
	        	return _treeDevices;
	        }
	    }
		public static string GroupImage 
		{
			get 
			{
				cHtmlImage img;
				string link;
				if (Session.cSession.CurrentGroupCriterion == cTreeDevice.GroupCriteria.PARENT) 
				{
					img = new cHtmlImage("image/GroupParent.gif", "0", string.Empty, cLanguage.t("plant_devices_treefrm.Grouping.Title"));
					// In parent grouping the link switches to class grouping; the "&amp;" keeps
					// the query separators valid inside the HTML attribute.
					link = string.Format("plant_devices_devfs.htm?group={0}&amp;DevKey={1}&amp;DevClass={2}", cTreeDevice.GroupCriteria.CLASS.ToString(), PlantControl.WebBoxDevKey, ProfileManager.WebBox.Name);
				} 
				else 
				{
					// Any criterion other than PARENT shows the class icon and links back to
					// PARENT grouping.
					img = new cHtmlImage("image/GroupClass.gif", "0", string.Empty, cLanguage.t("plant_devices_treefrm.Grouping.Title"));
					link = string.Format("plant_devices_devfs.htm?group={0}&amp;DevKey={1}&amp;DevClass={2}",cTreeDevice.GroupCriteria.PARENT.ToString(),PlantControl.WebBoxDevKey, ProfileManager.WebBox.Name);
				}
				cHtmlLink lnk = new cHtmlLink(string.Empty, link, "plant_devices_devfs", img.ToHtmlString());
				return lnk.ToHtmlString();
			}
		}
		public static string ButtonRefresh 
		{
			get 
			{
				cHtmlInput btn = new cHtmlInput("BRefresh", "submit");
				btn.Value = cLanguage.t("Buttons.Refresh");
				return btn.ToHtmlString();
			}
		}
	    protected override void ReplaceFields(
			ref CompactListener.HttpProcessorWebRequest httpReq,
			ref StringBuilder template)
	    {
			Hashtable htDeviceList = new Hashtable();
			PlantControl.GetDeviceList(ref htDeviceList);
			_treeStructure = new cTreeStructure(ref htDeviceList, Session.cSession.CurrentGroupCriterion, cTreeDevice.SortCriteria.KEY);

			_treeDevices = _treeStructure.GetDeviceTree();
			cJsBuilder jsBuilder = new cJsBuilder(ref _treeDevices);
			// Rewritten on every render, so the script file on disk matches the tree built by the
			// latest render.
			jsBuilder.WriteScriptFile(Configuration.WebServerConfiguration.RootDir + @"script\tree.js");

			cHtmlBuilder htmlBuilder = new cHtmlBuilder(ref _treeDevices);

			_metaTags["plant_devices_treefrm.DeviceTree"] = htmlBuilder.BuildTree();
			_metaTags["plant_devices_treefrm.GroupImage"] = GroupImage;
			_metaTags["plant_devices_treefrm.ButtonRefresh"] = ButtonRefresh;
	    }
		public static void GetAjax(ref CompactListener.HttpProcessorWebRequest httpReq,
			ref StringBuilder template)
		{
			int j = 0;
			Hashtable htDeviceList = new Hashtable();
			PlantControl.GetDeviceList(ref htDeviceList);

			// Output is entries of img_<escaped key>~<image> joined by "|"; for example, devices A
			// and B, with keys EscapeID leaves unchanged, give img_A~a.gif|img_B~b.gif, in the
			// unspecified order of Hashtable enumeration.
			foreach (DictionaryEntry de in htDeviceList)
			{
				cTreeDevice dev = (cTreeDevice) de.Value;
				// j counts entries so the separator goes before every entry but the first; an
				// empty device list appends nothing.
				if (j++ > 0)
				{
					template.Append("|");
				}
				template.Append(string.Format("img_{0}~{1}",cHtml.EscapeID(dev.Key),dev.Image));
			}
		}
		public static cTreeDevice[] GetChildren(string parentKey)
		{
			cTreeDevice[] children = _treeStructure.GetChildren(parentKey);
			// Array.Sort without a comparer orders by cTreeDevice's own IComparable
			// implementation.
			Array.Sort(children);
			return children;
		}
		public static cTreeDevice[] GetMembers(string group)
		{
			cTreeDevice[] members = _treeStructure.GetMembers(Session.cSession.CurrentGroupCriterion, group);
			Array.Sort(members);
			return members;
		}
		public static cTreeDevice GetSingleDevice(string devKey)
		{
			return _treeStructure.GetSingleDevice(devKey);
		}
	}
}
