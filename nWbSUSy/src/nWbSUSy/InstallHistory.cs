/*
 * Keeps a text log of installed update packages and answers whether a package name or OS version
 * is already installed. New entries are appended to a working copy in Temp, which starts as a copy
 * of the permanent log. They reach the permanent log only when Store copies the working copy back,
 * so IsInstalled only sees entries from earlier completed runs.
 */
using System;
using System.IO;
using nHardware;

namespace nWbSUSy {

	public class InstallHistory {
		private static readonly string HistoryLogFile = cHardware.RootPath + @"\IPSM\Install.log";
		private static readonly string HistoryTempLogFile = cHardware.RootPath + @"\Temp\Install.log";

		private InstallHistory() {
		}

		/// <summary>
		/// Each entry is the name padded to 25 columns, a space and a 19-character timestamp, so
		/// cutting the last 20 characters leaves the padded name; trimming it and dropping the
		/// extension then allows an exact, case-sensitive match.
		/// </summary>
		private static bool ContainsName(string input, string name) {
			foreach (string line in input.Split('\n')) {
				string entry = line.TrimEnd('\r');
				if (entry.Length > 20) {
					entry = entry.Substring(0, entry.Length - 20);
				}
				if (Path.GetFileNameWithoutExtension(entry.Trim()) == name) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares only the file name, without its directory and extension; any error, including a
		/// null path, yields false.
		/// </summary>
		public static bool IsInstalled(string path) {
			try {
				if (File.Exists(HistoryLogFile)) {
					using (StreamReader sr = File.OpenText(HistoryLogFile)) {
						String name = path.Substring(path.LastIndexOf('\\') + 1);
						name = Path.GetFileNameWithoutExtension(name);
						String input = sr.ReadToEnd();
						if (ContainsName(input, name)) {
							return true;
						}
						sr.Close();
					}
				}
			} catch {
				// ignore this error
			}
			return false;
		}

		public static int AddInstallation(string path) {
			try {
				// Skipped when the working copy already exists, so several calls in one run keep
				// appending to the same file.
				if (!File.Exists(InstallHistory.HistoryTempLogFile) && File.Exists(InstallHistory.HistoryLogFile)) {
					File.Copy(InstallHistory.HistoryLogFile, InstallHistory.HistoryTempLogFile);
				}
				StreamWriter sw = File.AppendText(InstallHistory.HistoryTempLogFile);
				String name = path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
				sw.WriteLine("{0,-25} {1}", name, System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
				sw.Close();
				return 0;
			} catch {
				return -1;
			}
		}

		/// <summary>
		/// Overwrites the permanent log only if something was recorded in this run; the working
		/// copy stays in Temp.
		/// </summary>
		public static void Store() {
			if (File.Exists(HistoryTempLogFile)) {
				File.Copy(HistoryTempLogFile, HistoryLogFile, true);
			}
		}

		public static bool IsOsInstalled(string version) {
			try {
				string installedOsVersion = cHardware.OSVersion;
				var instVersion = new nWbHardware.Configuration.RENMENOVersion(installedOsVersion);
				var compVersion = new nWbHardware.Configuration.RENMENOVersion(version);
				if (instVersion == compVersion)
					return true;
				else
					return false;
			} catch {
				return false;
			}
		}
	}
}
