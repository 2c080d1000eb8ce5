/*
 * Builds in memory the JavaScript that defines the device tree view: one configuration line, a
 * root node for the WebBox, then a node line and two ID lines for each device. The constructor
 * does all the building, so WriteScriptFile only writes the finished buffer to disk. Node text,
 * icon and link depend on the session's current group criterion and on whether a device is an
 * orphan. Each device's lines are indented by its column.
 */
using System;
using System.Text;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Session;
using nWebBox.DeviceProfiles;
using nWebBox.Webserver.TreeView.Net;
using nWbLogging;

using nWebExchange;
using static nWebExchange.PlantControl;

namespace nWebBox.Webserver.TreeView
{
    /// <summary>
    /// Klasse zum Schreiben von JavaScript-Dateien
    /// </summary>
    public class cJsBuilder
    {
        #region private members
        #region constants
        /// <summary>
        /// Indention size.
        /// </summary>
        private const byte indentSize = 3;
        #endregion
        #region private members
        /// <summary>
        /// Buffer-Variable für Quelltext.
        /// </summary>
        private StringBuilder script;
        /// <summary>
        /// Array von TreeDevices.
        /// </summary>
        private cTreeDevice[] treeDevices;
        #endregion
        #endregion
        #region public members
        #region Constructor
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="TreeDevices">Array von TreeDevices.</param>
        public cJsBuilder(ref cTreeDevice[] TreeDevices)
        {
            // Keeps the caller's array itself; buildTree reads it during construction.
            treeDevices = TreeDevices;
            // The initial capacity counts characters, not lines, and the builder grows as needed.
            script = new StringBuilder(TreeDevices.Length + 10);

            cConfiguration tmp = new cConfiguration();
            tmp.USEFRAMES = "1";
            tmp.BUILDALL = "1";
            tmp.USETEXTLINKS = "1";
            // Values are written as JavaScript literal text, so strings carry their own single
            // quotes and flags are 0 or 1.
            tmp.HIGHLIGHT = "'#000000'";
            tmp.HIGHLIGHT_BG = "'#BFCCE5'";
            tmp.HIGHLIGHT_COLOR = "1";
            tmp.STARTALLOPEN = "0";
            tmp.PRESERVESTATE = "0";
            tmp.WRAPTEXT = "0";
            // The icon path is quoted the same way; node images below are made relative to a
            // profile's image path.
            tmp.ICONPATH = String.Format("'{0}'", ProfileManager.Default.Image.Path);
                
            // The configuration line comes first, at indent level 0, before any node.
            addScriptLine(tmp.ToString(), 0);

            buildTree();
        }
        #endregion
        #region public function
        /// <summary>
        /// Schreibt das JavaScript für den TreeView-Inhalt.
        /// </summary>
        private void buildTree()
        {
            string devUrl, groupString;

            string mCaption = "";
            gNode root = null;
            string imagePath;

            DeviceProfile WebBoxProfile = ProfileManager.WebBox;
            // Strips the image path prefix: for example, a path 'img/' and a neutral image
            // 'img/wb.gif' leave 'wb.gif'. The neutral image must be at least as long as the path,
            // or Remove throws.
            imagePath = WebBoxProfile.Image.Neutral.Remove(0, WebBoxProfile.Image.Path.Length);

            // The root gets the fixed JavaScript name deviceTree and links to the WebBox device
            // page with its key and profile name.
            root = new gNode(
                    "deviceTree",
                    "<b>WebBox</b>",
                    imagePath,
                    String.Format("plant_devices_devfrm_webbox.htm?DevKey={0}&amp;DevClass={1}", nWebExchange.PlantControl.WebBoxDevKey, ProfileManager.WebBox.Name));

            //0
            addScriptLine(root.ToString(), 0);
            //1
            addScriptLine(new ID("deviceTree", "xID", "deviceTree").ToString(), 0);
            //2
            addScriptLine(new ID("deviceTree", "imgID", String.Format("img_{0}", "deviceTree")).ToString(), 0);

            for (int i = 0; i < treeDevices.Length; i++)
            {
                cTreeDevice tmpDevice = treeDevices[i];

                // Null entries in the array produce no output.
                if (tmpDevice == null)
                    continue;

                // Icon choice: orphans show the profile's error image, top-level devices in CLASS
                // grouping show the profile's neutral image, and all other devices show their own
                // image.
                if (tmpDevice.IsOrphan)
                {
                    imagePath = tmpDevice.Profile.Image.Error;
                }
                else if (cSession.CurrentGroupCriterion == cTreeDevice.GroupCriteria.CLASS && tmpDevice.IsLogicalTopLevelDevice)
                {
                    imagePath = tmpDevice.Profile.Image.Neutral;
                }
                else
                {
                    imagePath = tmpDevice.Image;
                }

                // Same prefix removal as for the root, so every chosen image must be at least as
                // long as the device profile's image path.
                imagePath = imagePath.Remove(0, tmpDevice.Profile.Image.Path.Length);
                

                // A key equal to the profile name marks a class-level node, which links to the
                // multi-device page.
                if (tmpDevice.Profile.Name == tmpDevice.Key)                
                    devUrl = "plant_devices_devfrm_multi.htm";                
                else                
                    devUrl = "plant_devices_devfrm.htm";                

                // The separators are written as &amp; so the query stays valid once the link is
                // placed in HTML.
                groupString = String.Format("{0}?DevKey={1}&amp;DevClass={2}&amp;group={3}", devUrl, tmpDevice.Key, tmpDevice.Profile.Name, cSession.CurrentGroupCriterion.ToString());

                // Orphans hang directly under the root instead of under a parent, and their
                // caption is the key plus ORPHAN, for example 'Inv1 (ORPHAN)'.
                if (tmpDevice.IsOrphan)
                {
                    mCaption = String.Format("{0} ({1})", tmpDevice.Key, "ORPHAN");

                    gNode gn = new gNode(null, mCaption, imagePath, groupString);
                    addScriptLine(new InsNode(tmpDevice.JsVarName, root.JsVarName, gn).ToString(), tmpDevice.Column);
                }
                else
                {
                    // Create group criterion depended tree.
                    switch (cSession.CurrentGroupCriterion)
                    {
                        // Parent is parent device
                        case cTreeDevice.GroupCriteria.PARENT:
                            // In PARENT grouping the caption is the key, with the child count in
                            // bold when there are children, for example 'Inv1 (<b>3</b>)'.
                            if (tmpDevice.HasChildren)                            
                                mCaption = String.Format("{0} (<b>{1}</b>)", tmpDevice.Key, tmpDevice.ChildCount);                            
                            else
                                mCaption = String.Format("{0}", tmpDevice.Key);                            
                            break;

                        // Up to the device class level
                        case cTreeDevice.GroupCriteria.CLASS:
                            // In CLASS grouping, top-level nodes show the profile name instead of
                            // the key, with the same optional bold child count.
                            if (tmpDevice.IsLogicalTopLevelDevice)
                            {
                                if (tmpDevice.HasChildren)                                
                                    mCaption = String.Format("{0} (<b>{1}</b>)", tmpDevice.Profile.Name, tmpDevice.ChildCount);                                
                                else
                                     mCaption = String.Format("{0}",tmpDevice.Profile.Name);                                
                            }
                            else
                            {
                                if (tmpDevice.HasChildren)                                
                                    mCaption = String.Format("{0} (<b>{1}</b>)", tmpDevice.Key, tmpDevice.ChildCount);                                
                                else
                                     mCaption = String.Format("{0}",tmpDevice.Key);                                
                            }
                            break;
                    }

                    gNode gn = new gNode(null, mCaption, imagePath, groupString);                    
                    addScriptLine(new InsNode(tmpDevice.JsVarName, tmpDevice.JsParentVarName, gn).ToString(), tmpDevice.Column);
                }

                // Both IDs pass the key through cHtml.EscapeID; the image ID is the same string
                // with the prefix img_.
                addScriptLine(new ID(tmpDevice.JsVarName, "xID", cHtml.EscapeID(tmpDevice.Key)).ToString(), tmpDevice.Column);
                addScriptLine(new ID(tmpDevice.JsVarName, "imgID", String.Format("img_{0}", cHtml.EscapeID(tmpDevice.Key))).ToString(), tmpDevice.Column);
            }
        }
        /// <summary>
        /// Fügt eine Zeile zum Script hinzu.
        /// </summary>
        /// <param name="Line">Anzufügende Zeile.</param>
        /// <param name="IndentLevel">Einrückungstiefe in Spaces.</param>
        private void addScriptLine(string Line, int IndentLevel)
        {
            string indent = String.Empty;
            // The indent is indentSize spaces per level, so level 2 gives 6 spaces and level 0 or
            // below gives none.
            for (int i = 0; i < indentSize * IndentLevel; i++)
                indent += ' ';

            // Each line ends with CRLF.
            script.Append(indent + Line + "\r\n");
        }
        /// <summary>
        /// Schreibt das gesamte Script in eine Datei.
        /// </summary>
        /// <param name="Path">Dateiname.</param>
        public void WriteScriptFile(string Path)
        {
            System.IO.StreamWriter strmWriter = null;
            try
            {
                // Passing false overwrites any existing file at Path.
                strmWriter = new System.IO.StreamWriter(Path, false);
                strmWriter.Write(script.ToString());
                strmWriter.Flush();
            }
            catch (Exception ex)
            {
                // A failure is only logged to the installer event log; the caller gets no
                // exception and no result.
                nWbLogging.cEventLog.Installer.Error((evt)UserFileErrors.TreeviewScriptFileWriteFailed,
                													String.Format("Treeeview -> WriteScriptFile failed: {0}", ex.Message));
            }
            finally
            {
                // Closes the writer whether or not writing failed.
                if (strmWriter != null)
                    strmWriter.Close();
            }
        }
        #endregion
        #endregion
    }
}
