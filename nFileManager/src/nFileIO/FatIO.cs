/*
 * Wraps System.IO file and folder calls that take a drive root plus a relative path. Exceptions
 * become negative FatResult codes, -1, DateTime.MinValue or false instead of being thrown. Every
 * public method locks on typeof(FatIO), so calls from all threads run one at a time. Monitor locks
 * are reentrant, so nested calls such as FileWrite into DirectoryCreate, and the recursive tree
 * walks, take the same lock again without blocking. Paths are formed by joining root, path and
 * file name with backslashes. The write methods create the target folder first, while the size,
 * listing and tree methods let System.IO exceptions reach the caller.
 */
using System;
using System.IO;
using nHardware;

namespace nFileIO
{
	/// <summary>
	/// Zusammenfassung für FatIO.
	/// </summary>
	public class FatIO
	{
		#region Peripherie-Status-Codes

		/// <summary>
		/// Codes are returned as int: zero means success, and negative values are grouped by file
		/// (-1 to -4), directory (-10, -11) and drive (-20).
		/// </summary>
		public enum FatResult{
			OK = 0,
			FileNotFound = -1,
			FileDeleteFailed = -2,
			FileReadFailed = -3,
			FileWriteFailed = -4,
			DirectoryNotFound = -10,
			DirectoryDeleteFailed = -11,
			DirectoryCreateFailed = -11,
			DriveNotFound = -20,
		}
		
		#endregion

		#region White-Box
		/// <summary>
		/// P/Invoke into the Windows CE core library; its three ref values are, in order, the bytes
		/// available to the caller, the total size and the total free bytes.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Coredll.dll",EntryPoint="GetDiskFreeSpaceEx")]
		private static extern bool GetDiskFreeSpaceEx(
			string DirectoryName,
			ref UInt64 AvailableSize,
			ref UInt64 TotalSize,
			ref UInt64 FreeSize); 
		
		/// <summary>
		/// Copies the three sizes from GetDiskFreeSpaceEx, casting each unsigned count to long; it
		/// returns false only if the call throws, for example when the native entry point cannot be
		/// loaded, and otherwise true.
		/// </summary>
		public static bool GetFreeSpace(string Directory, ref long Capacity, ref long Free, ref long Available)
		{
			lock(typeof(FatIO))
			{
				UInt64 available=0;
				UInt64 capacity=0;
				UInt64 free=0;
				try
				{
					// The native order is available, total, free, which differs from this method's
					// parameter order; the locals are mapped back by name in the lines below.
					GetDiskFreeSpaceEx(Directory,ref available,ref capacity,ref free); 
					Capacity=(long)capacity;
					Free=(long)free;
					Available=(long)available;
				}
				catch
				{
					return false;
				}
				return true;
			}
		}
		#endregion
		
		#region VolumeManagement
		/// <summary>
		/// Returns OK only when the root folder did not exist and was created here; a root that
		/// already exists, or any exception, yields DriveNotFound.
		/// </summary>
		public static int VolumeCreate(string driveRoot)
		{
			lock(typeof(FatIO))
			{
				try
				{
					if(!Directory.Exists(driveRoot))
					{
						Directory.CreateDirectory(driveRoot);
						return (int)FatIO.FatResult.OK;
					}
				}
				catch
				{
				}
				return (int)FatIO.FatResult.DriveNotFound;
			}
		}
		#endregion

		
		#region FileManagement

