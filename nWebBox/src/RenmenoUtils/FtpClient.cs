using System;
using System.IO;
using System.Net;

namespace RenmenoUtils.FtpClient
{
	/// <summary>
	/// FTP client of the FTP push, over the framework's FtpWebRequest: each request opens its own
	/// connection with the login and closes it again. Failures are thrown with the server's reply
	/// ("530 Login incorrect.") or the socket error number ("10061 ...") in front.
	/// </summary>
	public class FtpClient
	{
		private readonly string _server;
		private readonly string _user;
		private readonly string _password;

		public bool Anonymous;
		public string RemotePath = string.Empty;
		public int RemotePort = 21;
		public bool BinaryMode = true;

		/// <param name="url">Server name or address, with or without "ftp://"</param>
		public FtpClient(string url, string user, string password)
		{
			_server = url.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ? url.Substring(6) : url;
			_server = _server.TrimEnd('/');
			_user = user;
			_password = password;
		}

		/// <summary>
		/// Logs in and changes to the remote path: throws when the server, the login or the path
		/// is refused.
		/// </summary>
		public void Login()
		{
			Send(Request(string.Empty, WebRequestMethods.Ftp.ListDirectory), null);
		}

		/// <summary>
		/// Stores data as name in the remote path (appending to it when append is set).
		/// </summary>
		public void Upload(string name, ref byte[] data, bool append)
		{
			Send(Request(name, append ? WebRequestMethods.Ftp.AppendFile : WebRequestMethods.Ftp.UploadFile), data);
		}

		/// <summary>
		/// Nothing stays open between the requests.
		/// </summary>
		public void Close()
		{
		}

		private FtpWebRequest Request(string name, string method)
		{
			string path = (RemotePath ?? string.Empty).Replace('\\', '/').Trim('/');
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}:{1}/{2}{3}",
				_server, RemotePort, path.Length > 0 ? path + "/" : string.Empty, name));
			request.Method = method;
			request.UseBinary = BinaryMode;
			request.KeepAlive = false;
			request.Credentials = Anonymous ? new NetworkCredential("anonymous", "anonymous@") : new NetworkCredential(_user, _password);
			return request;
		}

		private static void Send(FtpWebRequest request, byte[] data)
		{
			try
			{
				if (data != null)
				{
					request.ContentLength = data.Length;
					using (Stream upload = request.GetRequestStream())
					{
						upload.Write(data, 0, data.Length);
					}
				}
				request.GetResponse().Close();
			}
			catch (WebException ex)
			{
				// As the event log's WarningFTP reads them: the server's reply, or the socket error
				// number of the connection (10061 refused, 10060 timed out).
				FtpWebResponse reply = ex.Response as FtpWebResponse;
				if (reply != null && !string.IsNullOrEmpty(reply.StatusDescription))
				{
					throw new WebException(reply.StatusDescription.Trim(), ex);
				}
				if (ex.Status == WebExceptionStatus.ConnectFailure)
				{
					throw new WebException("10061 " + ex.Message, ex);
				}
				if (ex.Status == WebExceptionStatus.Timeout)
				{
					throw new WebException("10060 " + ex.Message, ex);
				}
				throw;
			}
		}
	}
}
