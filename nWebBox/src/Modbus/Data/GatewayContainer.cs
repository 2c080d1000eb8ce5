/*
 * Keeps an ordered list of gateway elements, each wrapping a Modbus device and its data store,
 * plus lookup tables over it so callers can find a store by device key, by unit ID, by unit ID
 * among active elements only, or by register address. The devices setter is the main entry: it
 * clears everything, turns each incoming device into an element with CreateGatewayElement, appends
 * it with Add, and reports each accepted element and then the whole change to the gateway object.
 * All tables store positions into Devices_, so an element's Index must equal its list position;
 * elements are only appended here and are removed only all together by Clear. ReadData and
 * WriteData serve per-device fields in a register window starting at 42109 with four addresses per
 * device, and writing a new unit ID rebuilds the unit ID tables through ChangeUnitID.
 */
using System;
using System.Collections.Generic;

namespace Modbus.Data
{
    class GatewayContainer
    {
        /// <summary>
        /// First value handed out by the automatic unit ID counter, and the value Clear resets the
        /// counter to.
        /// </summary>
        private const byte AutoUnitIDStart_ = 3;
        private System.Collections.Generic.Dictionary<string, int> KeyIndex_;
        /// <summary>
        /// Maps unit ID to list position over all elements; when several share an ID, the one with
        /// the smaller register offset holds the entry (see UpdateUnitIDIndex).
        /// </summary>
        private System.Collections.Generic.Dictionary<byte, int> AllUnitIDIndex_;
        /// <summary>
        /// Same mapping restricted to active elements; SetActive and SetPassive maintain it, and
        /// there the lower list position wins a shared ID.
        /// </summary>
        private System.Collections.Generic.Dictionary<byte, int> ActiveUnitIDIndex_;
        /// <summary>
        /// Indexed by register offset; each slot holds the list position of the first element added
        /// with that offset, or int.MaxValue as a gap filler, which GetElement turns into null
        /// because it is never a valid position.
        /// </summary>
        private System.Collections.Generic.List<int> RegisterIndex_;
        private System.Collections.Generic.List<GatewayElement> Devices_;
        private byte AutoUnitIDValue_ = AutoUnitIDStart_;
        /// <summary>
        /// Receives register settings and change notices from the devices setter and is cleared
        /// together with this container, so Clear needs it to be non-null.
        /// </summary>
        private RENMENOModbusDataStoreGatewayImplementation Gateway_;
        private bool autoUnitID_ = false;

        public GatewayContainer(RENMENOModbusDataStoreGatewayImplementation Gateway)
        {
            KeyIndex_ = new Dictionary<string, int>();
            AllUnitIDIndex_ = new Dictionary<byte, int>();
            ActiveUnitIDIndex_ = new Dictionary<byte, int>();
            RegisterIndex_ = new List<int>();
            Devices_ = new List<GatewayElement>();
            AutoUnitID = false;
            Gateway_ = Gateway;
        }

        /// <summary>
        /// Appends the element only if its device data is valid and its key is not yet indexed; it
        /// starts passive, so UpdateIndex enters it into the key, all-unit-ID and register tables
        /// but not the active one. Returns false, changing nothing, for null, invalid or
        /// duplicate-key elements.
        /// </summary>
        public bool Add(GatewayElement Element)
        {
            bool added = false;

            if (ValidExternal(Element) && (false == KeyExist(Element.DeviceData.key)))
            {
                // Index must be set before UpdateIndex, because ValidInternal rejects
                // ushort.MaxValue and every table stores this value as the element's position.
                Element.Index = (ushort)Devices_.Count;
                Element.active = false;
                Devices_.Add(Element);
                UpdateIndex(Element);
                added = true;
            }

            return added;
        }

        /// <summary>
        /// Returns null for a null device or one whose key is already indexed, so a repeated key
        /// inside one devices list is dropped. Otherwise builds and initialises the data store from
        /// the device; the element is not entered into any table here.
        /// </summary>
        public GatewayElement CreateGatewayElement(nWebBox.Interfaces.ModBus.Device device)
        {
            GatewayElement element = null;

            if ((null != device) && (false == KeyExist(device.key)))
            {
                element = new GatewayElement();

                if (this.AutoUnitID)
                {
                    // The counter is a byte and is reset only in Clear. After 255 it
                    // wraps to 0, and values above 247 are kept out of the unit ID index.
                    device.unitid = AutoUnitIDValue_++;
                }

                element.DataStore = new RENMENOModbusDataStore(device);
                element.DataStore.Init();
            }

            return element;
        }

