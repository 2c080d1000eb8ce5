/*
 * Writes each byte array it is given to its own file on the card drive, in a folder per device
 * key, day and hour. The static call counter and the VolumeReady flag are shared by every call.
 * Every 500th call rechecks the fill level. A failed directory creation, failed write or failed
 * copy clears VolumeReady, and writes then stay refused until a later 500th call finds usage below
 * 90%. Every 1000th call also copies the device's .cinfo file from the Init drive unless a copy
 * already exists.
 */
using System;
using nFileManager;

namespace nWebBox.Export
{
    public class Data1Recorder
    {
        static Drive recDrive = Drive.SdmmcCard;
        static string cinfoRoot = "\\data\\cinfo";
        static string recRoot = "";
        static int iCycleCnt = 0;
        static bool VolumeReady = true;

        public static bool WriteData(string DevKey, string recFileExt, byte[] recData)
        {
            // The counter is raised before the readiness check, so a 500th or 1000th call that
            // returns early skips its periodic work.
            iCycleCnt++;

            // Check Volume
            // check Volume mounted
            if (cFileManager.Volumes[recDrive].IsReady == false)
            {
                return false;
            }
            if (iCycleCnt % 500 == 0)
            {
                if (cFileManager.Volumes[recDrive].UsedMemPercentage >= 90)
                {
                    VolumeReady = false;
                    return false;
                }
                else
                {
                    VolumeReady = true;
                }
            }
            if (VolumeReady == false)
                return false;

            DateTime dtNow = DateTime.Now;

            recRoot = cFileManager.PathSdmmcRoot + "/Recorder";

            try
            {
                string recPath = "/" + DevKey + "/" +
                                     dtNow.ToString("yyyy-MM-dd") + "/" +
                                     dtNow.ToString("HH");
                // The file is named by minute and second only, so two writes for the same key and
                // extension within one second target the same name.
                string recFile = dtNow.ToString("mmss") + "." + recFileExt;

                // create dir "/data/Recorder/devkey/yyyy-mm-dd/hh if not exist"
                if (!cFileManager.cDirectory.Exists(recDrive, recRoot + recPath) &&
                            cFileManager.cDirectory.Create(recDrive, recRoot + recPath) < 0)
                {
                    VolumeReady = false;
                    return false;
                }

                // write recorded data to file "/data/Recorder/devkey/yyyy-mm-dd/hh/mmss.ext"
                if (cFileManager.cFile.Write(recDrive, recRoot + recPath, recFile, recData, 0, recData.Length) < 0)
                {
                    VolumeReady = false;
                    return false;
                }
                if (iCycleCnt % 1000 == 0)
                {
                    // For a key such as "dev#2", the name becomes "dev.cinfo". A key without '#'
                    // throws here, and the catch turns that into a false result.
                    string filecinfo = DevKey.Substring(0, DevKey.LastIndexOf("#")) + ".cinfo";

                    // copy info file from /data/cinfo to /data/recorder/devkey/
                    if (!cFileManager.cFile.Exists(recDrive, recRoot + "/" + DevKey, filecinfo) &&
                        cFileManager.cFile.Exists(Drive.Init, cinfoRoot, filecinfo) &&
                        cFileManager.cFile.Copy(Drive.Init, cinfoRoot, filecinfo, recDrive, recRoot + "/" + DevKey, filecinfo) < 0)
                    {
                        VolumeReady = false;
                        return false;
                    }

                }

            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
