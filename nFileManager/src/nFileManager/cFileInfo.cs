/*
 * Describes one file as a Drive, a relative path and a name, given either directly or parsed from
 * a full name by matching the volume roots that cFileManager reports. The creation time is fetched
 * once in the constructor and kept, while Exists, Size and FullName ask cFileManager anew on each
 * access. Copy, read and archive-flag actions also delegate to cFileManager and report success as
 * a bool.
 */
using System;
using nFileIO;

namespace nFileManager
{
	/// <summary>
	/// Summary description for cFileInfo.
	/// </summary>
	public class cFileInfo
	{
		private Drive _drive=Drive.TEMP;
		private string _path="";
		private string _filename="";
		public cFileInfo(Drive Drive, string Path, string FileName)
		{
			_drive=Drive;
			_path=Path;
			_filename=FileName;
			CreationTime = cFileManager.cFile.GetCreationTime(_drive,_path,_filename);
		}
		/// <summary>
		/// Example: with volume root \SD and full name \SD\log\a.txt, the last separator is at
		/// index 7 and the path starts at 4, giving path log and name a.txt; for \SD\a.txt the
		/// separator at index 3 is not past 4, so the path stays empty. Drives are tried in enum
		/// order and the first prefixing root wins; no match, a separator at index 0 or below, or
		/// any exception ends in ApplicationException.
		/// </summary>
		public cFileInfo(string FullName)
		{
			bool oK=false;
			try
			{
				//find the drive whose VolumeRoot starts FullName
				Enum[] enums = OpenNETCF.EnumEx.GetValues(typeof(Drive));
				foreach(Enum anEnum in enums)
				{
					string volumeRoot=cFileManager.GetDrive((Drive)anEnum).VolumeRoot;
					if (volumeRoot.Length>0 && FullName.StartsWith(volumeRoot))
					{
						_drive=(Drive)anEnum;

						//find last '\' or '/'
						int idx=FullName.LastIndexOfAny(new char[]{'\\','/'});
						if (idx<=0)
						{
							break;
						}

						//extract path
						int start = volumeRoot.Length+1;	//skip X:
						if (idx>start)
						{
							_path=FullName.Substring(start,idx-start);
						}
						if (idx>=FullName.Length)
						{
							break;
						}

						//extract filename
						_filename = FullName.Substring(idx+1);
						CreationTime = cFileManager.cFile.GetCreationTime(_drive,_path,_filename);
						oK=true;
						break;
					}
				}
			}
			catch
			{
			}
			if(!oK)
				throw new System.ApplicationException("cFileInfo:Invalid FullName");
		}

		#region Informational
		public string FullName
		{
			get{
				return cFileManager.cFile.GetFullName(_drive,_path,_filename);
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


		public string Name
		{
			get{
				return _filename;
			}
		}
		#endregion

		#region Status
		public bool Exists
		{
			get
			{
				return cFileManager.cFile.Exists(_drive,_path,_filename);
			}
		}

		public long Size
		{
			get
			{
				return cFileManager.cFile.Size(_drive,_path,_filename);
			}
		}

		private DateTime _creationTime;
		public DateTime CreationTime
		{
			get
			{
				return _creationTime;
			}
			set
			{
				_creationTime = value;
			}
		}
		#endregion

		#region FileActions
		public bool SetArchiveFlag()
		{
			return cFileManager.SetArchiveFlag(_drive,_path,_filename)>=0;
		}

		#endregion

		#region Clone
		/// <summary>
		/// Succeeds only when the copy returns exactly 0, whereas the other actions accept any
		/// non-negative result.
		/// </summary>
		public bool CopyTo(Drive dstDrive, string dstPath, string dstFileName)
		{
			return (0==cFileManager.cFile.Copy(_drive,_path,_filename,dstDrive,dstPath,dstFileName));
		}
		/// <summary>
		/// Returns a cFileInfo for the destination after a successful copy, and null otherwise.
		/// </summary>
		public cFileInfo Clone(Drive dstDrive, string dstPath, string dstFileName)
		{
			if (CopyTo(dstDrive,dstPath,dstFileName))
				return new cFileInfo(dstDrive, dstPath, dstFileName);
			return null;
		}
		#endregion

		#region read data
		public bool Read(out byte[] data)
		{
			int foo=cFileManager.cFile.Read(_drive, _path, _filename, out data);
			return (foo>=0);
		}
		#endregion

		#region PathInfo
		/// <summary>
		/// A new object is created on each access.
		/// </summary>
		public cPathInfo PathInfo
		{
			get
			{
				return new cPathInfo(_drive,_path);
			}
		}
		#endregion

		#region VolumeInfo
		public cVolumeInfo VolumeInfo
		{
			get
			{
				return new cVolumeInfo(_drive);
			}
		}
		#endregion
	}
}
