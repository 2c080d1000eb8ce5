/*
 * Serves Modbus register reads and writes for one device by mapping register addresses onto
 * database channels. ReadRegisters walks the requested range, filling static entries from
 * StaticRegisterData_ and dynamic ones from database values scaled by each channel's factor. The
 * two write handlers walk the incoming registers and pass each writable channel to WriteData,
 * which decodes the registers, removes the scaling and stores the result as a device parameter.
 * Channel type information is loaded lazily, so either a read or a write may be the call that
 * fetches it.
 */
using System;
using System.Collections.Generic;
using Modbus.Device;

namespace Modbus.Data
{
    /// <summary>
    /// Provides a mechanism for storing Modbus data and accessing it via a modbus slave network.
    /// </summary>
    public class RENMENOModbusDataStore : RENMENOModbusDataStoreBase
    {
        /// <summary>
        /// Creates an instance for the given device.
        /// </summary>
        public RENMENOModbusDataStore(nWebBox.Interfaces.ModBus.Device DeviceData)
            : base(DeviceData)
        {
        }

        /// <summary>
        /// Initializes the data store via the base class.
        /// </summary>
        public override bool Init()
        {
            bool Retval = false;

            if(base.Init())
                {
                Retval = true;
                }

            return Retval;
        }

        /// <summary>
        /// Handler for read holding and input requests.
        /// </summary>
        /// <param name="request">Message receieved.</param>
        /// <returns>The response holding the register values.</returns>
        public override Message.ReadHoldingInputRegistersResponse ReadRegisters(Message.ReadHoldingInputRegistersRequest request)
        {
            // The buffer comes from the base class and is sized for the request; addresses that
            // match no channel keep whatever CreateResponseData put there. Register is an offset
            // from StartAddress, not an absolute address.
            ushort[] RegisterData = CreateResponseData(request.StartAddress, request.NumberOfPoints);

            ushort RegistersToRead = request.NumberOfPoints;
            ushort Register = 0;

            while (Register < RegistersToRead)
                {
                ushort CurrentAddress = (ushort)(request.StartAddress + Register);

                // Static entries win over database channels at the same address, and the loop
                // jumps past the whole static value by its size.
                if (StaticRegisterData_.ContainsKey(CurrentAddress))
                    {
                    ReadStaticData(StaticRegisterData_[CurrentAddress], RegisterData, Register);
                    Register += (ushort)StaticRegisterData_[CurrentAddress].size;
                    }
                else if (RegisterData_.ContainsKey(CurrentAddress))
                    {
                    XMLModbusProfile.ModbusProfileChannel Channel = RegisterData_[CurrentAddress];
                    // A multi-register value must fit completely in the requested window. For
                    // example, StartAddress 100 with 4 points and a size-4 channel at 102 gives 2
                    // + 4 > 4, so only register 102 is skipped and the loop tries 103 on its own.
                    if (Channel.size + Register > RegistersToRead)
                        // No room for the value, so skip...
                        {
                        Register++;
                        continue;
                        }

                    if (Channel.valType == string.Empty)
                        {
                        Channel.GetChannelInformation(DeviceData.key);
                        }

                    // Text and unknown channels have no numeric register form, so each one leaves
                    // a single skipped register.
                    if (Channel.valType == nDataBase.ValType.UNKNOWN.ToString() || Channel.valType == nDataBase.ValType.TEXT.ToString())
                    {
                        Register++;
                        continue;
                    }

                    decimal Val = new decimal(0);
                    // A value missing from the database leaves its register untouched instead of
                    // failing the whole response.
                    if (!nDataBase.cDataBase.GetValue(Channel.datType, DeviceData.key, Channel.name, ref Val))
                        // Value not Found in DB, so skip
                        {
                        Register++;
                        continue;
                        }

                    if (Channel.valType == nDataBase.ValType.STATUS.ToString())
                        {
                        //Mappe Value auf den Wert der im Report erscheinen soll
                        Val = Channel.MapValueD1toD2(Val);
                        }

                    // Scaling multiplies by factor and the cast truncates toward zero, e.g. 230.57
                    // with factor 10 becomes 2305. A result outside the range of long or ulong
                    // throws OverflowException, which this method does not catch.
                    if (Channel.signed)
                        {
                        long LongVal = (long)(Val * Channel.factor);
                        // WriteRegisters takes Register by ref, and this branch has no other
                        // increment, so the loop depends on it moving Register past the channel's
                        // registers.
                        WriteRegisters(LongVal, Channel.size, RegisterData, ref Register);
                        }
                    else
                        {
                        ulong LongVal = (ulong)(Val * Channel.factor);
                        WriteRegisters(LongVal, Channel.size, RegisterData, ref Register);
                        }
                    }
                else
                    {
                    // Unknown release data and skip...
                    Register++;
                    }
                }

            return new Message.ReadHoldingInputRegistersResponse(request.FunctionCode, request.SlaveAddress, new RegisterCollection(RegisterData));
        }

        /// <summary>
        /// Update a writable data value
        /// </summary>
        /// <param name="request"></param>
        public override Modbus.Message.WriteSingleRegisterRequestResponse WriteSingleRegister(Message.WriteSingleRegisterRequestResponse request)
        {
            Message.WriteSingleRegisterRequestResponse Retval = null;

            ushort Address = request.StartAddress;

            // Only writable single-register channels accept this function. The echo response below
            // is built even when nothing was written.
            if (RegisterData_.ContainsKey(Address) && RegisterData_[Address].write && RegisterData_[Address].size == 1)
                // Could be changed, so write it
                {
                ushort[] Data = new ushort[request.Data.Count];
                request.Data.CopyTo(Data, 0);

                WriteData(RegisterData_[Address], Data, 0);
                }

            Retval = new Modbus.Message.WriteSingleRegisterRequestResponse(request.SlaveAddress, request.StartAddress, request.Data[0]);

            return Retval;
        }

