using Modbus.Message;

namespace Modbus.Data
{
    /// <summary>
    /// A register store the Modbus slave hands each request to: the gateway store, which routes by
    /// unit id, and the stores behind it (gateway registers, the WebBox's own, one per device).
    /// </summary>
    public interface ISMADataStore
    {
        ReadCoilsInputsResponse ReadDiscretes(ReadCoilsInputsRequest request);
        ReadHoldingInputRegistersResponse ReadRegisters(ReadHoldingInputRegistersRequest request);
        WriteSingleCoilRequestResponse WriteSingleCoil(WriteSingleCoilRequestResponse request);
        WriteMultipleCoilsResponse WriteMultipleCoils(WriteMultipleCoilsRequest request);
        WriteSingleRegisterRequestResponse WriteSingleRegister(WriteSingleRegisterRequestResponse request);
        WriteMultipleRegistersResponse WriteMultipleRegisters(WriteMultipleRegistersRequest request);
    }
}
