/*
 * Routes Modbus requests arriving in gateway mode between two inner data stores. A request whose
 * slave address differs from the gateway's own UnitID but equals the WebBox store's unit id goes
 * to the WebBox store. Every other request goes to the gateway implementation store, which also
 * receives device registration, active/passive and initialization calls. The base constructor runs
 * first and sets DeviceData, which InitGateway and InitWebBox then read for the susyid and serial
 * of the inner devices. GatewayElement wraps one store and passes its unit id, device data and
 * active flag through.
 */
using System;
using Modbus.Message;

namespace Modbus.Data
{
    /// <summary>
    /// Once InitGateway has run, Gateway_ and GatewayDataStore_ refer to the same inner store;
    /// WebBox_ holds the separate WebBox store.
    /// </summary>
    public class RENMENOModbusDataStoreGateway : RENMENOModbusDataStoreBase
    {
        GatewayElement Gateway_;
        RENMENOModbusDataStoreGatewayImplementation GatewayDataStore_;
        GatewayElement WebBox_;
        #region Construction
        /// <summary>
        /// Builds the gateway's own device from the hardware SUSyId and serial number.
        /// </summary>
        public RENMENOModbusDataStoreGateway()
            : this(new nWebBox.Interfaces.ModBus.Device("Gateway", (ushort)nHardware.cHardware.SUSyId, nHardware.cHardware.SerialNumber, 1))
        {
        }
        /// <summary>
        /// Runs InitDefault after the base constructor, so DeviceData is already set when the inner
        /// stores copy its susyid and serial.
        /// </summary>
        public RENMENOModbusDataStoreGateway(nWebBox.Interfaces.ModBus.Device DeviceData)
            : base(DeviceData)
        {
            InitDefault();
        }
        #endregion

        #region public
        /// <summary>
        /// This and the following management calls forward to the implementation store and rely on
        /// the constructor having created it.
        /// </summary>
        public void AddDevice(nWebBox.Interfaces.ModBus.Device device)
        {
            GatewayDataStore_.AddDevice(device);
        }

        public void SetActive(string Key)
        {
            GatewayDataStore_.SetActive(Key);
        }

        public void SetActive(byte UnitID)
        {
            GatewayDataStore_.SetActive(UnitID);
        }

        public void SetPassive(string Key)
        {
            GatewayDataStore_.SetPassive(Key);
        }

        public void SetPassive(byte UnitID)
        {
            GatewayDataStore_.SetPassive(UnitID);
        }

        public void SetDataChanged(string Key)
        {
            GatewayDataStore_.SetDataChanged(Key);
        }

        public void ReadInitialization()
        {
            GatewayDataStore_.ReadInitialization();
        }

        public void WriteInitialization()
        {
            GatewayDataStore_.WriteInitialization();
        }
        #endregion

        #region Implementation of ISMADataStore
        public override ReadCoilsInputsResponse ReadDiscretes(ReadCoilsInputsRequest request)
        {
            // select the particular dataStore
            ReadCoilsInputsResponse Result = null;
            // Example: with gateway UnitID 1 and WebBox id 2, slave 2 goes to WebBox_ while slaves
            // 1 and 3 go to the implementation store. When the WebBox id equals the gateway
            // UnitID, the gateway store wins. A WebBox-bound request whose store is missing
            // returns null, which callers must handle.
            if ((request.SlaveAddress != UnitID) && (request.SlaveAddress == this.GetWebBoxUnitID()))
            {
                // for accessing "our" WebBox from "outside" (yes - from outside come the requests in the Gateway mode ;-)
                if (this.ValidDatastore(WebBox_))
                {
                    Result = WebBox_.DataStore.ReadDiscretes(request);
                }
            }
            else
            {
                Result = GatewayDataStore_.ReadDiscretes(request);
            }
            return Result;
        }

        public override ReadHoldingInputRegistersResponse ReadRegisters(ReadHoldingInputRegistersRequest request)
        {
            // select the particular dataStore
            ReadHoldingInputRegistersResponse Result = null;

            // Same routing rule as ReadDiscretes, including the null result.
            if ((request.SlaveAddress != UnitID) && (request.SlaveAddress == this.GetWebBoxUnitID()))
            {
                // for accessing "our" WebBox from "outside" (yes - from outside come the requests in the Gateway mode ;-)
                if (this.ValidDatastore(WebBox_))
                {
                    Result = WebBox_.DataStore.ReadRegisters(request);
                }
            }
            else
            {
                Result = GatewayDataStore_.ReadRegisters(request);
            }
            return Result;
        }

