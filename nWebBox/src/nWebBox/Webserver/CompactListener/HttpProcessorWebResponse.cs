using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Globalization;

using nWebExchange;
using nWebBox;
using nWebBox.Config;
using nWebBox.Configuration;
using nWebBox.Webserver.Session;

namespace nWebBox.Webserver.CompactListener
{
	/// <summary>
	/// this class creates the mime - response for a request
	/// </summary>
	public class HttpProcessorWebResponse
	{
		#region Variables

		private Stream workingStream;
		private bool keepAlive;
		private readonly Hashtable headerValue = new Hashtable();

		#endregion

		#region Properties
		/// <summary>
		/// keep alive
		/// </summary>
		public bool KeepAlive
		{
			get
			{ 
				return keepAlive; 
			}

			set
			{ 
				keepAlive = value; 
			}
		}


		/// <summary>
		/// Details about the response
		/// </summary>
		public string StatusDescription
		{
			get
			{
				return GetHeaderValue("StatusDescription").ToString();
			}

			set
			{
				this.headerValue["StatusDescription"] = value;
			}
		}


		/// <summary>
		/// Status of the response
		/// </summary>
		public HttpStatusCode StatusCode
		{
			get
			{
				return (HttpStatusCode) int.Parse(GetHeaderValue("StatusCode").ToString());
			}

			set
			{
				this.headerValue["StatusCode"] = (int)value;
			}
		}


		public string ContentType
		{
			get
			{
				return GetHeaderValue("ContentType").ToString();
			}

			set
			{ 
				headerValue["ContentType"] = value;
			}
		}


		public string SetCookie
		{
			get
			{
				return GetHeaderValue("Set-Cookie").ToString();
			}

			set
			{ 
				headerValue["Set-Cookie"] = value;
			}
		}


		/// <summary>
		/// The length of the response
		/// </summary>
		public int ContentLength
		{
			get
			{
				return int.Parse(GetHeaderValue("ContentLength").ToString());
			}

			set
			{
				this.headerValue["ContentLength"] = value.ToString();
			}
		}


		/// <summary>
		/// eTag
		/// </summary>
		public string ETag
		{
			get
			{
				return (string)GetHeaderValue("ETag");
			}
			
			set
			{
				this.headerValue["ETag"] = value.ToString();
			}
		}

		/// <summary>
		/// last modofied
		/// </summary>
		public string LastModified
		{
			get
			{
				return (string)GetHeaderValue("Last-Modified");
			}
			
			set
			{
				this.headerValue["Last-Modified"] = value.ToString();
			}
		}

		/// <summary>
		/// Date
		/// </summary>
		public string Date
		{
			get
			{
				DateTime curTime;
				curTime = cTime.GetUTCFromLocalTime(DateTime.Now);
				return curTime.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
			}
		}

		/// <summary>
		/// Expires
		/// </summary>
		public string Expires
		{
			get
			{
				DateTime curTime;
				curTime = cTime.GetUTCFromLocalTime(DateTime.Now) + new System.TimeSpan(1, 0, 0);
				return curTime.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", new CultureInfo("en-US"));
			}
		}

		/// <summary>
		/// Http version of the response
		/// </summary>
		public string HttpVersion
		{
			get
			{
				return GetHeaderValue("HttpVersion").ToString();
			}

			set
			{
				this.headerValue["HttpVersion"] = value;
			}
		}

		/// <summary>
		/// Server that send response
		/// </summary>
		public string Server
		{
			get
			{
				return GetHeaderValue("Server").ToString();
			}

			set
			{
				this.headerValue["Server"] = value;
			}
		}

		/// <summary>
		/// Tells whether to cache or to not to cache
		/// </summary>
		public string CacheControl
		{
			get
			{
				return GetHeaderValue("Cache-Control").ToString();
			}

			set
			{
				this.headerValue["Cache-Control"] = value;
			}
		}