		/// <summary>
		/// Checks root\path\fileName; any exception during the check maps to FileNotFound, the same
		/// as a missing file.
		/// </summary>
		public static int FileExists(string driveRoot, string path, string fileName)
		{
			lock(typeof(FatIO))
			{
				try
				{
					if (System.IO.File.Exists(driveRoot+"\\"+path+"\\"+fileName))
						return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.FileNotFound;
			}
		}

		/// <summary>
		/// Returns the length in bytes, or -1 when the file is missing or its information cannot be
		/// read.
		/// </summary>
		public static long FileSize(string driveRoot, string path, string fileName)
		{
			lock(typeof(FatIO))
			{
				try
				{
					string name=driveRoot+"\\"+path+"\\"+fileName;
					if (System.IO.File.Exists(name))
					{
						FileInfo f=new FileInfo(name);
						return f.Length;
					}
				}
				catch
				{
				}
				return -1;
			}
		}

		/// <summary>
		/// DateTime.MinValue is returned only when GetLastWriteTime throws, for example for an
		/// invalid path.
		/// </summary>
		public static DateTime FileLastWriteTime(string driveRoot, string path, string fileName)
		{
			lock(typeof(FatIO))
			{
				try
				{
					return System.IO.File.GetLastWriteTime(driveRoot+"\\"+path+"\\"+fileName);
				}
				catch
				{
				}
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Example: a 100-byte file with offset 40 gives a 60-byte array filled from position 40.
		/// An offset past the end makes the array size negative, which throws, so the method
		/// returns FileReadFailed and data stays null.
		/// </summary>
		public static int FileRead(string driveRoot, string path, string fileName, out byte[] data, int offset, int count)
		{
			lock(typeof(FatIO))
			{
				data=null;
				try
				{
					FileStream inFile = System.IO.File.OpenRead(driveRoot+"\\"+path+"\\"+fileName);
					try
					{
						// The read starts at offset in the file and goes to its end: count is not used,
						// as callers pass MAX_READ_SIZE and expect the whole file (as the file log gives it).
						data=new byte[inFile.Length-offset];
						inFile.Seek(offset,SeekOrigin.Begin);
						inFile.Read(data,0,data.Length);
						inFile.Close();
					}
					finally 
					{
						// Dispose after Close releases the handle even when Read throws before
						// Close is reached.
						if (inFile!=null) ((System.IDisposable)inFile).Dispose();
					}
					return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.FileReadFailed;
			}
		}

		/// <summary>
		/// Reads the whole file with one Read call into an array sized from the stream length; on
		/// any failure data stays null and FileReadFailed is returned.
		/// </summary>
		public static int FileRead(string driveRoot, string path, string fileName, out byte[] data)
		{
			lock(typeof(FatIO))
			{
				data=null;
				try
				{
					FileStream inFile = System.IO.File.OpenRead(driveRoot+"\\"+path+"\\"+fileName);
					try
					{
						data=new byte[inFile.Length];
						inFile.Read(data,0,data.Length);
						inFile.Close();
					}
					finally 
					{
						if (inFile!=null) ((System.IDisposable)inFile).Dispose();
					}
					return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.FileReadFailed;
			}
		}

		/// <summary>
		/// Replaces the file with the bytes data[offset..offset+count). The folder is created
		/// first, and if that fails the call stops before the file is touched.
		/// </summary>
		public static int FileWrite(string driveRoot, string path, string fileName, byte[] data, int offset, int count)
		{
			lock(typeof(FatIO))
			{
				if  (DirectoryCreate(driveRoot, path) != (int)FatIO.FatResult.OK )
					return (int)FatIO.FatResult.FileReadFailed;

				try
				{
					// Deleting the old file and then opening with FileMode.Create leaves only the
					// new bytes in the file.
					if (System.IO.File.Exists(driveRoot+"\\"+path+"\\"+fileName))
						System.IO.File.Delete(driveRoot+"\\"+path+"\\"+fileName);

					FileStream inFile = System.IO.File.Open(driveRoot+"\\"+path+"\\"+fileName,FileMode.Create);
					try
					{
						inFile.Write(data,offset,count);
						inFile.Close();
					}
					finally 
					{
						if (inFile!=null) ((System.IDisposable)inFile).Dispose();
					}
					return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.FileWriteFailed;
			}
		}

		/// <summary>
		/// FileMode.Append creates a missing file and otherwise starts at its end, so repeated
		/// calls accumulate data; the folder is created first, as in FileWrite.
		/// </summary>
		public static int FileAppend(string driveRoot, string path, string fileName, byte[] data, int offset, int count)
		{
			lock(typeof(FatIO))
			{
				if  (DirectoryCreate(driveRoot, path) != (int)FatIO.FatResult.OK )
					return (int)FatIO.FatResult.FileReadFailed;

				try
				{
					FileStream inFile = System.IO.File.Open(driveRoot+"\\"+path+"\\"+fileName,FileMode.Append);
					try
					{
						inFile.Write(data,offset,count);
						inFile.Close();
					}
					finally 
					{
						if (inFile!=null) ((System.IDisposable)inFile).Dispose();
					}
					return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.FileWriteFailed;
			}
		}

		/// <summary>
		/// File.Delete does not throw for a file that does not exist, so a missing file still
		/// returns OK; only an exception, such as one for a file in use or an invalid path, returns
		/// FileDeleteFailed.
		/// </summary>
		public static int FileDelete(string driveRoot, string path, string fileName)
		{
			lock(typeof(FatIO))
			{
				try
				{
					System.IO.File.Delete(driveRoot+"\\"+path+"\\"+fileName);
					return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.FileDeleteFailed;
			}
		}
		#endregion

		#region Directorymanagement

		/// <summary>
		/// An empty path checks the root itself, without a trailing separator; any exception,
		/// including one from a null path, counts as not found.
		/// </summary>
		public static int DirectoryExists(string driveRoot, string path)
		{
			lock(typeof(FatIO))
			{
				try
				{
					string fullpath=driveRoot;
					if (path.Length>0) fullpath+="\\"+path;
					if (System.IO.Directory.Exists(fullpath))
						return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.DirectoryNotFound;
			}
		}

		public static int DirectoryCreate(string driveRoot, string path)
		{
			lock(typeof(FatIO))
			{
				try
				{
					// A missing root is reported as DriveNotFound where it cannot be created here;
					// otherwise it is created and the folder is created in the same call.
					if(!Directory.Exists(driveRoot))
					{
						if (cHardware.IsWebBox)
							return (int)FatIO.FatResult.DriveNotFound;
						Directory.CreateDirectory(driveRoot);
					}
					
					// CreateDirectory also creates missing intermediate folders, so a nested path
					// such as a\b is made in one call; an existing folder is left as is and still
					// returns OK.
					string fullname=driveRoot+"\\"+path;
					if (!System.IO.Directory.Exists(fullname))
						System.IO.Directory.CreateDirectory(fullname);
					return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.DirectoryCreateFailed;
			}
		}

		/// <summary>
		/// Deletes the folder and all of its contents recursively; a folder that does not exist
		/// returns OK, and only an exception returns DirectoryDeleteFailed.
		/// </summary>
		public static int DirectoryDelete(string driveRoot, string path)
		{
			lock(typeof(FatIO))
			{
				try
				{
					string fullname=driveRoot+"\\"+path;
					if (System.IO.Directory.Exists(fullname))
						System.IO.Directory.Delete(fullname,true);

					return (int)FatIO.FatResult.OK;
				}
				catch
				{
				}
				return (int)FatIO.FatResult.DirectoryDeleteFailed;
			}
		}

		/// <summary>
		/// Sums the file lengths in path, then recurses depth-first into each subfolder,
		/// re-entering the same lock each time. Exceptions such as the one for a missing folder are
		/// not caught here and propagate to the DirectorySize caller.
		/// </summary>
		private static long CalcDirectoryTreeSize(string path)
		{
			lock(typeof(FatIO))
			{
				long size=0;
				string [] files = Directory.GetFiles(path);
				for (int no=0;no<files.Length;no++)
				{
					// The Exists check skips entries that vanished between listing and measuring.
					if (System.IO.File.Exists(files[no]))
					{
						FileInfo f=new FileInfo(files[no]);
						size+=f.Length;
					}
				}
				string[] subPath = Directory.GetDirectories(path);
				for (int no=0;no<subPath.Length;no++)
				{
					size+=CalcDirectoryTreeSize(subPath[no]);
				}
				return size;
			}
		}

		/// <summary>
		/// Sizes root\path together with all of its subfolders; unlike the file methods, it throws
		/// instead of returning an error code.
		/// </summary>
		public static long DirectorySize(string driveRoot,string path)
		{
			lock(typeof(FatIO))
			{
				string fullname=driveRoot+"\\"+path;
				return CalcDirectoryTreeSize(fullname);
			}
		}

		public static long DirectorySize(string driveRoot)
		{	
			lock(typeof(FatIO))
			{
				return CalcDirectoryTreeSize(driveRoot);
			}
		}


		/// <summary>
		/// Lists only the files directly in the folder, not in its subfolders; the Replace
		/// collapses a doubled backslash, for example when path itself starts with a separator.
		/// </summary>
		public static string[] DirectoryGetFiles(string driveRoot, string path)
		{
			lock(typeof(FatIO))
			{
				string fullPath=(driveRoot+"\\"+path).Replace("\\\\","\\");
				string[] filenames=Directory.GetFiles(fullPath);
				for (int i=0;i<filenames.Length;i++)
				{
					// Only the file name is kept.
					filenames[i]=Path.GetFileName(filenames[i]);
				}
				return filenames;
			}
		}

		/// <summary>
		/// Works like the previous overload but filters with a wildcard pattern such as *.csv,
		/// which is passed to Directory.GetFiles.
		/// </summary>
		public static string[] DirectoryGetFiles(string driveRoot, string path, string searchPattern)
		{
			lock(typeof(FatIO))
			{
				string fullPath=(driveRoot+"\\"+path).Replace("\\\\","\\");
				string[] filenames=Directory.GetFiles(fullPath,searchPattern);
				for (int i=0;i<filenames.Length;i++)
				{
					filenames[i]=Path.GetFileName(filenames[i]);
				}
				return filenames;
			}
		}

		/// <summary>
		/// Returns full file names for the whole tree under fullPath. Each folder's files come
		/// before those of its subfolders, which are visited depth-first. Each entry is the
		/// caller's spelling of fullPath followed by the rest of the name that GetFiles returned.
		/// </summary>
		public static System.Collections.ArrayList DirectoryTreeContent(string fullPath)
		{
			lock(typeof(FatIO))
			{
				System.Collections.ArrayList treeContent = new System.Collections.ArrayList();

				// Add the full path name for files:
				string [] files = Directory.GetFiles(fullPath);
				for (int no=0;no<files.Length;no++)
					treeContent.Add(fullPath+files[no].Substring(fullPath.Length));

				// add the subdirectories fullname path names:
				string[] dirList = Directory.GetDirectories(fullPath);
				for (int no=0;no<dirList.Length;no++)
				{
					treeContent.AddRange(DirectoryTreeContent(dirList[no]));
				}
				return treeContent;
			}
		}

		/// <summary>
		/// Joins root and path without inserting a separator, so path must begin with one (root
		/// plus \log, for example); the untyped list is then converted to a string array.
		/// </summary>
		public static string[] DirectoryTreeGetFiles(string driveRoot, string path)
		{
			lock(typeof(FatIO))
			{
			string fullPath=(driveRoot+path);
			System.Collections.ArrayList list=DirectoryTreeContent(fullPath);
			string[] filenames=(string[])list.ToArray(typeof(String));
			return filenames;
			}
		}
		#endregion
	}
}
