/*
 * A Modbus data store for the WebBox itself, with a fixed profile of time, time zone and plant
 * power and energy channels. Reads compute each value at request time from the system clock, the
 * web exchange time zone and the database. Writes can set the system clock or the time zone.
 * Register reads walk the requested range channel by channel, and writes reach only channels
 * marked writable in the profile. Time zones travel as register values that the static TimeZone_
 * table maps to time zone keys.
 */
using System;
using System.Collections.Generic;
using nWebBox.Interfaces.ModBus;
using nWebBox.Configuration;
using nWebBox.Configuration.TimeZone;
using nWebExchange;
using nDataBase;
using nTools;
using XMLModbusProfile;
using Modbus.Message;
using Modbus.Data;

namespace Modbus.Data
{
    using Device = nWebBox.Interfaces.ModBus.Device;

    public class RENMENOModbusDataStoreWebBox : RENMENOModbusDataStoreBase
    {
        
        #region Intern

        /// <summary>
        /// Static and shared by all instances. It maps a register value to a time zone key, is
        /// filled once by InitTimeZone, and is searched in both directions.
        /// </summary>
        private static Dictionary<ushort, long> TimeZone_;

        #endregion

        #region Static Structures

        /// <summary>
        /// Channel definition in the register stores
        /// </summary>
        protected enum WebBoxChannel : ushort
        {
            //Zeiteinstellung Anfang
            SystemTimeRead = 30193,
            /// <summary>
            /// Read and write channels share the tag "DtTm.TmZn", and ReadLocalData serves both
            /// with the same code.
            /// </summary>
            TimezoneRead = 30195,
            /// <summary>
            /// Also readable: reading it returns the current time, just as SystemTimeRead does.
            /// </summary>
            SystemTimeWrite = 40001,
            TimezoneWrite = 40003,
            //Zeiteinstellung Ende
            PlantPower = 30775,
            /// <summary>
            /// Both energy channels use U64 and are reported scaled by 1000.
            /// </summary>
            PlantEnergyToday = 30517,
            PlantEnergyTotal = 30513,
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public RENMENOModbusDataStoreWebBox()
            : this(new Device("WebBox", (ushort)nHardware.cHardware.SUSyId, nHardware.cHardware.SerialNumber, (byte)2))
        {
            // Empty
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RENMENOModbusDataStoreWebBox(Device DeviceData)
            : base(DeviceData)
        {
            var Profile = new ModbusProfile("WebBox Profile", (uint)Devicetype.WebBox);
            Profile.mainmodel = (uint)Mainmodeltype.Webbox;
            Profile.model = (uint)Modeltype.WebBox;
            Profile.developer = 16557;

            // Only SystemTimeWrite and TimezoneWrite are marked writable, so they are the only
            // channels WriteLocalData can receive.
            ModbusProfileChannel[] channels = 
            {
                //Zeiteinstellung Anfang
                new ModbusProfileChannel((ushort)WebBoxChannel.SystemTimeRead, "Systemtime", (ushort)ModbusProfileChannel.Format.DateTime, false),
                new ModbusProfileChannel((ushort)WebBoxChannel.TimezoneRead, "DtTm.TmZn", (ushort)ModbusProfileChannel.Format.TagID, false),
                new ModbusProfileChannel((ushort)WebBoxChannel.SystemTimeWrite, "DtTm.PlntTmSet", (ushort)ModbusProfileChannel.Format.DateTime, true),
                new ModbusProfileChannel((ushort)WebBoxChannel.TimezoneWrite, "DtTm.TmZn", (ushort)ModbusProfileChannel.Format.TagID, true),
                //Zeiteinstellung Ende
                new ModbusProfileChannel((ushort)WebBoxChannel.PlantPower, "PlantPower", (ushort)ModbusProfileChannel.Format.U32, false),
                new ModbusProfileChannel((ushort)WebBoxChannel.PlantEnergyToday, "PlantEnergyToday", (ushort)ModbusProfileChannel.Format.U64, false),
                new ModbusProfileChannel((ushort)WebBoxChannel.PlantEnergyTotal, "PlantEnergyTotal", (ushort)ModbusProfileChannel.Format.U64, false),
            };
            // Init builds the register tables from this channel list.
            Profile.channels = channels;

            // Initialize the Modbus
            Init(Profile);
            // Create TimeZone
            InitTimeZone();
        }

        /// <summary>
        /// Register reading
        /// </summary>
        public override ReadHoldingInputRegistersResponse ReadRegisters(ReadHoldingInputRegistersRequest request)
        {
            ushort start = request.StartAddress;
            ushort len = request.NumberOfPoints;
            ushort[] data = CreateResponseData(request.StartAddress, request.NumberOfPoints);

            // Same walk as the gateway's own-unit read: each channel's size moves the index past
            // its registers, and unmapped addresses keep their initial value.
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
                    // Static entries take precedence over the profile channels at the same
                    // address.
                    ReadLocalData(RegisterData_[CurrentAddress], data, i);
                    i += RegisterData_[CurrentAddress].size;
                    continue;
                }
                i++;
            }

