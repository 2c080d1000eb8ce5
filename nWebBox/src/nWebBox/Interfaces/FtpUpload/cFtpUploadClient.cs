/*
 * Uploads new data files from the flash card to an FTP server in zipped packages. CreateFileList
 * picks Mean. and Log. files created after _lastUploadFileTime, sorted oldest first. UploadFiles
 * copies them into a staging folder, zips each batch of roughly 100K, reads the zip back and
 * uploads it, then deletes the staged files. The upload time advances only with packages that
 * reached the server and is saved to configuration, so a failed run resumes from the same file
 * next time. The first package also carries an Info.xml index describing the device.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using RenmenoUtils.FtpClient;
using nFileManager;
using nPortalExchange;
using nWebExchange;
using nWbLogging;

namespace nWebBox.Interfaces.FtpUpload
{
	internal class cFtpUploadClient
	{
		#region MTC_Privates

		FtpClient _ftpClient;

		/// <summary>
		/// Checked before each file is added, so a package stops only after passing this total and
		/// may exceed it by up to one file.
		/// </summary>
		private const Int64 MaxPacketSize = 100 * 1024; // 100K
		const Drive UploadDrive = Drive.FlashDiskNative;
		const string UploadPath = @"\Upload";
		const string InfoFileName = "Info.xml";

		/// <summary>
		/// Creates the upload index XML file.
		/// </summary>
		private void CreateUploadIndexFile()
		{
			MemoryStream memoryStream = new MemoryStream();
			XmlTextWriter XMLwriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

			XMLwriter.Formatting = Formatting.Indented;
			XMLwriter.Namespaces = false;

			XMLwriter.WriteStartDocument(true);
			XMLwriter.WriteStartElement("Info");
			XMLwriter.WriteAttributeString("xmlns", null, "http://www.maker.example/XMLSchema.xsd");

			XMLwriter.WriteStartElement("SerialNumber");
			XMLwriter.WriteString(Info.cWebBox.HW_SerialNo);
			XMLwriter.WriteEndElement();

			XMLwriter.WriteStartElement("MacAddress");
			XMLwriter.WriteString(Info.cWebBox.MAC);
			XMLwriter.WriteEndElement();

			XMLwriter.WriteStartElement("Created");
			XMLwriter.WriteString(DateTime.Now.ToString("s"));
			XMLwriter.WriteEndElement();

			XMLwriter.WriteStartElement("Version");
			XMLwriter.WriteString(Info.cWebBox.APP_Version);
			XMLwriter.WriteEndElement();

			XMLwriter.WriteStartElement("OSVersion");
			XMLwriter.WriteString(Info.cWebBox.OS_Version);
			XMLwriter.WriteEndElement();


			XMLwriter.WriteEndElement();
			XMLwriter.WriteEndDocument();
			XMLwriter.Flush();
			// Skips the three-byte UTF-8 byte-order mark that Encoding.UTF8 writes first; the
			// count uses Length because GetBuffer may return a larger array.
			cFileManager.cFile.Write(UploadDrive, UploadPath, InfoFileName, memoryStream.GetBuffer(), 3, (int)(memoryStream.Length - 3));
			XMLwriter.Close();
		}
		#endregion

		DateTime _lastUploadFileTime = DateTime.MinValue;

		public cFtpUploadClient()
		{
			_ftpClient = new FtpClient(
				cWebExchange.UL_FTPPushServerUrl,
				cWebExchange.UL_FTPPushServerAuthenticationUser,
				cWebExchange.UL_FTPPushServerAuthenticationPassword);

			_ftpClient.Anonymous = !cWebExchange.UL_FTPPushServerAuthenticationUsage;
			_ftpClient.RemotePath = cWebExchange.UL_FTPPushServerPath;
			try
			{
				_ftpClient.RemotePort = int.Parse(cWebExchange.UL_FTPPushServerPort);
			}
			catch
			{
				// Falls back to the standard FTP port when the configured text isn't a number.
				_ftpClient.RemotePort = 21;
			}
			// A stored time in the future is clamped to now; otherwise no file's creation time
			// could exceed it.
			_lastUploadFileTime = cWebExchange.UL_FTPPushLasttime;
			if (_lastUploadFileTime > DateTime.Now)
			{
				_lastUploadFileTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Returns the number of packages uploaded and adds each uploaded zip's size in bytes to
		/// trafficUpload.
		/// </summary>
		public int UploadFiles(ref uint trafficUpload)
		{
			int uploadedPackages = 0;

			DateTime newLastUploadFileTime = DateTime.Now;
			List<cFileInfo> files = CreateFileList();
			if (files != null && files.Count > 0)
			{
				_ftpClient.Login();
				_ftpClient.BinaryMode = true;
				
				int i=0;
				ArrayList packFiles = new ArrayList();
				while (i < files.Count)
				{
					long packageSize = 0L;
					packFiles.Clear();
					// A file whose copy to the staging folder fails is skipped and adds nothing to
					// the size or the list.
					for (; (packageSize <= MaxPacketSize) && (i < files.Count); i++)
					{
						cFileInfo file = files[i];
						if (file.CopyTo(UploadDrive, UploadPath, file.Name))
						{
							packageSize += file.Size;
							packFiles.Add(cFileManager.cFile.GetFullName(UploadDrive, UploadPath, file.Name));
							// Files are sorted by creation time, so this ends as the newest time
							// in the package.
							newLastUploadFileTime = file.CreationTime;
						}
					}
					if (packageSize > 0L)
					{
						// The count rises only on success and any failure ends the loop, so the
						// index goes into the first package attempted.
						if (uploadedPackages == 0)
						{
							CreateUploadIndexFile();
							packFiles.Add(cFileManager.cFile.GetFullName(UploadDrive, UploadPath, InfoFileName));
						}
						string[] files2Zip = (string[])packFiles.ToArray(typeof(string));
						string zipfileName = CreateFileName();
						cFileManager.PutFilesToZip(files2Zip, UploadDrive, @"\Upload\out", zipfileName);
						try
						{
							byte[] buffer;
							if (cFileManager.cFile.Read(UploadDrive, @"\Upload\out", zipfileName, out buffer)
								== (int)nFileIO.FatIO.FatResult.OK)
							{
								_ftpClient.Upload(zipfileName, ref buffer, false);
								trafficUpload += (uint)buffer.Length;
								uploadedPackages++;
								_lastUploadFileTime = newLastUploadFileTime;
							}
							else
							{
								// An unreadable zip ends the run; _lastUploadFileTime keeps the
								// last uploaded package's time, so the remaining files are retried
								// on the next call.
								i = files.Count; // end while
							}
						}
						catch (Exception ex)
						{
							cEventLog.Exception("FTPUpload",
								"Error uploading files: {0}", ex.Message);
							cEventLog.User.WarningFTP(ex.Message);
							Info.cFtpUpload.FtpUploadResMsg 
								= cPortalExchange.msg.FtpUpload_Failed.ToString();
							Info.cFtpUpload.FtpUploadResArgs = new string[]{ex.Message};

							i = files.Count; // end while
						}
						finally
						{
							// Removes the staged copies, including Info.xml in the first package,
							// and the zip, whether the upload worked or not.
							foreach (string fileName in files2Zip)
								cFileManager.cFile.Delete(UploadDrive, UploadPath, Path.GetFileName(fileName));

							cFileManager.cFile.Delete(UploadDrive, @"\Upload\out", zipfileName);
						}
						// Package names have one-second resolution, so the next name must fall in a later second.
						Thread.Sleep(1000);
					}
				}
				_ftpClient.Close();
				
				// Set new last upload file time
				cWebExchange.UL_FTPPushLasttime = _lastUploadFileTime;
                MainClass.Config.StoreConfigNoEvent(); 

				Info.cFtpUpload.FtpUploadLastTime = DateTime.Now;
			}
			else
			{
				Info.cFtpUpload.FtpUploadResMsg 
					= cPortalExchange.msg.FtpUpload_Nothing_ToDo.ToString();
				Info.cFtpUpload.FtpUploadResArgs = null;
				Info.cFtpUpload.FtpUploadLastTime = DateTime.Now;
			}
			return uploadedPackages;
		}

		/// <summary>
		/// Uploads a zip holding just the index file to check the connection; it leaves the last
		/// upload time unchanged.
		/// </summary>
		public int UploadTestFile()
		{
			int uploadedPackages = 0;
			_ftpClient.Login();
			_ftpClient.BinaryMode = true;

			CreateUploadIndexFile();
			string zipfileName = CreateFileName();
			string[] names = new string[] { cFileManager.cFile.GetFullName(UploadDrive, UploadPath, InfoFileName) };
			cFileManager.PutFilesToZip(names, UploadDrive, @"\Upload\out", zipfileName);
			try
			{
				byte[] buffer;
				if (cFileManager.cFile.Read(UploadDrive, @"\Upload\out", zipfileName, out buffer)
					== (int)nFileIO.FatIO.FatResult.OK)
				{
					_ftpClient.Upload(zipfileName, ref buffer, false);
					uploadedPackages++;
				}
			}
			catch (Exception ex)
			{
				cEventLog.Exception("FTPUpload",
					"Error uploading files: {0}", ex.Message);
				cEventLog.User.WarningFTP(ex.Message);
				Info.cFtpUpload.FtpUploadResMsg 
					= cPortalExchange.msg.FtpUpload_Failed.ToString();
				Info.cFtpUpload.FtpUploadResArgs = new string[]{ex.Message};
			}
            finally
            {
                cFileManager.cFile.Delete(UploadDrive, UploadPath, Path.GetFileName(names[0]));
            }
			Thread.Sleep(100);

			_ftpClient.Close();
			return uploadedPackages;
		}

		/// <summary>
		/// WbFileName = wbSerial.YYYYMMDD-HHmmss.zip
		/// </summary>
		private string CreateFileName()
		{
			// With serial 123 this gives wb123. followed by the local time as yyyyMMdd-HHmmss,
			// then .zip.
			string wbFileName = String.Format("wb{0}.{1}.zip", 
				Info.cWebBox.HW_SerialNo, DateTime.Now.ToString("yyyyMMdd-HHmmss"));

			return wbFileName;
		}

		/// <summary>
		/// Returns an empty list rather than null when no file qualifies.
		/// </summary>
		private List<cFileInfo> CreateFileList()
		{
			List<cFileInfo> allfiles = new List<cFileInfo>();

			cPathInfo p = new cPathInfo(Drive.FlashCardNative, @"\public");
			cFileInfo[] pfiles = p.GetFileInfos();
			if (pfiles.Length > 0)
			{
				for (int j = 0; j < pfiles.Length; j++)
					if ((pfiles[j].Name.StartsWith("Mean.")
						|| pfiles[j].Name.StartsWith("Log.")) 
					    && pfiles[j].CreationTime > _lastUploadFileTime)
							allfiles.Add(pfiles[j]);

				allfiles.Sort(new SortByFileTime());
			}
			return allfiles;
		}

		#region SortByFileTime
		private class SortByFileTime : IComparer<cFileInfo>
		{
			public int Compare(cFileInfo x, cFileInfo y)
			{
				return x.CreationTime.CompareTo(y.CreationTime);
			}
		}
		#endregion

	}
}