        public void SetActiveByKey(string Key)
        {
            if (KeyIndex_.ContainsKey(Key))
            {
                SetActive(GetElement(KeyIndex_[Key]));
            }
        }

        public void SetPassiveByKey(string Key)
        {
            if (KeyIndex_.ContainsKey(Key))
            {
                SetPassive(GetElement(KeyIndex_[Key]));
            }
        }

        /// <summary>
        /// Looks up through the all-elements table, so only the element holding that unit ID entry
        /// (smallest register offset) can be switched this way; other elements sharing the ID are
        /// not reached.
        /// </summary>
        public void SetActiveByUnitID(byte UnitID)
        {
            if (AllUnitIDIndex_.ContainsKey(UnitID))
            {
                SetActive(GetElement(AllUnitIDIndex_[UnitID]));
            }
        }

        public void SetPassiveByUnitID(byte UnitID)
        {
            if (AllUnitIDIndex_.ContainsKey(UnitID))
            {
                SetPassive(GetElement(AllUnitIDIndex_[UnitID]));
            }
        }

        /// <summary>
        /// Returns the store of the element holding the unit ID in the active table, or null when
        /// none does; DataStoreByUnitID below ignores the active state.
        /// </summary>
        public RENMENOModbusDataStoreBase ActiveDataStoreByUnitID(byte unitid)
        {
            RENMENOModbusDataStoreBase DataStore = null;

            if (ActiveUnitIDIndex_.ContainsKey(unitid))
            {
                GatewayElement Element = GetElement(ActiveUnitIDIndex_[unitid]);

                if (null != Element)
                {
                    DataStore = Element.DataStore;
                }
            }

            return DataStore;
        }

        public RENMENOModbusDataStoreBase DataStoreByUnitID(byte unitid)
        {
            RENMENOModbusDataStoreBase DataStore = null;

            if (AllUnitIDIndex_.ContainsKey(unitid))
            {
                GatewayElement Element = GetElement(AllUnitIDIndex_[unitid]);

                if (null != Element)
                {
                    DataStore = Element.DataStore;
                }
            }

            return DataStore;
        }

        /// <summary>
        /// Indexes Devices_ directly instead of through GetElement, relying on KeyIndex_ holding
        /// only positions of appended elements.
        /// </summary>
        public RENMENOModbusDataStoreBase GetDeviceByKey(string Key)
        {
            RENMENOModbusDataStoreBase element = null;

            if (KeyIndex_.ContainsKey(Key))
            {
                element = Devices_[KeyIndex_[Key]].DataStore;
            }

            return element;
        }

        /// <summary>
        /// Maps an address to a register slot: 42109 to 42112 give slot 0, 42117 gives slot 2 (8 /
        /// 4). A slot past the end of the table, or one holding the int.MaxValue gap marker, yields
        /// null.
        /// </summary>
        public RENMENOModbusDataStoreBase DataStoreByRegister(int RegisterAddress)
        {
            RENMENOModbusDataStoreBase DataStore = null;
            int RegisterIndex;

            RegisterIndex = (RegisterAddress - 42109) / 4;

            if (RegisterIndex < RegisterIndex_.Count)
            {
                GatewayElement Element = GetElement(RegisterIndex_[RegisterIndex]);

                if (null != Element)
                {
                    DataStore = Element.DataStore;
                }
            }

            return DataStore;
        }

        public nWebBox.Interfaces.ModBus.Device DeviceDataByRegister(int RegisterAddress)
        {
            nWebBox.Interfaces.ModBus.Device DeviceData = null;
            GatewayElement Element = ElementByRegister(RegisterAddress);

            if (null != Element)
            {
                DeviceData = Element.DeviceData;
            }

            return DeviceData;
        }

        public GatewayElement ElementByRegister(int RegisterAddress)
        {
            GatewayElement Element = null;
            int RegisterIndex;

            RegisterIndex = (RegisterAddress - 42109) / 4;

            if (RegisterIndex < RegisterIndex_.Count)
            {
                Element = GetElement(RegisterIndex_[RegisterIndex]);
            }

            return Element;
        }