		/// <summary>
		/// Pragma
		/// </summary>
		public string Pragma
		{
			get
			{
				return GetHeaderValue("Pragma").ToString();
			}

			set
			{
				this.headerValue["Pragma"] = value;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Class constructor
		/// </summary>
		public HttpProcessorWebResponse(HttpProcessorWebRequest httpReq)
		{
			setHeaderValues(httpReq);
		}

		/// <summary>
		/// Class constructor for redirects without further headers
		/// </summary>
		/// <param name="code">Http status code</param>
		/// <param name="description">Additional information</param>
		public HttpProcessorWebResponse(HttpStatusCode code, string description)
		{
			this.headerValue["HttpVersion"] = "HTTP/1.1";
			this.headerValue["StatusDescription"] = description;
			this.headerValue["StatusCode"] = (int)code;
			this.headerValue["ContentLength"] = 0.ToString();
		}
		#endregion

		#region Methods
		private void setHeaderValues(HttpProcessorWebRequest httpReq)
		{
			this.headerValue.Clear();
			this.headerValue.Add("Server", "Sunny WebBox");
			this.headerValue.Add("HttpVersion", "HTTP/1.1");
			this.headerValue.Add("StatusCode", 200);
			this.headerValue.Add("StatusDescription", "OK");
			this.headerValue.Add("ContentLength", 0.ToString());

			switch(Path.GetExtension(httpReq.RequestUri.File))
			{
				case ".jpg":
				case ".jpeg":
					this.headerValue.Add("ContentType", "image/jpeg");
					this.headerValue.Add("Cache-Control", "max-age=3600, s-maxage=3600");
					this.headerValue.Add("Expires", this.Expires);
					break;

				case ".gif":
					this.headerValue.Add("ContentType", "image/gif");
					this.headerValue.Add("Cache-Control", "max-age=3600, s-maxage=3600");
					this.headerValue.Add("Expires", this.Expires);
					break;

				case ".png":
					this.headerValue.Add("ContentType", "image/png");
					this.headerValue.Add("Cache-Control", "max-age=3600, s-maxage=3600");
					this.headerValue.Add("Expires", this.Expires);
					break;

				case ".ico":
					this.headerValue.Add("ContentType", "image/x-icon");
					this.headerValue.Add("Cache-Control", "max-age=3600, s-maxage=3600");
					this.headerValue.Add("Expires", this.Expires);
					break;

				case ".css":
					this.headerValue.Add("ContentType", "text/css");
					this.headerValue.Add("Cache-Control", "max-age=3600, s-maxage=3600");
					this.headerValue.Add("Expires", this.Expires);
					break;

				case ".js":
					this.headerValue.Add("ContentType", "application/x-javascript");

					if (httpReq.RequestUri.File.IndexOf("tree.js") < 0)
					{
						this.headerValue.Add("Cache-Control", "max-age=3600, s-maxage=3600");
						this.headerValue.Add("Expires", this.Expires);
					}
					else
					{
						this.headerValue.Add("Cache-Control", "no-store, no-cache, max-age=0");
						this.headerValue.Add("Pragma", "no-cache");
					}
					break;

				default:
					this.headerValue.Add("ContentType", "text/html");
					this.headerValue.Add("Cache-Control", "no-store, no-cache, max-age=0");
					this.headerValue.Add("Pragma", "no-cache");

					// invalidation of SID-Cookie
					if (cSession.PeerManager.SessionState != cSession.SidState.accepted)
					{
						this.SetCookie = string.Format("sid=; Port=\"{0}\"; Discard; HttpOnly; Expires=Tue, 01-Jan-1980 00:00:00 GMT; Max-age=0; Version=\"1\";",
							MainClass.Config.Get(CfgKey.NetworkSettings_WebserverPort));
					}

					string sessionId = string.Empty;

					// entry point initializing a new session id
					if (((string)httpReq.Headers["url"]).EndsWith("/home.htm"))
					{
						// WebBox called without session id => login as Contractor
						if (string.IsNullOrEmpty(cSession.PeerManager.SessionId) || cSession.PeerManager.PeerCount == 0)
						{
							sessionId = cSession.GenerateSessionId();
						}
						else
						{
							sessionId = cSession.PeerManager.SessionId;
						}
					}
					else if (!string.IsNullOrEmpty(cSession.PeerManager.SessionId))
					{
						// providing the session id
						sessionId = cSession.PeerManager.SessionId;
					}

					if(!string.IsNullOrEmpty(sessionId))
					{
						DateTime a_Expires = DateTime.Now.AddSeconds(cPeer.DefaultLeaseTime);
						this.SetCookie = string.Format("sid={0}; Port=\"{1}\"; Discard; HttpOnly; Version=\"1\";",
							sessionId, MainClass.Config.Get(CfgKey.NetworkSettings_WebserverPort), cPeer.DefaultLeaseTime, a_Expires.ToString(@"ddd, dd-MMM-yyyy HH:mm:ss GMT", new CultureInfo("en-US")));
					}

					break;
			}
		}

		/// <summary>
		/// Sets the response stream
		/// </summary>
		/// <param name="aStream">Response stream</param>
		public void SetResponseStream(ref Stream aStream)
		{
			this.workingStream = aStream;
		}

		/// <summary>
		/// Gets the header item specified
		/// </summary>
		/// <param name="key">Header key</param>
		/// <returns>Value of the header</returns>
		private object GetHeaderValue(string key)
		{
			if (this.headerValue.Contains(key))
			{
				return this.headerValue[key];
			} 
			else
			{
				return "";
			}
		}


		/// <summary>
		/// Gets the response stream
		/// </summary>
		/// <returns></returns>
		public Stream GetResponseStream()
		{
			return this.workingStream;
		}


		/// <summary>
		/// Sets a response header
		/// </summary>
		/// <param name="headerTag">Header to be set</param>
		/// <param name="message">Value of header</param>
		public void SetResponseHeader(string headerTag, string message)
		{
			this.headerValue[headerTag] = message;
		}


		/// <summary>
		/// Generates the response stream
		/// <returns>Over head data for response</returns>
		/// </summary>
		private string GenerateHeader()
		{
			StringBuilder responseHeader = new StringBuilder(1024);
			string data = string.Empty;

			data = string.Format("{0} {1} {2}\r\n", this.HttpVersion, (int)this.StatusCode, this.StatusDescription);
			responseHeader.Append(data);

			data = string.Format("Server: {0}\r\n", this.Server);
			responseHeader.Append(data);

			data = string.Format("Cache-Control: {0}\r\n", this.CacheControl);
			responseHeader.Append(data);

			data = string.Format("Date: {0}\r\n", this.Date);
			responseHeader.Append(data);

			if (this.Pragma.Length > 0)
			{
				data = string.Format("Pragma: {0}\r\n", this.Pragma);
				responseHeader.Append(data);	
			}

			const string CONNECTION = "keep-alive";
			int KEEPALIVE = 300;			// number of seconds at most TCP connection will be open
			data = string.Format("Connection: {0}\r\n", CONNECTION);
			responseHeader.Append(data);
			data = string.Format("Keep-Alive: {0}\r\n", KEEPALIVE);
			responseHeader.Append(data);

			if (this.ETag.Length > 0)
			{
				data = string.Format("ETag: {0}\r\n", this.ETag);
				responseHeader.Append(data);	
			}

			if (this.LastModified.Length > 0)
			{
				data = string.Format("Last-Modified: {0}\r\n", this.LastModified);
				responseHeader.Append(data);
			}

			if (this.headerValue.ContainsKey("Set-Cookie"))
			{
				data = string.Format("Set-Cookie: {0}\r\n", this.SetCookie);
				responseHeader.Append(data);
			}

			if (this.headerValue.ContainsKey("Expires"))
			{
				data = string.Format("Expires: {0}\r\n", this.Expires);
				responseHeader.Append(data);
			}

			if (this.ContentLength > 0)
			{
				data = string.Format("Content-Type: {0}\r\n", this.ContentType);
				responseHeader.Append(data);

				data = string.Format("Content-Length: {0}\r\n", this.ContentLength);
				responseHeader.Append(data);
				
				if (this.headerValue.ContainsKey("Content-Disposition"))
				{
					data = string.Format("Content-Disposition: {0}\r\n", this.headerValue["Content-Disposition"]);
					responseHeader.Append(data);
				}
			}

			responseHeader.Append("\r\n");
			return responseHeader.ToString();
		}


		/// <summary>
		/// Send response header to client
		/// <param name="networkStream">The network stream used to communicate with http client</param>
		/// </summary>
		public void SendToClient(NetworkStream networkStream)
		{
			this.SendData(Encoding.UTF8.GetBytes(this.GenerateHeader()), networkStream);
		}


		/// <summary>
		/// Sends the response with some data back to the client
		/// </summary>
		/// <param name="sendData">The data to be sent</param>
		/// <param name="networkStream">The network stream used to communicate with http client</param>
		public void SendToClient(byte[] sendData, NetworkStream networkStream)
		{
			// length 
			this.ContentLength = sendData.Length;

			// generate header
			byte[] responseHeader = Encoding.UTF8.GetBytes(this.GenerateHeader());

			// generate binary basis block for data stream
			byte[] resData = new byte[responseHeader.Length + sendData.Length];

			// chain header
			Array.Copy(responseHeader, 0, resData, 0, responseHeader.Length);

			// chain data block		
			Array.Copy(sendData, 0, resData, responseHeader.Length, sendData.Length);

			// send binary data stream through tcp
			this.SendData(resData, networkStream);
		}


		/// <summary>
		/// Sends the response to the client
		/// </summary>
		/// <param name="sendData">The data to be sent</param>
		/// <param name="networkStream">The network stream used to communicate with http client</param>
		private void SendData(byte[] sendData, NetworkStream networkStream)
		{
			try
			{
				if(networkStream.CanWrite)
				{
					networkStream.Write(sendData, 0, sendData.Length);
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		#endregion
	}
}
