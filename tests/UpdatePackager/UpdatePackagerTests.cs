/*
 * The tests write package descriptions and firmware files into a temporary folder of their own and
 * package them with UpdatePackagerControl into an .up2 file. UpdatePackageExtractor then reads the
 * firmware back per device. The small helpers build the XML as strings, so each test changes just
 * the attribute it needs. A last test pins the CRC16 and Adler-32 variants on known inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Update.Packager;
using RENMENO.Utilities.Checksum;
using Xunit;

namespace Tests.UpdatePackager
{
    public class UpdatePackagerTests : IDisposable
    {
        // The vendor tag of a package description is the package header id in ASCII.
        static readonly string Vendor = Encoding.ASCII.GetString(BitConverter.GetBytes(UpdatePackage.RENMENOHeaderId));
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder. The
        /// constructor creates it and Dispose deletes it with its contents.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "a3-" + Guid.NewGuid().ToString("N"));

        public UpdatePackagerTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Passing "" for blkFirst leaves the blkfirst attribute out of fwchk.
        /// </summary>
        string Transaction(string susyId, string firmware, string blkFirst = "blkfirst='0'")
        {
            return "<transaction level='1' time='300' mode='0' password='' susyid='" + susyId + "' sn='0xFFFFFFFF' routing='0'>" +
                   "<fwchk " + blkFirst + " blklast='1' device='0' delay='10'>" + firmware + "</fwchk></transaction>";
        }

        string Description(string vendor, string transactions)
        {
            // Every call writes the same package.xml, so a later description replaces an earlier
            // one.
            string path = Path.Combine(_dir, "package.xml");
            File.WriteAllText(path, "<updatepackage vendor='" + vendor + "' major='1' minor='2' build='3' revision='4'>" + transactions + "</updatepackage>");
            return path;
        }

        string Firmware(string name, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(_dir, name), data);
            // The firmware element names the file by its full path in the test folder.
            return "<firmware sourcefile='" + Path.Combine(_dir, name) + "' />";
        }

        [Fact]
        public void BuildValidateAndExtractPerDevice()
        {
            // The fixed seeds give the same firmware bytes on every run.
            byte[] fwA = new byte[256], fwB = new byte[128];
            new Random(1).NextBytes(fwA);
            new Random(2).NextBytes(fwB);
            string up2 = Path.Combine(_dir, "package.up2");
            UpdatePackagerControl control = new UpdatePackagerControl();
            // The first transaction names its device in hex (0x1F4 = 500) and the second in
            // decimal (501). Extracting for 500 and 501 therefore covers both notations.
            Assert.Equal(0, control.LoadXml(Description(Vendor, Transaction("0x1F4", Firmware("a.bin", fwA)) + Transaction("501", Firmware("b.bin", fwB)))));
            Assert.Equal(0, control.SaveUp2(up2));
            Assert.True(control.Validate(up2));

            foreach (var device in new[] { Tuple.Create((ushort)500, fwA), Tuple.Create((ushort)501, fwB) })
            {
                // Each device gets a fresh extractor, so its search starts at the beginning of the
                // package.
                UpdatePackageExtractor extractor = new UpdatePackageExtractor();
                Assert.True(extractor.Open(up2));
                List<CondChkFmt> condChecks;
                long position, size;
                ushort crc;
                Assert.True(extractor.NextUpdateInformation(device.Item1, out condChecks, out position, out size, out crc));
                // read goes in as the buffer size of 512, above both firmware sizes of 256 and
                // 128, and comes back as the number of bytes read.
                byte[] buffer = new byte[512];
                int read = buffer.Length;
                Assert.Equal(0, extractor.ReadFirmwareBlocks(ref buffer, ref read));
                extractor.Close();
                Assert.Equal(device.Item2, buffer.Take(read).ToArray());
                // The CRC from NextUpdateInformation must equal the extractor's FwCRC16, which is
                // read here after Close.
                Assert.Equal(crc, extractor.FwCRC16);
            }
        }

        [Theory]
        [InlineData("XYZ", "blkfirst='0'", true, typeof(UpdatePackage))] // vendor tag that is not the header id
        [InlineData(null, "blkfirst='0'", false, typeof(Firmware))]      // no firmware file named
        [InlineData(null, "", true, typeof(FwChk))]                      // fwchk without blkfirst
        public void InvalidDescriptionIsRefused(string vendor, string blkFirst, bool firmwareNamed, Type failingElement)
        {
            UpdatePackagerControl control = new UpdatePackagerControl();
            string firmware = firmwareNamed ? Firmware("a.bin", new byte[128]) : "<firmware />";
            int result = control.LoadXml(Description(vendor ?? Vendor, Transaction("0x1F4", firmware, blkFirst)));
            Assert.Equal(UpdateElement.INVALID_NUMBER_OF_ARGUMENTS, result);
            Assert.IsType(failingElement, control.ErrorElement);
        }

        [Fact]
        public void ChecksumsAreTheDeviceVariants()
        {
            // "123456789" is the usual check input for CRCs.
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            // CRC16 as the extractor runs it: start 0xFFFF, no final inversion (check value 0x6F91).
            ushort crc = Crc16.Build(data);
            Assert.Equal(0x6F91, crc);
            // The devices' frame check (HDLC FCS-16): data plus the inverted CRC, low byte first,
            // leaves the residue 0xF0B8.
            ushort fcs = (ushort)~crc;
            // Worked: ~0x6F91 = 0x906E. Feeding 0x6E and then 0x90 after the data must give
            // 0xF0B8.
            Assert.Equal(0xF0B8, Crc16.Update(Crc16.Update(crc, (byte)fcs), (byte)(fcs >> 8)));
            // Adler-32 as in zlib.
            Assert.Equal(0x11E60398u, Adler32.GetChecksum10(Encoding.ASCII.GetBytes("Wikipedia")));
        }
    }
}
