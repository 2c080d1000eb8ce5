/*
 * Lets an application act as one or more slave devices on a RenmenoData link. Devices are kept in
 * parallel lists. Incoming master commands are decoded on a background thread, and data requests
 * reach the application as events whose answers go back through the Add methods. Slave attaches to
 * the response object's receive event, which only stores the arguments and signals an
 * AutoResetEvent. The receive thread then copies the frame, records the command and a clone of its
 * arguments, and dispatches to one HDL_ handler per command; network commands are answered
 * directly, while data commands fill Slave's fields and raise ReceiveEvent. RenmenoDataSlave turns
 * that event into one of five public events, and its replies reuse the command and arguments of
 * the frame being handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using nWbProtocolStack;
using static nWbProtocolStack.Tools;

namespace nRenmenoData.Slave
{
    /// <summary>
    /// Owns the device table and the receive thread. The fields from usNetAdr to Value hold the
    /// decoded contents of the current frame and are overwritten by each new frame;
    /// RenmenoDataSlave reads them after ReceiveEvent fires.
    /// </summary>
    internal class Slave
    {
        public delegate void EventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised on the receive thread with empty EventArgs; subscribers read Slave's fields
        /// instead of the arguments.
        /// </summary>
        public event EventHandler ReceiveEvent = null;

        // For protocol access
        RenmenoData PRenmenoData;
        /// <summary>
        /// Command of the frame being dispatched, set by the receive thread and reused by every
        /// SendData call, including replies sent later through Send_Response.
        /// </summary>
        RenmenoData.Cmds Cmd;
        /// <summary>
        /// Arguments of the latest frame, written by Receive_Event on the protocol's thread; if two
        /// frames arrive before the receive thread wakes, only the later one is kept.
        /// </summary>
        CommArgs Args;
        /// <summary>
        /// Clone of Args taken by the receive thread, so replies keep the arguments of the frame
        /// they answer even if Args is replaced meanwhile.
        /// </summary>
        CommArgs ThreadArgs;

        /// <summary>
        /// Static, so it is shared by every Slave: Receive_Event sets it once per accepted frame,
        /// the receive thread consumes one signal per wake-up, and Abort sets it to wake the thread
        /// for shutdown.
        /// </summary>
        static AutoResetEvent myResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Static handle of the receive thread; Start overwrites it and Abort drops it without
        /// waiting for the thread to end.
        /// </summary>
        static Thread ReceiveThread = null;

        /// <summary>
        /// CheckIfNetadressExists fills address, serial number and type of the addressed device;
        /// the HDL_ handlers fill channel type, index, Command, times and Value.
        /// </summary>
        internal ushort usNetAdr;               // NetAdr
        internal uint uiDevSN;                  // Serial number
        internal string sDevType;
        internal ushort ChType;                 // Channel-Type
        internal byte ChIdx;                    // Channel-Index
        /// <summary>
        /// Request code read by RenmenoDataSlave: 0 channel data, 1 set data, 2 archive info, 3
        /// archive data, 4 channel list, 5 time sync.
        /// </summary>
        internal byte Command;
        /// <summary>
        /// Time from the last SYN_ONLINE; zero until one arrives, which makes RenmenoDataSlave drop
        /// instant and test data requests.
        /// </summary>
        internal uint uiSyncTime;               // SpotTime
        internal uint uiStartTime;              // StartTime
        internal uint uiEndTime;                // EndTime
        /// <summary>
        /// Text form of the value from the last SET_DATA; left unchanged when the frame length
        /// matches none of the handled sizes.
        /// </summary>
        internal string Value;


        /// <summary>
        /// DevSN, DevType and NetAdr are parallel lists: entry i of each belongs to the same
        /// device, so adds and removals touch all three at the same index.
        /// </summary>
        ArrayList DevSN = new ArrayList();    // Array to store serial numbers
        ArrayList DevType = new ArrayList();  // Array to store device types
        ArrayList NetAdr = new ArrayList();   // Array to store NetAdrs
        /// <summary>
        /// Indexed like the lists, with room for 100 devices; a true entry means that device's
        /// GET_NET answer was sent with an OK result, so it stays silent on later non-start GET_NET
        /// frames.
        /// </summary>
        bool[] DevReg = new bool[100];          // Bool-Array to disable logon-request after one success

        /// <summary>
        /// Tested by the receive loop before and after each wait; cleared by Abort.
        /// </summary>
        bool threadIsActive = true;             // Thread-Makro for endless loop

        public Slave(RenmenoData HdlRenmenoData)
        {
            PRenmenoData = HdlRenmenoData;
        }

        // Array of NetAdr and DevTypes ... for HDL_Search_Data
        internal ArrayList aNetAdr
        {
            get
            {
                // Returns the live list, not a copy, so callers see later changes made on the
                // receive thread.
                return NetAdr;
            }
        }
        internal ArrayList aDevType
        {
            get
            {
                return DevType;
            }
        }
        internal ArrayList aDevSN
        {
            get
            {
                return DevSN;
            }
        }
        /// <summary>
        /// Initialize the RenmenoDataSlave module
        /// </summary>
        internal void Start()
        {
            // Order: the protocol object is started, Receive_Event is attached, then the thread is
            // created; the thread blocks on myResetEvent until Receive_Event signals it.
            PRenmenoData.Start();

            PRenmenoData.Response.ReceiveEvent += new RenmenoData.cResponse.EventHandler(Receive_Event);

            // Init. HDL-Receive
            threadIsActive = true;
            // threadIsActive is set true before the new thread starts, so its loop does not exit
            // at once after an earlier Abort.
            ReceiveThread = new Thread(this.Receive);
            ReceiveThread.Start();

        }
        internal void Abort()
        {
            // A new delegate instance still removes the earlier subscription because delegates
            // compare equal by target and method.
            PRenmenoData.Response.ReceiveEvent -= new RenmenoData.cResponse.EventHandler(Receive_Event);

            PRenmenoData.Abort();                   // Shut corresponding RenmenoData object
            DevSN.Clear();                      // Clear DevSN-Array
            DevType.Clear();                    // Clear DevType-Array
            // All log-on flags are reset, as HDL_CFG_NETADR does after a new address.
            DevReg = new bool[100];             // Clear DevReg-Array
            NetAdr.Clear();                     // Clear NetAdr-Array

            threadIsActive = false;             // Stop endless-loop of thread
            // Wakes the receive thread so it re-checks threadIsActive, sees false and leaves its
            // loop instead of staying blocked in WaitOne.
            myResetEvent.Set();
            ReceiveThread = null;               // Release thread
        }
        /// <summary>
        /// Add information of a detected device to DevXYZ[]-array.
        /// </summary>
        /// <param name="DevInfo">RENMENONet Device Info</param>
        internal void AddDeviceInfo(RenmenoData.cDevInfo DevInfo)
        {
            // Appends to the three parallel lists without a duplicate check, so searches by serial
            // number find the first match.
            DevSN.Add(DevInfo.uiDevSn);         // Save serial number
            DevType.Add(DevInfo.DevType);       // Save device type
            NetAdr.Add(DevInfo.usNetAdr);
        }
        /// <summary>
        /// Search and delete all information of a detected device in DevXYZ[]-array.
        /// </summary>
        /// <param name="DevInfo">RENMENONet Device Info</param>
        internal void DelDeviceInfo(RenmenoData.cDevInfo DevInfo)
        {
            uint sn = DevInfo.uiDevSn;                  // Save serial number in temporary variable

            int idx = 0;

            uiDevSN = 0;

            // Linear search from index 0 for the first matching serial number; when none matches,
            // reading DevSN past its end throws and the catch returns with nothing changed.
            // Example: DevSN = {5, 9}, sn = 7: idx reaches 2, DevSN[2] throws, nothing is removed.
            try
            {
                do
                {
                    uiDevSN = (uint)DevSN[idx];           // Read serial number from array
                    if (sn != uiDevSN)
                    {
                        idx++;
                    }
                } while (sn != uiDevSN);          // ... while all DevInfo-Arrays are searched
            }
            catch
            {

                return;
            }

            DevSN.RemoveAt(idx);                // Remove serial number
            DevType.RemoveAt(idx);              // Remove device type

            try
            {
                // Guarded on its own so a NetAdr list shorter than DevSN does not stop the
                // removal.
                NetAdr.RemoveAt(idx);
            }
            catch
            {
            }

            // Clears the log-on flag at the removed index, so the device that now sits at that
            // index answers the next GET_NET.
            DevReg.SetValue(false, idx);      // Set DevReg to false for log-on loop

        }
        /// <summary>
        /// Receive response from master
        /// </summary>
        /// <param name="sender">Calling class</param>
        /// <param name="args">Commargs</param>
        void Receive_Event(Object sender, CommArgs args)
        {
            // Frames whose control byte has bit 0x10 set are not signalled to the receive thread.
            // This runs on the protocol's thread and only stores the arguments and signals; all
            // decoding happens in Receive.
            if ((PRenmenoData.Response.RxCmd.bCtrl & 0x10) == 0)
            {
                Args = args;
                myResetEvent.Set();
            }
        }
        /// <summary>
        /// Response of SLAVE if GET_NET was received
        /// </summary>
        /// <param name="bStartCmd">Start-Bit</param>
        /// <returns>true on Success</returns>
        private bool HDL_GET_NET(bool bStartCmd)
        {

            // GET_NET_START (bStartCmd true) answers for every registered device; plain GET_NET
            // only for devices whose DevReg flag is still false.
            for (int idx = 0; idx < DevSN.Count; idx++)
            {
                if (bStartCmd || !DevReg[idx])
                {
                    try
                    {

                        uiDevSN = (uint)DevSN[idx];
                        sDevType = (string)DevType[idx];
                        // Resets every stored network address to 0, not only this device's, each
                        // time a device is answered.
                        for (int i = 0; i < NetAdr.Count; i++)
                        {
                            NetAdr[i] = (ushort)0;
                        }

                        oDataStream ProtCommData = new oDataStream();
                        ProtCommData.DataPos = 0;
                        ProtCommData.DataWrite.Write(uiDevSN);

                        char[] chDevType = sDevType.ToCharArray();
                        // The answer is the 4-byte serial number followed by exactly eight
                        // characters of the device type; any exception while building or sending
                        // is swallowed and that device is skipped this round.
                        ProtCommData.DataWrite.Write(chDevType, 0, 8);

                        ushort usResAdr = 0x0000;
                        // Sent to address 0x0000; only an OK result sets the device's flag, so a
                        // failed answer is repeated on the next GET_NET.
                        RenmenoData.Result res = PRenmenoData.Response.SendData(usResAdr, ProtCommData, Cmd, ThreadArgs);

                        if (res == RenmenoData.Result.OK)
                        {
                            DevReg[idx] = true;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            // Returns true in every case; Receive ignores the result.
            return true;
        }
        /// <summary>
        /// Response of SLAVE if CFG_NETADR was received
        /// </summary>
        /// <param name="ResData">oDataStream</param>
        /// <returns>true on Success</returns>
        private bool HDL_CFG_NETADR(oDataStream ResData)
        {

            // Get message out of response frame
            ResData.DataPos = 0;
            // Frame layout from position 0: 4-byte serial number, then the 2-byte new network
            // address.
            uint ConfigSN = ResData.DataRead.ReadUInt32();
            ushort msgNetAdr = ResData.DataRead.ReadUInt16();

            // Compare DevInfo-Array with ConfigSN and save new network-address
            int idx = 0;
            uiDevSN = 0;

            try
            {
                // Same first-match search as DelDeviceInfo; an unknown serial number returns false
                // with no address changed.
                do
                {
                    uiDevSN = (uint)DevSN[idx];
                    if (ConfigSN != uiDevSN)
                    {
                        idx++;
                    }
                } while (ConfigSN != uiDevSN);     // ... while all DevInfo-Arrays are searched
            }
            catch
            {
                return false;
            }



            usNetAdr = msgNetAdr;
            try
            {
                // Remove then insert replaces the address at idx; the catch covers a NetAdr list
                // with no entry there yet.
                NetAdr.RemoveAt(idx);
            }
            catch
            {
            }
            NetAdr.Insert(idx, usNetAdr);    // Save Network-Address



            // start response master

            ushort usResAdr = usNetAdr;

            // Fill oDataStream with channel-informations
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;

            // The confirmation carries only the serial number and is addressed to the newly
            // assigned address.
            ProtCommData.DataWrite.Write(ConfigSN);

            RenmenoData.Result res = PRenmenoData.Response.SendData(usResAdr, ProtCommData, Cmd, ThreadArgs);

            DevReg = null;
            // Done after sending and whatever the result, so every device answers the next plain
            // GET_NET again.
            DevReg = new bool[100];

            // Only ABORT yields false; OK and every other result count as success.
            if (res == RenmenoData.Result.OK)
            {
                return true;
            }
            else if (res == RenmenoData.Result.ABORT)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Response of SLAVE if SEARCH_DEV was received
        /// </summary>
        /// <param name="ResData">oDataStream</param>
        /// <returns>true on Success</returns>
        private bool HDL_Search_Dev(oDataStream ResData)
        {


            // Get message out of response frame
            ResData.DataPos = 0;
            // The frame holds only the 4-byte serial number being searched for.
            uint MsgSearchDevSN = ResData.DataRead.ReadUInt32();

            // Compare DevInfo-Array with ConfigSN and save new network-address
            int idx = 0;
            uiDevSN = 0;

            try
            {
                do
                {
                    uiDevSN = (uint)DevSN[idx];
                    if (MsgSearchDevSN != uiDevSN)
                    {
                        idx++;
                    }
                } while (MsgSearchDevSN != uiDevSN);     // ... while all DevInfo-Arrays are searched
            }
            catch
            {
                return false;
            }


            try
            {
                // A device without a NetAdr entry is answered from address 0.
                usNetAdr = (ushort)NetAdr[idx];
            }
            catch
            {
                usNetAdr = 0;
            }

            ushort usResAdr = usNetAdr;

            // Fill oDataStream with channel-informations
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;

            // Reply layout matches GET_NET: serial number, then eight characters of the device
            // type.
            ProtCommData.DataWrite.Write(uiDevSN);

            sDevType = DevType[idx].ToString();
            char[] chDevType = sDevType.ToCharArray();
            ProtCommData.DataWrite.Write(chDevType, 0, 8);


            RenmenoData.Result res = PRenmenoData.Response.SendData(usResAdr, ProtCommData, Cmd, ThreadArgs);

            if (res == RenmenoData.Result.OK)
            {
                return true;
            }
            else if (res == RenmenoData.Result.ABORT)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Response of SLAVE if GET_DATA was received
        /// </summary>
        /// <param name="ResData">oDataStream</param>
        private void HDL_GET_DATA(oDataStream ResData)
        {
            // Called first so uiDevSN, sDevType and usNetAdr describe the addressed device; the
            // frame is still decoded when no device matches, but no event is raised.
            bool bDevStored = CheckIfNetadressExists();

            Command = 0x00;

            // Frame: 2-byte channel type, 1-byte channel index, and, when bit 0x1000 of the type
            // is set, two 4-byte times; that bit turns the request into archive data (Command 3).
            // Example: type 0x1900 gives Command 3, type 0x0900 stays Command 0.
            ChType = ResData.DataRead.ReadUInt16();
            ChIdx = ResData.DataRead.ReadByte();

            if ((ChType & 0x1000) != 0)
            {
                Command = 0x03;
                uiStartTime = ResData.DataRead.ReadUInt32();
                uiEndTime = ResData.DataRead.ReadUInt32();
            }

            if (bDevStored == true)
            {
                TriggerReceiveEvent();
            }
        }
        /// <summary>
        /// Response of SLAVE if SET_DATA was received
        /// </summary>
        /// <param name="ResData">oDataStream</param>
        private void HDL_SET_DATA(oDataStream ResData)
        {
            bool bDevStored = CheckIfNetadressExists();
            Command = 0x01;

            ChType = ResData.DataRead.ReadUInt16();
            ChIdx = ResData.DataRead.ReadByte();

            // The length field is read only to move past it, then replaced by the whole stream
            // length, which picks the value width: 2+1+2 header bytes plus 1 gives 6 (byte), plus
            // 2 gives 7 (ushort), plus 4 gives 9 (float).
            UInt16 usLen = ResData.DataRead.ReadUInt16();
            usLen = (UInt16)ResData.Length;
            switch (usLen)
            {
                case 6:
                    byte bValue = ResData.DataRead.ReadByte();
                    Value = Convert.ToString(bValue); break;
                case 7:
                    UInt16 iValue = ResData.DataRead.ReadUInt16();
                    Value = Convert.ToString(iValue); break;
                case 9:
                    float fValue = ResData.DataRead.ReadSingle();
                    Value = Convert.ToString(fValue); break;
            }



            if (bDevStored == true)
            {
                TriggerReceiveEvent();
            }
        }
        /// <summary>
        /// Response of SLAVE if GET_SINFO was received
        /// </summary>
        /// <param name="ResData">oDataStream</param>
        private void HDL_GET_SINFO(oDataStream ResData)
        {
            bool bDevStored = CheckIfNetadressExists();
            Command = 0x02;

            // Only channel type and index are read; RenmenoDataSlave raises GetArchivInfo for
            // Command 2.
            ChType = ResData.DataRead.ReadUInt16();
            ChIdx = ResData.DataRead.ReadByte();

            if (bDevStored == true)
            {
                TriggerReceiveEvent();
            }
        }
        /// <summary>
        /// Response of SLAVE if SYN_ONLINE was received
        /// </summary>
        /// <param name="ResData">oDataStream</param>
        private void HDL_SYN_ONLINE(oDataStream ResData)
        {
            bool bDevStored = CheckIfNetadressExists();
            Command = 0x05;

            // Stored for RenmenoDataSlave.uiTime; the event is raised, but RenmenoDataSlave only
            // sleeps 1 ms for Command 5.
            uiSyncTime = ResData.DataRead.ReadUInt32();

            if (bDevStored == true)
            {
                TriggerReceiveEvent();
            }
        }
        /// <summary>
        /// Response of SLAVE if GET_CINFO was received
        /// </summary>
        private void HDL_GET_CINFO()
        {
            // GET_CINFO has no payload, so only the device check and the code are set.
            bool bDevStored = CheckIfNetadressExists();
            Command = 0x04;

            if (bDevStored == true)
            {
                TriggerReceiveEvent();
            }
        }

 
        /// <summary>
        /// Receive-Thread for SLAVE
        /// </summary>
        void Receive()
        {

            // One pass per signal; threadIsActive is tested again after the wait because Abort
            // signals to end the loop, not to deliver a frame.
            while (threadIsActive)
            {

                myResetEvent.WaitOne();

                if (threadIsActive)
                {
                    oDataStream ResData = new oDataStream();
                    // The response buffer is copied before dispatch because the next received
                    // frame overwrites PRenmenoData.Response.ResData.
                    PRenmenoData.Response.ResData.CopyTo(ResData);
                    ResData.DataPos = 0;
                    // Cmd and ThreadArgs are fields rather than locals because replies sent later
                    // from application event handlers through Send_Response reuse them.
                    Cmd = PRenmenoData.Response.RxCmd.bCmd;
                    ThreadArgs = Args.Clone();

                    // Unknown commands are ignored, and handler return values are not used.
                    switch (Cmd)
                    {
                        case RenmenoData.Cmds.GET_NET:
                        case RenmenoData.Cmds.GET_NET_START:
                            HDL_GET_NET(Cmd == RenmenoData.Cmds.GET_NET_START);
                            break;
                        case RenmenoData.Cmds.CFG_NETADR:
                            HDL_CFG_NETADR(ResData);
                            break;
                        case RenmenoData.Cmds.SEARCH_DEV:
                            HDL_Search_Dev(ResData);
                            break;
                        case RenmenoData.Cmds.GET_DATA:
                            HDL_GET_DATA(ResData);
                            break;
                        case RenmenoData.Cmds.SET_DATA:
                            HDL_SET_DATA(ResData);
                            break;
                        case RenmenoData.Cmds.GET_SINFO:
                            HDL_GET_SINFO(ResData);
                            break;
                        case RenmenoData.Cmds.SYN_ONLINE:
                            HDL_SYN_ONLINE(ResData);
                            break;
                        case RenmenoData.Cmds.GET_CINFO:
                            HDL_GET_CINFO();
                            break;
                        default:
                            break;

                    }
                }
            }

        }
        /// <summary>
        /// Compares array of NetAdr and returns if the received NetAdr 
        /// is existing in the array in order to delete frames with wrong NetAdr
        /// </summary>
        /// <returns>true for matching NetAdr</returns>
        private bool CheckIfNetadressExists()
        {
            int idx = 0;
            uiDevSN = 0;

            try
            {
                // Searches NetAdr for the frame's destination; no match makes the indexer throw
                // past the end and the method returns false. For destination 0x0000 idx stays 0
                // and usNetAdr keeps its earlier value, so the first registered device is taken.
                if (PRenmenoData.Response.RxCmd.usDst != 0x0000)
                {
                    // Private frames will be sent with NetAdr 0x0000,
                    // those frames will not be checked against array
                    do
                    {
                        usNetAdr = (ushort)NetAdr[idx];
                        if (PRenmenoData.Response.RxCmd.usDst != usNetAdr)
                        {
                            idx++;
                        }
                    } while (PRenmenoData.Response.RxCmd.usDst != usNetAdr);     // ... while all DevInfo-Arrays are searched
                }
            }
            catch
            {
                return false;
            }

            try
            {
                // Loads the matched device's serial number and type; an empty device list throws
                // here and gives false.
                uiDevSN = (uint)DevSN[idx];           //Save con. Serialnumber
                sDevType = (string)DevType[idx];      //Save con. DeviceType
            }
            catch
            {
                return false;
            }
            return true;
        }
        void TriggerReceiveEvent()
        {
            // Raised synchronously on the receive thread, so the next frame is not decoded until
            // every handler returns.
            EventArgs ea = new EventArgs();
            if (ReceiveEvent != null)
            {
                ReceiveEvent(this, ea);
            }
        }
        internal void Send_Response(RenmenoData.cDevInfo DevInfo, oDataStream Data)
        {
            // Uses the command and cloned arguments of the frame being handled, so the reply
            // carries that request's command code.
            ushort usResAdr = DevInfo.usNetAdr;
            PRenmenoData.Response.SendData(usResAdr, Data, Cmd, ThreadArgs);
        }
    }
    /// <summary>
    /// Public face of Slave: forwards device registration, converts Slave's Command code into one
    /// of five events, and builds reply frames from the channel type and index of the last request.
    /// </summary>
    public class RenmenoDataSlave
    {
        /// <summary>
        /// These are this class's own codes; Slave_ReceiveEvent derives them from bits of the
        /// 16-bit protocol channel type.
        /// </summary>
        public enum ChType : byte { InstantData = 0, ParaData = 1, TestData = 2, Data = 4, Analog = 5, Digital = 6, Counter = 7, Status = 8 }
        public delegate void SlaveEventHandler(object sender, SlaveEventArgs se);
        public event SlaveEventHandler GetChannelData = null;
        public event SlaveEventHandler SetChannelData = null;
        public event SlaveEventHandler GetArchivInfo = null;
        public event SlaveEventHandler GetArchivData = null;
        public event SlaveEventHandler GetChannelList = null;


        /// <summary>
        /// Static, so a new RenmenoDataSlave replaces the slave of any earlier instance.
        /// </summary>
        static Slave slave;
        /// <summary>
        /// Kept for serializing channel info lists in AddChannelList.
        /// </summary>
        RenmenoData myHdlRenmenoData;

        /// <summary>
        /// Set by Slave_ReceiveEvent for data and set requests and read by AddChannelData to decide
        /// whether a time block is added; left unchanged when a set request has an unknown channel
        /// type.
        /// </summary>
        public RenmenoDataSlave.ChType Type;

        /// <summary>
        /// Written as the count field by AddAcknowledge and AddArchivInfo; not changed anywhere in
        /// this class.
        /// </summary>
        ushort usNumber = 1;            // ChNr

        /// <summary>
        /// Copy of the last request's channel type, echoed at the head of every reply except
        /// channel lists.
        /// </summary>
        ushort usChType;

        /// <summary>
        /// Constructor of HDL
        /// </summary>
        public RenmenoDataSlave(RenmenoData HdlRenmenoData)
        {
            // Slave gets the same RenmenoData object, so both send through one protocol instance.
            slave = new Slave(HdlRenmenoData);
            myHdlRenmenoData = HdlRenmenoData;
        }





        /// <summary>
        /// Supply slave with spot time (or param time)
        /// </summary>
        public uint uiTime
        {
            get
            {
                // Zero until a SYN_ONLINE frame has been received.
                return slave.uiSyncTime;
            }
        }




        /// <summary>
        /// Initialize the RenmenoDataSlave module
        /// </summary>
        public bool SlaveStart()
        {

            // Returns true without checking anything.
            slave.Start();

            slave.ReceiveEvent += new Slave.EventHandler(Slave_ReceiveEvent);

            return true;
        }

        public void SlaveAbort()
        {
            // Detaching before Abort stops further events from reaching this instance.
            slave.ReceiveEvent -= new Slave.EventHandler(Slave_ReceiveEvent);

            slave.Abort();
        }

        public void SlaveReset()
        {
            // Abort sets the instance's threadIsActive to false; Start sets it back before the
            // new thread runs.
            SlaveAbort();
            SlaveStart();
        }

        /// <summary>
        /// Add information of the corresponding device so that the device can answer requests.
        /// </summary>
        /// <param name="devInfo">RENMENONet Device Info</param>
        public void AddDevice(RenmenoData.cDevInfo devInfo)
        {
            slave.AddDeviceInfo(devInfo);
        }
        /// <summary>
        /// Search and delete the corresponding RENMENONet device information.
        /// </summary>
        /// <param name="devInfo">RENMENONet Device Info</param>
        public void DelDevice(RenmenoData.cDevInfo devInfo)
        {
            slave.DelDeviceInfo(devInfo);
        }
        /// <summary>
        /// from idx
        /// </summary>
        public RenmenoData.cDevInfo GetDevInfo(int iIdx)
        {
            RenmenoData.cDevInfo tmpDevInfo = new RenmenoData.cDevInfo();

            // The bound is taken from the NetAdr list; an index at or beyond its count yields a
            // record with empty type and zero serial number and address.
            if (slave.aNetAdr.Count > iIdx)
            {
                tmpDevInfo.DevType = slave.aDevType[iIdx].ToString();
                tmpDevInfo.uiDevSn = (uint)slave.aDevSN[iIdx];

                tmpDevInfo.usNetAdr = (ushort)slave.aNetAdr[iIdx];
            }
            else
            {
                tmpDevInfo.DevType = "";
                tmpDevInfo.uiDevSn = 0;
                tmpDevInfo.usNetAdr = 0;
            }
            return tmpDevInfo;
        }
        /// <summary>
        /// Event to deliver information to TestSLAVE
        /// </summary>
        /// <param name="sender">Calling class</param>
        /// <param name="e">Args, here not used</param>
        void Slave_ReceiveEvent(Object sender, EventArgs e)
        {
            // Runs on the receive thread; DevInfo is a fresh record of the addressed device that
            // handlers can pass back to the Add methods.
            SlaveEventArgs sea = null;
            RenmenoData.cDevInfo DevInfo = new RenmenoData.cDevInfo();
            usChType = slave.ChType;

            DevInfo.uiDevSn = slave.uiDevSN;
            DevInfo.DevType = slave.sDevType;
            DevInfo.usNetAdr = slave.usNetAdr;

            // Any exception, including one thrown by a subscriber, is swallowed here so the
            // receive thread keeps running.
            try
            {
                switch (slave.Command)
                {
                    // The high byte of the channel type selects the kind: 0x09 instant, 0x04
                    // parameter, 0x29 test, anything else plain data. Example: 0x2903 gives
                    // TestData; if no time sync has arrived, uiTime is 0 and the request is
                    // dropped without an event.
                    case 0x00:
                        if ((usChType & 0xFF00) == 0x0900)
                        {
                            Type = RenmenoDataSlave.ChType.InstantData;
                            if (uiTime == 0)
                            {
                                return;
                            }
                        }
                        else if ((usChType & 0xFF00) == 0x0400)
                        {
                            Type = RenmenoDataSlave.ChType.ParaData;
                        }
                        else if ((usChType & 0xFF00) == 0x2900)
                        {
                            Type = RenmenoDataSlave.ChType.TestData;
                            if (uiTime == 0)
                            {
                                return;
                            }
                        }
                        else
                        {
                            Type = RenmenoDataSlave.ChType.Data;
                        }
                        sea = new SlaveEventArgs(DevInfo, Type);
                        if (GetChannelData != null)
                        {
                            GetChannelData(this, sea);
                        }
                        break;
                    case 0x01:
                        // The low byte selects the set type (1 analog, 2 digital, 4 counter, 8
                        // status); any other value keeps the Type of the previous request.
                        if ((usChType & 0x00FF) == 0x0001)
                        {
                            Type = RenmenoDataSlave.ChType.Analog;
                        }
                        else if ((usChType & 0x00FF) == 0x0002)
                        {
                            Type = RenmenoDataSlave.ChType.Digital;
                        }
                        else if ((usChType & 0x00FF) == 0x0004)
                        {
                            Type = RenmenoDataSlave.ChType.Counter;
                        }
                        else if ((usChType & 0x00FF) == 0x0008)
                        {
                            Type = RenmenoDataSlave.ChType.Status;
                        }
                        sea = new SlaveEventArgs(DevInfo, Type, slave.ChIdx, slave.Value);
                        if (SetChannelData != null)
                        {
                            SetChannelData(this, sea);
                        }
                        break;
                    case 0x02:
                        sea = new SlaveEventArgs(DevInfo);
                        if (GetArchivInfo != null)
                        {
                            GetArchivInfo(this, sea);
                        }
                        break;
                    case 0x03:
                        sea = new SlaveEventArgs(DevInfo, slave.uiStartTime, slave.uiEndTime);
                        if (GetArchivData != null)
                        {
                            GetArchivData(this, sea);
                        }
                        break;
                    case 0x04:
                        sea = new SlaveEventArgs(DevInfo);
                        if (GetChannelList != null)
                        {
                            GetChannelList(this, sea);
                        }
                        break;
                    case 0x05:
                        // Time sync raises no public event; the new time is read through uiTime.
                        System.Threading.Thread.Sleep(1);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds live data in form of a byte array
        /// </summary>
        /// <param name="DevInfo">Device information</param>
        /// <param name="SpotData">Live data</param>
        public void AddChannelData(RenmenoData.cDevInfo DevInfo, byte[] SpotData)
        {
            // Wraps the array without copying; the overload below sends its full content.
            MemoryStream MS = new MemoryStream(SpotData);
            AddChannelData(DevInfo, MS);
        }
        /// <summary>
        /// Adds live data in form of a memorystream
        /// </summary>
        /// <param name="DevInfo">Device information</param>
        /// <param name="MS">Memorystream</param>
        public void AddChannelData(RenmenoData.cDevInfo DevInfo, MemoryStream MS)
        {
            // Fill oDataStream with channel-informations
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;


            // Reply header: channel type, channel index and a count of 1; instant and test data
            // add the sync time and 0x100 before the payload.
            ProtCommData.DataWrite.Write(usChType);
            ProtCommData.DataWrite.Write(slave.ChIdx);
            ProtCommData.DataWrite.Write((ushort)0x0001);
            if ((Type == ChType.InstantData) | (Type == ChType.TestData))
            {
                ProtCommData.DataWrite.Write(uiTime);
                // The literal is an int, so the int overload of Write is chosen.
                ProtCommData.DataWrite.Write(0x100);
            }
            // MemoryStream.WriteTo copies the whole stream content regardless of MS.Position.
            MS.WriteTo(ProtCommData.DataWrite.BaseStream);

            slave.Send_Response(DevInfo, ProtCommData);
        }
        public void AddAcknowledge(RenmenoData.cDevInfo DevInfo)
        {
            // Fill oDataStream with channel-informations
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;

            // Header only, with usNumber as the count and no payload.
            ProtCommData.DataWrite.Write(usChType);
            ProtCommData.DataWrite.Write(slave.ChIdx);
            ProtCommData.DataWrite.Write(usNumber);
            slave.Send_Response(DevInfo, ProtCommData);
        }
        public void AddArchivInfo(RenmenoData.cDevInfo DevInfo, MemoryStream MS)
        {
            // Fill oDataStream with channel-informations
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;

            // Same header as AddAcknowledge, followed by the whole content of MS.
            ProtCommData.DataWrite.Write(usChType);
            ProtCommData.DataWrite.Write(slave.ChIdx);
            ProtCommData.DataWrite.Write(usNumber);
            MS.WriteTo(ProtCommData.DataWrite.BaseStream);
            slave.Send_Response(DevInfo, ProtCommData);
        }
        public void AddArchivData(RenmenoData.cDevInfo DevInfo, MemoryStream MS)
        {
            // Fill oDataStream with channel-informations
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;

            // Header with a fixed count of 1 and no time block, followed by the whole content of
            // MS.
            ProtCommData.DataWrite.Write(usChType);
            ProtCommData.DataWrite.Write(slave.ChIdx);
            ProtCommData.DataWrite.Write((ushort)0x0001);
            MS.WriteTo(ProtCommData.DataWrite.BaseStream);
            slave.Send_Response(DevInfo, ProtCommData);
        }
        public void AddChannelList(RenmenoData.cDevInfo DevInfo, MemoryStream MS)
        {
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;

            // The stream content is sent as given, without the channel type and index header.
            MS.WriteTo(ProtCommData.DataWrite.BaseStream);
            slave.Send_Response(DevInfo, ProtCommData);
        }
        public void AddChannelList(RenmenoData.cDevInfo DevInfo, RenmenoData.cChInfo[] ChInfoList)
        {
            oDataStream ProtCommData = new oDataStream();
            ProtCommData.DataPos = 0;

            byte[] ChInfo;

            // Serialization is left to RenmenoData; the bytes are sent without the type/index
            // header.
            myHdlRenmenoData.SerializeCInfo(ChInfoList, out ChInfo);
            ProtCommData.DataWrite.Write(ChInfo);
            slave.Send_Response(DevInfo, ProtCommData);
        }
    }
    /// <summary>
    /// Each constructor fills only the fields of one request kind; the rest keep their defaults
    /// (null, 0, or InstantData for ChType).
    /// </summary>
    public class SlaveEventArgs : EventArgs
    {
        public RenmenoData.cDevInfo DevInfo;
        public RenmenoDataSlave.ChType ChType;
        public byte ChIdx;
        public string ChValue;
        public uint StartTime;
        public uint EndTime;
        public SlaveEventArgs(RenmenoData.cDevInfo DevInfo)
        {
            this.DevInfo = DevInfo;
        }
        public SlaveEventArgs(RenmenoData.cDevInfo DevInfo, RenmenoDataSlave.ChType ChType)
        {
            this.DevInfo = DevInfo;
            this.ChType = ChType;
        }
        public SlaveEventArgs(RenmenoData.cDevInfo DevInfo, RenmenoDataSlave.ChType ChType, byte ChIdx, string ChValue)
        {
            this.DevInfo = DevInfo;
            this.ChType = ChType;
            this.ChIdx = ChIdx;
            this.ChValue = ChValue;
        }
        public SlaveEventArgs(RenmenoData.cDevInfo DevInfo, uint StartTime, uint EndTime)
        {
            this.DevInfo = DevInfo;
            this.StartTime = StartTime;
            this.EndTime = EndTime;
        }
    }
}
