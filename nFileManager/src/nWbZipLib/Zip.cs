/*
 * Packs and unpacks zip archives with SharpZipLib, both in memory and on disk. Every operation in
 * both classes locks on typeof(Zip), so no two of them ever run at the same time.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace nWbZipLib
{
    /// <summary>
    /// Zip archives in memory, one entry each. The type also serves as the lock of all zip work.
    /// </summary>
    public class Zip
    {
        public static MemoryStream ZipStream(MemoryStream data, string entryName)
        {
            lock (typeof(Zip))
            {
                MemoryStream zip = new MemoryStream();
                // With IsStreamOwner false, disposing the zip stream finishes the archive without
                // closing the returned MemoryStream. Its position is left at the end, so a reader
                // must rewind it first.
                using (ZipOutputStream s = new ZipOutputStream(zip) { IsStreamOwner = false })
                {
                    s.PutNextEntry(new ZipEntry(entryName));
                    // WriteTo copies the whole buffer of data, whatever its current position.
                    data.WriteTo(s);
                }
                return zip;
            }
        }

        /// <summary>
        /// The named entry (case ignored), unpacked; throws FileNotFoundException if missing.
        /// </summary>
        public static MemoryStream UnzipStream(MemoryStream zip, string entryName)
        {
            lock (typeof(Zip))
            {
                // Reads from the current position of zip and leaves the stream open, since the
                // input stream is not disposed.
                ZipInputStream s = new ZipInputStream(zip);
                for (ZipEntry entry; (entry = s.GetNextEntry()) != null; )
                {
                    // Names are compared ignoring case, and the first matching entry wins.
                    if (string.Compare(entry.Name, entryName, true) != 0)
                        continue;
                    MemoryStream data = new MemoryStream();
                    s.CopyTo(data);
                    data.Position = 0;
                    return data;
                }
                throw new FileNotFoundException(entryName + " not in zip");
            }
        }
    }

    /// <summary>
    /// Zip archives on disk.
    /// </summary>
    public class cFileZip
    {
        public static void PutFilesToZip(string[] files, string zipFile)
        {
            // Bare names at compression level 6.
            PutFilesToZip(files, zipFile, true, 6);
        }

        /// <summary>
        /// Packs the files under their bare names (storeNamesOnly) or their full names.
        /// </summary>
        public static void PutFilesToZip(string[] files, string zipFile, bool storeNamesOnly, int compressionLevel)
        {
            lock (typeof(Zip))
            {
                using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFile)))
                {
                    s.SetLevel(compressionLevel);
                    foreach (string file in files)
                    {
                        // Example: C:\data\log.txt is stored as "log.txt" when storeNamesOnly is
                        // set, and as "C:/data/log.txt" otherwise.
                        s.PutNextEntry(new ZipEntry(storeNamesOnly ? file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1) : file.Replace('\\', '/').TrimStart('/')));
                        byte[] data = File.ReadAllBytes(file);
                        s.Write(data, 0, data.Length);
                    }
                }
            }
        }

        public static void UnzipFiles(string zipFile, string outputPath)
        {
            UnzipFiles(zipFile, outputPath, null);
        }

        public static void UnzipFiles(string zipFile, string outputPath, string password)
        {
            lock (typeof(Zip))
            {
                // A null password, as the two-argument overload passes, sets no password on the
                // extraction.
                new FastZip { Password = password }.ExtractZip(zipFile, outputPath, null);
            }
        }
    }
}