            // The reply always carries this store's UnitID, not the request's slave address.
            return new ReadHoldingInputRegistersResponse(request.FunctionCode, UnitID, new RegisterCollection(data));
        }

        /// <summary>
        /// Register writing
        /// </summary>
        public override WriteSingleRegisterRequestResponse WriteSingleRegister(WriteSingleRegisterRequestResponse request)
        {
            WriteSingleRegisterRequestResponse response = null;

            // Location
            ushort Address = request.StartAddress;

            // Local variable
            if (RegisterData_.ContainsKey(Address) && RegisterData_[Address].write && RegisterData_[Address].size == 1)
            {
                // Write data
                ushort[] data = new ushort[request.Data.Count];
                // WriteLocalData needs a plain array, so the request registers are copied into
                // one.
                request.Data.CopyTo(data, 0); // create copy

                // The size check means a single-register write reaches only one-register channels.
                WriteLocalData(RegisterData_[Address], data, 0);
            }
            // The echo is sent whether or not a channel accepted the value.
            response = new WriteSingleRegisterRequestResponse(request.SlaveAddress, request.StartAddress, request.Data[0]);

            return response;
        }

        /// <summary>
        /// Register writing
        /// </summary>
        public override WriteMultipleRegistersResponse WriteMultipleRegisters(WriteMultipleRegistersRequest request)
        {
            int count = request.Data.Count;
            WriteMultipleRegistersResponse response = null;

            // Each address is tested separately, and a writable channel found at offset i reads
            // its value from offset i of the copied data.
            for (ushort i = 0; i < count; i ++)
            {
                // Location
                ushort Address = (ushort)(request.StartAddress + i);

                // Local variable
                if (RegisterData_.ContainsKey(Address) && RegisterData_[Address].write)
                {
                    // Write data
                    ushort[] data = new ushort[request.Data.Count];
                    // The whole request is copied again for each writable channel hit.
                    request.Data.CopyTo(data, 0); // create copy

                    WriteLocalData(RegisterData_[Address], data, i);
                }
            }
            response = new WriteMultipleRegistersResponse(request.SlaveAddress, request.StartAddress, request.NumberOfPoints);

            return response;
        }

