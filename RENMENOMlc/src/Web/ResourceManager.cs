/*
 * Serves resource requests as bytes: GetResource sends .dml and .pdml files through
 * ContentGenerator and reads every other file from disk. For dynamic pages, the query items become
 * a Configure object and a device key is chosen, then the generated text is returned as UTF-8. The
 * WRITE_XML_TO_FILE symbol defined here keeps CreateFileName calls compiled in; without it those
 * calls vanish and the generator always gets a null file name. Constructing a ResourceManager
 * installs the shared tag-list translation.
 */
#define WRITE_XML_TO_FILE

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using RENMENO.Data.Xml.Transformation;
using RENMENO.Globalization;
using RENMENO.Web.Server;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    /// Class manages static and dynamic resources (pictures, html-pages)
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// const for dynamic resource extensions (.dml)
        /// </summary>
        public const string DynamicResourceExtension = ".dml";

        /// <summary>
        /// const for part dynamic resource extensions (.pdml)
        /// </summary>
        public const string PartDynamicResourceExtension = ".pdml";

        private const string NewTab = "__newTab";
        private const string Pagename = "__pageName";
        private const string Selected = "__selected";

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="tagListCatalog">dictionary path and filename</param>
        public ResourceManager(string tagListCatalog)
        {
            // A null or empty catalog path leaves the current shared translation untouched.
            // Otherwise a new Translation replaces it for every user of
            // ContentGenerator.TagListTranslation, including RpcUtils, whose descriptions are
            // translated once when its static fields are set up.
            if (!string.IsNullOrEmpty(tagListCatalog))
                ContentGenerator.TagListTranslation = new Translation(tagListCatalog);
        }

        /// <summary>
        /// The method is called to receive the requested resource
        /// </summary>
        /// <param name="resourceArgs"> information about the requested resource. </param>
        /// <returns> resource as byte array. </returns>
        public static ResourceResult GetResource(ResourceArgs resourceArgs)
        {
            var result = new ResourceResult();

            // ResourceFileInfo must be set before this call. The extension check is
            // case-sensitive, so a file named PAGE.DML is served as a static file.
            if (resourceArgs.ResourceFileInfo.Extension == DynamicResourceExtension
                || resourceArgs.ResourceFileInfo.Extension == PartDynamicResourceExtension)
            {
                GetDynamicResource(resourceArgs, result);
            }
            else
            {
                GetStaticResource(resourceArgs, result);
            }
            return result;
        }

        

        /// <summary>
        /// Builds the Configure for a dynamic page. Every query item whose name starts with "__"
        /// goes into GeneralSettings. The tab, new-tab and page-name items become values of the
        /// "selected", "newTab" and "pageName" objects, and each page parameter is added as given.
        /// Last, the page's own object, named after the file without its extension, gets Selected
        /// set to true.
        /// </summary>
        private static Configure CreateConfiguration(ResourceArgs resourceArgs)
        {
            var config = new Configure();

            string selectedTab = null;
            string newTab = null;

            config.RequestPlantTime = resourceArgs.PlantTime;


            foreach (string key in resourceArgs.QueryItems.Keys)
            {
                if (key.StartsWith("__"))
                {
                    config.GeneralSettings.Add(key, resourceArgs.QueryItems[key]);
                }
            }

            if (resourceArgs.QueryItems.ContainsKey(Selected))
            {
                selectedTab = resourceArgs.QueryItems[Selected];
                config.AddValue("selected", "set_Value", selectedTab);
            }

            if (resourceArgs.QueryItems.ContainsKey(NewTab))
            {
                newTab = resourceArgs.QueryItems[NewTab];
                config.AddValue("newTab", "set_Value", newTab);
            }

            // When both items are present, a second "selected" value is added, computed by
            // SelectTabs from both '_'-separated lists.
            if (selectedTab != null && newTab != null)
            {
                string selected = config.SelectTabs(selectedTab.Split('_'), newTab.Split('_'));
                config.AddValue("selected", "set_Value", selected);
            }

            if (resourceArgs.QueryItems.ContainsKey(Pagename))
            {
                config.AddValue("pageName", "set_Value", resourceArgs.QueryItems[Pagename]);
            }

            foreach (ResourcePageParameter parameter in resourceArgs.PageParameter)
            {
                config.AddValue(parameter.ObjId, parameter.MemberName, parameter.Value);
            }

            // Strips the extension from the file name: "index.dml" has its last '.' at 5, so
            // Remove(5, 4) leaves "index". A '.' is always present, because only .dml and .pdml
            // files reach this method.
            string pagenName = resourceArgs.ResourceFileInfo.Name.Remove(resourceArgs.ResourceFileInfo.Name.LastIndexOf(
                                                                             "."), resourceArgs.ResourceFileInfo.Name.
                                                                                       Length -
                                                                                   resourceArgs.ResourceFileInfo.Name.
                                                                                       LastIndexOf("."));
            config.AddValue(pagenName, "set_Selected", true);

            return config;
        }

        /// <summary>
        /// Because of the Conditional attribute, the whole call, including its directory creation,
        /// is compiled only when WRITE_XML_TO_FILE is defined.
        /// </summary>
        [Conditional("WRITE_XML_TO_FILE")]
        private static void CreateFileName(ResourceArgs resourceArgs, ref string fileName)
        {
            string name = resourceArgs.ResourceFileInfo.Name;
            string dir = Path.Combine(resourceArgs.ResourceFileInfo.DirectoryName, "xmlfiles");

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            DateTime dt = DateTime.Now;

            // The file goes into an xmlfiles folder beside the resource, named after the page plus
            // month, day and time to the second: index.dml becomes index_MMdd_HHmmss.xml. Two
            // requests for one page within the same second get the same name.
            fileName = Path.Combine(dir, name.Remove(name.LastIndexOf("."), name.Length - name.LastIndexOf(".")) + "_" +
                                         dt.ToString("MMdd_HHmmss") + ".xml");
        }

        private static void GetDynamicResource(ResourceArgs resourceArgs, ResourceResult result)
        {
            result.LastModified = RenmenoDateTime.UtcNow;

            Configure config = CreateConfiguration(resourceArgs);

            string realDeviceKey;

            // Device key order: a non-empty __deviceKey from the query wins, except that the value
            // "0:0:d" is swapped for the ContentGenerator's alternative real key when that is set.
            // Otherwise ContentGenerator.RealDeviceKey is used, or DeviceKeyMe if that is empty.
            if (resourceArgs.QueryItems.ContainsKey(ResourceArgs.DeviceKeyMeta)
                && !string.IsNullOrEmpty(resourceArgs.QueryItems[ResourceArgs.DeviceKeyMeta]))
            {
                realDeviceKey = resourceArgs.QueryItems[ResourceArgs.DeviceKeyMeta];
                if (realDeviceKey == "0:0:d"
                    && !string.IsNullOrEmpty(ContentGenerator.RealDeviceKeySunnyExplorer))
                {
                    realDeviceKey = ContentGenerator.RealDeviceKeySunnyExplorer;
                }
            }
            else if (string.IsNullOrEmpty(ContentGenerator.RealDeviceKey))
            {
                realDeviceKey = ResourceArgs.DeviceKeyMe;
            }
            else
            {
                realDeviceKey = ContentGenerator.RealDeviceKey;
            }

            string fileName = null;
            
            // Only full .dml pages get a debug file name; .pdml pages always pass null to the
            // generator.
            if (resourceArgs.ResourceFileInfo.Extension == DynamicResourceExtension)
            {
                CreateFileName(resourceArgs, ref fileName);
            }

            string xsltName = null;
            if (resourceArgs.QueryItems.ContainsKey("__xslt"))
            {
                xsltName = resourceArgs.QueryItems["__xslt"];
            }

            string output = ContentGenerator.GenerateContent(resourceArgs.ResourceFileInfo, realDeviceKey,
                                                             fileName, config, xsltName);

            var utf8encoding = new UTF8Encoding();
            result.ResponseContent = utf8encoding.GetBytes(output);
        }

        /// <summary>
        /// Reads a file whole into ResponseContent. A missing file gives IsOk false with an empty
        /// Message, and any exception gives IsOk false with the exception text in Message. The
        /// stream is closed in every case.
        /// </summary>
        private static void GetStaticResource(ResourceArgs resourceArgs, ResourceResult result)
        {
            FileStream resourceStream = null;

            try
            {
                if (!resourceArgs.ResourceFileInfo.Exists)
                {
                    result.IsOk = false;
                    return;
                }

                resourceStream = resourceArgs.ResourceFileInfo.OpenRead();

                result.ResponseContent = new byte[resourceArgs.ResourceFileInfo.Length];
                resourceStream.Read(result.ResponseContent, 0, (int)resourceArgs.ResourceFileInfo.Length);

                // ETag and LastModified both come from the file's creation time: the ETag keeps
                // only the date, in the current culture's long date format, and LastModified is
                // converted to UTC.
                result.ETag = File.GetCreationTime(resourceArgs.ResourceFileInfo.FullName).ToLongDateString();
                result.LastModified = File.GetCreationTime(resourceArgs.ResourceFileInfo.FullName).ToUniversalTime();
                result.IsOk = true;
            }
            catch (Exception ex)
            {
                string message =
                    string.Format("ResourceManager: GetStaticResource: Exception while building resource {0}: {1}",
                                  resourceArgs.ResourceFileInfo.FullName, ex.Message);

                result.Message = message;
                result.IsOk = false;
            }
            finally
            {
                if (resourceStream != null)
                    resourceStream.Close();
            }
        }
    }
}