        /// <summary>
        /// Walks the written block channel by channel. A known channel consumes its full size
        /// whether or not it was written, while an unknown address consumes one register. For
        /// example, 6 registers that start at a size-2 read-only channel skip offsets 0 and 1 and
        /// continue at 2. The response always echoes StartAddress and NumberOfPoints.
        /// </summary>
        public override Modbus.Message.WriteMultipleRegistersResponse WriteMultipleRegisters(Message.WriteMultipleRegistersRequest request)
        {
            Message.WriteMultipleRegistersResponse Retval = null;

            int RegisterCount = request.Data.Count;
            ushort Register = 0;

            while (Register < RegisterCount)
                {
                ushort Address = (ushort)(request.StartAddress + Register);

                if (RegisterData_.ContainsKey(Address))
                    {
                    XMLModbusProfile.ModbusProfileChannel Channel = RegisterData_[Address];

                    if (Channel.write && Register + Channel.size <= RegisterCount)
                        // Could be changed and Values stay in the Range, so write it
                        {
                        // The whole payload is copied for each channel; WriteData picks out that
                        // channel's registers through Position.
                        ushort[] Data = new ushort[request.Data.Count];
                        request.Data.CopyTo(Data, 0);

                        WriteData(Channel, Data, Register);
                        }

                    Register += (ushort)Channel.size;
                    }
                else
                    {
                    Register++;
                    }
                }

            Retval = new Modbus.Message.WriteMultipleRegistersResponse(request.SlaveAddress, request.StartAddress, request.NumberOfPoints);

            return Retval;
        }


        private void WriteData(XMLModbusProfile.ModbusProfileChannel Channel, ushort[] Data, ushort Position)
        {
            // The data type is fetched on the first read; a write may come first.
            if (Channel.valType == string.Empty)
                Channel.GetChannelInformation(DeviceData.key);
            // Only PARAMETER channels are stored; writes to any other data type are ignored
            // without an error.
            if (Channel.datType != nDataBase.DatType.PARAMETER)
                return;

            // Data must hold every register of the channel from Position on, e.g. Position 4 with
            // size 2 needs at least 6 entries.
            if (Channel == null || Data == null || Data.Length < Position + Channel.size)
                return;

            decimal Val = new decimal(0);

            // Sizes 1, 2 and 4 are decoded; any other size leaves Val at zero, and that zero is
            // still stored.
            switch (Channel.size)
            {
                case 1:
                    // Signed single registers are reinterpreted as short, so 0xFFFF becomes -1
                    // rather than 65535.
                    Val = Channel.signed ? (decimal)((short)(Data[Position])) : (decimal)(Data[Position]);
                    break;
                case 2:
                    {                    
                        int Temp = 0;
                        // The base ReadRegisters overload assembles two registers into an int here
                        // and four into a long below. Position is a by-value parameter, so
                        // advancing it does not affect the caller's loop.
                        ReadRegisters(ref Temp, Data, ref Position);
                        Val = (decimal)Temp;
                    }
                    break;
                case 4:
                    {
                        long Temp = 0;
                        ReadRegisters(ref Temp, Data, ref Position);
                        Val = (decimal)Temp;
                    }
                    break;
            }

            // Reverses the read scaling, e.g. raw 2305 with factor 10 stores 230.5. A zero factor
            // throws DivideByZeroException.
            Val /= Channel.factor;

            nDataBase.Interface.DBIF_PlantData.DeviceItem[] Devices = new nDataBase.Interface.DBIF_PlantData.DeviceItem[1];
            nDataBase.Interface.DBIF_PlantData.DeviceItem Device = new nDataBase.Interface.DBIF_PlantData.DeviceItem(DeviceData.key);
            nDataBase.Interface.DBIF_PlantData.ChParamItem Param = new nDataBase.Interface.DBIF_PlantData.ChParamItem();

            Param.Meta = Channel.name;

            // Status values are mapped back and then stored as the channel's human-readable status
            // text. If the mapping or the channel lookup fails, the write is dropped silently.
            if (nDataBase.ValType.STATUS.ToString() == Channel.valType)
            {
                if (Channel.MapValueD2toD1(ref Val))
                {
                    nDataBase.DevicesDB.ChannelItem ChannelItem = new nDataBase.DevicesDB.ChannelItem();
                    if (nDataBase.cDataBase.GetChannelItem(DeviceData.key, Channel.name, ref ChannelItem))
                    {
                        Param.Value = nWebExchange.Format.DecValueToHumanReadable(Val, ChannelItem.Stati);
                    }
                    else
                        return;
                }
                else
                    return;
            }
            else
            {
                Param.Value = (Val).ToString();
            }

            Device.AddParamItem(Param);
            Devices[0] = Device;

            // The parameter is set synchronously with Expert access. A failure throws
            // ApplicationException, which propagates out of the calling write handler.
            nDataBase.Interface.DBIF_PlantData Profile = new nDataBase.Interface.DBIF_PlantData(nSecurity.AccessLevels.Expert);

            if (!Profile.SetParameterSynchron(ref Devices))
            {
                // Error...
                throw new ApplicationException("SetParameter: error");
            }
        }
    }
}