        /// <summary>
        /// Create static list of all TimeZones
        /// </summary>
        private static void InitTimeZone()
        {
            // The table is built only on the first construction; later instances reuse it.
            if (TimeZone_ == null)
            {
                TimeZone_ = new Dictionary<ushort, long>();
                // Some register values share a key, for example 9585 and 9536. A reverse lookup by
                // key returns whichever matching entry the enumeration reaches first.
                TimeZone_[9585] = -1074990902;
                TimeZone_[9534] = 166480537;
                TimeZone_[9536] = -1074990902;
                TimeZone_[9578] = 1079622975;
                TimeZone_[9517] = 1191711164;
                TimeZone_[9560] = -607906011;
                TimeZone_[9518] = 972642577;
                TimeZone_[9577] = 1259084066;
                TimeZone_[9542] = -1824472662;
                TimeZone_[9537] = -1389486876;
                TimeZone_[9546] = 177837212;
                TimeZone_[9567] = 1041596014;
                TimeZone_[9532] = -799580738;
                TimeZone_[9541] = 1073234935;
                TimeZone_[9529] = 1135571103;
                TimeZone_[9526] = 1368870494;
                TimeZone_[9551] = 390103007;
                TimeZone_[9504] = 1913425957;
                TimeZone_[9502] = -862999426;
                TimeZone_[9561] = -628308927;
                TimeZone_[9524] = 1054880472;
                TimeZone_[9533] = -1380064797;
                TimeZone_[9540] = -1098566385;
                TimeZone_[9503] = 58498574;
                TimeZone_[9508] = -1721724216;
                TimeZone_[9512] = -1790620644;
                TimeZone_[9582] = -1790620644;
                TimeZone_[9586] = 58498574;
                TimeZone_[9500] = -731619587;
                TimeZone_[9579] = 1465481491;
                TimeZone_[9530] = 282367495;
                TimeZone_[9589] = 1465481491;
                TimeZone_[9539] = -787663553;
                TimeZone_[9568] = -15622226;
                TimeZone_[9552] = 1217161354;
                TimeZone_[9550] = 733075182;
                TimeZone_[9515] = 111984846;
                TimeZone_[9549] = -1650600678;
                TimeZone_[9566] = -1458511314;
                TimeZone_[9556] = 1010542708;
                TimeZone_[9555] = -1264496620;
                TimeZone_[9544] = -181325788;
                TimeZone_[9522] = 1690275507;
                TimeZone_[9576] = -1876226152;
                TimeZone_[9569] = -1633392733;
                TimeZone_[9581] = 712493000;
                TimeZone_[9571] = -1604106477;
                TimeZone_[9543] = -34055774;
                TimeZone_[9513] = 1053176836;
                TimeZone_[9506] = 1342860358;
                TimeZone_[9525] = 2083475912;
                TimeZone_[9507] = -692121767;
                TimeZone_[9580] = 1835252028;
                TimeZone_[9570] = -260788696;
                TimeZone_[9575] = 1574955206;
                TimeZone_[9519] = -1141603721;
                TimeZone_[9553] = 134372824;
                TimeZone_[9531] = -1197915801;
                TimeZone_[9572] = -1434114994;
                TimeZone_[9509] = -520657092;
                TimeZone_[9511] = 1685921007;
                TimeZone_[9545] = 1583522986;
                TimeZone_[9527] = -1366993695;
                TimeZone_[9562] = 391550161;
                TimeZone_[9590] = 391550161;
                TimeZone_[9535] = 1385499602;
                TimeZone_[9588] = 391550161;
                TimeZone_[9554] = 1875033888;
                TimeZone_[9505] = -420973091;
                TimeZone_[9564] = 1201938531;
                TimeZone_[9591] = 1201938531;
                TimeZone_[9516] = -1478572428;
                TimeZone_[9557] = 942839169;
                TimeZone_[9563] = 1930441575;
                TimeZone_[9573] = -424736210;
                TimeZone_[9528] = -2055903922;
                TimeZone_[9583] = 152746868;
                TimeZone_[9521] = 1393504443;
                TimeZone_[9584] = 1393504443;
                TimeZone_[9514] = 968467736;
                TimeZone_[9510] = 477973986;
                TimeZone_[9520] = 152746868;
                TimeZone_[9574] = -980996054;
                TimeZone_[9548] = 461281966;
                TimeZone_[9587] = 461281966;
                TimeZone_[9547] = 1782066461;
                TimeZone_[9558] = -1132846375;
                TimeZone_[9559] = -1052414965;
                TimeZone_[9501] = -354330511;
                TimeZone_[9538] = 1193651955;
                TimeZone_[9565] = -2033174590;
                TimeZone_[9523] = 290396347;
            }
        }

