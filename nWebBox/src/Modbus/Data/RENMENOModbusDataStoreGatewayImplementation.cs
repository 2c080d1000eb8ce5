/*
 * A Modbus data store that acts as a gateway in front of several device data stores. Requests
 * whose slave address differs from the gateway's own unit ID are passed to the active device store
 * with that unit ID, or answered with default registers. Requests for the gateway's own unit ID
 * are served from its static registers and from a local table that holds, for each added device,
 * its SusyID, serial number and writable unit ID. Devices live in a GatewayContainer created
 * before the profile is initialized. Writes to local registers go through that container and are
 * then saved to the shared plant configuration.
 */
using nWebBox.Interfaces.ModBus;
using XMLModbusProfile;
using Modbus.Data;
using Modbus.Message;

namespace Modbus.Data
{
    using Device = nWebBox.Interfaces.ModBus.Device;

    /// <summary>
    /// Uses UnitID, StaticRegisterData_, RegisterData_, CreateResponseData and ReadStaticData
    /// inherited from RENMENOModbusDataStoreBase.
    /// </summary>
    internal class RENMENOModbusDataStoreGatewayImplementation : RENMENOModbusDataStoreBase
    {
        #region Intern

        /// <summary>
        /// Holds the gateway elements and their active or passive state. It is set in InitDefault,
        /// and every public method here dereferences it.
        /// </summary>
        private GatewayContainer DeviceData_;

        #endregion


        /// <summary>
        /// The default gateway takes the hardware's SUSyId and serial number and answers on unit ID
        /// 1.
        /// </summary>
        public RENMENOModbusDataStoreGatewayImplementation()
            : this(new Device("Gateway",(ushort)nHardware.cHardware.SUSyId, nHardware.cHardware.SerialNumber, (byte)1))
        {
            // Empty
        }

