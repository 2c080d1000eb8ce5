using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RENMENO.Diagnostics;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    ///     Class for the site map of a SiteManager.
    /// </summary>
    public class SiteMap
    {
        /// <summary>
        ///     Site description file name.
        /// </summary>
        private readonly string _siteDescriptionFileFullname;

        /// <summary>
        ///     Version number of the site description document.
        /// </summary>
        private string _desrciptionFileVersion = string.Empty;

        /// <summary>
        /// 	HomePage
        /// </summary>
        private string _homepage = string.Empty; 

        /// <summary>
        ///     Error page name.
        /// </summary>
        private string _errorPage;

        /// <summary>
        ///     Action information.
        /// </summary>
        private readonly Dictionary<string, ActionInfo> _actionInfos = new Dictionary<string, ActionInfo>();

        /// <summary>
        ///     Mime information.
        /// </summary>
        private readonly Dictionary<string, MimeInfo> _mimeInfos = new Dictionary<string, MimeInfo>();

        /// <summary>
        ///     Constructs a site map.
        /// </summary>
        /// <param name="siteDescriptionFileFullname">
        /// Full path of the site description file.
        /// </param>
        public SiteMap(string siteDescriptionFileFullname)
        {
            // The file is parsed eagerly, so a missing or malformed site description makes
            // construction throw and no SiteMap exists.
            _siteDescriptionFileFullname = siteDescriptionFileFullname;
            ParseDescriptionFile();
        }

        /// <summary>
        ///     Gets action informations.
        /// </summary>
        /// <value>Returns a list of action infos.</value>
        public Dictionary<string, ActionInfo> ActionInfos
        {
            get { return _actionInfos; }
        }
        
        /// <summary>
        /// 	Get the DescriptionFileVersion
        /// </summary>
        public string DescriptionFileVersion 
        { 
            get { return _desrciptionFileVersion; } 
        }

        /// <summary>
        ///     Gets the error page.
        /// </summary>
        public string ErrorPage
        {
            get { return _errorPage; }
        }

        /// <summary>
        ///     Gets homepage.
        /// </summary>
        public string HomePage
        {
            get { return _homepage; }
        }

        /// <summary>
        ///     Gets mime infos.
        /// </summary>
        /// <value>Returns a list of mime infos.</value>
        public Dictionary<string, MimeInfo> MimeInfos
        {
            get { return _mimeInfos; }
        }

        /// <summary>
        ///     Gets the root node of the site description file.
        /// </summary>
        /// <returns>Returns the root node.</returns>
        /// <exception cref="Exception"> Exception if inner exception occured. </exception>
        private XmlNode GetRootNode()
        {
            try
            {
                // create xml document
                var xmlDocument = new XmlDocument();
                // With no resolver, DTDs and external entities named in the file are never fetched
                // while loading.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(_siteDescriptionFileFullname);

                // return document element
                var documentElement = xmlDocument.DocumentElement;
                return documentElement;
            }
            catch (Exception ex)
            {
                // Only the inner message is kept. The original exception type and stack trace are
                // dropped, and the file path is added for the log.
                throw new Exception(String.Format("SiteMap GetRootNode() for {0} failed.\n{1}", _siteDescriptionFileFullname, ex.Message));
            }
        }

        /// <summary>
        ///     Parses <code>Actions</code> element of the description file.
        /// </summary>
        /// <param name="actions"> <code>Actions</code> XmlNode object. </param>
        private void ParseActions(XmlNode actions)
        {
            // get file version
            var version = actions.Attributes["version"].InnerText;

            // An unknown "version" value returns silently and leaves the action table empty
            // instead of failing.
            switch (version)
            {
                case "1.0":
                    // parse some root children nodes
                    foreach (XmlNode xmlNode in actions.ChildNodes)
                    {
                        // A fresh ActionInfo is made for every child node, including skipped
                        // comments, so no state carries over between entries.
                        var actionInfo = new ActionInfo();
                        // Only comments are skipped. Any other child that is not an element, such
                        // as a text node, has no attributes and makes the name lookup throw. A
                        // missing AccessLevel or ReturnPage child also throws, because
                        // SelectSingleNode returns null. The page paths only have double
                        // backslashes replaced by the platform separator; single backslashes stay
                        // as written. A duplicate name overwrites the earlier entry, so the last
                        // one wins.
                        if (xmlNode.NodeType != XmlNodeType.Comment)
                        {
                            // get action name
                            actionInfo.Name = xmlNode.Attributes["name"].InnerText;

                            // get needed access level
                            actionInfo.AccessLevel = xmlNode.SelectSingleNode("AccessLevel").InnerText;

                            // get return page on failure
                            actionInfo.ReturnPageOnFailure =
                            // ReSharper disable RedundantToStringCall
                                      xmlNode.SelectSingleNode("ReturnPageOnFailure").InnerText.Replace("\\\\", Path.DirectorySeparatorChar.ToString());
                            // ReSharper restore RedundantToStringCall

                            // get return page on success
                            actionInfo.ReturnPageOnSuccess =
                            // ReSharper disable RedundantToStringCall
                                      xmlNode.SelectSingleNode("ReturnPageOnSuccess").InnerText.Replace("\\\\", Path.DirectorySeparatorChar.ToString());
                            // ReSharper restore RedundantToStringCall

                            // add action to actions list
                            _actionInfos[actionInfo.Name] = actionInfo;
                        }
                    }
                    // Actions are parsed before mime elements, so a failure here leaves _mimeInfos
                    // empty.
                    break;
                default: return;
            }
        }

        /// <summary>
        ///     Parses the description file.
        /// </summary>
        private void ParseDescriptionFile()
        {
            // get root node
            XmlNode rootNode = GetRootNode();

            // get file version
            _desrciptionFileVersion = rootNode.Attributes["file_version"].InnerText;

            // get homepage
            _homepage =
                // ReSharper disable RedundantToStringCall
                rootNode.Attributes["homePage"].InnerText.Replace("\\\\", Path.DirectorySeparatorChar.ToString());
            // ReSharper restore RedundantToStringCall

            // get error page
            _errorPage =
                // ReSharper disable RedundantToStringCall
                rootNode.Attributes["errorPage"].InnerText.Replace("\\\\", Path.DirectorySeparatorChar.ToString());
            // ReSharper restore RedundantToStringCall
            
            // parse actions element
            ParseActions(rootNode.SelectSingleNode("Actions"));

            // parse mime element
            ParseMimeElements(rootNode.SelectSingleNode("MimeElements"));
        }

        /// <summary>
        ///     Parses the mime elements.
        /// </summary>
        /// <param name="mimeElements"> XmlNode object within mime element information. </param>
        private void ParseMimeElements(XmlNode mimeElements)
        {
            // parse file version
            var version = mimeElements.Attributes["version"].InnerText;

            // An unknown "version" value returns silently and leaves the mime table empty.
            switch (version)
            {
                case "1.0":
                    // parse some root children nodes
                    foreach (XmlNode xmlNode in mimeElements.ChildNodes)
                    {
                        var mimeInfo = new MimeInfo();
                        // Comments are skipped, as in ParseActions. Boolean.Parse accepts only
                        // "true" or "false", in any letter case, and throws FormatException for
                        // anything else, such as "1" or "yes". A missing extension attribute or a
                        // missing Content-Encoding or Content-Type child throws. Keys are
                        // case-sensitive, so ".HTM" and ".htm" are separate entries, and a
                        // duplicate extension overwrites the earlier one.
                        if (xmlNode.NodeType != XmlNodeType.Comment)
                        {
                            // get flag for needed login
                            mimeInfo.LoginNeeded = Boolean.Parse(xmlNode.Attributes["loginNeeded"].InnerText);

                            // get suffix
                            mimeInfo.Suffix = xmlNode.Attributes["extension"].InnerText;

                            // get content encoding
                            mimeInfo.ContentEncoding = xmlNode.SelectSingleNode("Content-Encoding").InnerText;

                            // get content type
                            mimeInfo.ContentType = xmlNode.SelectSingleNode("Content-Type").InnerText;

                            // get cache control entry
                            var cacheControlNode = xmlNode.SelectSingleNode("Cache-Control");
                            // Cache-Control is optional. When it is absent, CacheControl keeps the
                            // default from MimeInfo.
                            if (cacheControlNode != null)
                            {
                                mimeInfo.CacheControl = cacheControlNode.InnerText;
                            }

                            // add mime info to list
                            _mimeInfos[mimeInfo.Suffix] = mimeInfo;
                        }
                    }

                    break;

                default: return;
            } // end switch
        }
    }
}
