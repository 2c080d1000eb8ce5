using System.Net.Sockets;
using Modbus.Data;
using Modbus.Message;

namespace Modbus.Device
{
    /// <summary>
    /// Modbus slave of the WebBox: hands every request to the gateway store, which routes it by
    /// unit id (1 gateway, 2 the WebBox, 3.. the devices).
    /// </summary>
    public abstract class RENMENOModbusSlave : ModbusSlave
    {
        public ISMADataStore Gateway;

        protected override IModbusMessage ApplyRequest(IModbusMessage request)
        {
            switch (request.FunctionCode)
            {
                case 1:
                case 2:
                    return Gateway.ReadDiscretes((ReadCoilsInputsRequest)request);
                case 3:
                case 4:
                    return Gateway.ReadRegisters((ReadHoldingInputRegistersRequest)request);
                case 5:
                    return Gateway.WriteSingleCoil((WriteSingleCoilRequestResponse)request);
                case 6:
                    return Gateway.WriteSingleRegister((WriteSingleRegisterRequestResponse)request);
                case 15:
                    return Gateway.WriteMultipleCoils((WriteMultipleCoilsRequest)request);
                case 16:
                    return Gateway.WriteMultipleRegisters((WriteMultipleRegistersRequest)request);
            }
            return null;
        }
    }

    /// <summary>
    /// The slave on Modbus/TCP: serves the masters that connect to the listener.
    /// </summary>
    public class RENMENOModbusTcpSlave : RENMENOModbusSlave
    {
        private TcpListener listener;

        private RENMENOModbusTcpSlave(TcpListener tcpListener)
        {
            listener = tcpListener;
        }

        public static RENMENOModbusTcpSlave CreateTcp(TcpListener tcpListener)
        {
            return new RENMENOModbusTcpSlave(tcpListener);
        }

        public override void Listen()
        {
            ListenTcp(listener);
        }
    }
}
