// Stands in for the ODB2 server of the device (a native service outside the tree): it answers the
// requests of ODB2.IPC.cs (protocol 1023) that the RENMENO libraries send - sessions, the device
// list, and reads and writes of records - on the plant it holds.
using System.Collections.Generic;
using RENMENO.Net.IPC;
using RENMENO.Net.OdbCom;
using RENMENO.Net.RemoteOdb2;

namespace OdbServer
{
    public class OdbService : ProtocolHandler
    {
        private readonly Plant _plant;
        private readonly List<ushort> _sessions = new List<ushort>();
        private ushort _lastSessionId;

        public OdbService(MessageHandler messageHandler, Plant plant)
            : base(1023, messageHandler)
        {
            _plant = plant;
        }

        public ODB2.OpenSessionRes OpenSession(ODB2.OpenSessionParam p)
        {
            var res = new ODB2.OpenSessionRes();
            res.session = p.session;
            lock (_sessions)
            {
                res.session.SessionID = ++_lastSessionId;
                _sessions.Add(res.session.SessionID);
            }
            return res;
        }

        public ODB2.CloseSessionRes CloseSession(ODB2.CloseSessionParam p)
        {
            var res = new ODB2.CloseSessionRes();
            lock (_sessions)
                res.__result = (short)(_sessions.Remove(p.SessionId) ? ErrorCodes.odb_OK : ErrorCodes.odb_ERR_SES_UNKNOWN);
            return res;
        }

        public ODB2.GetDeviceListRes GetDeviceList(ODB2.GetDeviceListParam p)
        {
            var res = new ODB2.GetDeviceListRes();
            res.DevSusyId = Plant.SusyIds;
            res.DevSn = Plant.SerialNumbers;
            res.wDevCnt = (ushort)res.DevSn.Length;
            res.__result = CheckSession(p.SessionId);
            return res;
        }

        public ODB2.OdbRawReadDataRes Read(ODB2.ReadParam p)
        {
            var res = new ODB2.OdbRawReadDataRes((byte)ODB2.Methods.ReadId);
            res.Data = new byte[0];
            res.__result = CheckSession(p.SessionId);
            if (res.__result == 0)
                res.__result = _plant.Read(p.DevSusyId, p.DevSn, p.ObjectId, p.RecStartIdx, p.RecEndIdx, p.RecOffsFirst, p.RecOffsLast, out res.Data, out res.RecSize);
            res.DataLen = (uint)res.Data.Length / 4;
            return res;
        }

        public ODB2.OdbDefaultRes Write(ODB2.WriteParam p)
        {
            var res = new ODB2.OdbDefaultRes((byte)ODB2.Methods.WriteId);
            res.__result = CheckSession(p.SessionId);
            if (res.__result == 0)
                res.__result = _plant.Write(p.DevSusyId, p.DevSn, p.ObjectId, p.RecStartIdx, p.RecEndIdx, p.RecOffsFirst, p.RecOffsLast, p.Data);
            return res;
        }

        private short CheckSession(ushort sessionId)
        {
            lock (_sessions)
                return (short)(_sessions.Contains(sessionId) ? ErrorCodes.odb_OK : ErrorCodes.odb_ERR_SES_UNKNOWN);
        }
    }
}