        public RENMENOModbusDataStoreGatewayImplementation(Device DeviceData) :base(DeviceData)
        {
            // Creates the container before the profile is initialized, so every later call that
            // touches DeviceData_ finds it set.
            InitDefault();
            var Profile = new ModbusProfile("Gateway Profile", (uint)Devicetype.GatewayImplementation);
            Profile.mainmodel = (uint)Mainmodeltype.Gateway;
            Profile.model = (uint)Modeltype.GatewayImplementation;
            Profile.developer = 16557;

            // Initialize the Modbus
            Init(Profile);
        }
        /// <summary>
        /// Add device
        /// </summary>
        /// <param name="device"></param>
        public void AddDevice(Device device)
        {
            // The container builds the element for the device. AddDataStore then stores it and
            // lays out its registers in the local table.
            AddDataStore(DeviceData_.CreateGatewayElement(device));
        }
        /// <summary>
        /// Activate the device
        /// </summary>
        /// <param name="Key"></param>
        public void SetActive(string Key)
        {
            // Activation controls routing: only an active store receives the requests that
            // ReadRegisters and the write methods forward by unit ID.
            DeviceData_.SetActiveByKey(Key);
        }
        /// <summary>
        /// Activate the device
        /// </summary>
        /// <param name="UnitID"></param>
        public void SetActive(byte UnitID)
        {
            // Same as the key overload, but the element is found by its Modbus unit ID.
            DeviceData_.SetActiveByUnitID(UnitID);
        }
        /// <summary>
        /// Deactivate the device
        /// </summary>
        /// <param name="Key"></param>
        public void SetPassive(string Key)
        {
            // A passive device stays in the container, but requests for its unit ID are answered
            // with defaults or echoes instead of being forwarded.
            DeviceData_.SetPassiveByKey(Key);
        }
        /// <summary>
        /// Deactivate the device
        /// </summary>
        /// <param name="UnitID"></param>
        public void SetPassive(byte UnitID)
        {
            DeviceData_.SetPassiveByUnitID(UnitID);
        }
        /// <summary>
        /// Inform device that the state of the profile has changed
        /// </summary>
        public void SetDataChanged(string Key)
        {
            // An unknown key yields null, and then nothing is notified.
            var ds = DeviceData_.GetDeviceByKey(Key);
            if (ds != null)
                ds.ProfileDataChange();
        }
        /// <summary>
        /// Adds a new element
        /// </summary>
        /// <param name="Element">New element</param>
        /// <returns>true-if successfull; otherwise false</returns>
        public bool AddDataStore(GatewayElement Element)
        {
            bool success = false;

            // Registers are laid out only when the container accepts the element, so a rejected
            // element leaves RegisterData_ unchanged.
            if (DeviceData_.Add(Element))
            {
                UpdateRegistersettings(Element);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Read the configuration
        /// </summary>
        public bool ReadInitialization()
        {
            bool success = false;

            // The container's device list is replaced with the plant configuration's Devices while
            // the configuration object is locked.
            lock (nWebBox.Interfaces.ModBus.ModbusPlantConfig.modbusPlantConfig)
                DeviceData_.devices = nWebBox.Interfaces.ModBus.ModbusPlantConfig.modbusPlantConfig.Devices;

            return success;
        }

        /// <summary>
        /// Write the configuration
        /// </summary>
        public void WriteInitialization()
        {
            // Stores the container's device list back into the plant configuration and exports it.
            // The write methods call this after each local write.
            nWebBox.Interfaces.ModBus.ModbusPlantConfig.modbusPlantConfig.Devices = DeviceData_.devices;
            nWebBox.Interfaces.ModBus.ModbusPlantConfig.ExportModbusPlantConfig();
        }

        /// <summary>
        /// Updated local table
        /// </summary>
        public void UpdateRegistersettings(GatewayElement Element)
        {
            if (Element != null && Element.DataStore != null)
            {
                // Each device gets a block of four registers chosen by its registeroffset.
                // Example: registeroffset 2 gives position 42117, so SusyID is at 42117 (1
                // register), SerialNumber at 42118 to 42119 (2 registers) and UnitID at 42120 (1
                // register).
                ushort position = (ushort)(42109 + (4 * Element.DataStore.DeviceData.registeroffset));
                ushort step = 1;
                // Read-only, one register.
                RegisterData_[position] = new ModbusProfileChannel((int)position, "SusyID", step, false);
                position += step;
                step = 2;
                // Read-only, two registers, so a single-register write can never reach it.
                RegisterData_[position] = new ModbusProfileChannel((int)position, "SerialNumber", step, false);
                position += step;
                step = 1;
                // The only writable entry in each block, and one register wide, so both write
                // paths accept it.
                RegisterData_[position] = new ModbusProfileChannel((int)position, "UnitID", step, true);
            }
        }
        /// <summary>
        /// Clears the local table
        /// </summary>
        public void Clear()
        {
            // Removes every local register entry, including all device blocks, but leaves the
            // devices in the container.
            RegisterData_.Clear();
        }

        #region Modbus Access

        /// <summary>
        /// Registerauslesen
        /// </summary>
        public override ReadHoldingInputRegistersResponse ReadRegisters(ReadHoldingInputRegistersRequest request)
        {
            ReadHoldingInputRegistersResponse response = null;
            // Any other slave address is treated as a device behind the gateway.
            if (request.SlaveAddress != UnitID)//Geräteregister
            {
                // Only active stores are searched, so an inactive store falls through to the
                // default-data branch.
                ISMADataStore dev = DeviceData_.ActiveDataStoreByUnitID(request.SlaveAddress);
                if (dev != null)
                {
                    response = dev.ReadRegisters(request);
                }
                else
                {
                    var device = DeviceData_.DataStoreByUnitID(request.SlaveAddress);
                    // If no store has this unit ID, the gateway's own defaults are used. The reply
                    // still carries NumberOfPoints registers for that slave address.
                    if (device == null) //Create an empty device
                        device = this;
                    response = new ReadHoldingInputRegistersResponse(request.FunctionCode, request.SlaveAddress, device.GetDefaultData(request.StartAddress, request.NumberOfPoints));
                }
            }
            else
            {
                ushort start = request.StartAddress;
                ushort len = request.NumberOfPoints;
                // The buffer is filled in place at offsets relative to StartAddress.
                ushort[] data = CreateResponseData(request.StartAddress, request.NumberOfPoints);

                // The index advances by each channel's size, so multi-register values are read
                // whole. Unmapped addresses advance by one and keep their initial value. Example:
                // start 42117 with 4 points reads SusyID (i 0 to 1), SerialNumber (i 1 to 3) and
                // UnitID (i 3 to 4).
                for (ushort i = 0; i < len; )
                {
                    ushort CurrentAddress = (ushort)(start + i);

                    // Static data
                    if (StaticRegisterData_.ContainsKey(CurrentAddress))
                    {
                        ReadStaticData(StaticRegisterData_[CurrentAddress], data, i);
                        i += StaticRegisterData_[CurrentAddress].size;
                        continue;
                    }

                    // Local variable
                    if (RegisterData_.ContainsKey(CurrentAddress))
                    {
                        // Static entries are checked first, so a static register wins over a local
                        // entry at the same address. The container supplies the value for local
                        // entries.
                        DeviceData_.ReadData(RegisterData_[CurrentAddress], data, i);
                        i += RegisterData_[CurrentAddress].size;
                        continue;
                    }
                    i++;
                }
                // The reply is tagged with the request's slave address, which equals the gateway's
                // UnitID here.
                response = new ReadHoldingInputRegistersResponse(request.FunctionCode, request.SlaveAddress, new RegisterCollection(data));
            }

            return response;
        }

        /// <summary>
        /// Register writing
        /// </summary>
        public override WriteSingleRegisterRequestResponse WriteSingleRegister(WriteSingleRegisterRequestResponse request)
        {
            WriteSingleRegisterRequestResponse response = null;

            // Writes use the same routing by slave address as reads.
            if (request.SlaveAddress != UnitID)//Geräteregister
            {
                RENMENOModbusDataStoreBase dev = DeviceData_.ActiveDataStoreByUnitID(request.SlaveAddress);
                if (dev != null)
                {
                    response = dev.WriteSingleRegister(request);
                }
                else
                {
                    // An unknown or inactive unit ID gets the request echoed back, and nothing is
                    // written.
                    response = new WriteSingleRegisterRequestResponse(request.SlaveAddress, request.StartAddress, request.Data[0]);
                }
            }
            else
            {
                // Location
                ushort Address = request.StartAddress;

                // Local variable
                if (RegisterData_.ContainsKey(Address) && RegisterData_[Address].write && RegisterData_[Address].size == 1)
                {
                    // Write data
                    DeviceData_.WriteData(RegisterData_[Address], request.Data, 0);
                    // Saves the configuration right after the value reaches the container.
                    WriteInitialization();
                }
                // The echo is sent whether or not a register was written.
                response = new WriteSingleRegisterRequestResponse(request.SlaveAddress, request.StartAddress, request.Data[0]);
            }

            return response;
        }

        /// <summary>
        /// Register writing
        /// </summary>
        public override WriteMultipleRegistersResponse WriteMultipleRegisters(WriteMultipleRegistersRequest request)
        {
            WriteMultipleRegistersResponse response = null;
            if (request.SlaveAddress != UnitID)//Geräteregister
            {
                RENMENOModbusDataStoreBase dev = DeviceData_.ActiveDataStoreByUnitID(request.SlaveAddress);
                if (dev != null)
                {
                    response = dev.WriteMultipleRegisters(request);
                }
                else
                {
                    // No device accepted the write, so only the range is confirmed.
                    response = new WriteMultipleRegistersResponse(request.SlaveAddress, request.StartAddress, request.NumberOfPoints);
                }
            }
            else
            {
                var data = request.Data;
                int count = data.Count;
                    

                // Every address in the range is checked on its own, and a writable entry at offset
                // i takes its data from offset i of the request.
                for (ushort i = 0; i < count; i++)
                {
                    // Location
                    ushort Address = (ushort)(request.StartAddress + i);

                    // Local variable
                    if (RegisterData_.ContainsKey(Address) && RegisterData_[Address].write)
                    {
                        // Write data
                        DeviceData_.WriteData(RegisterData_[Address], data, i);
                        // Runs once for each writable entry hit, so one request can export the
                        // configuration several times.
                        WriteInitialization();
                    }
                }
                response = new WriteMultipleRegistersResponse(request.SlaveAddress, request.StartAddress, request.NumberOfPoints);
            }
            return response;
        } 

        #endregion
        #region Helper

        /// <summary>
        /// Initializes the registers
        /// </summary>
        private void InitDefault()
        {
            // The container gets a reference back to this gateway.
            DeviceData_ = new GatewayContainer(this);
        }


        #endregion

    }
}
