using System;
using System.Data;
using System.IO;
using System.Text;
using nFileManager;
using Xunit;

namespace Tests.FileManager
{
    public class FileServicesTests
    {
        [Fact]
        public void FilesOnEveryDriveXmlInZipAndBackupRestoredAtStart()
        {
            string root = Program.NewRoot();
            Directory.CreateDirectory(Path.Combine(root, "SDMMC"));   // the card is in its slot
            // per drive: write, read, list, delete, list, read of a missing file (FatIO: FileReadFailed; file log: not in index)
            Assert.Equal("0 0text a.txt 0 - -3|0 0text a.txt 0 - -3|0 0text a.txt -1 - -1|0 0text a.txt 0 - -3|zip 0 0 <Pac>1234</Pac>|backup 0",
                Program.OnDevice(root, UseEveryDrive));
            Directory.Delete(Path.Combine(root, "Temp", "BACKUP", "Config"), true);
            Assert.Equal("config", Program.OnDevice(root, ReadBackup));
        }

        /// <summary>
        /// A flash.bin longer than the flash (16-byte header, 104 blocks of 128 KiB) is made anew at
        /// the first start only: the backup saved into it then is restored at the next start.
        /// </summary>
        [Fact]
        public void FlashFileOfWrongLengthIsMadeAnewOnlyOnce()
        {
            string root = Program.NewRoot();
            Directory.CreateDirectory(Path.Combine(root, "SDMMC"));
            File.WriteAllBytes(Path.Combine(root, "flash.bin"), new byte[16 + 104 * 128 * 1024 + 1]);
            Program.OnDevice(root, UseEveryDrive);
            Directory.Delete(Path.Combine(root, "Temp", "BACKUP", "Config"), true);
            Assert.Equal("config", Program.OnDevice(root, ReadBackup));
        }

        static void UseEveryDrive()
        {
            string result = "";
            foreach (Drive drive in new[] { Drive.SDCARD, Drive.TEMP, Drive.FILELOG, Drive.BAK_CONFIG }) {
                byte[] data;
                result += cFileManager.cFile.Write(drive, "\\public", "a.txt", Encoding.ASCII.GetBytes("text"));
                result += " " + cFileManager.cFile.Read(drive, "\\public", "a.txt", out data) + Encoding.ASCII.GetString(data);
                result += " " + string.Join(",", cFileManager.cDirectory.GetFiles(drive, "\\public"));
                result += " " + cFileManager.cFile.Delete(drive, "\\public", "a.txt");
                result += " -" + string.Join(",", cFileManager.cDirectory.GetFiles(drive, "\\public"));
                result += " " + cFileManager.cFile.Read(drive, "\\public", "b.txt", out data) + "|";
            }
            DataTable table = new DataTable("Mean");
            table.Columns.Add("Pac");
            table.Rows.Add("1234");
            MemoryStream xml = new MemoryStream();
            table.WriteXml(new StreamWriter(xml, Encoding.UTF8));
            result += "zip " + cFileManager.WriteXmlToZip(Drive.FILELOG, "\\public", "Mean", xml);
            MemoryStream back = null;
            string mean = cFileManager.cDirectory.GetFiles(Drive.FILELOG, "\\public", "Mean.*")[0];
            // behind the 73 bytes of a.txt the Mean file's 2-byte flags lie at an odd address
            cFileManager.SetArchiveFlag(Drive.FILELOG, "\\public", mean);
            result += " " + cFileManager.ReadXmlFromZip(Drive.FILELOG, "\\public", mean, ref back);
            string text = new StreamReader(back).ReadToEnd();
            result += " " + text.Substring(text.IndexOf("<Pac>"), 15);
            cFileManager.cFile.Write(Drive.BAK_CONFIG, "", "Config.xml", Encoding.ASCII.GetBytes("config"));
            result += "|backup " + cFileManager.DriveBackup(Drive.BAK_CONFIG);
            AppDomain.CurrentDomain.SetData("result", result);
        }

        static void ReadBackup()
        {
            byte[] data;
            cFileManager.cFile.Read(Drive.BAK_CONFIG, "", "Config.xml", out data);
            AppDomain.CurrentDomain.SetData("result", Encoding.ASCII.GetString(data));
        }
    }
}
