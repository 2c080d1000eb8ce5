/*
 * Turns a downloaded update package into installed parts. RemoveWrapper takes the single *.upd in
 * the download path and strips its header into a .zip in Temp. It then reads that zip three times
 * in a fixed order: Requirements.xml is extracted and checked, the OS image is written to the
 * kernel file, and the application zip is moved into the IPSM staging directory. InstallFromDir
 * later unpacks each staged zip into Temp and runs its Update.exe. InstallHistory decides what is
 * skipped as already installed and records what succeeded.
 */
using System;
using System.IO;
using OpenNETCF;
using OpenNETCF.Diagnostics;
using nHardware;
using nWbSUSy;
using nWbLogging;
using nFileIO;
using System.Collections.Generic;
using nWbZipLib;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;


namespace nWbSUSy {
	public class UpdateStorageManager {
		private const string ZipPassword = "ZIP_PASSWORD";
		private const string UpdateDir = "Update";
		private const string KernelFile = "nk.bin";
		private string downloadPath;
		private string updatePath;
		private string requireFile;
		private string installedVersion;
		/// <summary>
		/// The staging directory holds application zips between RemoveWrapper and InstallFromDir;
		/// the watchdog handler in WbSUSy also empties and deletes it.
		/// </summary>
		private string tempDir = cHardware.RootPath + @"/Temp";
		private string stageDir = cHardware.RootPath + @"/IPSM/Update";
		private string hwRevision;

		public UpdateStorageManager(string downloadPath, string installedVersion, string hwRevision) {
			this.downloadPath = downloadPath;
			// Extraction target inside Temp; requireFile only matches a Requirements.xml stored at
			// the archive root.
			this.updatePath = tempDir + "\\Update";
			this.requireFile = updatePath + @"\Requirements.xml";
			this.installedVersion = installedVersion;
			this.hwRevision = hwRevision;
		}