        public nWebBox.Interfaces.ModBus.Device[] devices
        {
            get
            {
                // Builds a new array in list order on each call.
                int Count = Devices_.Count;
                nWebBox.Interfaces.ModBus.Device[] Result = new nWebBox.Interfaces.ModBus.Device[Count];

                for (int i = 0; i < Count; i++)
                {
                    Result[i] = Devices_[i].DeviceData;
                }

                return Result;
            }
            set
            {
                // A null list or missing gateway leaves everything as it is; otherwise the whole
                // set is replaced, the gateway is cleared through Clear, and the unit ID counter
                // restarts at 3.
                if ((null != value) && (null != Gateway_))
                {
                    Clear();
                    foreach (nWebBox.Interfaces.ModBus.Device d in value)
                    {
                        GatewayElement Element = CreateGatewayElement(d);

                        // Register settings are pushed only for accepted elements; null devices,
                        // repeated keys and invalid data are skipped without notice.
                        if (Add(Element))
                        {
                            Gateway_.UpdateRegistersettings(Element);
                        }
                    }

                    // Sent once after the loop, even when no device was accepted.
                    Gateway_.ProfileDataChange();
                }
            }
        }

        public bool AutoUnitID
        {
            get
            {
                return autoUnitID_;
            }
            set
            {
                autoUnitID_ = value;
            }
        }

        /// <summary>
        /// Resets all tables and the counter together so list positions restart at 0 and stay
        /// consistent with the stored indexes.
        /// </summary>
        private void Clear()
        {
            KeyIndex_.Clear();
            AllUnitIDIndex_.Clear();
            ActiveUnitIDIndex_.Clear();
            RegisterIndex_.Clear();
            Devices_.Clear();
            AutoUnitIDValue_ = AutoUnitIDStart_;
            Gateway_.Clear();
        }

        private void UpdateIndex(GatewayElement Element)
        {
            if (true == ValidInternal(Element))
            {
                UpdateKeyIndex(Element);
                UpdateUnitIDIndex(Element, AllUnitIDIndex_);
                UpdateRegister(Element);
            }
        }

        private void UpdateKeyIndex(GatewayElement Element)
        {
            if ((true == ValidInternal(Element)) && (false == KeyIndex_.ContainsKey(Element.DeviceData.key)))
            {
                KeyIndex_[Element.DeviceData.key] = Element.Index;
            }
        }

        /// <summary>
        /// Only unit IDs up to 247 are indexed; larger ones such as 255 get no entry. For a taken
        /// ID the new element replaces the holder only if its register offset is strictly smaller:
        /// holder offset 4 and new offset 2 moves the entry, equal offsets leave it.
        /// </summary>
        private void UpdateUnitIDIndex(GatewayElement Element, Dictionary<byte, int> IDIndex)
        {
            if (true == ValidInternal(Element))
            {
                byte UnitID = Element.UnitID;

                if (UnitID <= 247)
                {
                    if (IDIndex.ContainsKey(UnitID))
                    {
                        if (true == SmalerRegisterPosition(Element, Devices_[IDIndex[UnitID]]))
                        {
                            IDIndex[UnitID] = Element.Index;
                        }
                    }
                    else
                    {
                        IDIndex[UnitID] = Element.Index;
                    }
                }
            }
        }

