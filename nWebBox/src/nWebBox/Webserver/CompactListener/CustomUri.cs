/*
 * Splits an HTTP request's host and url headers into path, file, directory, host and port, and
 * keeps the raw request bytes with the offset where the body begins. The constructor first runs
 * DisectUriString, which calls GrabHost to strip the scheme and host, then trims anything after a
 * file extension and splits the file name from the directory. It then finds the blank line that
 * ends the headers and decodes the bytes after it as UTF-8 into RequestContent. Port is assigned
 * "80" last, so any port read from the host text is replaced.
 */
using System;
using System.IO;
using System.Text;

using nWebExchange;

namespace nWebBox.Webserver.CompactListener
{
	public class CustomUri
	{
		public CustomUri(Request request, MemoryStream ms)
		{
			DisectUriString((string)request.Headers["host"] + (string)request.Headers["url"]);

			BinaryData = ms.ToArray();

			// The search returns the index just past the CRLFCRLF match, so BinDataStart points at
			// the first body byte.
			BinDataStart = FindSeparator(new byte[] {(byte)('\r'), (byte)('\n'), (byte)('\r'), (byte)('\n')}, 0);

			int binDataLength = BinaryData.Length - BinDataStart;
			if (binDataLength > 0) {
				if (request.Headers.Contains("Content-Type")) {
					if ((string)request.Headers["Content-Type"] == "multipart/form-data") {
						// Multipart bodies are decoded only up to their first 2048 bytes, while
						// the full bytes stay in BinaryData.
						RequestContent = Encoding.UTF8.GetString(BinaryData, BinDataStart, binDataLength > 2048 ? 2048 : binDataLength);
					}
					else {
						RequestContent = Encoding.UTF8.GetString(BinaryData, BinDataStart, binDataLength);
					}
				}
				else {
					RequestContent = Encoding.UTF8.GetString(BinaryData, BinDataStart, binDataLength);
				}
			}
			else {
				RequestContent = String.Empty;
			}
			Port = "80";
		}

		public int FindSeparator(byte[] separator, int startIndex)
		{
			return FindSeparator(BinaryData, separator, startIndex);
		}

		/// <summary>
		/// Walks forward counting consecutive bytes that equal the separator. The loop stops once
		/// the whole separator matched, leaving startIndex one past its last byte. For
		/// "ab\r\n\r\nc" the match completes at index 5 and 6 is returned, the index of 'c'.
		/// </summary>
		public static int FindSeparator(byte[] BinaryData, byte[] separator, int startIndex)
		{
			int foundIndex = -1;
			int matchingIndex = 0;
			int sepLength = separator.Length;
			for (; (startIndex < BinaryData.Length) && (sepLength > matchingIndex); startIndex++) {
				byte currByte = BinaryData[startIndex];
				if (separator[matchingIndex] == currByte) {
					matchingIndex++;
				}
				else {
					matchingIndex = 0;
				}
			}
			// Returns -1 when the data ends before a full match.
			if (sepLength == matchingIndex) {
				foundIndex = startIndex;
			}
			return foundIndex;
		}

		#region Reading the Uri
		/// <summary>
		/// Separates host name from Uri and assigns the remainder to the <paramref name="uriString"/>
		/// </summary>
		/// <param name="uriString">A Uri starting with "http://host[:port]/..."</param>
		/// <returns>The uriString without the host</returns>
		private string GrabHost(string uriString)
		{
			int queryStart = uriString.IndexOf('?');
			int startOfHost = uriString.IndexOf("http://", 0, queryStart < 0 ? uriString.Length : queryStart);
			AbsoluteUri = uriString;
			if (startOfHost >= 0) {
				uriString = uriString.Substring(startOfHost + 7, uriString.Length - (startOfHost + 7));
			}

			// separate host from the remainder of the Uri
			int startOfData;
			// Host and path are split only when a slash follows at least one character. For
			// example, "example:8080/a/b.htm" gives Host "example", Port "8080" and AbsolutePath
			// "/a/b.htm". With no such slash AbsolutePath keeps its earlier value.
			if ((startOfData = uriString.IndexOf("/")) > 0) {
				Host = uriString.Substring(0, startOfData);
				AbsolutePath = uriString.Substring(startOfData);
				if ((startOfData = Host.IndexOf(":")) > 0) {
					Port = Host.Substring(startOfData + 1);
					Host = Host.Substring(0, startOfData);
				}
			}
			return AbsolutePath;
		}

		private void DisectUriString(string uriString)
		{
			uriString = GrabHost(uriString);

			if (uriString.Length > 0) {
				// check whether Uri contains a file name or a file name must be attached
				if ((uriString.IndexOf(".") < 1) && !uriString.EndsWith("/")) {
					uriString += "/";
				}
				// disect Uri in reverse order of correct URL format
				else if (uriString.IndexOf(".") > 0) {
					// cut everything following file extension
					if (uriString.IndexOf("/", uriString.IndexOf(".")) > 0) {
						// Drops path text after the extension, so "/dir/page.html/extra" becomes
						// "/dir/page.html". The else branch below strips a query instead.
						uriString = uriString.Substring(0, uriString.IndexOf("/", uriString.IndexOf(".")));
					}
					else if (uriString.IndexOf("?", uriString.IndexOf(".")) > 0) {
						uriString = uriString.Substring(0, uriString.IndexOf("?", uriString.IndexOf(".")));
					}

					// grab file name
					int fileStart = uriString.LastIndexOf("/") + 1;

					// separate file
					File = uriString.Substring(fileStart);
					// Leaves only the directory part with its trailing slash, e.g. "/dir/".
					uriString = uriString.Remove(uriString.LastIndexOf("/") + 1, File.Length);
            
				}
				try {
					// Takes the text after the first slash with length LastIndexOf("/") - 1, so
					// "/dir/" gives "dir" and a lone "/" gives an empty Dir.
					if (!uriString.Equals(String.Empty) && (uriString.IndexOf("/") != -1) && uriString.Length > 1)
						Dir = uriString.Substring(
							uriString.IndexOf("/") + 1, ((uriString.LastIndexOf("/") - 1)));
					else
						Dir = String.Empty;
				}
				catch (Exception ex) {
					cWebExchange.Exception("CustomUri.DisectUriString", ex.Message);
					throw ex;
				}
			}
		}
		#endregion

		#region Properties
		public string AbsolutePath
		{
			get { return absolutePath; }
			set { absolutePath = value; }
		}

		private string AbsoluteUri
		{
			get { return absoluteUri; }
			set { absoluteUri = value; }
		}

		private string Host
		{
			get { return host; }
			set { host = value;	}
		}

		private string Port
		{
			get { return port; }
			set { port = value; }
		}

		public byte[] BinaryData
		{
			get { return binaryData; }
			private set	{ binaryData = value; }
		}

		public int BinDataStart
		{
			get { return binDataStart; }
			private set {	binDataStart = value; }
		}

		public string RequestContent
		{
			get { return requestContent; }
			set {	requestContent = value; }
		}

		private string Dir
		{
			get {	return dir;	}
			set {	dir = value; }
		}

		public string File
		{
			get { return file; }
			private set { file = value; }
		}
		#endregion

		private string absolutePath;
		private string absoluteUri;
		private string host;
		private string port;
		private string dir;
		private string file;
		private byte[] binaryData;
		private int binDataStart;
		private string requestContent;
	}
}