		/// <summary>
		/// Acts only when exactly one .upd and then exactly one .zip in Temp exist; with none or
		/// several, nothing is extracted. A package whose name is already in the history returns
		/// before anything is touched. The watchdog is triggered between the unzip steps because
		/// each can take long.
		/// </summary>
		public void RemoveWrapper(IWatchdog wdTask) {
			try {
				if (Directory.Exists(downloadPath)) {
					string[] fileList = Directory.GetFiles(downloadPath, "*.upd");
					if (null != fileList && 1 == fileList.Length) {
						if (InstallHistory.IsInstalled(fileList[0])) {
							cEventLog.Add(cEventLog.EvType.SecurityViolation, cEventLog.AccessLevel.Installer, "SYSUPD",
								"WebBox", "Update", 0, "Ignoring already installed packet: " + fileList[0]);
							return;
						}
						CutOffUpdateHeader(fileList[0]);
					}
					fileList = Directory.GetFiles(tempDir, "*.zip");
					int errorCode = Int32.MinValue;
					if (null != fileList && 1 == fileList.Length) {
						try {
							// Codes: -1 requirements failed or missing, -2 OS step failed, -3 no
							// application entry, -4 exception; the code only decides whether the
							// package is recorded.
							if (0 == UnzipRequierements(fileList[0], updatePath, ZipPassword)) {
								if (null != wdTask) {
									wdTask.Trigger();
								}
								if (0 == UnzipOS(fileList[0], updatePath, ZipPassword)) {
									if (null != wdTask) {
										wdTask.Trigger();
									}
									if (0 == UnzipApplication(fileList[0], updatePath, ZipPassword)) {
										errorCode = 0;
									} else {
										errorCode = -3;
									}
								} else {
									errorCode = -2;
								}
							} else {
								errorCode = -1;
							}
						} catch (Exception ex) {
							cEventLog.Add(cEventLog.EvType.SecurityViolation, cEventLog.AccessLevel.Installer, "SYSUPD", "WebBox", "Update", 0,
								"Unzip of " + fileList[0] + " failed: " + ex.Message);
							errorCode = -4;
						}
						if (0 == errorCode) {
							// Records the zip name. For example, A.upd becomes A.zip, "A.zip" is
							// logged, and a later IsInstalled("A.upd") strips both extensions to
							// "A" and matches.
							InstallHistory.AddInstallation(fileList[0]);
						}
					}
				}
			} catch (Exception ex) {
				// Any failure outside the inner catch removes the staging directory and is
				// rethrown, so Main logs it and resets.
				if (Directory.Exists(stageDir)) {
					Directory.Delete(stageDir);
				}
				throw new ApplicationException("RemoveWrapper failed! " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Layout read here: ufh.Length header bytes, then a 16-bit length, then that many more
		/// bytes, then the zip payload. For example, with ufh.Length 32 and a stored length of 10,
		/// the payload starts at 32 + 2 + 10 = 44. The .upd is held in memory and deleted before
		/// the zip is written. If the header check fails, only an event is logged and no zip is
		/// produced.
		/// </summary>
		private void CutOffUpdateHeader(String file) {
			FileStream fin = null;
			FileStream fout = null;
			try {
				UpdateFileHeader ufh = new UpdateFileHeader(0);
				int res = ufh.Read(file);
				if (0 == res) {
					fin = new FileStream(file, FileMode.Open);
					byte[] arr = new Byte[fin.Length];
					fin.Read(arr, 0, arr.Length);
					fin.Close();
					try {
						File.Delete(file);
					} finally {
						Thread.Sleep(1);
					}

					int offset = ufh.Length;
					ushort headerLen = BitConverter.ToUInt16(arr, offset);
					offset += 2 + headerLen;

					String tmpFile = tempDir + "/" + Path.GetFileNameWithoutExtension(file) + ".zip";
					fout = new FileStream(tmpFile, FileMode.Create);
					fout.Write(arr, offset, arr.Length - offset);
				} else {
					cEventLog.Add(cEventLog.EvType.SecurityViolation, cEventLog.AccessLevel.Installer, "SYSUPD", "WebBox", "Update", 0, "Invalid update file: " + res);
				}
			} finally {
				if (null != fin) {
					fin.Close();
				}
				if (null != fout) {
					fout.Close();
				}
			}
		}

		/// <summary>
		/// A null or empty dir means the staging directory. Every failure is remembered but the
		/// loop goes on, so one bad packet does not stop the others. Only the last error message is
		/// thrown, after the directory has been deleted.
		/// </summary>
		public void InstallFromDir(string dir) {
			if (null == dir || 0 == dir.Length) {
				dir = stageDir;
			}
			int res = 0;
			String errMsg = String.Empty;
			if (Directory.Exists(dir)) {
				string[] fileList = Directory.GetFiles(dir, "*.zip");
				if (null != fileList && 0 != fileList.Length) {
					foreach (String file in fileList) {
						// The name relative to dir keeps its extension; for example, file
						// dir/AppA.zip gives installDir "AppA.zip" and target Temp/AppA.zip as a
						// directory.
						string installDir = file.Substring(dir.Length+1);

						string target = tempDir + "/" + installDir;
						if (!Directory.Exists(target)) {
							Directory.CreateDirectory(target);
						}
						try {
							cFileZip.UnzipFiles(file, target, ZipPassword);
						} catch (Exception ex) {
							cEventLog.Add(cEventLog.EvType.SecurityViolation, cEventLog.AccessLevel.Installer, "SYSUPD", "WebBox", "Update", 0,
								"Unzip of " + file + " failed: " + ex.Message);
							errMsg = String.Format("Unzip of packet {0} failed. ", installDir);
							continue;
						}
						string installApp = target + @"/Update.exe";
						// Update.exe gets its own directory as the argument and 20 * 60 * 1000 =
						// 1,200,000 ms to finish.
						res = RunApplication(installApp, 20 * 60 * 1000, target);
						if (0 == res) {
							InstallHistory.AddInstallation(installDir);
						} else {
							errMsg = String.Format("Installation of packet {0} failed. Code:{1} ", installDir, res);
						}
						File.Delete(file);
					}
					try {
						Directory.Delete(dir, true);
					} catch { }
					if (0 != errMsg.Length) {
						throw new ApplicationException(errMsg);
					}
				}

			}
		}

		/// <summary>
		/// Returns the exit code, or -99 if the file is missing, the start throws, or the process
		/// does not end within the timeout.
		/// </summary>
		private int RunApplication(string application, int timeout, string args) {
			int result = -99;
			// start application
			cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Service, "SYSUPD", "WebBox", "Update", 0, "Run application: " + application);
			try {
				if (File.Exists(application)) {
					ProcessStartInfo psi = new ProcessStartInfo(application);
					if (args != null)
						psi.Arguments = args;
					psi.UseShellExecute = false;
					Process process = Process.Start(psi);
					if (process.WaitForExit(timeout)) {
						result = process.ExitCode;
					}
				}
			} catch (Exception ex) {
				cEventLog.Add(cEventLog.EvType.SecurityViolation, cEventLog.AccessLevel.Installer, "SYSUPD", "WebBox", "Update", 0, "Run application: " + ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Rejects rooted names and any segment that is ".." after trimming; an empty name, meaning
		/// an archive root entry, passes. The unzip methods skip entries that fail.
		/// </summary>
		private static bool IsRelativeSubPath(string directoryName) {
			if (Path.IsPathRooted(directoryName)) {
				return false;
			}
			foreach (string part in directoryName.Split('\\', '/')) {
				if (part.Trim() == "..") {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes only the first entry named Requirements.xml, in any case, then stops. The result
		/// is 0 only if the root-level file exists and UpdateDependency.Check returns 0; a failed
		/// check gives -2, and a missing entry or an entry in a subfolder leaves -1.
		/// </summary>
		private int UnzipRequierements(string ZipFile, string OutputDir, string password) {
			int retValue = -1;
			// All three unzip methods lock on typeof(Zip), so their reads of the archive never
			// overlap with other code that takes the same lock.
			lock (typeof(Zip)) {
				string tmpDir = "";
				using (ZipInputStream s = new ZipInputStream(File.OpenRead(ZipFile))) {
				FileStream streamWriter = null;
				if (password != null)
					s.Password = password;

				ZipEntry theEntry;
				Directory.CreateDirectory(OutputDir);

				while ((theEntry = s.GetNextEntry()) != null) {
					string directoryName = Path.GetDirectoryName(theEntry.Name);
					string fileName = Path.GetFileName(theEntry.Name);

					if (!IsRelativeSubPath(directoryName)) {
						continue;
					}

					if (0 == String.Compare(fileName, "Requirements.xml", true)) {
						if (directoryName != String.Empty) {
							tmpDir = OutputDir + "\\" + directoryName;
							Directory.CreateDirectory(tmpDir);
						} else {
							tmpDir = OutputDir;
						}

						if (fileName != String.Empty) {
							streamWriter = File.Create(tmpDir + "\\" + fileName);

							int size = 2048;
							byte[] data = new byte[2048];
							while (true) {
								size = s.Read(data, 0, data.Length);
								if (size > 0) {
									streamWriter.Write(data, 0, size);
								} else {
									break;
								}
							}
						}
						streamWriter.Close();
						if (File.Exists(requireFile)) {
							if (UpdateDependency.Check(requireFile, installedVersion, hwRevision) != 0) {
								retValue = -2;
								break;
							} else
								retValue = 0;
						}
						break;
					}
				}
				}
			}
			return retValue;
		}

		/// <summary>
		/// Takes the first entry whose name starts with "APP" in any case. If that name is already
		/// in the history, the extracted file is deleted; otherwise it replaces any file of that
		/// name in the staging directory. It returns 0 in both cases, and Int32.MinValue when no
		/// such entry exists.
		/// </summary>
		private int UnzipApplication(string ZipFile, string OutputDir, string password) {
			int retValue = Int32.MinValue;
			lock (typeof(Zip)) {
				string tmpDir = "";
				using (ZipInputStream s = new ZipInputStream(File.OpenRead(ZipFile))) {
				FileStream streamWriter = null;
				if (password != null)
					s.Password = password;

				ZipEntry theEntry;
				Directory.CreateDirectory(OutputDir);

				while ((theEntry = s.GetNextEntry()) != null) {
					string directoryName = Path.GetDirectoryName(theEntry.Name);
					string fileName = Path.GetFileName(theEntry.Name);

					if (!IsRelativeSubPath(directoryName)) {
						continue;
					}

					if (fileName != String.Empty && fileName.ToUpper().StartsWith("APP")) {
						if (directoryName != String.Empty) {
							tmpDir = OutputDir + "\\" + directoryName;
							Directory.CreateDirectory(tmpDir);
						} else {
							tmpDir = OutputDir;
						}

						streamWriter = File.Create(tmpDir + "\\" + fileName);

						int size = 2048;
						byte[] data = new byte[2048];
						while (true) {
							size = s.Read(data, 0, data.Length);
							if (size > 0) {
								streamWriter.Write(data, 0, size);
							} else {
								break;
							}
						}

						streamWriter.Close();
						String appFile = streamWriter.Name; // current file
						string name = Path.GetFileName(appFile);


						if (InstallHistory.IsInstalled(name)) {
							nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.SecurityViolation, nWbLogging.cEventLog.AccessLevel.Installer, "SYSUPD",
								"WebBox", "Update", 0, "Deleting already installed packet: " + name);
							try {
								File.Delete(appFile);
							} catch { }
						} else {
							if (!System.IO.Directory.Exists(stageDir)) {
								System.IO.Directory.CreateDirectory(stageDir);
							}
							String target = stageDir + "/" + name;
							if (File.Exists(target)) {
								File.Delete(target);
							}
							File.Move(appFile, target);
						}
						retValue = 0;
						break;
					}
				}
				}
			}
			return retValue;
		}

		/// <summary>
		/// Takes the first entry whose name starts with "OS". It writes the image to the kernel
		/// file only when that version differs from the running OS, records it and always deletes
		/// the extracted file. It returns -1 only when the raw write fails and 0 otherwise,
		/// including when the archive has no OS entry.
		/// </summary>
		private int UnzipOS(string ZipFile, string OutputDir, string password) {
			int retValue = Int32.MinValue;
			lock (typeof(Zip)) {
				string tmpDir = "";
				using (ZipInputStream s = new ZipInputStream(File.OpenRead(ZipFile))) {
				FileStream streamWriter = null;
				if (password != null)
					s.Password = password;

				ZipEntry theEntry;
				Directory.CreateDirectory(OutputDir);

				while ((theEntry = s.GetNextEntry()) != null) {
					string directoryName = Path.GetDirectoryName(theEntry.Name);
					string fileName = Path.GetFileName(theEntry.Name);

					if (!IsRelativeSubPath(directoryName)) {
						continue;
					}

					if (fileName != String.Empty && fileName.ToUpper().StartsWith("OS")) {
						if (directoryName != String.Empty) {
							tmpDir = OutputDir + "\\" + directoryName;
							Directory.CreateDirectory(tmpDir);
						} else {
							tmpDir = OutputDir;
						}

						streamWriter = File.Create(tmpDir + "\\" + fileName);

						int size = 2048;
						byte[] data = new byte[2048];
						while (true) {
							size = s.Read(data, 0, data.Length);
							if (size > 0) {
								streamWriter.Write(data, 0, size);
							} else {
								break;
							}
						}
						streamWriter.Close();
						String osFile = streamWriter.Name;
						string name = Path.GetFileName(osFile);

						// extract version string from zipped file name
						string version = name.Substring(3);
						// For example, "OS_1.2.zip" gives "1.2.zip" after Substring(3), and
						// removing four characters from the last dot leaves "1.2".
						version = version.Remove(version.LastIndexOf('.'), 4);

						if (!InstallHistory.IsOsInstalled(version)) {
							if (false == RawFileIO.UnzipFile2Raw(osFile, KernelFile, ZipPassword)) {
								return -1;
							}
							InstallHistory.AddInstallation(name);
						} else {
							nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.SecurityViolation, nWbLogging.cEventLog.AccessLevel.Installer, "SYSUPD",
							 "WebBox", "Update", 0, "Unzipping skipped. Deleting already installed Os: " + name);
						}
						File.Delete(osFile);
						break;
					}
				}
				}
				retValue = 0;
			}
			return retValue;
		}
	}
}
