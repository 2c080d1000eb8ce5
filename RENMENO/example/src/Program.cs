using System;
using System.Collections.Generic;
using System.IO;
using RENMENO.Diagnostics;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Update.Packager;

namespace RENMENO.Update.Packager.Example
{
    /// <summary>
    /// Builds a .up2 from the sample package description, validates it and extracts the firmware
    /// blocks of the package's SUSy id, printing what each step reports. The argument is the
    /// folder of UpdatePackage.xml (default: UpdatePackagerExample next to the program).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Logging writes to the Debug listeners only; this one shows the log on the console.
            Logging.AddTextWriter(Console.Out);
            Logging.ProductCode = "UP2";
            // The description names its firmware file relative to the current folder.
            Environment.CurrentDirectory = args.Length > 0 ? args[0]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdatePackagerExample");

            UpdatePackagerControl control = new UpdatePackagerControl();
            control.EnableDebug = true;
            int result = control.LoadXml("UpdatePackage.xml");
            Console.WriteLine("LoadXml UpdatePackage.xml: " + result);
            if (result < 0) return 1;
            result = control.SaveUp2("UpdatePackage.up2");
            Console.WriteLine("SaveUp2 UpdatePackage.up2: " + result);
            if (result < 0) return 1;
            bool valid = control.Validate("UpdatePackage.up2");
            Console.WriteLine("Validate UpdatePackage.up2: " + valid);
            if (!valid) return 1;

            ushort susyId = ((Transaction)control.UpdatePackageRoot.Items[0]).SusyIdNbr;
            UpdatePackageExtractor extractor = new UpdatePackageExtractor();
            Console.WriteLine("Extractor Open: " + extractor.Open("UpdatePackage.up2"));
            List<CondChkFmt> condChecks;
            long fwPosition, fwSize;
            ushort crc;
            while (extractor.NextUpdateInformation(susyId, out condChecks, out fwPosition, out fwSize, out crc))
            {
                Console.WriteLine("SUSy id 0x{0:X}: {1} condition checks, firmware at 0x{2:X}, {3} bytes, CRC16 in package 0x{4:X4}",
                    susyId, condChecks.Count, fwPosition, fwSize, crc);
                byte[] blocks = new byte[4 * extractor.BlockDataSize];
                int size = blocks.Length;
                long read = 0;
                while (extractor.ReadFirmwareBlocks(ref blocks, ref size) == 0)
                {
                    read += size;
                    size = blocks.Length;
                }
                Console.WriteLine("Read {0} firmware bytes, CRC16 0x{1:X4}: {2}", read, extractor.FwCRC16,
                    extractor.FwCRC16 == crc ? "matches" : "DIFFERS");
            }
            extractor.Close();
            return 0;
        }
    }
}
