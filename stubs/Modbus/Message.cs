// Stand-in for the Modbus library's messages (Modbus.Message): the requests and responses of the
// function codes 1-6, 15 and 16 and the exception response, each with the protocol data unit it
// puts on the wire, and the factory that reads a request from the bytes a master sent.
using System;
using System.Collections.Generic;
using Modbus.Data;

namespace Modbus.Message
{
    public interface IModbusMessage
    {
        byte FunctionCode { get; }
        byte SlaveAddress { get; }
        /// <summary>Function code and data, without unit id and frame.</summary>
        byte[] ProtocolDataUnit { get; }
    }

    public abstract class ModbusMessage : IModbusMessage
    {
        protected ModbusMessage(byte functionCode, byte slaveAddress)
        {
            FunctionCode = functionCode;
            SlaveAddress = slaveAddress;
        }

        public byte FunctionCode { get; private set; }
        public byte SlaveAddress { get; private set; }
        public abstract byte[] ProtocolDataUnit { get; }

        /// <summary>The function code followed by the given words (big endian) and bytes.</summary>
        protected byte[] Pdu(ushort[] words, byte[] tail)
        {
            List<byte> pdu = new List<byte> { FunctionCode };
            foreach (ushort w in words)
            {
                pdu.Add((byte)(w >> 8));
                pdu.Add((byte)w);
            }
            if (tail != null)
                pdu.AddRange(tail);
            return pdu.ToArray();
        }
    }

    /// <summary>Function codes 1 (coils) and 2 (inputs).</summary>
    public class ReadCoilsInputsRequest : ModbusMessage
    {
        public ReadCoilsInputsRequest(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            : base(functionCode, slaveAddress)
        {
            StartAddress = startAddress;
            NumberOfPoints = numberOfPoints;
        }

        public ushort StartAddress { get; private set; }
        public ushort NumberOfPoints { get; private set; }
        public override byte[] ProtocolDataUnit { get { return Pdu(new[] { StartAddress, NumberOfPoints }, null); } }
    }

    public class ReadCoilsInputsResponse : ModbusMessage
    {
        public ReadCoilsInputsResponse(byte functionCode, byte slaveAddress, byte byteCount, DiscreteCollection data)
            : base(functionCode, slaveAddress)
        {
            ByteCount = byteCount;
            Data = data;
        }

        public byte ByteCount { get; private set; }
        public DiscreteCollection Data { get; private set; }

        public override byte[] ProtocolDataUnit
        {
            get
            {
                byte[] bits = Data.NetworkBytes;
                byte[] tail = new byte[1 + bits.Length];
                tail[0] = ByteCount;
                bits.CopyTo(tail, 1);
                return Pdu(new ushort[0], tail);
            }
        }
    }

    /// <summary>Function codes 3 (holding registers) and 4 (input registers).</summary>
    public class ReadHoldingInputRegistersRequest : ModbusMessage
    {
        public ReadHoldingInputRegistersRequest(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            : base(functionCode, slaveAddress)
        {
            StartAddress = startAddress;
            NumberOfPoints = numberOfPoints;
        }

        public ushort StartAddress { get; private set; }
        public ushort NumberOfPoints { get; private set; }
        public override byte[] ProtocolDataUnit { get { return Pdu(new[] { StartAddress, NumberOfPoints }, null); } }
    }

    public class ReadHoldingInputRegistersResponse : ModbusMessage
    {
        public ReadHoldingInputRegistersResponse(byte functionCode, byte slaveAddress, RegisterCollection data)
            : base(functionCode, slaveAddress)
        {
            Data = data;
        }

        public RegisterCollection Data { get; private set; }

        public override byte[] ProtocolDataUnit
        {
            get
            {
                byte[] registers = Data.NetworkBytes;
                byte[] tail = new byte[1 + registers.Length];
                tail[0] = Data.ByteCount;
                registers.CopyTo(tail, 1);
                return Pdu(new ushort[0], tail);
            }
        }
    }

    /// <summary>Function code 5: the request and its echo.</summary>
    public class WriteSingleCoilRequestResponse : ModbusMessage
    {
        public WriteSingleCoilRequestResponse(byte slaveAddress, ushort startAddress, bool coilState)
            : base(5, slaveAddress)
        {
            StartAddress = startAddress;
            state = coilState;
        }

        private readonly bool state;

        public ushort StartAddress { get; private set; }

        public bool Value()
        {
            return state;
        }

        public override byte[] ProtocolDataUnit { get { return Pdu(new[] { StartAddress, (ushort)(state ? 0xFF00 : 0x0000) }, null); } }
    }

    /// <summary>Function code 15.</summary>
    public class WriteMultipleCoilsRequest : ModbusMessage
    {
        public WriteMultipleCoilsRequest(byte slaveAddress, ushort startAddress, DiscreteCollection data)
            : base(15, slaveAddress)
        {
            StartAddress = startAddress;
            Data = data;
        }

        public ushort StartAddress { get; private set; }
        public DiscreteCollection Data { get; private set; }
        public ushort NumberOfPoints { get { return (ushort)Data.Count; } }

        public override byte[] ProtocolDataUnit
        {
            get
            {
                byte[] bits = Data.NetworkBytes;
                byte[] tail = new byte[1 + bits.Length];
                tail[0] = Data.ByteCount;
                bits.CopyTo(tail, 1);
                return Pdu(new[] { StartAddress, NumberOfPoints }, tail);
            }
        }
    }

    public class WriteMultipleCoilsResponse : ModbusMessage
    {
        public WriteMultipleCoilsResponse(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            : base(15, slaveAddress)
        {
            StartAddress = startAddress;
            NumberOfPoints = numberOfPoints;
        }

        public ushort StartAddress { get; private set; }
        public ushort NumberOfPoints { get; private set; }
        public override byte[] ProtocolDataUnit { get { return Pdu(new[] { StartAddress, NumberOfPoints }, null); } }
    }

