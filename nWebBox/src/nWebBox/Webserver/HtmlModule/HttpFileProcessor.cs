/*
 * Serves the embedded web server's GET, POST and multipart form-data requests. Each entry point
 * stores the peer IP and the session id from the cookie in the shared cSession state and computes
 * the login state. It then calls CheckAuthorisation, which may rewrite the requested path to the
 * login frameset or the abort page, and ends with one BuildAndSendResponse call that sends either
 * a static file or a page built by a registered method. Failed logins are counted in static
 * fields, so a lockout applies to every client of the server at once. Uploads of update or archive
 * files are written to the memory card in 1024-byte chunks while progress and status are published
 * on the session, and a static flag admits only one upload at a time.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Globalization;
using System.Threading;

using nHardware;
using nFileManager;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Configuration;
using nWbLogging;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Pages;
using nWebBox.Configuration;
using nWebBox.Configuration.TimeZone;
using nWebExchange;
using nSecurity;

#region NameSpace nWebBox.Webserver.HtmlModule

namespace nWebBox.Webserver.HtmlModule
{
    #region class HttpFileProcessor

    /// <summary>
    /// Description of HttpFileProcessor.
    /// </summary>
    public class HttpFileProcessor : HttpBaseModule
    {
        #region Declarations

        /// <summary>
        /// after having typed the wrong password this much times, login is disabled for some time
        /// </summary>
        protected const int MaxLoginFailedCount = 4;
        
        /// <summary>
        /// until how many login tries left, no hint message will be rendered at the login page
        /// </summary>
        protected const int HintLoginLeft = 2;

        /// <summary>
        /// [sec] number of seconds before login becomes enabled again after too many failed tries
        /// </summary>
        protected const long LoginLockTime = 60 * 15 - 1;

        /// <summary>
        /// [sec] number of seconds before login failure message is rendered again otherwise
        /// </summary>
        protected const long LoginFailTime = 5;

        /// <summary>
        /// Shared by all instances. Its PageList maps the request's "url" header to PageProperties
        /// (access level, dynamic flag, build method), and CheckAuthorisation also consults its
        /// PageAccessLevels table.
        /// </summary>
        private static cAsp Asp = new cAsp();

        /// <summary>
        /// used to log login failures
        /// </summary>
        protected static bool _loginFailed = false;

        /// <summary>
        /// used to count login failures
        /// </summary>
        protected static int _loginFailedCount = 0;

        /// <summary>
        /// the last password tried - for the sake of security, remember only the length of the string
        /// </summary>
        protected static string _lastPassword = string.Empty;

        /// <summary>
        /// used to store the timestamp of the latest login failure
        /// </summary>
        protected static DateTime _loginFailedTimestamp = DateTime.Now;

        /// <summary>
        /// this is true while a file upload is in progress.
        /// It is used to pevent a new file upload being started, while the previous is not completely finished.
        /// </summary>
        private static bool FileUploadActive = false;
        
        #endregion

        #region Constructors
        /// <summary>
        /// Each instance starts with an empty PostData, so lookups such as PostData["Password"] or
        /// ContainsKey find nothing rather than hitting a null table when no body has been parsed.
        /// </summary>
        public HttpFileProcessor()
        {
            // The table is replaced only in ActivatePOST when a body is present; ActivateFormData
            // and GET requests read whatever this instance currently holds.
            this.PostData = new Hashtable();
        }
        #endregion

        #region properties

        /// <summary>
        /// Parsed form fields of the current POST body. CheckAuthorisation and Login read the
        /// "Password" entry from here, and ActivatePOST reads "RPC" and "Language".
        /// </summary>
        private Hashtable PostData
        {
            get { return this.postData; }
            set { this.postData = value; }
        }
        private Hashtable postData;

        private string Referer
        {
            get { return this.referer; }
            set { this.referer = value; }
        }
        private string referer;

        private string HostIP
        {
            get { return this.hostIP; }
            set { this.hostIP = value; }
        }
        private string hostIP;
        #endregion

        /// <summary>
        /// Helper function, called from CheckAuthorisation. This changes the requested href to
        /// go to the requested website.
        /// </summary>
        /// 
        /// <param httpReq="HttpProcessorWebRequest">
        /// the for now only http Get request.
        /// </param>
        public void SetHomeFrameset(HttpProcessorWebRequest httpReq)
        {
            // Ajax requests are pointed at /abort.ajax so a script call gets the abort response
            // instead of a whole frameset; every other request is sent to the login frameset.
            if (httpReq.RequestUri.AbsolutePath.EndsWith(".ajax"))
            {
                httpReq.RequestUri.AbsolutePath = "/abort.ajax";
            }
            else
            {
                httpReq.RequestUri.AbsolutePath = "/home_frameset.htm";
            }

			// BuildAndSendResponse and CheckAuthorisation look pages up in PageList by the "url"
			// header, not by AbsolutePath, so the two must be changed together or the old page's
			// properties would be used.
			httpReq.Headers["url"] = httpReq.RequestUri.AbsolutePath;
        }

        #region HTTP GET/POST

        /// <summary>
        /// Activates GET http method.
        /// </summary>
        /// 
        /// <param name="httpReq">
        /// the for now only http Get request.
        /// </param>
        /// 
        /// <param name="ipEndPoint">
        /// IPEndPoint of connected peer.
        /// </param>
        public virtual void ActivateGET(HttpProcessorWebRequest httpReq, IPEndPoint ipEndPoint)
        {
            // A '?' at index 0 is not treated as a query separator. Example: "/status.htm?dev=3"
            // splits into "/status.htm" and "dev=3"; with a second '?' only the text between the
            // first two is kept as content.
            bool qMarkFound = httpReq.RequestUri.AbsolutePath.IndexOf('?') > 0;

            if (qMarkFound)
            {
                // everything behind the question mark is the requested variable content
                string[] content = httpReq.RequestUri.AbsolutePath.Split('?');

                // everything in front the question mark is the requested web content
                httpReq.RequestUri.AbsolutePath = content[0];
				// The header gets the bare path so the PageList lookup matches the registered page
				// name without the query.
				httpReq.Headers["url"] = content[0];

                // assign the info after '?' to the RequestContent - to resolve after successful authorisation
                httpReq.RequestUri.RequestContent = content[1];

                // provide this data to the current session
                cSession.QueryString = string.Empty;
                // The query text is put on the shared session so that page build methods can read
                // it after authorisation.
                cSession.QueryString = httpReq.RequestUri.RequestContent;
            }

            // don't verify access to .gif and .css files - just ship them
            if (httpReq.RequestUri.AbsolutePath.EndsWith(".gif") ||
                httpReq.RequestUri.AbsolutePath.EndsWith(".png") ||
                httpReq.RequestUri.AbsolutePath.EndsWith(".jpg") ||
                httpReq.RequestUri.AbsolutePath.EndsWith(".ico") ||
                httpReq.RequestUri.AbsolutePath.EndsWith(".css"))
            {
                // These static assets skip SetRequestingPeer, SetSessionId and the login checks,
                // so serving them never changes the session's peer or login state.
                this.BuildAndSendResponse(httpReq);
                return;
            }

            // Only the IP is taken from the end point; SetLoginLevel below reads this value from
            // the peer manager.
            SetRequestingPeer(ipEndPoint);

            // SetSessionId acts only on page, ajax, login and logout paths, so the session id is
            // refreshed before the login level is derived.
            this.SetSessionId(httpReq);

            // determine login fail sate
            cSession.PeerManager.LoginState = GetLoginState();
            
            // important - this is called after setting the requesting peer IP
            cSession.PeerManager.SetLoginLevel();

            // CheckAuthorisation may rewrite the path and then always ends in exactly one
            // BuildAndSendResponse call, so the response is sent from there.
            this.CheckAuthorisation(httpReq);
        }

        /// <summary>
        /// Activates POST http method.
        /// </summary>
        /// 
        /// <param name="httpReq">
        /// the http Post request.
        /// </param>
        /// 
        /// <param name="ipEndPoint">
        /// IPEndPoint of connected peer.
        /// </param>
        public virtual void ActivatePOST(HttpProcessorWebRequest httpReq, IPEndPoint ipEndPoint)
        {
            try
            {
                // RequestContent holds the url-encoded body. When it is empty, PostData keeps its
                // previous table and that table is passed on to the session below.
                if (httpReq.RequestUri.RequestContent != string.Empty)
                {
                    // ReplaceEscapeCharacters decodes the body into a key/value Hashtable of form
                    // fields.
                    this.PostData = cAsp.ReplaceEscapeCharacters(httpReq.RequestUri.RequestContent);

                    // RPC calls are answered at once with the fields attached to the request,
                    // bypassing peer, session and authorisation handling.
                    if (this.PostData.ContainsKey("RPC"))
                    {
                        httpReq.PostData = this.PostData;
                        this.BuildAndSendResponse(httpReq);
                        return;
                    }
                }

                // The session gets the form fields before authorisation so page build methods see
                // them; Logout later clears this same table.
                cSession.PostData = this.PostData;

                SetRequestingPeer(ipEndPoint);

                this.SetSessionId(httpReq);

                cSession.PeerManager.LoginState = GetLoginState();
                
                // important - this is called after setting the requesting peer IP
                cSession.PeerManager.SetLoginLevel();
				
				// check for the language if inside the post data
				if(this.PostData.ContainsKey("Language"))
				{
					string postDataLanguage = (string)this.PostData["Language"];
					// Configuration is written only when the posted language differs, so repeated
					// posts with the same language cause no store.
					if(cWebExchange.Language != postDataLanguage)
					{
						cWebExchange.Language = postDataLanguage;
						cWebExchange.StoreConfig();
						// after storing active language we need to re-read the timezones
						cTimeZones.LoadTimezones(postDataLanguage);
                        // After reloading the timezone list in the new language, the configured
                        // timezone is applied again as the local one.
                        cTimeZones.SetLocalTimezone(cWebExchange.GetTimezone());
					}
				}

                this.CheckAuthorisation(httpReq);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Activates POST http method with form data.
        /// </summary>
        /// 
        /// <param name="httpReq">
        /// the http Post request.
        /// </param>
        /// 
        /// <param name="ipEndPoint">
        /// IPEndPoint of connected peer.
        /// </param>
        public virtual void ActivateFormData(HttpProcessorWebRequest httpReq, IPEndPoint ipEndPoint)
        {
            try
            {
                // Form-data bodies are not parsed into PostData here, so the session receives
                // whatever fields this instance holds from earlier.
                cSession.PostData = this.PostData;

                SetRequestingPeer(ipEndPoint);

                this.SetSessionId(httpReq);

                // important - this is called after setting the requesting peer IP
                cSession.PeerManager.SetLoginLevel();

                // A file is accepted only when no other upload is running and the peer's login
                // level is above LOGIN. Otherwise parsing is skipped and the request goes straight
                // to authorisation.
                if (FileUploadActive == false && cSession.PeerManager.LoginLevel > AccessLevels.LOGIN)
                {
                    // The flag is static, so a second concurrent upload on any instance is
                    // refused. It is cleared after parsing and again in the finally block.
                    FileUploadActive = true;

                    // ContentType has the form "multipart/form-data; boundary=XYZ"; the boundary
                    // token is cut out after it.
                    string boundary = httpReq.ContentType;

                    if (boundary.IndexOf("boundary=") >= 0)
                    {
                        int pos;
                        
                        int dataStart = httpReq.RequestUri.BinDataStart;

						// The +9 skips the text "boundary=". Each part begins with "--", the token
						// and CRLF, e.g. boundary=XYZ gives the bytes of "--XYZ\r\n".
						byte[] boundaryBytes = System.Text.Encoding.UTF8.GetBytes( String.Format("--{0}\r\n", boundary.Substring(boundary.IndexOf("boundary=") + 9)) );

                        // Walks the parts from the start of the binary body until the position
                        // leaves the buffer or no further separator is found.
                        while (dataStart > 0 && dataStart < httpReq.RequestUri.BinaryData.Length)
                        {
                            // The index returned here is used as the first byte after the boundary
                            // line, i.e. the start of the part's header lines. A negative result
                            // ends the loop.
                            dataStart = httpReq.RequestUri.FindSeparator(boundaryBytes, dataStart);

                            if (dataStart < 0)
                                break;

                            int startData;

                            // The empty CRLF CRLF line ends the part headers. Subtracting its 4
                            // bytes below gives the length of the header block alone.
                            int endData = httpReq.RequestUri.FindSeparator(new byte[] { 13, 10, 13, 10 }, dataStart);

                            // calculate data length
                            pos = endData - dataStart - 4;

                            // if no boundary found - Firefox workaround
                            if (pos <= 0)
                                break;

                            int line;

                            Hashtable theDataHashtable = new Hashtable();
                         
							// Only the header block is copied and decoded as UTF-8. It is split on
							// LF, and each line's trailing CR is trimmed where it is used.
							byte[] theData = new byte[pos];

							Array.Copy(httpReq.RequestUri.BinaryData, dataStart, theData, 0, pos);

                            string theDataString = System.Text.Encoding.UTF8.GetString(theData, 0, pos);

							string[] theDataInformation = theDataString.Split('\n');

                            // Example first line: Content-Disposition: form-data;
                            // name="BUFileUpload"; filename="pack.zip". Splitting on ';' gives the
                            // disposition and then one "key=value" piece each.
                            if (theDataInformation[0].StartsWith("Content-Disposition"))
                            {
                                string[] contentDisposition = theDataInformation[0].TrimEnd('\r').Split(';');

                                line = theDataInformation[0].IndexOf(":");

                                if (line > -1)
                                {
                                    // Skips ": " after the colon, so the stored value is
                                    // "form-data" in lower case.
                                    theDataHashtable.Add("content-disposition", contentDisposition[0].Substring(line + 2).ToLower());
                                }

                                for (int k = 1; k < contentDisposition.Length; k++)
                                {
                                    line = contentDisposition[k].IndexOf("=");

                                    if (line > -1)
                                    {
                                        // Keys are trimmed and lower-cased. For '
                                        // name="BUFileUpload"' the '=' is at 5, the value starts
                                        // at 7 (past the opening quote), and Trim removes the
                                        // closing quote, giving "BUFileUpload". Hashtable.Add
                                        // throws on a repeated key; the exception reaches the
                                        // outer catch and is rethrown.
                                        theDataHashtable.Add(contentDisposition[k].Substring(0, line).Trim().ToLower(),
                                                             contentDisposition[k].Substring(line + 2).Trim('"'));
                                    }
                                }
                            }

                            // The remaining header lines are stored the same way, e.g.
                            // "Content-Type: application/zip\r" becomes "content-type" →
                            // "application/zip". Starting at 1 keeps the disposition line from
                            // being added twice.
                            for (int k = 1; k < theDataInformation.Length; k++)
                            {
								line = theDataInformation[k].IndexOf(":");
								
								if (line > -1)
								{
									theDataHashtable.Add(theDataInformation[k].Substring(0,line).ToLower(),
									                     theDataInformation[k].Substring(line + 2).TrimEnd('\r'));
								}
                            }

                            // Only parts with an application/... content type are treated as
                            // files. Plain text fields fall through, and the loop searches for the
                            // next boundary from the current position.
                            if( theDataHashtable["content-type"] != null && ((string)theDataHashtable["content-type"]).StartsWith("application/") )
                            {
                                // A file part without a filename makes the cast yield null, and
                                // ToLower then throws into the outer catch.
                                string filename = ((string)theDataHashtable["filename"]).ToLower();

                                // The field name is compared case-sensitively. Every branch for
                                // this field ends the loop, so the .upd branch below is reached
                                // only for other field names.
                                if ("BUFileUpload" == (string)theDataHashtable["name"])
                                {
                                    if( (filename.EndsWith(".upd") == true) ||
                                        (filename.EndsWith(".zip") == true) )
                                    {
                                        cSession.UploadProgressPercent = 0;
                                        cSession.UploadStatus = "copy_file";

                                        // Strips a client-side directory, e.g. "c:\temp\pack.zip"
                                        // → "pack.zip"; without a backslash, LastIndexOf gives -1
                                        // and the whole name is kept.
                                        filename = filename.Substring(filename.LastIndexOf("\\") + 1);

                                        string strLog = string.Format("starting manual BU file upload with '{0}", filename);
                                        cEventLog.Add(cEventLog.EvType.DEBUG_EV, cEventLog.AccessLevel.USER_PLUS_3, "DEBUG", "WebBox", "Webserver", evt.TestEvent, strLog);

                                        cPathInfo buDir = MainClass.BU_Manager.DownloadDirectory;
                                        string buFilePath = cFileManager.cFile.GetFullName(buDir.Drive, buDir.Path, filename);

                                        // The BU folder on the memory card is created if absent,
                                        // before anything is written.
                                        if (cFileManager.cDirectory.Exists(Drive.SDMMC_CARD, "BU") == false)
                                        {
                                            cFileManager.cDirectory.Create(Drive.SDMMC_CARD, "BU");
                                        }

                                        startData = endData;
                                        // The content runs from the end of the headers to just
                                        // before the next boundary. Its length and the 2 bytes of
                                        // the CRLF before it are subtracted: a next boundary
                                        // returned at 5000 with a 20-byte separator ends the data
                                        // at 4978. If no boundary is found, the result is negative
                                        // and nothing is written.
                                        endData = httpReq.RequestUri.FindSeparator(boundaryBytes, startData) - boundaryBytes.Length - 2;

                                        // The full content size is kept as the reference for the
                                        // progress percentage.
                                        int theDataSize = endData - startData;

                                        // Writing happens only when there is content and
                                        // DataManager reports the memory card as usable.
                                        if (endData > startData && DataManager.SdmmcState())
                                        {
                                            // The blue LED blinks during the copy; its previous
                                            // state is restored in the finally block whether the
                                            // copy succeeds or not.
                                            LedState oldBluLedState = MainClass.LEDS[LedId.Blue].State;
                                            MainClass.LEDS[LedId.Blue].Blink(nHardware.LedState.Blink200);

                                            try
                                            {
                                                FileStream file = File.Create(buFilePath);

                                                do
                                                {
                                                    // Progress uses the bytes still to write, with
                                                    // integer division: with 10000 bytes and 3072
                                                    // written, 6928 remain and the percent is 100 -
                                                    // 692800/10000 = 31. The first pass always reports
                                                    // 0.
                                                    pos = endData - startData;

                                                    cSession.UploadProgressPercent = 100 - ((100 * pos) / theDataSize);

                                                    // Writes at most 1024 bytes per pass, so the session
                                                    // percentage advances between chunks.
                                                    if (pos > 1024)
                                                        pos = 1024;

                                                    file.Write(httpReq.RequestUri.BinaryData, startData, pos);

                                                    startData += pos;
                                                } while (startData < endData && FileUploadActive == true);

                                                file.Close();
												cSession.UploadStatus = "copy_finished";

                                                // CheckManualUpdates judges the stored file. On
                                                // false, the session shows percent -1 and
                                                // "wrong_fileformat" instead of success.
                                                if (MainClass.BU_Manager.CheckManualUpdates(filename) == false)
                                                {
                                                    cSession.UploadProgressPercent = -1;
                                                    cSession.UploadStatus = "wrong_fileformat";
                                                }
                                                else
                                                {
                                                    cSession.UploadStatus = "copy_finished";
                                                }

                                                // The request is held for three seconds after the
                                                // final status is set and before authorisation and
                                                // the page response follow.
                                                Thread.Sleep(3000);


                                            }
                                            catch (Exception error)
                                            {
                                                // Copy errors are only logged, so the request still
                                                // goes on to authorisation and a page is sent.
                                                cEventLog.Exception("HttpUpload", "error copying file {0}: {1}", filename, error.Message);
                                            }
                                            finally
                                            {
	                                            MainClass.LEDS[LedId.Blue].State = oldBluLedState;
                                            }
                                        }

                                        // Only the first file part is handled; the loop ends here.
                                        dataStart = endData;
                                        break;
                                    }
                                    else
                                    {
                                        // Any other extension for this field is reported as wrong
                                        // format with percent -1, after the same three-second
                                        // delay.
                                        cSession.UploadProgressPercent = -1;
                                        cSession.UploadStatus = "wrong_fileformat";
                                        Thread.Sleep(3000);
                                        break;
                                    }
                                }

                                // For file fields other than BUFileUpload, only .upd files are
                                // accepted, and they start a system update.
                                if (filename.EndsWith(".upd") == true)
                                {
                                    cSession.UploadProgressPercent = 0;
                                    cSession.UploadStatus = "copy_file";

                                    filename = filename.Substring(filename.LastIndexOf("\\") + 1);

                                    string strLog = string.Format("starting manual update with '{0}", filename);
                                    cEventLog.Add(cEventLog.EvType.DEBUG_EV, cEventLog.AccessLevel.USER_PLUS_3, "DEBUG", "WebBox", "Webserver", evt.TestEvent, strLog);

                                    // The target becomes the Update folder on the memory card,
                                    // which is created in the next step if missing.
                                    filename = cFileManager.cDirectory.GetFullPath(Drive.SDMMC_CARD, "Update\\" + filename);

                                    System.IO.Directory.CreateDirectory(cFileManager.cDirectory.GetFullPath(Drive.SDMMC_CARD, "Update"));

                                    startData = endData;
                                    endData = httpReq.RequestUri.FindSeparator(boundaryBytes, startData) - boundaryBytes.Length - 2;

                                    int theDataSize = endData - startData;

                                    if (endData > startData && DataManager.SdmmcState())
                                    {
                                        LedState oldBluLedState = MainClass.LEDS[LedId.Blue].State;
                                        MainClass.LEDS[LedId.Blue].Blink(nHardware.LedState.Blink200);

                                        // Existing .upd files in Update are deleted first, so only
                                        // the newly uploaded package remains there.
                                        string[] arrFilesOnSd = cFileManager.cDirectory.GetFiles(Drive.SDMMC_CARD, "Update", "*.upd");

                                        foreach (string fileOnSd in arrFilesOnSd)
                                            cFileManager.cFile.Delete(Drive.SDMMC_CARD, "Update", fileOnSd);
                                            

                                        try
                                        {
                                            FileStream file = File.Create(filename);

                                            do
                                            {
                                                pos = endData - startData;

                                                // Same remaining-bytes percentage as the upload
                                                // above, reported before each chunk of at most 1024
                                                // bytes.
                                                cSession.UploadProgressPercent = 100 - ((100 * pos) / theDataSize);

                                                if (pos > 1024)
                                                    pos = 1024;

                                                file.Write(httpReq.RequestUri.BinaryData, startData, pos);

                                                startData += pos;
                                            } while (startData < endData && FileUploadActive == true);
 
                                            file.Close();
											cSession.UploadStatus = "copy_finished";

                                            Thread.Sleep(3000);

                                            // Install.log on the RAM drive is deleted before the
                                            // device switches into update mode.
                                            cFileManager.cFile.Delete(Drive.RAM_DRIVE, string.Empty, "Install.log");

                                            // The switch is made only after the package is written
                                            // and closed, and it reads it from external memory.
                                            SystemUpdate.Switch2UpdateMode("EXTERNAL_MEMORY", MainClass.Config);
                                            
                                        }
                                        catch (Exception error)
                                        {
                                            cEventLog.Exception("HttpUpload", "error copying file {0}: {1}", filename, error.Message);
                                        }
                                        finally
                                        {
                                            MainClass.LEDS[LedId.Blue].State = oldBluLedState;
                                        }
                                    }

                                    dataStart = endData;
                                    break;
                                }
                                else
                                {
                                    // Unlike the BU branch, the percent is not set to -1 here;
                                    // only the status shows the wrong format.
                                    cSession.UploadStatus = "wrong_fileformat";
                                    Thread.Sleep(3000);

									break;
                                }
                            }
                        }
                    }
                }

                // Cleared before authorisation so the page build does not see an active upload;
                // the finally block clears it again when an exception escapes.
                FileUploadActive = false;

                // important - this is called after setting the requesting peer IP
                cSession.PeerManager.SetLoginLevel();
                // The login level is recomputed after the long upload, and the request is then
                // authorised and answered like any other page.
                this.CheckAuthorisation(httpReq);
            }
            catch (Exception e)
            {
				throw e;
            }
            finally
            {
                FileUploadActive = false;            
            }
        }
        #endregion HTTP GET/POST

        #region private methods to deliver html files

        /// <summary>
        /// sorts out requested files and delivers them to OutputweriteError
        /// 
        /// priority:
        ///
        /// 1. resource uri that ends with / = setting index.html as requested file
        /// 2. requested webfile exists
        /// 3. search default webfiles...see GetFile()
        /// 
        /// and finally if nothing found there will be an error response
        /// </summary>
        /// 
        /// <param name="httpReq">
        /// http request object with possible content and info about all others
        /// </param>
        private void BuildAndSendResponse(HttpProcessorWebRequest httpReq)
        {
            #region page building

            // Starts with 32 KB of capacity for the template plus the generated content.
            StringBuilder sbPage = new StringBuilder(32 * 1024);

            // need: file contents
            string fileLocation;
            byte[] byteFileContents;

            // Serialises page building on this instance. The resolve, build and send steps below
            // run as one unit.
            lock (this)
            {
                // Resolves the request path (or the home page for "/") to a path in the web
                // directory.
                fileLocation = GetFile((string)httpReq.RequestUri.AbsolutePath);

                // Applied in place through ref, so the path used from here on has its characters
                // replaced by cAsp.
                cAsp.ReplaceAsciiCharacters(ref fileLocation);
              
                try
                {
                    string ajaxLocation = string.Empty;

                    // The lookup uses the "url" header. After Login the path is changed while the
                    // header still names the login request, so the page properties and the file
                    // can come from different names.
                    if (Asp.PageList.ContainsKey(httpReq.Headers["url"]))
                    {

                        // special handling of device page
                        if (((string)httpReq.Headers["url"]).EndsWith("plant_devices_devfrm.htm"))
                        {
                            // The device frame is resolved from the session's current device page.
                            // Values not listed leave ajaxLocation empty, and that empty string
                            // becomes the header and file name.
                            switch (cSession.CurrentDevicePage)
                            {
                                case DevicePages.WEBBOX:
                                    // The WEBBOX page is used only when the selected device class
                                    // is the WebBox profile itself; other devices get the
                                    // single-device page.
                                    if (cSession.CurrentDeviceClass != nWebBox.DeviceProfiles.ProfileManager.WebBox.Name)
                                    {
                                        ajaxLocation = "/plant_devices_devfrm_single.htm";
                                    }
                                    else
                                    {
                                        ajaxLocation = "/plant_devices_devfrm_webbox.htm";
                                    }
                                    break;
                                case DevicePages.SINGLE:
                                    ajaxLocation = "/plant_devices_devfrm_single.htm";
                                    break;
                                case DevicePages.MULTI:
                                    ajaxLocation = "/plant_devices_devfrm_multi.htm";
                                    break;
                                case DevicePages.CURRENT_VALUES:
                                    ajaxLocation = "/plant_current.htm";
                                    break;
                                case DevicePages.PARAMETER:
                                    ajaxLocation = "/plant_parameter.htm";
                                    break;
                                case DevicePages.TESTCHANNELS:
                                    ajaxLocation = "/plant_testchannels.htm";
                                    break;
                            }

                            // Header and file are replaced together so the properties fetched next
                            // belong to the concrete device page.
                            httpReq.Headers["url"] = ajaxLocation;
                            fileLocation = GetFile(ajaxLocation);
                        }

                        PageProperties properties = (PageProperties)Asp.PageList[httpReq.Headers["url"]];

                        if (properties.IsDynamic)
                        {
                            // delivers dynamic content from web directory
                            if (((string)httpReq.Headers["url"]).EndsWith("menue.htm"))
                            {
                                // Rebuilds the path from the resolved file's directory with the
                                // fixed name menue.htm, so any url ending in menue.htm reads that
                                // file.
                                fileLocation = Path.GetDirectoryName(fileLocation) + "\\" + "menue.htm";
                            }

							// Ajax and rpc responses get no HTML template; the body is only what
							// the build method writes.
							if (!((string)httpReq.Headers["url"]).EndsWith(".ajax") && !((string)httpReq.Headers["url"]).EndsWith("rpc"))
							{
								GetTemplate(sbPage, fileLocation);
							}

                            // running dynamic data generation method
                            properties.BuildMethod(ref httpReq, ref sbPage);
                            
                            // Compressed output is encoded with code page 28591 instead of UTF-8;
                            // every other dynamic page is sent as UTF-8 bytes.
                            if ("application/x-compressed" == httpReq.Response.ContentType)
                            {
                                byteFileContents = Encoding.GetEncoding(28591).GetBytes(sbPage.ToString());
                            }
                            else
                            {
                                byteFileContents = Encoding.UTF8.GetBytes(sbPage.ToString());
                            }
                        }
                        else
                        {
                            // static content from web directory
                            byteFileContents = BuildStaticResponse(httpReq, fileLocation);
                        }
                    }
                    else
                    {
                        // static content from web directory
                        byteFileContents = BuildStaticResponse(httpReq, fileLocation);
                    }

					// BuildStaticResponse returns null for a missing or out-of-root file, which is
					// answered with a NotFound error page that names the file path.
					if (byteFileContents != null)
						SendBaseResponse(httpReq, byteFileContents);
                    else
                        SendBaseResponse(httpReq, HttpErrors.Error(ref httpReq, "BuildAndSendResponse<br> file: " + fileLocation + "<br>" + "BuildAndSendResponse failed", HttpStatusCode.NotFound));
                }
                catch (Exception e)
                {
                    throw (e);
                }
            }

            #endregion
        }

        /// <summary>
        /// builds html page template for dynamic content
        /// </summary>
        /// <param name="fileLocation">relative path to page</param>
        private void GetTemplate(StringBuilder sbTemplate, string fileLocation)
        {
            // Reads the whole template into the caller's builder. When the file does not exist
            // nothing is appended, and the page consists of the build method's output alone.
            if (File.Exists(fileLocation))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(fileLocation))
                    {
                        sbTemplate.Append(reader.ReadToEnd());
                    }
                }
                catch (Exception exception)
                {
                    sbTemplate = null;
                    throw (exception);
                }
            }
            else
            {
                sbTemplate = null;
            }
        }

        /// <summary>
        /// builds html page with static info only
        /// </summary>
        /// <param name="fileLocation">relative path to page</param>
        private byte[] BuildStaticResponse(HttpProcessorWebRequest httpReq, string fileLocation)
        {
            // Refuses missing files and any path whose full form is not under the configured root
            // directory (case-insensitive), e.g. one climbing out with "..". Null tells the caller
            // to send NotFound.
            if (!File.Exists(fileLocation) || !Path.GetFullPath(fileLocation).StartsWith(Path.GetFullPath(WebServerConfiguration.RootDir), StringComparison.OrdinalIgnoreCase))
            {
                cWebExchange.DebugMsg(
					"HttpFileProcessor.BuildAndSendResponse",
                    string.Format("BuildStaticResponse: Could not find file {0}", fileLocation));

                return null;
            }

            FileStream file = new FileStream(fileLocation, FileMode.Open, FileAccess.Read);

            file.Position = 0;

            // The ETag is the long date of the last write, so all writes made on the same day
            // yield the same tag.
            httpReq.Response.ETag = File.GetLastWriteTime(fileLocation).ToLongDateString();

            DateTime lastwrite = File.GetLastWriteTime(fileLocation);
            // Last-Modified is converted to UTC and formatted as an HTTP date with en-US culture,
            // so day and month names stay in English on any device culture.
            lastwrite = cTime.GetUTCFromLocalTime(lastwrite);
            httpReq.Response.LastModified = lastwrite.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));


            // The whole file is loaded into one array sized to the file length.
            byte[] fileContents = new byte[file.Length];

            BinaryReader reader = new BinaryReader(file);
            // A single Read call fills the array with the file contents.
            reader.Read(fileContents, 0, fileContents.Length);

            file.Flush(); 
            file.Close();

            return fileContents;
        }

        /// <summary>
        /// The Conditional attribute drops calls to this empty method from builds where the PCAPP
        /// symbol is not defined.
        /// </summary>
        [Conditional("PCAPP")]
        private void WriteStaticHtmlFiles(HttpProcessorWebRequest httpReq, byte[] byteFileContents)
        {
        }

        /// <summary>
        /// builds HTTP Error response
        /// </summary>
        public void Error(HttpProcessorWebRequest httpReq)
        {
            // Builds a NotFound error with the text "File Not Found" on the given request.
            HttpErrors.Error(ref httpReq, "File Not Found", HttpStatusCode.NotFound);
        }

        #endregion

        #region directory routines

        /// <summary>
        /// Used for retreiving the initial HTML file that the user will see.
        /// </summary>
        /// 
        /// <param name="absolutePath">
        /// this is the relative address of the first HTML page, it is appended to the LocalPath
        /// </param>
        /// 
        /// <returns>
        /// the absolute path on the MiniBox of the requested web content
        /// </returns>		
        private string GetFile(string absolutePath)
        {
        	// "/" maps to the configured home page; any other path loses its query, e.g.
        	// "/a.htm?x=1" becomes "/a.htm".
        	string requestedFile = absolutePath == "/" ? 
				WebServerConfiguration.HomePage : absolutePath.Split('?')[0];

            // GetRelativeAddress turns the web path into a file location, and the surrounding
            // whitespace is trimmed.
            return WebServerConfiguration.GetRelativeAddress(requestedFile).Trim();
        }
        #endregion

        #region authentification and login

        /// <summary>
        /// Used to test whether authentification is necessary and whether authentification is present.
        /// </summary>
        /// 
        /// <param name="httpReq">
        /// the for now only http Get request.
        /// </param>
        private void CheckAuthorisation(HttpProcessorWebRequest httpReq)
        {
            // Pages missing from PageList give null and keep the level NONE, i.e. no
            // authentication is needed.
            PageProperties pageProperty = (PageProperties)Asp.PageList[httpReq.Headers["url"]];

            AccessLevels accessLevelOfRequestedPage = AccessLevels.NONE;

            if (pageProperty != null)
            {
                // get access level of web content
                accessLevelOfRequestedPage = pageProperty.AccessLevel;
            }

            if (accessLevelOfRequestedPage != AccessLevels.NONE)
            {
                // PageAccessLevels determine web access to content

                if (cSession.PeerManager.LoginLevel >= accessLevelOfRequestedPage)
                {
                    if (!httpReq.RequestUri.AbsolutePath.EndsWith(".ajax") && !httpReq.RequestUri.AbsolutePath.EndsWith("/rpc"))
                    {
                        cSession.PeerManager.TriggerPeer(cSession.PeerManager.RequestingPeerIP);
                    }
                }
                else
                {
                    // A peer without a login gets the LOGIN_LOCKED state and is sent to abort.ajax
                    // or to the login frameset with a "login first" hint.
                    if (cSession.PeerManager.LoginLevel <= AccessLevels.LOGIN)
                    {
                        cSession.PeerManager.LoginState = cSession.LOGINSTATE.LOGIN_LOCKED;

                        // if user was on ajax page but unauthentified or result of timeout
                        if (httpReq.RequestUri.AbsolutePath.EndsWith(".ajax"))
                        {
                            // session has expired -> redirect to abort.ajax
                            httpReq.RequestUri.AbsolutePath = "/abort.ajax";
                            httpReq.Headers["url"] = httpReq.RequestUri.AbsolutePath;
                        }
                        else
                        {
                            // load the login frame
                            httpReq.RequestUri.AbsolutePath = "/home_frameset.htm";
                            httpReq.Headers["url"] = httpReq.RequestUri.AbsolutePath;
                            // show the Login First hint
                            Home.LoginResult = cLanguage.t("home.LoginResult.LoginFirst");
                        }
                    }
                    else
                    {
                        // A logged-in peer whose level is too low for the page is locked and sent
                        // back via SetHomeFrameset.
                        cSession.PeerManager.LoginState = cSession.LOGINSTATE.LOGIN_LOCKED;
                        this.SetHomeFrameset(httpReq);
                    }
                }
            }
            else
            {
                // no authentification needed -> login or logout requested ?
                
                if (httpReq.RequestUri.AbsolutePath.EndsWith("/login"))
                {
                    // manipulate the request to remain on login frame
                    cSession.QueryString = "Logout=false";
                    

                    // take care that only one user is logged in at the same time
                    if (cSession.PeerManager.PeerCount >= 1)
                    {
                        httpReq.RequestUri.AbsolutePath = "/home_frameset.htm";

                        Home.LoginResult = String.Format(cLanguage.t("home.LoginResult.Busy"), cSession.PeerManager.PeerList);

                        // A posted password equal to ForceLogoutPassword logs out every listed
                        // peer. The user still lands on the frameset and must then log in
                        // normally.
                        if ((string)this.PostData["Password"] == cSecurity.ForceLogoutPassword)
                        {
                            forceLogout();
                        }
                    }
                    // login is locked after too many failed tries
                    else if (GetLoginState() == cSession.LOGINSTATE.LOGIN_LOCKED)
                    {
                        this.SetHomeFrameset(httpReq);
                    }
                    // login in progress
                    else if (!this.Login(httpReq))
                    {
                        this.SetHomeFrameset(httpReq);
                    }
                }
                else if (cSession.Logout == true)
                {
                    // Logout runs only for a peer that is actually logged in; otherwise the
                    // request continues unchanged.
                    if (cSession.PeerManager.LoginLevel > AccessLevels.LOGIN)
                    {
                        Logout();
                    }
                }
                else if (httpReq.RequestUri.AbsolutePath.EndsWith("/logout"))
                {
                    // user wants to log out
                    if (cSession.PeerManager.LoginLevel > AccessLevels.LOGIN)
                    {
                        Logout();
                    }

                    this.SetHomeFrameset(httpReq);
                }
            }

            // Paths that are not pages, such as /login or /logout, are sent at once. Every branch
            // below also ends in exactly one BuildAndSendResponse call.
            if (!httpReq.RequestUri.AbsolutePath.EndsWith(".htm") && !httpReq.RequestUri.AbsolutePath.EndsWith(".html") && !httpReq.RequestUri.AbsolutePath.EndsWith(".ajax"))
            {
                // Not htm/html/ajax - probably graphics
                this.BuildAndSendResponse(httpReq);
                return;
            }

            // maybe content error page
            if (Asp.PageAccessLevels.ContainsKey(httpReq.RequestUri.AbsolutePath))
            {
                this.BuildAndSendResponse(httpReq);
            }
            else
            {
                // other requests like direct BO Backup
                this.BuildAndSendResponse(httpReq);
            }
        }

        /// <summary>
        /// Used to determine for how many more seconds login will be locked after too many failed attempts
        /// </summary>
        public static int GetLockedTime()
        {
            // Returns the seconds left before another login attempt is accepted. With 4 failures
            // and the last 100 s ago, 899 - 100 = 799 is returned. With fewer failures within 5 s
            // of the last one, the rest of those 5 s is returned; otherwise 0. The cast truncates
            // fractions.
            if (HttpFileProcessor._loginFailed)
            {
                if (MaxLoginFailedCount <= HttpFileProcessor._loginFailedCount && (DateTime.Now - HttpFileProcessor._loginFailedTimestamp) < TimeSpan.FromSeconds(LoginLockTime))
                {
                    TimeSpan delta = (HttpFileProcessor._loginFailedTimestamp + TimeSpan.FromSeconds(LoginLockTime)) - DateTime.Now;

                    return (int)delta.TotalSeconds;
                }
                else
                {
                    if ((DateTime.Now - HttpFileProcessor._loginFailedTimestamp) < TimeSpan.FromSeconds(LoginFailTime))
                    {
                        return (int)((HttpFileProcessor._loginFailedTimestamp + TimeSpan.FromSeconds(LoginFailTime)) - DateTime.Now).TotalSeconds;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Used to determine how many login tries are left
        /// </summary>
        public static int GetLoginTriesLeft()
        {
            // With one failure, 4 - 1 = 3 tries remain. The count is reset only by a successful
            // login or by the auto-unlock.
            return MaxLoginFailedCount - HttpFileProcessor._loginFailedCount;
        }

        /// <summary>
        /// Used to fake a password with a certain amount of characters, but unknown content
        /// </summary>
        public static string GetLastDummyPassword()
        {
            // Gives the page a row of '*' as long as the last submitted password, without its
            // contents.
            return HttpFileProcessor._lastPassword;
        }

        /// <summary>
        /// Used to compose the login a login state - just for showing web pages
        /// </summary>
        public static cSession.LOGINSTATE GetLoginState()
        {
            // Auto-unlock runs first, so an expired lock or an old failure is cleared before the
            // state is derived.
            CheckAutoUnlock();
			
            //LOGIN_FAIL, LOGIN_FAIL_HINT, LOGIN_LOCKED, LOGIN_OK

            if (HttpFileProcessor._loginFailed)
            {
                // Four or more failures within the 899-second window give LOGIN_LOCKED.
                if (MaxLoginFailedCount <= HttpFileProcessor._loginFailedCount)
                {
                    if ((DateTime.Now - HttpFileProcessor._loginFailedTimestamp) < TimeSpan.FromSeconds(LoginLockTime))
                    {
                        return cSession.LOGINSTATE.LOGIN_LOCKED;
                    }
                }
                else
                {
                    if ((DateTime.Now - HttpFileProcessor._loginFailedTimestamp) < TimeSpan.FromSeconds(LoginLockTime))
                    {
                        // Fewer failures within the window give a hint when at most 2 tries
                        // remain: 2 failures (4 - 2 = 2) give LOGIN_FAIL_HINT, while 1 failure
                        // gives LOGIN_FAIL.
                        if (MaxLoginFailedCount - _loginFailedCount <= HintLoginLeft)
                        {
                            // fail info show special hint message
                            return cSession.LOGINSTATE.LOGIN_FAIL_HINT;
                        }
                        else
                        {
                            return cSession.LOGINSTATE.LOGIN_FAIL;
                        }
                    }
                }
            }

            // No recorded failure, or a window that has passed, gives LOGIN_OK.
            return cSession.LOGINSTATE.LOGIN_OK;
        }

        /// <summary>
        /// Used to de-lock locked login after some time
        /// </summary>
        private static bool CheckAutoUnlock()
        {
            // The window is counted from the most recent failure, so each new failure restarts it.
            // Once more than 899 s pass, both the failed flag and the counter are reset.
            if (HttpFileProcessor._loginFailed && (DateTime.Now - HttpFileProcessor._loginFailedTimestamp) > TimeSpan.FromSeconds(LoginLockTime))
            {
                HttpFileProcessor._loginFailed = false;
                HttpFileProcessor._loginFailedCount = 0;
            }

            return _loginFailed;
        }

        /// <summary>
        /// Used to enable user login. If the right password is submitted, the peer is added to
        /// the valid sessions and the start page is selected. Else the home frameset is
        /// delivered again.
        /// </summary>
        private bool Login(HttpProcessorWebRequest httpReq)
        {
            // Stores only the length as asterisks, e.g. a six-letter password becomes "******". A
            // missing Password field gives null here and throws.
            _lastPassword = new string('*', ((string)this.PostData["Password"]).Length);

            // cWebExchange.Login checks the password for the requesting IP and returns the granted
            // access level; anything up to LOGIN counts as a failure.
            AccessLevels accessLevel = cWebExchange.Login(cSession.PeerManager.RequestingPeerIP, (string)this.PostData["Password"]);

            if (accessLevel > AccessLevels.LOGIN)
            {
                // On success the peer is registered with its IP, session id and current time,
                // which makes PeerCount nonzero and blocks further logins.
                cSession.PeerManager.Add(new cPeer(cSession.PeerManager.RequestingPeerIP, cSession.PeerManager.SessionId, DateTime.Now, 600));

                // A successful login clears the failure history, so any earlier lock or hint is
                // lifted.
                _loginFailed = false;
                _loginFailedCount = 0;
				
				// With devices present, the user starts at the device frameset. Otherwise they
				// start at the settings page, or at the security page when the password for their
				// level scores below 20 in GetPasswordstrength.
				if (PlantControl.DeviceCount > 0)
					httpReq.RequestUri.AbsolutePath = "/plant_devices_frameset.htm";
				else
				{
					// no devices found
					httpReq.RequestUri.AbsolutePath = "/wb_settings_fs.htm";
					
					switch (cSession.PeerManager.LoginLevel)
					{
						case AccessLevels.USER :
							if (cSecurity.GetPasswordstrength(cSecurity.UserPassword) < 20)
							{
								httpReq.RequestUri.AbsolutePath = "/wb_security_fs.htm";
							}
							break;
						case AccessLevels.INSTALLER :
							if (cSecurity.GetPasswordstrength(cSecurity.InstallerPassword) < 20)
							{
								httpReq.RequestUri.AbsolutePath = "/wb_security_fs.htm";
							}
							break;
					}
				}

                // After login the WebBox itself is the selected device, so device pages start with
                // it.
                cSession.CurrentDeviceKey = PlantControl.WebBoxDevKey;
                cSession.CurrentDeviceClass = nWebBox.DeviceProfiles.ProfileManager.WebBox.Name;

				return true;
            }
            else
            {
                // Records the failure; GetLoginState and GetLockedTime derive the hint, lock and
                // remaining time from these three fields.
                _loginFailed = true;
                _loginFailedTimestamp = DateTime.Now;
                _loginFailedCount++;
                Home.LoginResult = cLanguage.t("home.LoginResult.Failure");
                // Only the path is changed; the "url" header still holds the login request's
                // value.
                httpReq.RequestUri.AbsolutePath = "/home_frameset.htm";
            }

            return false;
        }

        /// <summary>
        /// Used to disable user login. The corresponding sessionId will be removed.
        /// </summary>
        static public bool Logout()
        {
            bool retVal = false;

            // The peer is marked for logout before cWebExchange.Logout is called, and the mark is
            // cleared only if that call succeeds.
            cSession.PeerManager.PeerToLogOut = cSession.PeerManager.RequestingPeerIP;

            retVal = cWebExchange.Logout(cSession.PeerManager.RequestingPeerIP);

            if (retVal)
            {
                // remove this peer/session from list of valid sessions
                // everybody else will then raise AccessLevel.None = relogin

                cSession.PeerManager.Remove(cSession.PeerManager.RequestingPeerIP);
                // Remembers which peer logged out last, after it has been removed from the peer
                // list.
                cSession.PeerManager.RecentLoggedOutPeer = cSession.PeerManager.RequestingPeerIP;
                cSession.PeerManager.PeerToLogOut = string.Empty;

                // cancel stored cookie(s)
                cSession.PeerManager.SessionState = cSession.SidState.delete;
                // The session id is cleared together with the delete state so the following
                // response carries no valid id.
                cSession.PeerManager.SessionId = string.Empty;

                // disable login stored data
                cSession.PostData.Clear();
            }
            else
            {
                // On failure the peer stays listed and the message is shown on the login page.
                Home.LoginResult = "Logout failed!";
            }

            return retVal;
        }

        public static void forceLogout()
        {
            // The builder is never cleared, so each event log entry below also contains the
            // messages of the peers removed before it.
            StringBuilder strResult = new StringBuilder(64);
            bool retVal;

            // The peers are copied under the collection's SyncRoot lock. Removing entries later
            // then does not change the collection being enumerated.
            Hashtable peerList = new Hashtable(cSession.PeerManager.Peers.Count);
            
            lock (cSession.PeerManager.Peers.SyncRoot)
            {
                foreach(DictionaryEntry peer in cSession.PeerManager.Peers)
                {
                    // Only the keys (peer addresses) are used afterwards; the copied entry is
                    // stored as the value.
                    peerList.Add(peer.Key, peer);
                }
            }

            foreach (DictionaryEntry peer in peerList)
            {
                // A peer is removed from the list and logged only when cWebExchange.Logout reports
                // success for it.
                retVal = cWebExchange.Logout((string)peer.Key);

                if (retVal)
                {
                    // remove this peer/session from list of valid sessions
                    // everybody else will then raise AccessLevel.None = relogin
                    strResult.Append(String.Format("{0} logged out by force from {1}", peer.Key, cSession.PeerManager.RequestingPeerIP));
                    cSession.PeerManager.Remove((string)peer.Key);
                    cEventLog.Add(cEventLog.EvType.INFORMATION, cEventLog.AccessLevel.ADMIN_PLUS, "DEBUG", "WebBox", "Webserver", evt.TestEvent, strResult.ToString());
                }
            }

            // The collected messages are shown on the login page; the text is empty when no peer
            // was logged out.
            Home.LoginResult = strResult.ToString();
        }


            
        /// <summary>
        /// set IP of client requesting a session
        /// </summary>
        private static void SetRequestingPeer(IPEndPoint ipEndPoint)
        {
            IPEndPoint addr = ipEndPoint;
            // Only the address is kept and the port is discarded, so all connections from one host
            // count as the same peer.
            cSession.PeerManager.RequestingPeerIP = addr.Address.ToString();
        }

        /// <summary>
        /// sets the session id in MiniBox web session
        /// </summary>
        /// <param name="httpReq">
        /// http post/get request
        /// </param>
        private void SetSessionId(HttpProcessorWebRequest httpReq)
        {
            // Page, ajax, login and logout requests reset and re-read the session id; other
            // requests leave the previous session values untouched.
            if (httpReq.RequestUri.AbsolutePath.EndsWith(".htm") ||
                httpReq.RequestUri.AbsolutePath.EndsWith(".html") ||
                httpReq.RequestUri.AbsolutePath.EndsWith(".ajax") ||
                httpReq.RequestUri.AbsolutePath.EndsWith("/login") ||
                httpReq.RequestUri.AbsolutePath.EndsWith("/logout"))
            {
                // default
                cSession.PeerManager.SessionState = cSession.SidState.accepted;
                // Defaults for each relevant request: accepted state and no id, so a missing or
                // malformed cookie leaves the session id empty.
                cSession.PeerManager.SessionId = string.Empty;

                // cookie2 wins over cookie: if cookie2 is present but does not start with "sid=",
                // the cookie header is not examined.
                if (httpReq.Headers.Contains("cookie2"))
                {
                    string raw = (string)httpReq.Headers["cookie2"];

                    // starts with sid?
                    if (raw.StartsWith("sid="))
                    {
                        // Everything after "sid=" becomes the id, e.g. "sid=ab12; lang=en" yields
                        // "ab12; lang=en". A cookie whose first entry is not sid is ignored.
                        string sid = raw.Substring(4);
                        cSession.PeerManager.SessionId = sid;
                        return;
                    }
                }
                else if (httpReq.Headers.Contains("cookie"))
                {
                    string raw = (string)httpReq.Headers["cookie"];

                    // starts with sid?
                    if (raw.StartsWith("sid="))
                    {
                        string sid = raw.Substring(4);
                        cSession.PeerManager.SessionId = sid;
                        return;
                    }
                }
                else
                {
                    cSession.PeerManager.SessionId = string.Empty;
                }
            }
        }

        #endregion

    }
    #endregion
}
#endregion