        /// <summary>
        /// Read local data
        /// </summary>
        private void ReadLocalData(ModbusProfileChannel Channel, ushort[] Data, ushort Position)
        {
            // Skips the channel when its registers would not fit into Data from Position onward,
            // leaving those registers untouched.
            if (Channel != null && Data != null && Data.Length >= Position + Channel.size)
            {
                try
                {
                    // The channel address is cast to the enum. Addresses without a case below
                    // write nothing.
                    WebBoxChannel key = (WebBoxChannel)Channel.address;

                    switch (key)
                    {
                        #region Zeiteinstellung

                        case WebBoxChannel.SystemTimeRead:
                        case WebBoxChannel.SystemTimeWrite:
                            {
                                // Local time is converted to UTC and then to Unix seconds,
                                // truncated to int.
                                int PlantTimeRead = (int)UnixTime.UnixTimeFromDateTime(cTime.GetUTCFromLocalTime(DateTime.Now));
                                // Position is passed by ref so WriteRegisters can advance it
                                // across the channel's registers. It is a local copy, so the
                                // caller's index is unaffected.
                                RENMENOModbusDataStoreBase.WriteRegisters(PlantTimeRead, Channel.size, Data, ref Position);
                                break;
                            }
                        case WebBoxChannel.TimezoneRead:
                        case WebBoxChannel.TimezoneWrite:
                            {
                                try
                                {
                                    // The web exchange time zone is parsed as a long key. A parse
                                    // failure is caught here, and the registers stay unwritten.
                                    long LocalTimeZone = long.Parse(nWebExchange.cWebExchange.GetTimezone());
                                    // If no table entry has this key, int.MaxValue is written.
                                    int TimeOffset = int.MaxValue;
                                    foreach (ushort Offset in TimeZone_.Keys)
                                    {
                                        if (TimeZone_[Offset] == LocalTimeZone)
                                        {
                                            TimeOffset = (int)Offset;
                                            break;
                                        }
                                    }
                                    // Five found values are replaced before writing, for example
                                    // 9514 is reported as 9584. For 9586, 9590 and 9564, which
                                    // share their key with 9503, 9562 and 9591, this makes the
                                    // reported value independent of enumeration order.
                                    switch (TimeOffset)
                                    {
                                        case 9514:
                                            TimeOffset = (int)9584;
                                            break;
                                        case 9533:
                                            TimeOffset = (int)9502;
                                            break;
                                        case 9564:
                                            TimeOffset = (int)9591;
                                            break;
                                        case 9586:
                                            TimeOffset = (int)9503;
                                            break;
                                        case 9590:
                                            TimeOffset = (int)9562;
                                            break;
                                    }
                                    RENMENOModbusDataStoreBase.WriteRegisters(TimeOffset, Channel.size, Data, ref Position);
                                }
                                catch (Exception ex)
                                {
                                    // Nothign
                                }

                                break;
                            }
                        #endregion
                        #region Normale Werte

                        case WebBoxChannel.PlantPower:
                            {
                                // Plant power is truncated to a whole number before it is written.
                                long PlantPower = (long)nDataBase.cDataBase.PlantPower;
                                RENMENOModbusDataStoreBase.WriteRegisters(PlantPower, Channel.size, Data, ref Position);
                                break;
                            }
                        case WebBoxChannel.PlantEnergyToday:
                            {
                                // Scaled by 1000 and truncated, so 12.3456 becomes 12345.
                                ulong PlantEnergyToday = (ulong)(cDataBase.PlantEnergyToday * 1000);//Wh
                                RENMENOModbusDataStoreBase.WriteRegisters(PlantEnergyToday, Channel.size, Data, ref Position);//ReadSPotPlantEnergyToday: Energie Heute 
                                break;
                            }
                        case WebBoxChannel.PlantEnergyTotal:
                            {
                                ulong PlantEnergyTotal = (ulong)(cDataBase.PlantEnergyTotal * 1000);//Wh
                                RENMENOModbusDataStoreBase.WriteRegisters(PlantEnergyTotal, Channel.size, Data, ref Position);//ReadSPotPlantEnergyTotal
                                break;
                            }

                        #endregion
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Schreibt die Daten
        /// </summary>
        /// <param name="Channel">Channel</param>
        /// <param name="Data">Data</param>
        /// <param name="Position">Position</param>
        private void WriteLocalData(ModbusProfileChannel Channel, ushort[] Data, ushort Position)
        {
            // The same bounds check as reading; a request too short for the channel is ignored.
            if (Channel != null && Data != null && Data.Length >= Position + Channel.size)
            {
                WebBoxChannel key = (WebBoxChannel)Channel.address;
                switch (key) 
                {
                    #region Zeiteinstellung

                    case WebBoxChannel.SystemTimeWrite:
                        {
                            int PlantTimeSet = 0;
                            // Current time is taken the same way ReadLocalData computes it, so the
                            // two values are comparable.
                            int PlantTimeActual = (int)UnixTime.UnixTimeFromDateTime(cTime.GetUTCFromLocalTime(DateTime.Now));
                            // Reads the requested Unix time from Data at Position.
                            RENMENOModbusDataStoreBase.ReadRegisters(ref PlantTimeSet, Data, ref Position);
                            // The clock is set only when the difference exceeds 30 seconds. With
                            // actual 1000, a request of 1020 is ignored and 1040 is applied.
                            if (Math.Abs(PlantTimeActual - PlantTimeSet) > 30)
                            {
                                try
                                {
                                    // The value is cast to uint before conversion. A failure while
                                    // converting or setting the clock is swallowed.
                                    DateTime UTCTime = UnixTime.DateTimeFromUnixTime((uint)PlantTimeSet);//ReadSPotPlantTimeSet: Zeiteinstellung
                                    cTime.SetLocalTimeFromUTC(UTCTime);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            break;
                        }
                    case WebBoxChannel.TimezoneWrite:
                        {
                            int Tz = 0;
                            // Reads the requested register value for the time zone.
                            RENMENOModbusDataStoreBase.ReadRegisters(ref Tz, Data, ref Position);
                            try
                            {
                                // The value is truncated to ushort before the lookup, so 75036
                                // becomes 9500. A value missing from the table throws here and
                                // nothing changes.
                                string TimeZone = TimeZone_[(ushort)Tz].ToString();//ReadSPotPlantTimeTz: Zeitzonen ID
                                cTimeZones.SetLocalTimezone(TimeZone);
                                // The web exchange receives both the zone name found for the key
                                // and the key itself, so a later read can map it back.
                                cWebExchange.SetTimezone(cTimeZones.GetNameFromKey(TimeZone), TimeZone);
                            }
                            catch (Exception ex)
                            {
                            }

                            break;
                        }
                    
                    #endregion
                }
            }
        }

    }
}