        /// <summary>
        /// Places the element's position in the slot equal to its register offset, padding gaps
        /// with int.MaxValue. Example: with 2 slots and offset 5, slots 2 to 4 get the marker and
        /// slot 5 the position; a later offset 3 fills slot 3, while another offset 5 is ignored
        /// because the slot is taken.
        /// </summary>
        private void UpdateRegister(GatewayElement Element)
        {
            if (true == ValidInternal(Element))
            {
                int Register = Element.DataStore.DeviceData.registeroffset;

                if (Register < int.MaxValue)
                {
                    if (Register >= RegisterIndex_.Count)
                    {
                        for (int i = RegisterIndex_.Count; i < Register; i++)
                        {
                            RegisterIndex_.Add(int.MaxValue);
                        }
                        RegisterIndex_.Add(Element.Index);
                    }
                    else if (int.MaxValue == RegisterIndex_[Register])
                    {
                        RegisterIndex_[Register] = Element.Index;
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the element and its device data, since before Add the Index and tables are
        /// not set yet.
        /// </summary>
        private bool ValidExternal(GatewayElement Element)
        {
            return ((null != Element) && (true == Element.ValidDeviceData()));
        }

        /// <summary>
        /// Stricter check used once the element is in the list: its store and the store's device
        /// data must exist and Index must not be ushort.MaxValue.
        /// </summary>
        private bool ValidInternal(GatewayElement Element)
        {
            return ((null != Element) &&
                    (null != Element.DataStore) &&
                    (null != Element.DataStore.DeviceData) &&
                    (ushort.MaxValue != Element.Index) &&
                    (true == Element.ValidDeviceData()));
        }

        private GatewayElement GetElement(int Index)
        {
            GatewayElement Element = null;

            if (Index < Devices_.Count)
            {
                Element = Devices_[Index];
            }

            return Element;
        }

        /// <summary>
        /// Marks the element active; unit ID 255 never gets an active-table entry. If another
        /// element holds the ID, the lower list position wins: a newcomer at position 1 displaces a
        /// holder at 4, which is made passive, while a newcomer at 4 is marked active without the
        /// entry.
        /// </summary>
        private void SetActive(GatewayElement Element)
        {
            if ((null != Element) && (false == Element.active))
            {
                if (255 != Element.UnitID)
                {
                    if (ActiveUnitIDIndex_.ContainsKey(Element.DeviceData.unitid))
                    {
                        if (Element.Index < ActiveUnitIDIndex_[Element.DeviceData.unitid])
                        {
                            SetPassive(Devices_[ActiveUnitIDIndex_[Element.DeviceData.unitid]]);
                            ActiveUnitIDIndex_[Element.DeviceData.unitid] = Element.Index;
                        }
                    }
                    else
                    {
                        ActiveUnitIDIndex_[Element.DeviceData.unitid] = Element.Index;
                    }
                }

                Element.active = true;
            }
        }

        /// <summary>
        /// Acts only on an active element whose unit ID has an active-table entry; it removes that
        /// entry only if it points to this element, then clears the flag. An active element whose
        /// ID has no entry, such as ID 255, keeps its flag.
        /// </summary>
        private void SetPassive(GatewayElement Element)
        {
            if ((null != Element) && Element.active && ActiveUnitIDIndex_.ContainsKey(Element.DeviceData.unitid))
            {
                if (ActiveUnitIDIndex_[Element.DeviceData.unitid] == Element.Index)
                {
                    ActiveUnitIDIndex_.Remove(Element.DeviceData.unitid);
                }
                Element.active = false;
            }
        }

        private bool KeyExist(string Key)
        {
            return KeyIndex_.ContainsKey(Key);
        }

        /// <summary>
        /// Fills Data from Position with one field of the device found by address; the address
        /// remainder modulo 4 picks the field, so 42109 and 42113 address the same field of
        /// consecutive devices. A field is written only when at least Channel.size registers
        /// remain, and Channel.signed picks the signed or unsigned conversion; other remainders
        /// write nothing.
        /// </summary>
        public void ReadData(XMLModbusProfile.ModbusProfileChannel Channel, ushort[] Data, ushort Position)
        {
            nWebBox.Interfaces.ModBus.Device DeviceData = DeviceDataByRegister(Channel.address);

            if (null != DeviceData)
            {
                int RemainingRegisterCount = Data.Length - (int)Position;
                GatewayConstants.GatewayDeviceValue DeviceValue = (GatewayConstants.GatewayDeviceValue)((Channel.address - 42109) % 4);

                switch (DeviceValue)
                {
                    case GatewayConstants.GatewayDeviceValue.SusyID:
                        if (RemainingRegisterCount >= Channel.size)
                        {
                            if (Channel.signed)
                            {
                                RENMENOModbusDataStoreBase.WriteRegisters(
                                    (long)DeviceData.susyid,
                                    Channel.size,
                                    Data, ref Position);
                            }
                            else
                            {
                                RENMENOModbusDataStoreBase.WriteRegisters(
                                    (ulong)DeviceData.susyid,
                                    Channel.size,
                                    Data, ref Position);
                            }
                        }
                        break;
                    case GatewayConstants.GatewayDeviceValue.SerialNumber:
                        if (RemainingRegisterCount >= Channel.size)
                        {
                            if (Channel.signed)
                            {
                                RENMENOModbusDataStoreBase.WriteRegisters(
                                    (long)DeviceData.serial,
                                    Channel.size,
                                    Data, ref Position);
                            }
                            else
                            {
                                RENMENOModbusDataStoreBase.WriteRegisters(
                                    (ulong)DeviceData.serial,
                                    Channel.size,
                                    Data, ref Position);
                            }
                        }
                        break;
                    case GatewayConstants.GatewayDeviceValue.UnitID:
                        if (RemainingRegisterCount >= Channel.size)
                        {
                            if (Channel.signed)
                            {
                                RENMENOModbusDataStoreBase.WriteRegisters(
                                    (long)DeviceData.unitid,
                                    Channel.size,
                                    Data, ref Position);
                            }
                            else
                            {
                                RENMENOModbusDataStoreBase.WriteRegisters(
                                    (ulong)DeviceData.unitid,
                                    Channel.size,
                                    Data, ref Position);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only the unit ID field is writable; writes to the other two fields are accepted and
        /// ignored. The register at Position is cast to a byte and applied only when it is 3 to 247
        /// or 255.
        /// </summary>
        public void WriteData(XMLModbusProfile.ModbusProfileChannel Channel, RegisterCollection Data, int Position)
        {
            GatewayElement Element = ElementByRegister(Channel.address);

            if (null != Element)
            {
                GatewayConstants.GatewayDeviceValue DeviceValue = (GatewayConstants.GatewayDeviceValue)((Channel.address - 42109) % 4);

                switch (DeviceValue)
                {
                    case GatewayConstants.GatewayDeviceValue.SusyID:
                        break;
                    case GatewayConstants.GatewayDeviceValue.SerialNumber:
                        break;
                    case GatewayConstants.GatewayDeviceValue.UnitID:
                        if ((Data.Count - Position) >= 1)
                        {
                            byte UnitID = (byte)Data[Position];

                            if (((UnitID <= 247) &&
                                 (UnitID >= 3)) ||
                                (UnitID == 255))
                            {
                                ChangeUnitID(Element, UnitID);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The element must leave the tables under its old ID before the ID changes, because
        /// RemoveAndRestoreHiddenElement looks entries up by the element's current unit ID.
        /// </summary>
        private void ChangeUnitID(GatewayElement Element, byte UnitID)
        {
            if ((null != Element) && ValidInternal(Element))
            {
                // Remove unit id from indices 
                RemoveAndRestoreHiddenElement(Element);

                Element.UnitID = UnitID;
                UpdateElementUnitID(Element);
            }
        }

        /// <summary>
        /// Offers the element under its new ID to the all-unit-ID table and, if active, to the
        /// active table; both use the smaller-offset rule, so an element with a larger offset does
        /// not take over an ID already held.
        /// </summary>
        private void UpdateElementUnitID(GatewayElement Element)
        {
            if ((null != Element) && ValidInternal(Element))
            {
                UpdateUnitIDIndex(Element, AllUnitIDIndex_);

                if (Element.active)
                {
                    UpdateUnitIDIndex(Element, ActiveUnitIDIndex_);
                }
            }
        }

        /// <summary>
        /// Drops this element's entries under its current ID, then lets every other element with
        /// that ID compete again so the smallest register offset takes the all-unit-ID entry. If
        /// that winner is active it is also offered to the active table, so a device hidden behind
        /// the changing one becomes reachable again.
        /// </summary>
        private void RemoveAndRestoreHiddenElement(GatewayElement Element)
        {
            if ((null != Element) && ValidInternal(Element))
            {
                byte UnitID = Element.UnitID;

                if ((AllUnitIDIndex_.ContainsKey(UnitID)) && (AllUnitIDIndex_[UnitID] == Element.Index))
                {
                    AllUnitIDIndex_.Remove(UnitID);
                }

                if (Element.active && ActiveUnitIDIndex_.ContainsKey(UnitID) && (ActiveUnitIDIndex_[UnitID] == Element.Index))
                {
                    ActiveUnitIDIndex_.Remove(UnitID);
                }


                // find next element and index with same unitid and update index
                foreach (GatewayElement e in Devices_)
                {
                    if ((e.UnitID == UnitID) && (Element.Index != e.Index))
                    {
                        UpdateUnitIDIndex(e, AllUnitIDIndex_);
                    }
                }

                if ((AllUnitIDIndex_.ContainsKey(UnitID)) && (Devices_[AllUnitIDIndex_[UnitID]].active))
                {
                    UpdateUnitIDIndex(Devices_[AllUnitIDIndex_[UnitID]], ActiveUnitIDIndex_);
                }
            }
        }

        /// <summary>
        /// True only when both elements and their device data exist, neither offset equals
        /// ushort.MaxValue, and the first offset is strictly smaller; any failed check gives false,
        /// which keeps the current holder in UpdateUnitIDIndex.
        /// </summary>
        private bool SmalerRegisterPosition(GatewayElement lhs, GatewayElement rhs)
        {
            bool Smaler = false;

            if (null != lhs &&
                null != lhs.DeviceData &&
                ushort.MaxValue != lhs.DeviceData.registeroffset &&
                null != rhs &&
                null != rhs.DeviceData &&
                ushort.MaxValue != rhs.DeviceData.registeroffset)
            {
                Smaler = (lhs.DeviceData.registeroffset < rhs.DeviceData.registeroffset);
            }

            return Smaler;
        }
    }
}