        public override WriteSingleCoilRequestResponse WriteSingleCoil(WriteSingleCoilRequestResponse request)
        {
            // select the particular dataStore
            WriteSingleCoilRequestResponse Result = null;

            // Same routing rule as ReadDiscretes; writes reach only the selected store.
            if ((request.SlaveAddress != UnitID) && (request.SlaveAddress == this.GetWebBoxUnitID()))
            {
                // for accessing "our" WebBox from "outside" (yes - from outside come the requests in the Gateway mode ;-)
                if (this.ValidDatastore(WebBox_))
                {
                    Result = WebBox_.DataStore.WriteSingleCoil(request);
                }
            }
            else
            {
                Result = GatewayDataStore_.WriteSingleCoil(request);
            }
            return Result;
        }

        public override WriteMultipleCoilsResponse WriteMultipleCoils(WriteMultipleCoilsRequest request)
        {
            // select the particular dataStore
            WriteMultipleCoilsResponse Result = null;

            if ((request.SlaveAddress != UnitID) && (request.SlaveAddress == this.GetWebBoxUnitID()))
            {
                // for accessing "our" WebBox from "outside" (yes - from outside come the requests in the Gateway mode ;-)
                if (this.ValidDatastore(WebBox_))
                {
                    Result = WebBox_.DataStore.WriteMultipleCoils(request);
                }
            }
            else
            {
                Result = GatewayDataStore_.WriteMultipleCoils(request);
            }
            return Result;
        }

        public override WriteSingleRegisterRequestResponse WriteSingleRegister(WriteSingleRegisterRequestResponse request)
        {
            // select the particular dataStore
            WriteSingleRegisterRequestResponse Result = null;

            if ((request.SlaveAddress != UnitID) && (request.SlaveAddress == this.GetWebBoxUnitID()))
            {
                // for accessing "our" WebBox from "outside" (yes - from outside come the requests in the Gateway mode ;-)
                if (this.ValidDatastore(WebBox_))
                {
                    Result = WebBox_.DataStore.WriteSingleRegister(request);
                }
            }
            else
            {
                Result = GatewayDataStore_.WriteSingleRegister(request);
            }
            return Result;
        }

