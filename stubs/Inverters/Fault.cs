// Part of the inverters' stand-in (see Inverters.cs): an inverter reports a fault while the file
// error_<serial> lies in the working folder (Status Error, Error channel Riso), else Status Mpp and
// Error "---". The test creates and deletes the file while the inverters run.
using System.IO;
using static nRenmenoData.RenmenoData;

static class Fault
{
    public static readonly cChInfo Channel = new cChInfo { bNo = 4, usType = 0x0908, usFormat = 0x0100, usLevel = 15, Name = "Error", StatTxt = "---|Riso" };

    public static bool Of(uint serial)
    {
        return File.Exists("error_" + serial);
    }
}
