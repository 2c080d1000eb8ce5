/*
 * Runs a Modbus TCP slave whose data comes from a gateway shared by every instance. The static
 * Gateway is created by the first constructor and then reused. The listener and slave exist only
 * when UseIt is true, so Abort does nothing otherwise. The Device methods forward offline, online
 * and data-change events to the gateway, but only for device keys that ModbusPlantConfig reports
 * as existing.
 */
namespace nWebBox.Interfaces.ModBus
{
    using System.Net.Sockets;
    using Modbus.Data;
    using Modbus.Device;

    /// <summary>
    /// Summary description for cRealModBus.
    /// </summary>
    public class cRealModBus
    {
        private RENMENOModbusSlave slave;
        /// <summary>
        /// Because this field is static, later instances and ReInitGateway act on the same gateway.
        /// </summary>
        static private RENMENOModbusDataStoreGateway Gateway;
        private TcpListener slaveTcpListener;
        private bool UseModBus;

        public cRealModBus(int Port, bool UseIt, DISPLAYUSAGE DisplayUsage)
        {
            UseModBus = UseIt;
            if (Gateway == null)
            {
                Gateway = new RENMENOModbusDataStoreGateway();
            }
            if (UseModBus)
            {
                slaveTcpListener = new TcpListener(Port);
                // The slave is attached to the shared gateway before Listen, so requests are
                // served from it as soon as listening starts.
                slave = RENMENOModbusTcpSlave.CreateTcp(slaveTcpListener);
                slave.Gateway = Gateway;
                slave.Listen();
            }
        }

        public void ReInitGateway()
        {
            Gateway.ReadInitialization();
        }

        public void Abort()
        {
            if (!UseModBus) return;

            if (slaveTcpListener != null)
                slaveTcpListener.Stop();
            if (slave != null)
                slave.Dispose();
        }

        /* API for USERS */

        public void DeviceGoesOffline(string DevKey)
        {
            // DeviceExists takes the id by ref; only its boolean result decides whether the
            // gateway is told.
            int DevId = -1;

            if (ModbusPlantConfig.modbusPlantConfig.DeviceExists(DevKey, ref DevId))
                Gateway.SetPassive(DevKey);
        }

        public void DeviceComesOnline(string DevKey)
        {
            int DevId = -1;

            // Locking the shared config object holds it steady between the existence check and
            // SetActive.
            lock(ModbusPlantConfig.modbusPlantConfig)
            {
                if (ModbusPlantConfig.modbusPlantConfig.DeviceExists(DevKey, ref DevId))
                    Gateway.SetActive(DevKey);
            }
        }

        public void DeviceDataChanged(string DevKey)
        {
            int DevId = -1;

            if (ModbusPlantConfig.modbusPlantConfig.DeviceExists(DevKey, ref DevId))
                Gateway.SetDataChanged(DevKey);
        }
    }
}
