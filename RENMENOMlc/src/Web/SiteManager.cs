/*
 * Serves the device's web pages and form posts for HTTP GET and POST requests. Each request is
 * filtered by the enabled flag and the loopback rule, then checked for login and session rules. It
 * is then resolved either to an action method found by reflection or to a file under the root
 * directory, and the content is sent with headers from the site map's mime entries. A posted save
 * writes form values to device parameters through the access handler, and may redirect and log out
 * when the network address changes. The login action counts failed attempts, delays each failure
 * and locks further attempts until a timed reset. The session, access handler, site map, last URL,
 * category and fault counter are static, so all instances share them; the constructor must run
 * before any request because it builds the session, site map and action table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Data.Xml.Transformation;
using RENMENO.Diagnostics;
using RENMENO.Globalization;
using RENMENO.Utilities;
using RENMENO.Web.Server;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    /// Because most state is static, a second instance's constructor replaces the access handler,
    /// session and site map that an earlier instance also uses.
    /// </summary>
    public class SiteManager : HttpBaseModule, ISiteManager
    {
        #region Member fields

        private const string ExpiresDynamicPages = "Thu, 01 Jan 1970 00:00:00 GMT";

        /// <summary>
        /// Query keys starting with this prefix carry password-style values: SetParameters strips
        /// the prefix to get the address and writes the value only if it matches
        /// PasswordRegexPattern. For the plant time address, the prefixed key instead holds the
        /// comparison value.
        /// </summary>
        private const string IndicatePasswordPrefix = "_";

        /// <summary>
        /// Presence of this query key, together with a valid session, makes PerformRequest write
        /// the posted values through SetParameters.
        /// </summary>
        private const string SaveButton = "__saveButton";

        /// <summary>
        /// Query key whose value GridGuard passes as the code for a grid login.
        /// </summary>
        private const string GridGuardCode = "__gridGuard";

        /// <summary>
        /// Accepts 0 to 12 characters from letters, digits, ?, _, ! and -. For example "abc_12!"
        /// matches, but "pass word" fails because of the space and a 13-character value fails on
        /// length.
        /// </summary>
        private const string PasswordRegexPattern = "^[0-9a-zA-Z?_!\\-]{0,12}$";

        /// <summary>
        /// Milliseconds that each failed login blocks the request thread (5 seconds).
        /// </summary>
        private const int LoginFaultInterrruptTime = 5000;

        /// <summary>
        /// Milliseconds the reset thread waits before clearing the fault counter: 900000 ms is 15
        /// minutes.
        /// </summary>
        private const int AvoidLoginTimeout = 900000;

        /// <summary>
        /// Once the fault counter reaches this value, Login stops calling DeviceLogin until
        /// ResetLoginFaultCounter's thread clears the counter.
        /// </summary>
        private const int LoginFaultCounterMax = 4;

        private const string NotFoundImageName = "pixel.gif";

        /// <summary>
        /// These address strings are compared with posted query keys in SetParameters. The three
        /// country-setting addresses are collected into a separate list that is written after all
        /// other items.
        /// </summary>
        private static readonly string _cntrySettingsDtFmtLri = new OdbAddress(26624, 8615808u).ToString();

        private static readonly string _cntrySettingsNumFmtLri = new OdbAddress(26624, 8616576u).ToString();

        private static readonly string _cntrySettingsTmFmtLri = new OdbAddress(26624, 8617088u).ToString();

        /// <summary>
        /// GetRedirectString needs both the IP and DHCP keys in the query to consider a redirect;
        /// it reads their stored values through new addresses built from the same numbers.
        /// </summary>
        private static readonly string _ethIp = new OdbAddress(26624, 11215232u).ToString();

        private static readonly string _ethDhcpIsOn = new OdbAddress(26624, 11214464u).ToString();

        /// <summary>
        /// The plant time parameter is written only when a prefixed copy of its key was posted and
        /// differs from the plain value.
        /// </summary>
        private static readonly string _plantTimeLri = new OdbAddress(26624, 10690432u).ToString();

        /// <summary>
        /// A posted value for this key must parse as an integer port; port 80 is accepted as is,
        /// and any other port only if PortScanner reports it reachable on loopback.
        /// </summary>
        private static readonly string _httpPortLri = new OdbAddress(26624, 11229056u).ToString();

        /// <summary>
        /// Writing any of these three password addresses sets ForceWrite on the access handler for
        /// the whole save; SetParameters clears it again afterwards.
        /// </summary>
        private static readonly string _acsPwdIstLri = new OdbAddress(26626, 8658688u).ToString();

        private static readonly string _acsPwdSvcLri = new OdbAddress(26628, 8658944u).ToString();

        private static readonly string _acsPwdDvlpLri = new OdbAddress(26630, 8659200u).ToString();

        /// <summary>
        /// Held as an OdbAddress rather than a string because Login passes it directly to
        /// GetParameter and to the written Item.
        /// </summary>
        private static readonly OdbAddress _languageLri = new OdbAddress(26624, 8616064u);

        /// <summary>
        /// Static and overwritten by every constructor, so it is the handler of the most recently
        /// built instance.
        /// </summary>
        private static IAccessHandler _accessHandler;

        // The last requested url that was requestend with the first level (p)dml with some query items //
        private static string _lastRequestedUrl;

        /// <summary>
        /// Incremented just before the try in PerformRequest and decremented in its finally.
        /// Requests rejected by the earlier early returns are never counted.
        /// </summary>
        private static int _requestInProgressCounter;

        /// <summary>
        /// Category chosen by the latest .dml request. A .pdml request naming another category gets
        /// the empty page, and null turns this check off.
        /// </summary>
        private static string _lastSelectedCategory;

        /// <summary>
        /// Current login state. It is replaced on each successful login and whenever
        /// UseSessionControl changes; its Valid flag gates pages that need a login.
        /// </summary>
        private static Session _session;

        /// <summary>
        /// Maps action names to attributed methods. It is filled once in the constructor, and a
        /// duplicate action name makes Dictionary.Add throw there.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> _actionMethods = new Dictionary<string, MethodInfo>();

        private readonly WebServer _webserver;

        /// <summary>
        /// Replaced by the constructor through SetSiteManagerConfiguration; the current object is
        /// also the lock taken by PerformGetRequest and PerformPostRequest.
        /// </summary>
        private SiteManagerConfiguration _configuration = new SiteManagerConfiguration();

        /// <summary>
        /// Until this is set to true, PerformRequest returns without sending any response.
        /// </summary>
        private bool _enabled = false;

        /// <summary>
        /// Static default passed to every Session built without a login, so a change through the
        /// property affects all instances.
        /// </summary>
        private static bool _useSessionControl = true;

        private static SiteMap _siteMap;

        /// <summary>
        /// Number of failed logins. It is reset to zero by a successful login or by the reset
        /// thread after AvoidLoginTimeout.
        /// </summary>
        private static int _loginFaultCounter;

        #endregion

        #region Constructor

        /// <summary>
        /// The configuration must be applied before the translation and site map are loaded,
        /// because both paths come from Configuration; a null configuration would make the
        /// CultureDirectory access throw.
        /// </summary>
        public SiteManager(WebServer webServer, IAccessHandler accessHandler, SiteManagerConfiguration configuration)
        {
            _webserver = webServer;
            _accessHandler = accessHandler;

            // Replaces any session created by an earlier instance, so an existing login is
            // discarded.
            _session = new Session(_useSessionControl);

            SetSiteManagerConfiguration(configuration);

            ContentGenerator.AccessHandler = accessHandler;
            // The tag-list title translations are loaded from a fixed file name in the culture
            // directory and handed to the static ContentGenerator.
            ContentGenerator.TagListTranslation = new Translation(Path.Combine(Configuration.CultureDirectory, "TagList.All.TagListTitles.xml"));

            _siteMap = new SiteMap(Path.Combine(Configuration.RootDirectory, "SiteMap.xml"));

            // Requires _siteMap-independent reflection only, and fills _actionMethods before any
            // request can dispatch an action.
            DetermineActionMethods();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter does nothing when the value is unchanged; otherwise it builds a fresh
        /// Session, which drops any current login.
        /// </summary>
        public bool UseSessionControl
        {
            get
            {
                return _useSessionControl;
            }
            set
            {
                if (_useSessionControl == value)
                    return;

                _useSessionControl = value;

                _session = new Session(_useSessionControl);
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public SiteManagerConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
        }

        public string LastRequestedUrl
        {
            get
            {
                return _lastRequestedUrl;
            }
        }

        /// <summary>
        /// True while at least one request is between the counter increment and the finally block
        /// in PerformRequest.
        /// </summary>
        public bool RequestInProgress
        {
            get
            {
                return _requestInProgressCounter > 0;
            }
        }

        public int RequestInProgressCounter
        {
            get
            {
                return _requestInProgressCounter;
            }
        }

        public SiteMap SiteMap
        {
            get
            {
                return _siteMap;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets content generation, logs out of the access handler and then ends the web session.
        /// It is used by the logout action, the auto-logout event and a save that triggers a
        /// redirect.
        /// </summary>
        public void Logout()
        {
            Logging.WriteLine(MessageType.Information, "Logout for " + _webserver.Session.PeerManager.RequestingPeer);

            ContentGenerator.ResetConfiguration();
            _accessHandler.Logout();
            _session.Logout();
        }

        /// <summary>
        /// Get and post take the same path, and both lock on the configuration object, so requests
        /// through this manager run one at a time.
        /// </summary>
        public void PerformGetRequest(HttpProcessorWebRequest httpReq)
        {
            lock (_configuration)
            {
                PerformRequest(httpReq);
            }
        }

        public void PerformPostRequest(HttpProcessorWebRequest httpReq)
        {
            lock (_configuration)
            {
                PerformRequest(httpReq);
            }
        }

        /// <summary>
        /// Replaces the configuration without checks; later requests lock on and read the new
        /// object.
        /// </summary>
        public void SetSiteManagerConfiguration(SiteManagerConfiguration siteManagerConfiguration)
        {
            _configuration = siteManagerConfiguration;
        }

        /// <summary>
        /// Runs the whole request pipeline: gatekeeping, login checks, optional save, then action
        /// or file resolution, headers and the response. Socket errors are swallowed, while other
        /// errors are logged and answered with the error page.
        /// </summary>
        public void PerformRequest(HttpProcessorWebRequest httpReq)
        {
            if (_enabled == false)
                return;

            // The request's own peer: the session's RequestingPeer holds the latest caller of any thread.
            if (_configuration.AllowExternalAccess == false && IPAddress.IsLoopback(((IPEndPoint)httpReq.WorkingSocketManager.WorkingSocket.RemoteEndPoint).Address) == false)
                return;

            // Recorded before the login check, so that after a successful login Login can reuse
            // the query part of this URL.
            if (httpReq.RequestUri.Extension == ".dml")
            {
                _lastRequestedUrl = httpReq.RequestUri.RelativeUriWithQuery;
            }

            // Counting starts only after the enabled and loopback checks, so requests refused
            // there never change the counter.
            _requestInProgressCounter++;

            var resourceArgs = new ResourceArgs(RenmenoDateTime.UtcNow);

            // Only query strings longer than one character are parsed; a lone character such as
            // "?" adds no items.
            if (httpReq.RequestUri.QueryParameterString != null && httpReq.RequestUri.QueryParameterString.Length > 1)
            {
                resourceArgs.SetQueryItems(httpReq.RequestUri.QueryParameterString);
            }

            try
            {
                // When CanReplyRequest returns false it has already sent a login, logged-out or
                // empty page, so nothing more is sent here.
                if (CanReplyRequest(httpReq, resourceArgs) == false)
                    return;

                // remember the category a .dml page selects: .pdml requests of another category are ignored
                if (httpReq.RequestUri.Extension == ".dml")
                {
                    if (resourceArgs.QueryItems.ContainsKey("__selectedCategory"))
                    {
                        _lastSelectedCategory = resourceArgs.QueryItems["__selectedCategory"];
                    }
                    else
                    {
                        _lastSelectedCategory = null;
                    }
                }

                // The redirect is decided before the values are written, because GetRedirectString
                // compares the posted IP and DHCP values with the stored ones. A non-null result
                // (including an empty string) sends the redirect page, saves the values and logs
                // out. A null result saves the values and continues to the normal resource.
                if (resourceArgs.QueryItems.ContainsKey(SaveButton) && _session.Valid)
                {
                    var redirect = GetRedirectString(resourceArgs);
                    if (redirect != null)
                    {
                        ReturnRedirect(resourceArgs, httpReq, redirect);
                    }

                    SetParameters(resourceArgs.QueryItems);

                    if (redirect != null)
                    {
                        Logout();
                        return;
                    }
                }

                // A rooted or ".." path is kept as FileInfo resolves it, which is why the root
                // check below is needed.
                resourceArgs.ResourceFileInfo = new FileInfo(Path.Combine(Configuration.RootDirectory,
                                                                          httpReq.RequestUri.Path));

                // For example, with root "C:\web" a path "../other/x.txt" resolves outside the
                // root, so the request ends without any response.
                if (httpReq.RequestUri.IsAction == false && IsInsideRootDirectory(resourceArgs.ResourceFileInfo) == false)
                    return;

                if (httpReq.RequestUri.IsAction)
                {
                    // The action method is invoked through reflection with the resource arguments
                    // and the action name. The file of its ResourceResult becomes the page to
                    // send, and a null result or an unknown action produces the error page
                    // instead.
                    if (_actionMethods.ContainsKey(httpReq.RequestUri.Action))
                    {
                        var methodInfo = _actionMethods[httpReq.RequestUri.Action];
                        var resourceResult = (ResourceResult)methodInfo.Invoke(this,
                                                                               new object[] { resourceArgs, httpReq.RequestUri.Action });

                        if (resourceResult == null)
                        {
                            ReturnErrorPage("Developing", "Action method did not return result (Action: " + httpReq.RequestUri.Action + ")", resourceArgs, httpReq);
                            return;
                        }

                        resourceArgs.ResourceFileInfo = resourceResult.ResourceFileInfo;
                    }
                    else
                    {
                        ReturnErrorPage("Developing", "Unknown action (Action: " + httpReq.RequestUri.Action + ")", resourceArgs, httpReq);
                        return;
                    }
                }
                else if (resourceArgs.ResourceFileInfo.Exists == false)
                {
                    // A missing .gif, .jpg, .png or .xslt file is replaced by pixel.gif in the
                    // same folder. Any other missing file gets no response, except inside a folder
                    // named "culture", where the error page is sent.
                    if (resourceArgs.ResourceFileInfo.Extension.Equals(".gif",
                                                                       StringComparison.InvariantCultureIgnoreCase) == false &&
                        resourceArgs.ResourceFileInfo.Extension.Equals(".jpg",
                                                                       StringComparison.InvariantCultureIgnoreCase) == false &&
                        resourceArgs.ResourceFileInfo.Extension.Equals(".png",
                                                                       StringComparison.InvariantCultureIgnoreCase) == false &&
                        resourceArgs.ResourceFileInfo.Extension.Equals(".xslt",
                                                                       StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        if (resourceArgs.ResourceFileInfo.Directory != null &&
                            resourceArgs.ResourceFileInfo.Directory.Name == "culture")
                        {
                            ReturnErrorPage("Developing", "Resource does not exist (Resource: " +
                                                          resourceArgs.ResourceFileInfo.FullName + ")",
                                            resourceArgs, httpReq);
                        }

                        return;
                    }

                    // Swaps the file name in the full path; for example "C:\web\img\logo.png"
                    // becomes "C:\web\img\pixel.gif".
                    resourceArgs.ResourceFileInfo =
                        new FileInfo(resourceArgs.ResourceFileInfo.FullName.Replace(
                            resourceArgs.ResourceFileInfo.Name, NotFoundImageName));
                }

                // The resource is loaded before its extension is checked against the site map, so
                // an unmapped extension still costs a resource load before the error page.
                var resourceResult2 = ResourceManager.GetResource(resourceArgs);

                if (_siteMap.MimeInfos.ContainsKey(resourceArgs.ResourceFileInfo.Extension) == false)
                {
                    string message =
                        "No mime type handling for extension " + resourceArgs.ResourceFileInfo.Extension +
                        " (filename: " + resourceArgs.ResourceFileInfo.Name + ")";
                    ReturnErrorPage("Developing", message, resourceArgs, httpReq);
                    return;
                }

                httpReq.Response.ContentType = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].ContentType;
                // Formats in RFC 1123 style with the en-US culture so that day and month names
                // stay English whatever the system culture is.
                httpReq.Response.LastModified = resourceResult2.LastModified.ToString(
                    "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
                httpReq.Response.ETag = resourceResult2.ETag;

                // Cache-Control is set only when the site map entry has a non-empty value.
                if (_siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl.Length > 0)
                {
                    httpReq.Response.CacheControl = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl;
                }

                if (resourceArgs.ResourceFileInfo.Extension == ".dml" || resourceArgs.ResourceFileInfo.Extension == ".pdml")
                {
                    httpReq.Response.Pragma = "no-cache";
                    httpReq.Response.Expires = ExpiresDynamicPages;
                }

                SendBaseResponse(httpReq, resourceResult2.ResponseContent);
            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                // Builds a log line from the exception type, the stack-trace text from the first
                // "RENMENO." frame up to the next newline (or to the end when none follows), the
                // message, and each inner exception's message followed by a newline.
                int start = e.StackTrace.IndexOf("RENMENO.", StringComparison.OrdinalIgnoreCase);
                int length = (e.StackTrace.IndexOf("\n", start, StringComparison.OrdinalIgnoreCase) >= 0) ? e.StackTrace.IndexOf("\n", start, StringComparison.OrdinalIgnoreCase) - start : e.StackTrace.Length - start;
                string errMsg = e.GetType()
                               .FullName + " in " + e.StackTrace.Substring(start, length) + " " + e.Message;

                Exception ex = e.InnerException;
                while (ex != null)
                {
                    errMsg += ex.Message + "\n";
                    ex = ex.InnerException;
                }

                Logging.WriteLine(MessageType.Error, "RENMENO.Mlc.Web.SiteManager.PerformRequest: " + errMsg);
                // The error page shows the short type name and the message followed by the full
                // stack trace.
                ReturnErrorPage(e.GetType()
                                 .Name, e.Message + "\n" + e.StackTrace, resourceArgs, httpReq);
            }
            finally
            {
                _requestInProgressCounter--;
            }
        }

        /// <summary>
        /// Compares the resolved file against the full root path with a trailing separator added,
        /// so root "C:\web" accepts "C:\web\a.dml" but rejects "C:\website\a.dml". An empty root
        /// means the current directory, and the comparison ignores case.
        /// </summary>
        private bool IsInsideRootDirectory(FileInfo fileInfo)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(Configuration.RootDirectory) ? "." : Configuration.RootDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            return fileInfo.FullName.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetRedirectString(ResourceArgs resourceArgs)
        {
            if (!resourceArgs.QueryItems.ContainsKey(_ethIp) || !resourceArgs.QueryItems.ContainsKey(_ethDhcpIsOn))
            {
                return null;
            }

            // Reads the stored DHCP flag and IP through the access handler and takes the first
            // item of each collection as an XmlItem.
            ItemCollection temp = _accessHandler.GetParameter(new OdbAddress(26624, 11214464u));
            var currentDhcp = (XmlItem) temp[0];
            temp = _accessHandler.GetParameter(new OdbAddress(26624, 11215232u));

            var currentIp = (XmlItem) temp[0];

            if (resourceArgs.QueryItems[_ethDhcpIsOn] == "Yes")
            {
                if (currentDhcp.ValueString != "Yes")
                {
                    // Dhcp old is no && no redirection
                    return string.Empty;
                }
                // Dhcp old is yes
                return null;
            }

            // Dhcp new is no

            try
            {
                IPAddress newIp = IPAddress.Parse(resourceArgs.QueryItems[_ethIp]);
                IPAddress currentIpAsStr = IPAddress.Parse(currentIp.ValueString);
                if (newIp != null)
                {
                    if (newIp.Equals(currentIpAsStr) == false || currentDhcp.ValueString == "Yes")
                    {
                        // Redirect
                        return "http://" + newIp.ToString();
                    }
                }
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }

            return null;
        }

        #region login and logout methods

        /// <summary>
        /// Maps the fault count to a message key: 0 or less gives null, and 1 gives
        /// "invalidPassword" unless ignoreFirstFailure makes it null. Then 2 gives
        /// "invalidPassword2", 3 (one below the maximum) gives "invalidPassword1", and 4 or more
        /// gives "invalidPasswordLock".
        /// </summary>
        private static string GetLoginMessage(bool ignoreFirstFailure)
        {
            if (_loginFaultCounter <= 0) return null;

            if (_loginFaultCounter == 1)
            {
                return ignoreFirstFailure ? null : "invalidPassword";
            }
            if (_loginFaultCounter == 2)
            {
                return "invalidPassword2";
            }

            if (_loginFaultCounter == LoginFaultCounterMax - 1)
            {
                return "invalidPassword1";
            }

            return "invalidPasswordLock";
        }

        /// <summary>
        /// Set while a reset thread is waiting, so repeated lock-outs start no second thread.
        /// </summary>
        private static bool _resetIsAlreadyCalled;

        /// <summary>
        /// Starts one thread that sleeps for AvoidLoginTimeout, then zeroes the fault counter and
        /// clears the flag; calls made while a thread is pending return at once.
        /// </summary>
        private static void ResetLoginFaultCounter()
        {
            if (_resetIsAlreadyCalled) return;
            _resetIsAlreadyCalled = true;

            var resetThread = new Thread(delegate()
                {
                    Thread.Sleep(AvoidLoginTimeout);
                    _loginFaultCounter = 0;
                    _resetIsAlreadyCalled = false;
                });

            resetThread.Start();
        }

        /// <summary>
        /// Turns the posted query into device parameter items with trimmed values and the current
        /// UTC timestamp. Ordinary items and country-setting items are written to the device named
        /// by "__deviceKey" in two separate calls. A missing "__deviceKey" makes the indexer throw,
        /// and ForceWrite is cleared in finally even if a write fails.
        /// </summary>
        private static void SetParameters(IDictionary<string, string> queryItems)
        {
            var items = new List<ItemBase>();
            var countrySettingItems = new List<ItemBase>();

            foreach (KeyValuePair<string, string> queryItem in queryItems)
            {
                // Keys with a double underscore, such as the save button, device key and category,
                // are control values, not parameters.
                if (queryItem.Key.StartsWith("__"))
                    continue;

                // Only a single whitespace character is skipped; a longer all-space value passes
                // and is written as an empty string after trimming.
                if (queryItem.Value.Length == 1 && string.IsNullOrEmpty(queryItem.Value.Trim()))
                    continue;

                string lri;
                if (queryItem.Key.StartsWith(IndicatePasswordPrefix))
                {
                    // Empty or pattern-breaking password values are dropped silently; for example
                    // a 13-character value is not written.
                    if (queryItem.Value == string.Empty || !Regex.IsMatch(queryItem.Value, PasswordRegexPattern))
                        continue;

                    lri = queryItem.Key.TrimStart(IndicatePasswordPrefix.ToCharArray());
                    if (lri == _acsPwdIstLri || lri == _acsPwdSvcLri || lri == _acsPwdDvlpLri)
                    {
                        _accessHandler.ForceWrite = true;
                    }
                }
                else
                {
                    lri = queryItem.Key;
                }

                // The check uses the raw key, so a password-prefixed port key is not probed. A
                // value that fails to parse throws inside the try, and that item is skipped.
                if (queryItem.Key == _httpPortLri)
                {
                    try
                    {
                        int port = int.Parse(queryItem.Value);
                        if (port != 80 && !PortScanner.IsPortAccessible(IPAddress.Loopback.ToString(), port))
                            continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                ItemBase item = new Item { OdbAddress = new OdbAddress(lri), ValueString = queryItem.Value.Trim(), Timestamp = RenmenoDateTime.UtcNow };

                if (lri == _cntrySettingsDtFmtLri || lri == _cntrySettingsNumFmtLri || lri == _cntrySettingsTmFmtLri)
                {
                    countrySettingItems.Add(item);
                }
                else if (lri != _plantTimeLri ||
                         (queryItems.ContainsKey(IndicatePasswordPrefix + _plantTimeLri) &&
                          queryItems[_plantTimeLri] != queryItems[IndicatePasswordPrefix + _plantTimeLri]))
                {
                    items.Add(item);
                }
            }

            try
            {
                // Both writes use the same device key, and the country settings go second, after
                // the other items.
                _accessHandler.SetParameter(new DeviceAddress(queryItems["__deviceKey"]), items.ToArray());
                _accessHandler.SetParameter(new DeviceAddress(queryItems["__deviceKey"]), countrySettingItems.ToArray());
            }
            finally
            {
                _accessHandler.ForceWrite = false;
            }
        }

        /// <summary>
        /// Renders culture/Redirect.dml with a "redirect" page parameter that holds the target (an
        /// empty string when DHCP was switched on) and sends it with the usual headers.
        /// </summary>
        private void ReturnRedirect(ResourceArgs resourceArgs, HttpProcessorWebRequest httpReq, string newIp)
        {
            resourceArgs.PageParameter.Add(new ResourcePageParameter("redirect", "Value", newIp));
            resourceArgs.ResourceFileInfo = new FileInfo(Path.Combine(Configuration.RootDirectory, Path.Combine("culture", "Redirect.dml")));

            var resultResource = ResourceManager.GetResource(resourceArgs);

            httpReq.Response.ContentType = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].ContentType;
            httpReq.Response.LastModified = resultResource.LastModified.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
            httpReq.Response.ETag = resultResource.ETag;

            if (_siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl.Length > 0)
            {
                httpReq.Response.CacheControl = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl;
            }

            SendBaseResponse(httpReq, resultResource.ResponseContent);
        }

        /// <summary>
        /// Checks if a request is alloed to answer
        /// </summary>
        /// <param name="httpReq">the web request</param>
        /// <param name="resourceArgs">previously defined resource args in webrequest</param>
        /// <returns>true if reply is allowed</returns>
        private bool CanReplyRequest(HttpProcessorWebRequest httpReq, ResourceArgs resourceArgs)
        {
            // No login needed and no action needed
            if ((_siteMap.MimeInfos.ContainsKey(httpReq.RequestUri.Extension) == false ||
                 _siteMap.MimeInfos[httpReq.RequestUri.Extension].LoginNeeded == false) &&
                httpReq.RequestUri.IsAction == false)
                return true;

            // Login is needed
            if (_session.Valid == false && httpReq.RequestUri.Action != "login")
            {
                // send error page for pdml files and login page for all others
                if (httpReq.RequestUri.Extension == ".pdml")
                {
                    // A .pdml fragment gets the small logged-out page instead of a full login
                    // page.
                    ReturnLogedOutPage(resourceArgs, httpReq);
                }
                else
                {
                    ReturnLoginPage(resourceArgs, httpReq, false);
                }

                return false;
            }

            // With single access, the caller's address must equal the session's. An IPv6 scope
            // suffix such as "%3" is stripped before comparing, as Login also does when storing
            // it.
            if (!_configuration.AllowMultipleAccess && _session.Valid)
            {
                var remoteIpAddress = ((IPEndPoint)httpReq.WorkingSocketManager.WorkingSocket.RemoteEndPoint).Address.ToString();
                if (httpReq.WorkingSocketManager.WorkingSocket.RemoteEndPoint.AddressFamily == AddressFamily.InterNetworkV6 &&
                    remoteIpAddress.IndexOf("%") > 0)
                {
                    remoteIpAddress = remoteIpAddress.Substring(0, remoteIpAddress.IndexOf("%"));
                }
                // N.B. AddressFamily might also is PF_INET if IpAddress was mapped to IpV6

                if (!remoteIpAddress.Equals(_session.IpAddress))
                {
                    // Logged in from another ip-address
                    if (httpReq.RequestUri.Extension == ".pdml")
                    {
                        ReturnLogedOutPage(resourceArgs, httpReq);
                    }
                    else
                    {
                        // A fresh ResourceArgs is used so that the rejected request's query items
                        // and parameters do not reach the login page.
                        ReturnLoginPage(new ResourceArgs(RenmenoDateTime.UtcNow), httpReq, true);
                    }

                    return false;
                }
            }

            // check if deviceID and selectedCategoryId are the same as in session
            // in other wise ignore the request
            if (httpReq.RequestUri.Extension == ".pdml")
            {
                // Drops .pdml polls aimed at a device other than the current one, answering them
                // with the empty page.
                if (resourceArgs.QueryItems.ContainsKey("__deviceKey") && ((Device)ContentGenerator.CurrentDevice).DeviceAddress.ToString() != resourceArgs.QueryItems["__deviceKey"])
                {
                    Logging.WriteMessage(new LogMessage { Function = "CanReplyRequest", Message = "Ignore request because of wrong device key: " + httpReq.RequestUri.AbsolutePath });
                    ReturnEmptyPage(resourceArgs, httpReq);
                    return false;
                }
                if (resourceArgs.QueryItems.ContainsKey("__selectedCategory") &&
                    _lastSelectedCategory != null &&
                    resourceArgs.QueryItems["__selectedCategory"] != _lastSelectedCategory)
                {
                    Logging.WriteMessage(new LogMessage { Function = "CanReplyRequest", Message = "Ignore request because of wrong category: " + httpReq.RequestUri.AbsolutePath });
                    ReturnEmptyPage(resourceArgs, httpReq);
                    return false;
                }
            }

            // Trigger is called only for non-.pdml requests with a valid session, so .pdml
            // requests never call it.
            if (httpReq.RequestUri.Extension != ".pdml")
                if (_session.Valid) 
                    _session.Trigger();

            return true;
        }

        /// <summary>
        /// Determines the methods for actions and puts them in a a dictionary
        /// with the action name as key and the method it self as value
        /// </summary>
        private void DetermineActionMethods()
        {
            // Only non-public instance methods are scanned, and an attribute counts only when its
            // exact type is ActionMethodAttribute.
            MethodInfo[] allmethods = GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (MethodInfo methodInfo in allmethods)
            {
                foreach (Attribute attribute in
                    Attribute.GetCustomAttributes(methodInfo))
                {
                    if (attribute.GetType() == typeof(ActionMethodAttribute))
                    {
                        var actionMethodAttribute = (ActionMethodAttribute)attribute;
                        _actionMethods.Add(actionMethodAttribute.ActionName, methodInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the "login" action, starting from the configured success page. With a "password"
        /// item and fewer than the maximum faults, it parses "Userlevels" case-insensitively and
        /// calls DeviceLogin. A success may update the language, then builds a new session; a
        /// failure bumps the counter and sleeps. Without a password it returns the failure page.
        /// Finally, any fault count with no login switches to the failure page with an error
        /// message.
        /// </summary>
        [ActionMethodAttribute("login")]
        private ResourceResult Login(ResourceArgs resourceArgs, string actionName)
        {
            ResourceResult resourceResult = new ResourceResult();

            resourceResult.ResourceFileInfo = new FileInfo(Path.Combine(Configuration.RootDirectory, _siteMap.ActionInfos["login"].ReturnPageOnSuccess));
            resourceResult.IsOk = true;

            // Stays true when no password was posted; it is set false when one was, and stays
            // false while attempts are locked, so the final check reports the lock message.
            var loginAttempt = true;
            if (resourceArgs.QueryItems.ContainsKey("password"))
            {
                Logging.WriteLine(MessageType.Information, "Received login request from " + _webserver.Session.PeerManager.RequestingPeer);
                // If login field contained to query items we have to try to login
                loginAttempt = false;
                // Check if we have to much fault attempt
                if (_loginFaultCounter < LoginFaultCounterMax)
                {
                    // Falls back to user level 0 when "Userlevels" is missing or is not a name or
                    // number of the enum.
                    var requestedUserlevel = (UserLevel)0;
                    try
                    {
                        requestedUserlevel = (UserLevel)Enum.Parse(requestedUserlevel.GetType(), resourceArgs.QueryItems["Userlevels"], true);
                    }
                    catch (Exception e)
                    {
                        Logging.WriteLine(MessageType.Error, "RENMENO.Mlc.Web.SiteManager.Login: " + e.Message);

                        requestedUserlevel = (UserLevel)0;
                    }

                    loginAttempt = _accessHandler.DeviceLogin(requestedUserlevel, resourceArgs.QueryItems["password"], false, LoginType.Web);

                    if (loginAttempt)
                    {
                        // Write changed language value
                        if (resourceArgs.QueryItems.ContainsKey("Language"))
                        {
                            var xmlLanguage = string.Empty;
                            var temp = new Item() { OdbAddress = _languageLri, ValueString = resourceArgs.QueryItems["Language"] };

                            // The stored language is the child whose value is "1"; the posted
                            // language is written only when it differs. If the read does not
                            // return exactly one item, the stored language stays empty and any
                            // non-empty posted value is written.
                            ItemCollection child = _accessHandler.GetParameter(_languageLri);

                            if (child.Count == 1)
                            {
                                child = ((XmlItem)child[0]).Children;

                                foreach (XmlItem temp2 in child)
                                {
                                    if (temp2.ValueString == "1")
                                    {
                                        xmlLanguage = temp2.TagNameSerialize;
                                        break;
                                    }
                                }
                            }

                            if (temp.ValueString != xmlLanguage)
                            {
                                _accessHandler.SetParameter(temp);
                            }
                        }
                    }

                    if (!(_accessHandler.IsLoggedIn && loginAttempt))
                    {
                        // On login with wrong password
                        ++_loginFaultCounter;
                        // Requests run under the configuration lock, so this 5-second pause also
                        // holds back other requests through this manager.
                        Thread.Sleep(LoginFaultInterrruptTime);

                        if (_loginFaultCounter >= LoginFaultCounterMax)
                            ResetLoginFaultCounter();
                    }
                    else
                    {
                        DeviceTree.ClearCache();

                        // The peer is compared with the previous session's address before that
                        // session is replaced; on a match, the query of the last .dml URL (the
                        // text after "?") is applied to this page.
                        if (!string.IsNullOrEmpty(_lastRequestedUrl) && _webserver.Session.PeerManager.RequestingPeer.Address.ToString() == _session.IpAddress)
                        {
                            resourceArgs.SetQueryItems(_lastRequestedUrl.Substring(_lastRequestedUrl.IndexOf("?") + 1));
                        }

                        _loginFaultCounter = 0;

                        // Service and Ist levels get 600 as the timeout value, and every other
                        // level gets 1800.
                        var autoLogoutTimeout = (requestedUserlevel == UserLevel.Service || requestedUserlevel == UserLevel.Ist) ? 600 : 1800;

                        // The old session is ended before the new one is created with the caller's
                        // address, scope suffix removed.
                        _session.Logout();

                        var remoteIpAddress = _webserver.Session.PeerManager.RequestingPeer.Address.ToString();
                        if (_webserver.Session.PeerManager.RequestingPeer.AddressFamily == AddressFamily.InterNetworkV6 &&
                            remoteIpAddress.IndexOf("%") > 0)
                        {
                            remoteIpAddress = remoteIpAddress.Substring(0, _webserver.Session.PeerManager.RequestingPeer.Address.ToString().IndexOf("%"));
                        }

                        _session = new Session(requestedUserlevel, autoLogoutTimeout, remoteIpAddress);
                        // Wires auto-logout so an expired session runs the full Logout sequence.
                        _session.AutoLogoutEvent += AutoLogoutHandler;

                    }
                }
            }
            else    // No login sended at all
            {
                // Reached when no password item was posted; the failure page is returned with IsOk
                // false.
                resourceResult.ResourceFileInfo = new FileInfo(Configuration.RootDirectory + "\\" + _siteMap.ActionInfos[actionName].ReturnPageOnFailure);
                resourceResult.IsOk = false;
            }

            if (_loginFaultCounter > 0)
            {
                // On fault login
                if (!(_accessHandler.IsLoggedIn && loginAttempt))
                {
                    // When no password was posted, the first failure is not reported, so a plain
                    // visit after one bad attempt shows no error.
                    resourceArgs.PageParameter.Add(new ResourcePageParameter("error", "Value", GetLoginMessage(!resourceArgs.QueryItems.ContainsKey("password"))));
                    resourceResult.ResourceFileInfo = new FileInfo(Path.Combine(Configuration.RootDirectory, _siteMap.ActionInfos[actionName].ReturnPageOnFailure));
                    resourceResult.IsOk = false;
                }
            }

            return resourceResult;
        }

        /// <summary>
        /// Handles the "gridguard" action: with a code present it calls Login as Guest with
        /// LoginType.Grid and returns the success page without looking at the login result; without
        /// a code it returns the failure page.
        /// </summary>
        [ActionMethodAttribute("gridguard")]
        private ResourceResult GridGuard(ResourceArgs resourceArgs, string actionName)
        {
            var resourceResult = new ResourceResult
                {
                    ResourceFileInfo =
                        new FileInfo(Path.Combine(Configuration.RootDirectory,
                                                  _siteMap.ActionInfos["gridguard"].ReturnPageOnSuccess)),
                    IsOk = true
                };

            if (resourceArgs.QueryItems.ContainsKey(GridGuardCode))
            // If login field contained to query items we have to try to login
            {
                _accessHandler.Login(UserLevel.Guest, resourceArgs.QueryItems[GridGuardCode], false, LoginType.Grid );
            }
            else
            // No login sended at all
            {
                resourceResult = new ResourceResult
                    {
                        ResourceFileInfo =
                            new FileInfo(Path.Combine(Configuration.RootDirectory,
                                                      _siteMap.ActionInfos["gridguard"].ReturnPageOnFailure)),
                        IsOk = false
                    };
            }

            return resourceResult;
        }

        /// <summary>
        /// Raised by the session on timeout; it logs the session's address, level and timeout, then
        /// runs the full Logout.
        /// </summary>
        private void AutoLogoutHandler(object sender, EventArgs e)
        {
            var args = (Session.SessionAutoLogoutEventArgs)e;
            Logging.WriteMessage(new LogMessage() { Function = "RENMENO.Mlc.Web.SiteManager.AutoLogoutHandler", MessageType = MessageType.Information, Message = string.Format("Autologout for session {0}, {1} at {2}.", args.IpAddress, args.Level, args.Timeout) });
            Logout();
        }

        /// <summary>
        /// Handles the "logout" action: it logs the peer, ends the login through Logout() and
        /// returns the configured success page.
        /// </summary>
        [ActionMethodAttribute("logout")]
        private ResourceResult Logout(ResourceArgs resourceArgs, string actionName)
        {
            Logging.WriteLine(MessageType.Information, "Received logout request from " + _webserver.Session.PeerManager.RequestingPeer);

            var resourceResult = new ResourceResult
                {
                    ResourceFileInfo =
                        new FileInfo(Path.Combine(Configuration.RootDirectory,
                                                  _siteMap.ActionInfos[actionName].ReturnPageOnSuccess)),
                    IsOk = true
                };

            Logout();
            return resourceResult;
        }

        /// <summary>
        /// Adds two page parameters named "errorPageError", one with Name set to the error type and
        /// one with Value set to the message, then renders the site map's error page.
        /// </summary>
        private void ReturnErrorPage(string errorType, string errorMessage, ResourceArgs resourceArgs, HttpProcessorWebRequest httpReq)
        {
            resourceArgs.PageParameter.Add(new ResourcePageParameter("errorPageError", "Name", errorType));
            resourceArgs.PageParameter.Add(new ResourcePageParameter("errorPageError", "Value", errorMessage));
            resourceArgs.ResourceFileInfo = new FileInfo(Path.Combine(Configuration.RootDirectory, _siteMap.ErrorPage));

            var resultResource = ResourceManager.GetResource(resourceArgs);

            httpReq.Response.ContentType = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].ContentType;
            httpReq.Response.LastModified = resultResource.LastModified.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
            httpReq.Response.ETag = resultResource.ETag;

            if (_siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl.Length > 0)
            {
                httpReq.Response.CacheControl = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl;
            }

            SendBaseResponse(httpReq, resultResource.ResponseContent);
        }

        /// <summary>
        /// Sends logedOut.html from the root directory to .pdml requests that have no usable
        /// session.
        /// </summary>
        private void ReturnLogedOutPage(ResourceArgs resourceArgs, HttpProcessorWebRequest httpReq)
        {
            resourceArgs.ResourceFileInfo = new FileInfo(Configuration.RootDirectory + "\\logedOut.html");

            var resultResource = ResourceManager.GetResource(resourceArgs);

            httpReq.Response.ContentType = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].ContentType;
            httpReq.Response.LastModified = resultResource.LastModified.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
            httpReq.Response.ETag = resultResource.ETag;

            if (_siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl.Length > 0)
            {
                httpReq.Response.CacheControl = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl;
            }

            SendBaseResponse(httpReq, resultResource.ResponseContent);
        }

        /// <summary>
        /// Sends empty.html for .pdml requests ignored because of a wrong device key or category.
        /// </summary>
        private void ReturnEmptyPage(ResourceArgs resourceArgs, HttpProcessorWebRequest httpReq)
        {
            resourceArgs.ResourceFileInfo = new FileInfo(Configuration.RootDirectory + "\\empty.html");

            var resultResource = ResourceManager.GetResource(resourceArgs);

            httpReq.Response.ContentType = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].ContentType;
            httpReq.Response.LastModified = resultResource.LastModified.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
            httpReq.Response.ETag = resultResource.ETag;

            if (_siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl.Length > 0)
            {
                httpReq.Response.CacheControl = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl;
            }

            SendBaseResponse(httpReq, resultResource.ResponseContent);
        }

        /// <summary>
        /// Renders the site map's home page as the login page. The error parameter is
        /// "alreadyLoggedIn" when another address holds the session, or the fault message with the
        /// first failure ignored, or is left out when there are no faults.
        /// </summary>
        private void ReturnLoginPage(ResourceArgs resourceArgs, HttpProcessorWebRequest httpReq, bool alreadyLoggedIn)
        {
            if (alreadyLoggedIn)
            {
                resourceArgs.PageParameter.Add(new ResourcePageParameter("error", "Value", "alreadyLoggedIn"));
            }
            else if (_loginFaultCounter > 0)
            {
                resourceArgs.PageParameter.Add(new ResourcePageParameter("error", "Value", GetLoginMessage(true)));
            }

            resourceArgs.ResourceFileInfo = new FileInfo(Path.Combine(Configuration.RootDirectory, _siteMap.HomePage));

            var resultResource = ResourceManager.GetResource(resourceArgs);

            httpReq.Response.ContentType = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].ContentType;
            httpReq.Response.LastModified = resultResource.LastModified.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
            httpReq.Response.ETag = resultResource.ETag;

            if (_siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl.Length > 0)
            {
                httpReq.Response.CacheControl = _siteMap.MimeInfos[resourceArgs.ResourceFileInfo.Extension].CacheControl;
            }

            SendBaseResponse(httpReq, resultResource.ResponseContent);
        }

        #endregion

        #endregion
    }
}