        public override WriteMultipleRegistersResponse WriteMultipleRegisters(WriteMultipleRegistersRequest request)
        {
            // select the particular dataStore
            WriteMultipleRegistersResponse Result = null;

            if ((request.SlaveAddress != UnitID) && (request.SlaveAddress == this.GetWebBoxUnitID()))
            {
                // for accessing "our" WebBox from "outside" (yes - from outside come the requests in the Gateway mode ;-)
                if (this.ValidDatastore(WebBox_))
                {
                    Result = WebBox_.DataStore.WriteMultipleRegisters(request);
                }
            }
            else
            {
                Result = GatewayDataStore_.WriteMultipleRegisters(request);
            }
            return Result;
        }
        #endregion
        #region getter + setter
        /// <summary>
        /// The getter reads through Gateway_, so InitGateway must have run, which the constructor
        /// ensures. The setter creates the gateway element when it is missing and otherwise passes
        /// the value on to it.
        /// </summary>
        public override byte UnitID
        {
            get
            {
                return Gateway_.UnitID;
            }
            set
            {
                if (Gateway_ == null)
                {
                    InitGateway();
                }
                else
                {
                    Gateway_.UnitID = value;
                }
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Order matters: the implementation store must exist before ReadInitialization is called
        /// on it, while InitWebBox needs only DeviceData.
        /// </summary>
        void InitDefault()
        {
            if (Gateway_ == null)
            {
                InitGateway();
            }
            
            InitWebBox();
            GatewayDataStore_.ReadInitialization();
        }

        /// <summary>
        /// Creates the implementation store once, marks it active and wraps it in Gateway_; later
        /// calls do nothing.
        /// </summary>
        void InitGateway()
        {
            if (Gateway_ == null)
            {
                Gateway_ = new GatewayElement();
                GatewayDataStore_ = new RENMENOModbusDataStoreGatewayImplementation(new nWebBox.Interfaces.ModBus.Device("Gateway_Implementation", DeviceData.susyid, DeviceData.serial, 1));
                GatewayDataStore_.active = true;
                // Assigning DataStore copies the store's UnitID into its device data.
                Gateway_.DataStore = GatewayDataStore_;
            }
        }

        void InitWebBox()
        {
            /**
             * Init datastore for the WebBox. -- If we're the GatewayImplementation
             * we can't handle the request to our WebBox as we do for the registered devices.
             * Always request the WebBox ... 
             */
            WebBox_ = new GatewayElement();
            // Shares the gateway's susyid and serial; this store's own unit id is what
            // GetWebBoxUnitID reports for routing.
            WebBox_.DataStore = new RENMENOModbusDataStoreWebBox(new nWebBox.Interfaces.ModBus.Device("WebBox", DeviceData.susyid, DeviceData.serial, 2));
            WebBox_.active = true;
        }
        #region Helpers for handling GatewayElements
        /// <summary>
        /// Returns 0xFF when no WebBox store exists; otherwise returns the unit id in that store's
        /// device data.
        /// </summary>
        byte GetWebBoxUnitID()
        {
            byte Result = 0xFF;
            if (this.ValidDatastore(WebBox_))
            {
                Result = WebBox_.DeviceData.unitid;
            }
            return Result;
        }

        /// <summary>
        /// False when the element or its store is null.
        /// </summary>
        bool ValidDatastore(GatewayElement Element)
        {
            return (Element == null) || (null == Element.DataStore) ? false : true;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Reads device data, unit id and active state through its store; without a store these read as
    /// null, 0xFF and false.
    /// </summary>
    public class GatewayElement
    {
        RENMENOModbusDataStoreBase DataStore_;
        ushort Index_;
        #region Construction
        public GatewayElement()
        {
            DataStore_ = null;
            // Starts at UInt16.MaxValue until a caller sets it.
            Index = UInt16.MaxValue;
        }

        public bool ValidDeviceData()
        {
            return null == DeviceData ? false : true;
        }

        public bool ValidDataStore()
        {
            return null == DataStore? false: true;
        }
        #endregion
        #region
        public nWebBox.Interfaces.ModBus.Device DeviceData
        {
            get
            {
                nWebBox.Interfaces.ModBus.Device device = null;
                if (DataStore_ != null)
                {
                    device = DataStore_.DeviceData;
                }
                return device;
            }

            // Writes into the store's own DeviceData; a null value is ignored.
            private set
            {
                if(value != null)
                {
                    DataStore_.DeviceData = value;
                }
            }
        }

        public RENMENOModbusDataStoreBase DataStore
        {
            get
            {
                return DataStore_;
            }

            // After replacing the store, copies the store's UnitID into its device data so the two
            // agree even for stores that override UnitID.
            set
            {
                DataStore_ = value;
                if ((DataStore_ != null) && (DeviceData != null))
                {
                    DeviceData.unitid = DataStore_.UnitID;
                }
            }
        }

        public bool active
        {
            get
            {
                bool Result = false;
                if (DataStore_ != null)
                {
                    Result = DataStore_.active;
                }
                return Result;
            }
            set
            {
                if (DataStore_ != null)
                {
                    DataStore_.active = value;
                }
            }
        }

        public ushort Index
        {
            get
            {
                return Index_;
            }

            set
            {
                Index_ = value;
            }
        }

        public byte UnitID
        {
            get
            {
                byte Result = 0xFF;

                if (DataStore != null)
                {
                    Result = DataStore.UnitID;
                }
                else if (DeviceData != null)
                {
                    Result = DeviceData.unitid;
                }

                return Result;
            }
            // Updates the store first and then its device data; for a store using the base UnitID,
            // both writes reach the same device object.
            set
            {
                if (DataStore != null)
                {
                    DataStore.UnitID = value;
                }
                if (DeviceData != null)
                {
                    DeviceData.unitid = value;
                }
            }
        }
        #endregion
    }
}
