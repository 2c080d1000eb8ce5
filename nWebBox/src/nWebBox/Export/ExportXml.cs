/*
 * Copies a data zip into an export tree sorted by year and day, and sets its creation time from
 * the timestamp in its name.
 */
using System;
using nFileManager;
namespace nWebBox.Export
{
	#region ExportXml
	public class ExportXml
	{
		public ExportXml()
		{
		}

		private static DateTime _LastExportFiletime = DateTime.MinValue;
		public static DateTime LastExportFiletime
		{
			get { return ExportXml._LastExportFiletime;}
			set { ExportXml._LastExportFiletime = value;}
		}

		public static bool ExportMeanZip(Drive drive, string path, string ZipFileName, Drive expDrive, string expRootPath)
		{
			string[] aName = ZipFileName.Split(new char[] {'.'});
			// The part after the first dot is parsed as the file time; a name with no dot throws
			// here.
			DateTime fileTime = cFileManager.ParseFileTimeStamp(aName[1]);
			string expPath = @"DATA\" + fileTime.ToString("yyyy") + @"\" + fileTime.ToString("yyyy-MM-dd");
			if (expRootPath != string.Empty) expPath = expRootPath + @"\" + expPath;
			// Set before the checks, so it advances even when false is returned.
			ExportXml._LastExportFiletime = fileTime;

			if (cFileManager.cFile.Exists(expDrive, expPath, ZipFileName)) return false;

			if (cFileManager.cFile.Copy(drive, path, ZipFileName, expDrive, expPath, ZipFileName) != 0) return false;

			return cFileManager.cFile.SetCreationTime(expDrive, expPath, ZipFileName, fileTime);
		}

	}
	#endregion

}
