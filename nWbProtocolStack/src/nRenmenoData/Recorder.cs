/*
 * Wraps raw stack frames in a versioned record, hands them to a caller-supplied callback, and
 * unpacks such records again for replay. The constructor that takes a master subscribes
 * OnDataToRecorder to the master's recorder event. Frames are dropped until Start is called and
 * again after Stop. Each accepted frame goes through BuildRecord, which picks a record type and
 * serializes the frame. SplitRecord reverses that layout.
 */
using System;

using System.IO;

using System.Diagnostics;

namespace nRenmenoData
{
    public class Recorder
    {
        /// <summary>
        /// Written first in every record, and SplitRecord rejects any record whose leading string
        /// differs from it.
        /// </summary>
        const string RecorderVersionID = "SMAREC-01";

        // All Recorder handling is done via the master
        nRenmenoData.Master.RenmenoDataMaster myMaster;

        // For to use any external logger (e.g. MSG) set the RecordFct
        public delegate bool RecordFct(String devKey, String recType, byte[] record);
        /// <summary>
        /// Stays null until SetRecordHandler is called; until then records are still built but then
        /// discarded.
        /// </summary>
        RecordFct RecFct;

        // Do not care about the data if recoder is not activated
        bool IsStarted = false;


        /// <summary>
        /// Constructor sets the master...
        /// </summary>
        /// <param name="Master"></param>
        public Recorder(nRenmenoData.Master.RenmenoDataMaster Master)
        {
            myMaster = Master;
            // Only this constructor subscribes, so a Recorder made with the parameterless
            // constructor never receives frames from a master.
            myMaster.EvToRecorder += new nRenmenoData.Master.RenmenoDataMaster.RecorderIF(OnDataToRecorder);
        }

        /// <summary>
        /// To keep some code compatible to older versions...
        /// </summary>
        public Recorder()
        {
        }


        /// <summary>
        /// this function is called by the master if reocording is activated
        /// </summary>
        /// <param name="DevInfo"></param>
        /// <param name="buf"></param>
        public void OnDataToRecorder( RenmenoData.cDevInfo DevInfo, byte[] buf)
        {
            if (IsStarted)
            {
                byte[] recData;
                String devKey, recType;

                BuildRecord(DevInfo.DevKey, buf, out devKey, out recType, out recData);

                // if available call the deifined fucntion of user, MSG usually
                if (RecFct != null)
                {
                    RecFct(devKey, recType, recData);
                }
            }
        }


        /// <summary>
        /// Set the record function for callback
        /// </summary>
        /// <param name="recFct"></param>
        public void SetRecordHandler(RecordFct recFct)
        { 
            RecFct = recFct;
        }


        /// <summary>
        /// The record consists of 3 parts: 
        /// 1) VersionInfo of record dll
        /// 2) Dev info
        /// 3) Original data taken as is from the stack
        /// </summary>
        /// <param name="DevKey"></param>
        /// <param name="buf"></param>
        /// <param name="recDevKey"></param>
        /// <param name="recData"></param>
        internal void BuildRecord(String DevKey, byte[] buf, out String recDevKey, out String recType, out byte[] recData)
        {
            // Only the key passed to the callback is changed, e.g. "A:1" becomes "A#1"; the record
            // itself stores the unmodified DevKey.
            recDevKey = DevKey.Replace(":", "#");

            // Reads the first two bytes in machine byte order, so buf must hold at least two bytes
            // or this throws; bytes 0F 04 give 0x40F on a little-endian machine and select "prec".
            UInt16 command = BitConverter.ToUInt16(buf, 0);

            switch (command)
            { 
                case 0x40F:
                    recType = "prec";
                    break;
                case 0x90F:
                    recType = "srec";
                    break;
                case 0x290F:
                    recType = "trec";
                    break;
                default:
                    recType = "rec";
                    break;
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            // BinaryWriter length-prefixes each string, which lets SplitRecord read both strings
            // back and treat all remaining bytes as the frame.
            bw.Write(RecorderVersionID);
            bw.Write(DevKey);
            // The frame has no length prefix, so it must stay the last item written.
            bw.Write(buf, 0, buf.Length);
            bw.Flush();

            recData = ms.ToArray();
        }


        /// <summary>
        /// To be used by all functions injecting stored recorder traces for decoding in a stack...
        /// </summary>
        /// <param name="record"></param>
        /// <param name="DevKey"></param>
        /// <param name="buf"></param>
        /// <returns></returns>
        public bool SplitRecord(byte[] record, out String DevKey, out byte[] buf)
        {
            MemoryStream ms = new MemoryStream(record);
            BinaryReader br = new BinaryReader(ms);

            String Version = br.ReadString();
            // On a version mismatch both outputs are set to empty values, so callers must check
            // the return value before using them.
            if (Version != RecorderVersionID)
            {
                buf = new byte[0];
                DevKey = String.Empty;

                Debug.WriteLine("Rec ID: " + Version);

                return false;
            }

            DevKey = br.ReadString();

            // Takes everything after the second string, which gives back exactly the frame passed
            // to BuildRecord.
            buf = br.ReadBytes((int)(ms.Length - ms.Position));

            return true;
        }


        public void Start()
        {
            // Start and Stop only toggle the flag that OnDataToRecorder checks before building a
            // record.
            IsStarted = true;
        }


        public void Stop()
        {
            IsStarted = false;
        }
    }
}
