/*
 * Serves Modbus register reads for one device from a channel map: a fixed set of static registers
 * built at construction, plus the channels of a device profile loaded by Init. CreateResponseData
 * walks the requested address range. A static entry wins over a profile entry at the same address,
 * and each matched channel is filled with a per-size default value; every slot nothing claims gets
 * 0xFFFF. The static WriteRegisters and ReadRegisters helpers pack and unpack integers as 16-bit
 * words, highest word first, advancing a position shared with the caller. Coil reads return all
 * false, and write requests are answered by echoing parts of the request with nothing stored.
 */
using System;
using System.Collections.Generic;
using Modbus.Message;

namespace Modbus.Data
{
    /// <summary>
    /// Subclasses may override Init, UnitID and every request handler; the base constructor always
    /// builds the static register table before any subclass constructor body runs.
    /// </summary>
    public abstract class RENMENOModbusDataStoreBase : ISMADataStore
    {
        /// <summary>
        /// Start addresses of the static registers. Each is registered with a size of two words in
        /// InitDefault, so a response covering 30005 also fills 30006 from that same channel.
        /// </summary>
        protected enum StaticChannel : ushort
        {
            ProfileVersion = 30001,
            SusyID = 30003,
            SerialNumber = 30005,
            DataChange = 30007,
            MainModel = 30051,
            Model = 30053,
            Developer = 30055,
            SerialNumber2 = 30057
        }
        #region Attributes
        protected XMLModbusProfile.ModbusProfile Profile_;
        /// <summary>
        /// Profile channels keyed by start address (the channel address cast to ushort); rebuilt
        /// from scratch by Init(Profile).
        /// </summary>
        protected Dictionary<ushort, XMLModbusProfile.ModbusProfileChannel> RegisterData_;
        /// <summary>
        /// Fixed channels added in InitDefault; CreateResponseData checks these before
        /// RegisterData_, so a profile channel at the same address is never used.
        /// </summary>
        protected Dictionary<ushort, XMLModbusProfile.ModbusProfileChannel> StaticRegisterData_;
        /// <summary>
        /// Counter raised by ProfileDataChange and reported through the DataChange static register
        /// by ReadStaticData.
        /// </summary>
        protected UInt32 ProfileDataChange_ = 0;
        bool active_;
        nWebBox.Interfaces.ModBus.Device DeviceData_;
        /// <summary>
        /// Shared by every instance. Init concatenates it directly with the device file name, so a
        /// replacement set through ConfigurationPath needs its trailing backslash.
        /// </summary>
        static string PlantDirectory_ = nFileManager.cFileManager.cDirectory.GetFullPath(nFileManager.Drive.TEMP, @"\wwwroot\profiles\modbus\");
        /// <summary>
        /// One profile manager shared by every store of every subclass.
        /// </summary>
        static ProfileManager Profiles_ = new ProfileManager();
        #endregion
        #region Construction
        public RENMENOModbusDataStoreBase(nWebBox.Interfaces.ModBus.Device device)
        {
            // All field setup lives in InitDefault, so the maps exist before any subclass
            // constructor calls Init or reads registers.
            InitDefault(device);
        }
        #endregion
        #region public
        /// <summary>
        /// Builds a key/path pair from the device key and directory plus DeviceData.file, looks the
        /// profile up through the shared manager and hands it to Init(Profile); a null lookup
        /// result makes this return false.
        /// </summary>
        public virtual bool Init()
        {
            bool result = false;

            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(DeviceData.key, (PlantDirectory_ + DeviceData.file));
            result = this.Init(Profiles_[kvp]);

            return result;
        }

        /// <summary>
        /// Writes the live value of one static channel into Data at Position, high word first,
        /// using the channel's size and signedness; Position is a copy, so the caller's index does
        /// not move. Nothing is written when Channel or Data is null, Data is too short, the
        /// address matches no StaticChannel member, or the needed profile or device data is
        /// missing; any exception is swallowed.
        /// </summary>
        protected void ReadStaticData(XMLModbusProfile.ModbusProfileChannel Channel, ushort[] Data, ushort Position)
        {
            if ((Channel != null) && (Data != null) && (Data.Length >= (Position + Channel.size)))
            {
                try
                {
                    // The double cast keeps only the low 16 bits of the address; a value that is
                    // no StaticChannel member matches no case and leaves Data untouched.
                    StaticChannel addr = (StaticChannel)(ushort)Channel.address;
                    switch (addr)
                    {
                        case StaticChannel.ProfileVersion:
                            if (Profile_ != null)
                            {
                                if (Channel.signed)
                                {
                                    WriteRegisters((long)Profile_.version, Channel.size, Data, ref Position);
                                }
                                else
                                {
                                    WriteRegisters((ulong)Profile_.version, Channel.size, Data, ref Position);
                                }
                            }
                            break;
                        case StaticChannel.SusyID:
                            if (DeviceData != null)
                            {
                                if (Channel.signed)
                                {
                                    WriteRegisters((long)DeviceData.susyid, Channel.size, Data, ref Position);
                                }
                                else
                                {
                                    WriteRegisters((ulong)DeviceData.susyid, Channel.size, Data, ref Position);
                                }
                            }
                            break;
                        case StaticChannel.SerialNumber:
                        // Both serial-number addresses carry the same device serial.
                        case StaticChannel.SerialNumber2:
                            if (DeviceData != null)
                            {
                                if (Channel.signed)
                                {
                                    WriteRegisters((long)DeviceData.serial, Channel.size, Data, ref Position);
                                }
                                else
                                {
                                    WriteRegisters((ulong)DeviceData.serial, Channel.size, Data, ref Position);
                                }
                            }
                            break;
                        // The change counter is local state, so unlike the other cases it needs no
                        // profile or device data.
                        case StaticChannel.DataChange:
                            if (Channel.signed)
                            {
                                WriteRegisters((long)ProfileDataChange_, Channel.size, Data, ref Position);
                            }
                            else
                            {
                                WriteRegisters((ulong)ProfileDataChange_, Channel.size, Data, ref Position);
                            }
                            break;
                        case StaticChannel.MainModel:
                            if (Profile_ != null)
                            {
                                if (Channel.signed)
                                {
                                    WriteRegisters((long)Profile_.mainmodel, Channel.size, Data, ref Position);
                                }
                                else
                                {
                                    WriteRegisters((ulong)Profile_.mainmodel, Channel.size, Data, ref Position);
                                }
                            }
                            break;
                        case StaticChannel.Model:
                            if (Profile_ != null)
                            {
                                if (Channel.signed)
                                {
                                    WriteRegisters((long)Profile_.model, Channel.size, Data, ref Position);
                                }
                                else
                                {
                                    WriteRegisters((ulong)Profile_.model, Channel.size, Data, ref Position);
                                }
                            }
                            break;
                        case StaticChannel.Developer:
                            if (Profile_ != null)
                            {
                                if (Channel.signed)
                                {
                                    WriteRegisters((long)Profile_.developer, Channel.size, Data, ref Position);
                                }
                                else
                                {
                                    WriteRegisters((ulong)Profile_.developer, Channel.size, Data, ref Position);
                                }
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Replaces the profile channel map: clears RegisterData_, then maps each channel by
        /// address, a later channel overwriting an earlier one at the same address. A null profile
        /// returns false and leaves the previous map and Profile_ unchanged.
        /// </summary>
        public virtual bool Init(XMLModbusProfile.ModbusProfile Profile)
        {
            bool result = false;
            if (Profile != null)
            {
                RegisterData_.Clear();
                foreach (XMLModbusProfile.ModbusProfileChannel Channel in Profile.channels)
                {
                    RegisterData_[(ushort)Channel.address] = Channel;
                }
                Profile_ = Profile;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Packs Value into Size words, most significant first, and moves Position past them.
        /// Example: 0x12345678 with Size 2 gives index 1, shift 16 → 0x1234, then index 2, shift 0
        /// → 0x5678. Returns false and writes nothing when Size exceeds 4 or fewer than Size slots
        /// remain; Size 0 writes nothing and returns true.
        /// </summary>
        public static bool WriteRegisters(long Value, ushort Size, ushort[] Registers, ref ushort Position)
        {
            bool result = false;
            if ((Registers.Length >= (Position + Size)) && (Size <= 4))
            {
                for (ushort index = 1; index <= Size; index++)
                {
                    // The right shift of a long keeps the sign, and the ushort cast takes the low
                    // 16 bits, so Int16.MinValue with Size 1 yields 0x8000.
                    Registers[Position++] = (ushort)(Value >> ((Size - index) * 16));
                }
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Same packing for unsigned values, so UInt64.MaxValue can be written without passing
        /// through a signed type.
        /// </summary>
        public static bool WriteRegisters(ulong Value, ushort Size, ushort[] Registers, ref ushort Position)
        {
            bool result = false;
            if ((Registers.Length >= (Position + Size)) && (Size <= 4))
            {
                for (ushort index = 1; index <= Size; index++)
                {
                    Registers[Position++] = (ushort)(Value >> ((Size - index) * 16));
                }
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Reads two words, high first, into Value and advances Position by 2; it returns false and
        /// leaves both unchanged when fewer than two remain. The high word is shifted as an int, so
        /// a high word of 0x8000 or more gives a negative result: 0x0001,0x0002 → 65538, and
        /// 0xFFFF,0xFFFF → -1.
        /// </summary>
        public static bool ReadRegisters(ref int Value, ushort[] Registers, ref ushort Position)
        {
            bool result = false;
            if (Registers.Length >= (Position + 2))
            {
                Value = (Registers[Position++] << 16);
                Value += Registers[Position++];
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Four-word variant, highest word first; each word is widened to long before shifting so
        /// no bits are lost.
        /// </summary>
        public static bool ReadRegisters(ref long Value, ushort[] Registers, ref ushort Position)
        {
            bool result = false;
            if (Registers.Length >= (Position + 4))
            {
                Value = ((long)Registers[Position++] << 48);
                Value += ((long)Registers[Position++] << 32);
                Value += ((long)Registers[Position++] << 16);
                Value += Registers[Position++];
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Each call raises the counter that ReadStaticData reports at the DataChange address.
        /// </summary>
        public void ProfileDataChange()
        {
            ProfileDataChange_++;
        }

        /// <summary>
        /// Builds Size registers starting at Address; each matched channel gets its default pattern
        /// and consumes as many slots as its size. Example: Address 30005, Size 3: 30005 is static
        /// and unsigned, giving 0xFFFF,0xFFFF with index at 2. Then 30007 is static, but only one
        /// slot remains, so WriteRegisters refuses and slot 2 gets the single 0xFFFF fallback.
        /// </summary>
        public ushort[] CreateResponseData(ushort Address, ushort Size)
        {
            ushort[] Data = new ushort[Size];
            ushort index = 0;

            while (index < Size)
            {
                // The cast wraps past 65535, so a range reaching the top continues from address 0.
                ushort ad = (ushort)(Address + index);
                bool written = false;
                if (StaticRegisterData_.ContainsKey(ad))
                {
                    written = WriteRegisterDefault(StaticRegisterData_[ad], Data, ref index);
                }
                else
                {
                    if (RegisterData_.ContainsKey(ad))
                    {
                        written = WriteRegisterDefault(RegisterData_[ad], Data, ref index);
                    }
                }
                // Guarantees progress: without this one-word fallback, an address with no writable
                // channel would leave index unchanged and the loop would never end.
                if (!written)
                {
                    WriteRegisters((ulong)UInt16.MaxValue, 1, Data, ref index);
                }
            }
            return Data;
        }

        /// <summary>
        /// Returns Size values, all false; the loop only restates the array's default.
        /// </summary>
        public bool[] CreateResponseCoilData(ushort Size)
        {
            bool[] Data = new bool[Size];

            for(ushort index = 0; index < Size; index++)
            {
                Data[index] = false;    // default value
            }
            return Data;
        }

        public RegisterCollection GetDefaultData(ushort Address, ushort Size)
        {
            return new RegisterCollection(CreateResponseData(Address, Size));
        }

        public DiscreteCollection GetDefaultCoilData(ushort Size)
        {
            return new DiscreteCollection(CreateResponseCoilData(Size));
        }
        #endregion
        #region Implementation of ISMADataStore
        /// <summary>
        /// Read discretes assuming FunctionCode = 02
        /// </summary>
        /// <remarks>Function code for ReadCoilInputs - profile V1 doesn't know any discretes</remarks>
        public virtual ReadCoilsInputsResponse ReadDiscretes(ReadCoilsInputsRequest request)
        {
            // The discrete count comes from the request, so the response always has the asked
            // size.
            DiscreteCollection d = this.GetDefaultCoilData(request.NumberOfPoints);
            
            return new ReadCoilsInputsResponse(request.FunctionCode, request.SlaveAddress, d.ByteCount, d);
        }

        /// <summary>
        /// Read registers assuming FunctionCode = 03 or 04
        /// </summary>
        public virtual ReadHoldingInputRegistersResponse ReadRegisters(ReadHoldingInputRegistersRequest request)
        {
            // Register contents come from CreateResponseData through GetDefaultData.
            return new ReadHoldingInputRegistersResponse(request.FunctionCode, request.SlaveAddress, GetDefaultData(request.StartAddress, request.NumberOfPoints));
        }

        /// <summary>
        /// Acknowledges by echoing address and value; nothing is stored.
        /// </summary>
        public virtual WriteSingleCoilRequestResponse WriteSingleCoil(WriteSingleCoilRequestResponse request)
        {
            return new WriteSingleCoilRequestResponse(request.SlaveAddress,
                                                      request.StartAddress,
                                                      request.Value());
        }

        /// <summary>
        /// Acknowledges with the start address and count only; the coil values themselves are not
        /// kept.
        /// </summary>
        public virtual WriteMultipleCoilsResponse WriteMultipleCoils(WriteMultipleCoilsRequest request)
        {
            return new WriteMultipleCoilsResponse(request.SlaveAddress,
                                                  request.StartAddress,
                                                  request.NumberOfPoints);
        }

        /// <summary>
        /// Echoes the first data word, so the request must carry at least one.
        /// </summary>
        public virtual WriteSingleRegisterRequestResponse WriteSingleRegister(WriteSingleRegisterRequestResponse request)
        {
            return new WriteSingleRegisterRequestResponse(request.SlaveAddress,
                                                          request.StartAddress,
                                                          request.Data[0]);
        }

        public virtual WriteMultipleRegistersResponse WriteMultipleRegisters(WriteMultipleRegistersRequest request)
        {
            return new WriteMultipleRegistersResponse(request.SlaveAddress,
                                                          request.StartAddress,
                                                          request.NumberOfPoints);
        }

        public bool active
        {
            get
            {
                return active_;
            }
            set
            {
                active_ = value;
            }
        }

        /// <summary>
        /// Static, so setting it changes the directory Init uses for every store.
        /// </summary>
        public static string ConfigurationPath
        {
            get
            {
                return PlantDirectory_;
            }
            set
            {
                PlantDirectory_ = value;
            }
        }
        #endregion
        #region getter + setter
        /// <summary>
        /// Reads and writes the unit id held in DeviceData, so DeviceData must be set first.
        /// </summary>
        public virtual byte UnitID
        {
            get
            {
                return DeviceData.unitid;
            }
            set
            {
                DeviceData.unitid = value;
            }
        }
        public nWebBox.Interfaces.ModBus.Device DeviceData
        {
            get
            {
                return DeviceData_;
            }
            set
            {
                DeviceData_ = value;
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Sets the device, both channel maps and the change counter, then registers the eight
        /// static channels, each two words long.
        /// </summary>
        void InitDefault(nWebBox.Interfaces.ModBus.Device device)
        {
            DeviceData = device;
            RegisterData_ = new Dictionary<ushort, XMLModbusProfile.ModbusProfileChannel>();
            StaticRegisterData_ = new Dictionary<ushort, XMLModbusProfile.ModbusProfileChannel>();
            ProfileDataChange_ = 0;

            AddStaticRegister(StaticChannel.ProfileVersion, "Version number", 2);
            AddStaticRegister(StaticChannel.SusyID, "SusyID", 2);
            AddStaticRegister(StaticChannel.SerialNumber, "Serial number", 2);
            AddStaticRegister(StaticChannel.DataChange, "Data Change", 2);
            AddStaticRegister(StaticChannel.MainModel, "Main Model", 2);
            AddStaticRegister(StaticChannel.Model, "Model", 2);
            AddStaticRegister(StaticChannel.Developer, "Developer", 2);
            AddStaticRegister(StaticChannel.SerialNumber2, "Serial number", 2);
        }

        /// <summary>
        /// A second call for an address already present is ignored, so the first name stays.
        /// </summary>
        void AddStaticRegister(StaticChannel Address, string Name, ushort Size)
        {
            ushort adr = (ushort)Address;
            if (!StaticRegisterData_.ContainsKey(adr))
            {
                StaticRegisterData_.Add(adr, new XMLModbusProfile.ModbusProfileChannel((int)adr, Name, Size, false));
            }
        }

        /// <summary>
        /// Writes the default pattern for one channel: the type's minimum for signed, its maximum
        /// for unsigned, for sizes 1, 2 or 4. Example: signed size 2 → Int32.MinValue →
        /// 0x8000,0x0000; unsigned size 2 → 0xFFFF,0xFFFF. Any other size, a null channel or too
        /// little room returns false and leaves Position where it was.
        /// </summary>
        bool WriteRegisterDefault(XMLModbusProfile.ModbusProfileChannel Channel, ushort[] Data, ref ushort Position)
        {
            bool r = false;
            if (Channel != null)
            {
                if (Channel.signed)
                {
                    if (1 == Channel.size)
                    {
                        r = WriteRegisters(Int16.MinValue, Channel.size, Data, ref Position);
                    }
                    else if (2 == Channel.size)
                    {
                        r = WriteRegisters(Int32.MinValue, Channel.size, Data, ref Position);
                    }
                    else if (4 == Channel.size)
                    {
                        r = WriteRegisters(Int64.MinValue, Channel.size, Data, ref Position);
                    }
                }
                else
                {
                    if (1 == Channel.size)
                    {
                        r = WriteRegisters((long)UInt16.MaxValue, Channel.size, Data, ref Position);
                    }
                    else if (2 == Channel.size)
                    {
                        r = WriteRegisters((long)UInt32.MaxValue, Channel.size, Data, ref Position);
                    }
                    else if (4 == Channel.size)
                    {
                        r = WriteRegisters(UInt64.MaxValue, Channel.size, Data, ref Position);
                    }
                }
            }
            return r;
        }
        #endregion
    }
}
