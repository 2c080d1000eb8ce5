/*
 * Holds a fixed pair of a Drive and a path and forwards every query and action to
 * cFileManager.cDirectory, so results are recomputed on each access. File listings come back as
 * bare names and are turned into cFileInfo objects bound to the same drive and path.
 */
using nFileIO;

namespace nFileManager
{
	/// <summary>
	/// Summary description for cPathInfo.
	/// </summary>
	public class cPathInfo
	{
		
		private Drive _drive;
		private string _path;

		#region Construct
		public cPathInfo(Drive Drive, string Path)
		{
			_drive=Drive;
			_path=Path;
		}
		#endregion

		#region Info
		public string FullName
		{
			get{
				return cFileManager.cDirectory.GetFullPath(_drive,_path);
			}
		}

		public Drive Drive
		{
			get{
				return _drive;
			}
		}

		public string Path
		{
			get{
				return _path;
			}
		}
		#endregion

		#region Status
		public bool Exists
		{
			get
			{
				return cFileManager.cDirectory.Exists(_drive,_path);
			}
		}
		#endregion


		#region Manage
		/// <summary>
		/// Returns true when the directory call returns a non-negative status; negative values
		/// signal failure.
		/// </summary>
		public bool Create()
		{
			return cFileManager.cDirectory.Create(_drive,_path)>=0;
		}

		public bool Delete()
		{
			return cFileManager.cDirectory.Delete(_drive,_path)>=0;
		}
		#endregion

		#region File
		/// <summary>
		/// Builds one cFileInfo per name; each constructor fetches that file's creation time, so a
		/// large listing costs one lookup per file.
		/// </summary>
		private cFileInfo[] BuildFileInfos(string[] fileNames)
		{
			cFileInfo[] fi = new cFileInfo[fileNames.Length];
			for (int i=0; i<fileNames.Length;i++)
			{
				fi[i]=new cFileInfo(_drive, _path, fileNames[i]);
			}
			return fi;
		}
	

		public cFileInfo[] GetFileInfos()
		{
			string[] fileNames = cFileManager.cDirectory.GetFiles(_drive,_path);
			return BuildFileInfos(fileNames);
		}

		public cFileInfo[] GetFileInfos(string searchPattern)
		{
			string[] fileNames = cFileManager.cDirectory.GetFiles(_drive,_path,searchPattern);
			return BuildFileInfos(fileNames);
		}
		#endregion
	}
}