    /// <summary>Function code 6: the request and its echo.</summary>
    public class WriteSingleRegisterRequestResponse : ModbusMessage
    {
        public WriteSingleRegisterRequestResponse(byte slaveAddress, ushort startAddress, ushort registerValue)
            : base(6, slaveAddress)
        {
            StartAddress = startAddress;
            Data = new RegisterCollection(registerValue);
        }

        public ushort StartAddress { get; private set; }
        public RegisterCollection Data { get; private set; }
        public override byte[] ProtocolDataUnit { get { return Pdu(new[] { StartAddress, Data[0] }, null); } }
    }

    /// <summary>Function code 16.</summary>
    public class WriteMultipleRegistersRequest : ModbusMessage
    {
        public WriteMultipleRegistersRequest(byte slaveAddress, ushort startAddress, RegisterCollection data)
            : base(16, slaveAddress)
        {
            StartAddress = startAddress;
            Data = data;
        }

        public ushort StartAddress { get; private set; }
        public RegisterCollection Data { get; private set; }
        public ushort NumberOfPoints { get { return (ushort)Data.Count; } }

        public override byte[] ProtocolDataUnit
        {
            get
            {
                byte[] registers = Data.NetworkBytes;
                byte[] tail = new byte[1 + registers.Length];
                tail[0] = Data.ByteCount;
                registers.CopyTo(tail, 1);
                return Pdu(new[] { StartAddress, NumberOfPoints }, tail);
            }
        }
    }

    public class WriteMultipleRegistersResponse : ModbusMessage
    {
        public WriteMultipleRegistersResponse(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            : base(16, slaveAddress)
        {
            StartAddress = startAddress;
            NumberOfPoints = numberOfPoints;
        }

        public ushort StartAddress { get; private set; }
        public ushort NumberOfPoints { get; private set; }
        public override byte[] ProtocolDataUnit { get { return Pdu(new[] { StartAddress, NumberOfPoints }, null); } }
    }

    /// <summary>
    /// The answer to a request the slave cannot carry out: the function code with bit 7 set and the
    /// exception code (1 illegal function, 2 illegal data address, 3 illegal data value, 4 slave
    /// device failure).
    /// </summary>
    public class SlaveExceptionResponse : ModbusMessage
    {
        public SlaveExceptionResponse(byte slaveAddress, byte functionCode, byte exceptionCode)
            : base((byte)(functionCode | 0x80), slaveAddress)
        {
            ExceptionCode = exceptionCode;
        }

        public byte ExceptionCode { get; private set; }
        public override byte[] ProtocolDataUnit { get { return new byte[] { FunctionCode, ExceptionCode }; } }
    }

    public static class ModbusMessageFactory
    {
        /// <summary>
        /// Reads a request from its protocol data unit. Throws NotSupportedException for a function
        /// code other than 1-6, 15, 16, FormatException when length, count or byte count do not
        /// fit the function, ArgumentOutOfRangeException when the points run past address 65535.
        /// </summary>
        public static IModbusMessage CreateRequest(byte slaveAddress, byte[] pdu)
        {
            if (pdu.Length < 5)
                throw new FormatException("Modbus request too short");
            byte functionCode = pdu[0];
            ushort address = Word(pdu, 1);
            ushort value = Word(pdu, 3);
            switch (functionCode)
            {
                case 1:
                case 2:
                    Check(pdu.Length == 5 && value >= 1 && value <= 2000, address, value);
                    return new ReadCoilsInputsRequest(functionCode, slaveAddress, address, value);
                case 3:
                case 4:
                    Check(pdu.Length == 5 && value >= 1 && value <= 125, address, value);
                    return new ReadHoldingInputRegistersRequest(functionCode, slaveAddress, address, value);
                case 5:
                    Check(pdu.Length == 5 && (value == 0xFF00 || value == 0x0000), address, 1);
                    return new WriteSingleCoilRequestResponse(slaveAddress, address, value == 0xFF00);
                case 6:
                    Check(pdu.Length == 5, address, 1);
                    return new WriteSingleRegisterRequestResponse(slaveAddress, address, value);
                case 15:
                    {
                        Check(pdu.Length >= 6 && value >= 1 && value <= 1968 && pdu[5] == (value + 7) / 8 && pdu.Length == 6 + pdu[5], address, value);
                        bool[] bits = new bool[value];
                        for (int i = 0; i < value; i++)
                            bits[i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                        return new WriteMultipleCoilsRequest(slaveAddress, address, new DiscreteCollection(bits));
                    }
                case 16:
                    {
                        Check(pdu.Length >= 6 && value >= 1 && value <= 123 && pdu[5] == 2 * value && pdu.Length == 6 + pdu[5], address, value);
                        ushort[] registers = new ushort[value];
                        for (int i = 0; i < value; i++)
                            registers[i] = Word(pdu, 6 + 2 * i);
                        return new WriteMultipleRegistersRequest(slaveAddress, address, new RegisterCollection(registers));
                    }
            }
            // Function codes 1-6, 15 and 16 are the only ones read here; the NModbus request
            // factory also reads diagnostics (8) and read/write multiple registers (23).
            throw new NotSupportedException("Modbus function code " + functionCode + " not supported");
        }

        private static ushort Word(byte[] bytes, int index)
        {
            return (ushort)((bytes[index] << 8) | bytes[index + 1]);
        }

        private static void Check(bool fits, ushort address, int count)
        {
            if (!fits)
                throw new FormatException("Modbus request malformed");
            if (address + count > 0x10000)
                throw new ArgumentOutOfRangeException("address", "Modbus request beyond address 65535");
        }
    }
}
