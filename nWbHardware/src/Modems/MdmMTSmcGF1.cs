/*
 * Drives a GSM/GPRS modem through a ModemComm command port with AT commands: it brings the modem
 * up, checks the SIM and network registration, sets up GPRS, and reports signal strength, APN and
 * operator name. Each public member checks the inherited State, locks the instance, opens the port
 * at 115200, runs private helpers that expect the port to be open, and closes the port in a
 * finally block. Init runs a fixed sequence: reset, init string, band selection, PIN check,
 * MCC/MNC read from the SIM, automatic operator selection, up to three registration checks and,
 * when an APN is set, GPRS setup. Signal strength is read from cell data matched against the SIM's
 * MCC and MNC, so it stays 0 until Init has read them. The measured strength and the operator name
 * are static and shared by every instance, and several helpers also overwrite the inherited
 * modemError field.
 */
using System;
using System.Net.Sockets;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Threading;

using System.Diagnostics;

namespace nWbHardware.Modems
{
    /// <summary>
    /// GSM/GPRS modem multi-band GSM/GPRS modem (Siemens MC 45).
    /// </summary>
    internal class MdmMTSmcGF1 : Modem
    {
        #region Constructor

        /// <summary>
        /// Clears the APN, so GPRS setup is skipped until Init reads one from its settings. Zeroes
        /// MCC and MNC, so GetSignalStrength returns 0 without querying until ReadMncMccFromSIM has
        /// filled them.
        /// </summary>
        public MdmMTSmcGF1() : base()
        {
            // Init sends this as one AT command line right after ATZ. AT&F restores factory
            // settings before E0 turns echo off, V1 selects text result codes, &C1 and &D2 set DCD
            // and DTR handling, and +IFC=2,2 selects hardware flow control in both directions.
            initString = "AT&FE0V1&C1&D2+IFC=2,2";
            apn = null;
            mcc = 0;
            mnc = 0;
        }
        #endregion // Constructor

        #region Properties

        public override string UserInfo { get { return "MultiTech GSM SMC-G"; } }
        /// <summary>
        /// Builds a new array on every get, so a caller that changes its copy does not change what
        /// later reads return.
        /// </summary>
        public override byte[] DevConfig
        {
            get { return new byte[] { 
                0x10, 0x00, 0x00, 0x00, 
                (byte)'x', 0x00, 0x00, 0x00, 
                0x10, 0x03, 0x00, 0x00,
                0x00, (byte)0xC2, 0x01, 0x00,
                0x00, 0x00, (byte)'\b', 0x00, 
                0x00, 0x00, 0x00, 0x00, 
                0x00                                    }; }
        }
        
        /// <summary>
        /// Runs the base reset first and then clears the static signal strength, which every
        /// instance shares.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            signalStrength = 0;
        }

        /// <summary>
        /// Reads an Access Point Name.
        /// </summary>
        /// <returns>APN</returns>
        public override string AccessPointName
        {
            // Queries the modem only in Idle or SignalTest; in any other state it returns an empty
            // string without touching the port. While the port is open it also refreshes the
            // shared signal strength.
            get
            {
                string apn = string.Empty;
                if (State == nHardware.ModemState.Idle || State == nHardware.ModemState.SignalTest)
                {
                    lock (this)
                    {
                        // cloase modem comammand port in case thet it was opened
                        try
                        {
                            // Opening the port here and closing it in finally is needed because
                            // GetAPN and GetSignalStrength only send queries and expect an open
                            // port.
                            modemComm.PortInit(Comm.BaudRates.CBR_115200);
                            apn = GetAPN(modemComm);

                            signalStrength = GetSignalStrength(modemComm, mcc, mnc);
                        }                       
                        catch(Exception exception)
                        {
                            // Any failure resets the modem, which also zeroes the signal strength,
                            // and then passes the exception on; finally still closes the port.
                            Reset();
                            throw exception;
                        }
                        finally
                        {
                            modemComm.PortClose();
                        }
                    }
                }
                return apn;
            }
        }

        /// <summary>
        /// Reads a Network Operator Name
        /// </summary>
        /// <returns>Network Operator</returns>
        
        public override string OperatorName { get { return opn; } }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Initializes GSM modem.
        /// </summary>
        /// <returns>Initialized GSM modem.</returns>
        public override nHardware.ModemError Init(ListDictionary modemSettings)
        {
            // TwoClient communication opration should disable modem communication.
            if (State == nHardware.ModemState.Idle || State == nHardware.ModemState.Undefined)
            {
                lock (this)
                {
                    // The base initialisation must succeed first. If it fails, its error is
                    // returned unchanged and State is left as it was.
                    modemError = base.Init(modemSettings);
                    if (modemError != nHardware.ModemError.NO_ERROR)
                        return modemError;

                    // State stays Undefined for the whole sequence and becomes Idle only after
                    // registration succeeds below, so any early return leaves it Undefined. With
                    // null settings nothing is sent to the modem, and Init returns the base result
                    // with State still Undefined.
                    State = nHardware.ModemState.Undefined;

                    if (modemSettings != null)
                    {
                        
                        #region Read and set modem settings
                        // A missing key keeps the PIN from an earlier Init. A value that is not a
                        // string becomes null through "as", which SetPin then treats as no PIN.
                        if (modemSettings.Contains("pin"))
                            pin = modemSettings["pin"] as string;

                        // A missing, null or empty APN becomes null, and a null APN makes InitGPRS
                        // and AttachGPRS skip all GPRS commands.
                        if (modemSettings.Contains("apn") && modemSettings["apn"] != null && String.Empty != (string)modemSettings["apn"])
                            apn = modemSettings["apn"] as string;
                        else
                            apn = null;

                        #endregion // Read and set modem settings

                        try
                        {
                            modemComm.PortInit(Comm.BaudRates.CBR_115200);

                            #region Reset modem
                            string response;
                            // Only a failed ATZ triggers Reset. A failed init string below returns
                            // ERROR_INIT without resetting.
                            if (modemComm.Query("ATZ", out response) != (int)nHardware.ModemError.NO_ERROR)
                            {
                                Reset();
                                modemError = nHardware.ModemError.ERROR_INIT;
                                return modemError;
                            }
                            #endregion // Reset modem

                            #region Init Modem
                            // The reply text is not examined; only Query's return code decides
                            // whether Init goes on.
                            if (modemComm.Query(initString, out response) != (int)nHardware.ModemError.NO_ERROR)
                            {
                                modemError = nHardware.ModemError.ERROR_INIT;
                                return modemError;
                            }
                            #endregion // Init Modem

                            #region Set verbose error
                            // The result is ignored, so Init goes on even if the modem rejects
                            // extended error reporting.
                            modemComm.Query("AT+CMEE=1", out response);
                            #endregion // Set verbose error

                            #region Select frequency band
                            // SelectFreqBand returns NO_ERROR as soon as AT+CSQ reports a level
                            // other than 99, so a normal start sends no band commands.
                            modemError = SelectFreqBand(modemComm);
                            if (modemError != nHardware.ModemError.NO_ERROR)
                                return modemError;
                            #endregion // Select frequency band

                            #region Check PIN number
                            // SetPin reports a ready SIM as SIMCARD, so SIMCARD is the success
                            // value here. Every other result, such as an invalid PIN, a required
                            // PUK or a card error, ends Init with that code.
                            modemError = SetPin(modemComm);
                            if (modemError != nHardware.ModemError.SIMCARD)
                                return modemError;
                            #endregion // Check PIN number

                            #region Read MCC and MNC
                            // This must run before the signal measurement below, because
                            // GetSignalStrength returns 0 while MCC or MNC is 0.
                            ReadMncMccFromSIM(modemComm);
                            #endregion // Read MCC and MNC

                            // AT+COPS=0 asks for automatic operator selection; its result is not
                            // checked.
                            modemComm.Query("AT+COPS=0", out response);

                            SetNumberOfRings(modemComm);

                            signalStrength = GetSignalStrength(modemComm, mcc, mnc);

                            #region Check Registration
                            // Up to three AT+CREG? checks, with a 10 s wait after each failure,
                            // the third included. A modem that never registers costs about 30 s
                            // here, and modemError keeps the last registration status instead of
                            // NO_ERROR.
                            for (int i = 0; i < 3; i++)
                            {
                                modemError = RegisterStateCSD(modemComm);
                                if (modemError == nHardware.ModemError.REGISTRED_HOME || modemError == nHardware.ModemError.REGISTRED_ROAMING)
                                {
                                    // GetOperatorName and GetSignalStrength both run
                                    // RegisterStateCSD, which overwrites the modemError field.
                                    // That is why NO_ERROR is assigned only after both calls.
                                    opn = GetOperatorName(modemComm);
                                    State = nHardware.ModemState.Idle;
                                    signalStrength = GetSignalStrength(modemComm, mcc, mnc);
                                    modemError = nHardware.ModemError.NO_ERROR;
                                    break;
                                }
                                Thread.Sleep(10000);
                            }
                            #endregion // Check Registration

                            #region Check APN
                            // GPRS setup runs only after a successful registration and only with a
                            // configured APN, and its result becomes Init's result.
                            if (modemError == nHardware.ModemError.NO_ERROR && apn != null)
                            {
                                modemError = InitGPRS(modemSettings, modemComm);
                            }
                            #endregion // Check APN
                        }
                        catch (Exception exception)
                        {
                            // Any exception resets the modem and is passed on; finally still
                            // closes the port.
                            Reset();
                            throw exception;
                        }
                        finally
                        {
                            modemComm.PortClose();
                        }
                    }
                }

            }
            // When the state is neither Idle nor Undefined, nothing is sent and the current
            // modemError field is returned, as the last operation left it.
            return modemError;
        }

        /// <summary>
        /// Gets SIM card PIN state.
        /// </summary>
        /// <returns>PIN state</returns>
        public override nHardware.ModemError PinState
        {
            get
            {
                // SIM_OTHER is the default and is returned when the reply contains none of the
                // strings checked below, a PUK request included.
                modemError = nHardware.ModemError.SIM_OTHER;
                lock (this)
                {
                    try
                    {
                        // Undefined and both connected states report a fixed value without opening
                        // the port or sending a command.
                        if (State == nHardware.ModemState.Undefined)
                        {
                            modemError = nHardware.ModemError.UNINITIALIZED;
                        }
                        else if (State == nHardware.ModemState.ServerConnected)
                        {
                            modemError = nHardware.ModemError.SIMCARD;
                        }
                        else if (State == nHardware.ModemState.ClientConnected)
                        {
                            modemError = nHardware.ModemError.SIMCARD;
                        }
                        else
                        {
                            modemComm.PortInit(Comm.BaudRates.CBR_115200);
                            string response;
                            modemComm.Query("AT+CPIN?", out response, 500, "PIN", "PUK", "OK", "ERROR");
                            // READY is tested before ERROR and SIM PIN, so a reply containing
                            // READY wins. Only the READY case refreshes the shared signal
                            // strength.
                            if (-1 != response.IndexOf("READY"))
                            {
                                signalStrength = GetSignalStrength(modemComm, mcc, mnc);

                                modemError = nHardware.ModemError.SIMCARD;
                            }
                            else if (-1 != response.IndexOf("ERROR"))
                            {
                                modemError = nHardware.ModemError.SIM_CARD_ERROR;
                            }
                            else if (-1 != response.IndexOf("SIM PIN"))
                            {
                                modemError = nHardware.ModemError.SIM_PIN_INVALID;
                            }
                        }
                    }
                    finally
                    {
                        // PortClose is called in every branch, including the ones where the port
                        // was never opened.
                        if (modemComm != null)
                            modemComm.PortClose();
                    }
                }
                return modemError;
            }
        }

        public override int SignalStrength
        {
            get
            {
                // Unlike AccessPointName, this also queries in Undefined. In any other state it
                // returns the stored static value without touching the modem.
                if (State == nHardware.ModemState.Idle || State == nHardware.ModemState.SignalTest || State == nHardware.ModemState.Undefined)
                {
                    lock (this)
                    {
                        try
                        {
                            modemComm.PortInit(Comm.BaudRates.CBR_115200);

                            // Any exception is swallowed below, so callers then get the previously
                            // stored value instead of an error.
                            signalStrength = GetSignalStrength(modemComm, mcc, mnc);
                        }
                        catch
                        {

                        }
                        finally
                        {
                            modemComm.PortClose();
                        }
                    }
                }
                return signalStrength;
            }
        }

        /// <summary>
        /// Prepares the modem for incoming communication.
        /// </summary>
        /// <returns></returns>
        public override nHardware.ModemError Prepare4DialIn()
        {
            nHardware.ModemError retVal = nHardware.ModemError.NO_ERROR;

            if (State == nHardware.ModemState.Idle)
            {
                lock (this)
                {
                    try
                    {
                        string response;

                        modemComm.PortInit(Comm.BaudRates.CBR_115200);
                        signalStrength = GetSignalStrength(modemComm, mcc, mnc);
                        // AT+IPR=0 selects automatic baud-rate detection. Its reply is not
                        // checked, and the method returns NO_ERROR on every path, including when
                        // State is not Idle and nothing is sent.
                        modemComm.Query("AT+IPR=0", out response);
                        
                    }
                    finally
                    {
                        modemComm.PortClose();
                    }

                }
            }

            return retVal;
        }

        /// <summary>
        /// Prepares the modem for out going communication.
        /// </summary>
        /// <returns></returns>
        public override nHardware.ModemError Prepare4DialUp()
        {
            nHardware.ModemError retVal = nHardware.ModemError.NO_ERROR;

            if (State == nHardware.ModemState.Idle)
            {
                lock (this)
                {
                    try
                    {
                        string response;

                        // Fixes the modem's serial rate at 115200 before the GPRS checks; the
                        // reply is not checked.
                        modemComm.PortInit(Comm.BaudRates.CBR_115200);
                        // enforce speed
                        modemComm.Query("AT+IPR=115200", out response);

                        // GPRS could be attached by isdn client
                        retVal = RegisterStateGPRS(modemComm);

                        // GPRS that is already registered counts as success. Otherwise AttachGPRS
                        // decides the result, and it returns APN_ERROR when no APN was configured.
                        switch (retVal)
                        {
                            case nHardware.ModemError.REGISTRED_HOME :
                            case nHardware.ModemError.REGISTRED_ROAMING:
                                retVal = nHardware.ModemError.NO_ERROR;
                            break;
                            default:
                                retVal = AttachGPRS(modemComm);
                            break;
                        }
                        
                         // The signal strength is refreshed on every path, whatever the switch
                         // produced.
                         signalStrength = GetSignalStrength(modemComm, mcc, mnc);
                    }
                    finally
                    {
                        modemComm.PortClose();
                    }

                }
            }

            // When State is not Idle, this returns NO_ERROR without sending anything.
            return retVal;
        }
        #endregion // Methods

        #region Private methods & properties

        /// <summary>
        /// Sets APN and initialize GPRS call.
        /// </summary>
        /// <param name="modemSettings">Modem settings</param>
        /// <returns>GPRS init result</returns>
        private nHardware.ModemError InitGPRS(ListDictionary modemSettings, ModemComm modemComm)
        {
            // This local modemError hides the inherited field, but SetAPN and RegisterStateGPRS
            // called below still write the field.
            nHardware.ModemError modemError = nHardware.ModemError.GPRS_ERROR;
            if (State == nHardware.ModemState.Idle || State == nHardware.ModemState.Undefined)
            {
                // Init calls this while it already holds the lock. Monitor locks are reentrant, so
                // the same thread does not block here.
                lock (this)
                {
                    try
                    {
                        if (apn != null)
                        {
                            modemError = SetAPN(modemComm);
                            // Stops at once if the APN could not be set. The returned code is
                            // APN_ERROR or the GPRS registration status SetAPN left behind.
                            if (modemError != nHardware.ModemError.APN_OK)
                                return modemError;

                            // Up to two attach attempts, with a 10 s wait after each failure. The
                            // attach result is not returned, because the registration loop below
                            // always overwrites modemError.
                            for (int i = 0; i < 2; i++)
                            {
                                modemError = AttachGPRS(modemComm);
                                if (modemError == nHardware.ModemError.NO_ERROR)
                                    break;
                                Thread.Sleep(10000);
                            }

                            // Up to three AT+CGREG? polls, 5 s apart. The result becomes NO_ERROR
                            // when registered home or roaming; otherwise it is the last
                            // registration status.
                            for (int i = 0; i < 3; i++)
                            {
                                modemError = RegisterStateGPRS(modemComm);
                                if (modemError == nHardware.ModemError.REGISTRED_HOME || modemError == nHardware.ModemError.REGISTRED_ROAMING)
                                {
                                    modemError = nHardware.ModemError.NO_ERROR;
                                    break;
                                }
                                Thread.Sleep(5000);
                            }
                        }
                        return modemError;
                    }
                    catch (Exception exception)
                    {
                        throw exception;
                    }
                    finally
                    {
                    }
                }
            }
            return modemError;
        }

        /// <summary>
        /// Sends PIN to SIM card.
        /// </summary>
        /// <param name="modemComm">Modem communication channel</param>
        private nHardware.ModemError SetPin(ModemComm modemComm)
        {
            // Writes the inherited modemError field and also returns it, so the field keeps the
            // PIN result after the call.
            modemError = nHardware.ModemError.SIM_OTHER;
            string response;

            modemComm.Query("AT+CPIN?", out response, 500, "PIN", "PUK", "OK", "ERROR");
            if (-1 != response.IndexOf("READY"))
            {
                modemError = nHardware.ModemError.SIMCARD;
            }
            else if (-1 != response.IndexOf("ERROR"))
            {
                modemError = nHardware.ModemError.SIM_CARD_ERROR;
            }
            else if (-1 != response.IndexOf("SIM PIN"))
            {
                // The PIN is sent only when one is set and it differs from InvalidPIN. Otherwise
                // SIM_PIN_INVALID is returned without sending anything to the SIM.
                if (pin != null && pin != InvalidPIN)
                {
                    modemComm.Query("AT+CPIN=" + pin, out response);
                    if (-1 != response.IndexOf("OK"))
                    {
                        modemError = nHardware.ModemError.SIMCARD;
                    }
                    else
                    {
                        if (-1 != response.IndexOf(':'))
                        {
                            // Keeps the text from the last colon on, colon included. For example,
                            // the reply "+CME ERROR: 16" logs ": 16".
                            string errorCode = response.Substring(response.LastIndexOf(':'));
                            Console.WriteLine("SetPin error code: " + errorCode);
                        }
                        modemError = nHardware.ModemError.SIM_PIN_INVALID;
                    }
                }
                else
                {
                    modemError = nHardware.ModemError.SIM_PIN_INVALID;
                }
            }
            else if (-1 != response.IndexOf("SIM PUK"))
            {
                // A PUK request is reported here. PinState has no such branch and reports the same
                // reply as SIM_OTHER.
                modemError = nHardware.ModemError.SIM_PUK_REQUIRED;
            }
            else
            {
                // Any reply that is not recognised is logged as it came and reported as SIM_OTHER.
                Console.WriteLine("SetPin response " + response);
                modemError = nHardware.ModemError.SIM_OTHER;
            }
            return modemError;
        }

        /// <summary>
        /// Reads the signal strength from the GSM modem.
        /// </summary>
        /// <param name="modemComm">Modem communication channel</param>
        /// <returns>Signal strength in procents</returns>
        private int GetSignalStrength(ModemComm modemComm,  ushort mcc, byte mnc)
        {
            string response;
            int strength = 0;

            // Both codes come from the SIM. If either is 0, because it has not been read yet or
            // could not be parsed, 0 is returned without querying.
            if (mnc != 0 && mcc != 0)
            {
                // The return value is discarded. The call still refreshes the shared operator name
                // and, through RegisterStateCSD, overwrites modemError.
                GetOperatorName(modemComm);
                // Cell Environment Description
                if (modemComm.Query("AT+CCED=0,3", out response) == (int)FlashIt.CommonError.NoError)
                {
                    ushort lMcc;
                    ushort lMnc;

                    string [] lines = modemComm.ParseResponse(response);

                    if (lines != null && lines.Length > 0)
                    {
                        // Fields are trimmed so that the numeric parses below don't see
                        // surrounding whitespace.
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (lines[i] != null)
                                lines[i] = lines[i].Trim();   
                        }

                        mainCED.Initialize();
                        // Copies up to 13 fields, one less than mainCED holds. A shorter reply
                        // leaves the remaining fields null.
                        Array.Clear(mainCED, 0, mainCED.Length);
                        Array.Copy(lines, 0, mainCED, 0, Math.Min(lines.Length, mainCED.Length - 1));

                        #region Check main cell
                        // Filter proper individual lines of response
                        try
                        {
                            // A missing or unparsable code becomes 0. It cannot match the nonzero
                            // SIM codes required on entry, so such a cell is treated as belonging
                            // to another network.
                            lMnc = Byte.Parse(mainCED[(int)CEDIdx.MNC]);
                        }
                        catch
                        {
                            lMnc = 0;
                        }
                        try
                        {
                            lMcc = UInt16.Parse(mainCED[(int) CEDIdx.MCC]);
                        }
                        catch
                        {
                            lMcc = 0;
                        }

                        // The serving cell counts only if it belongs to the SIM's own network;
                        // otherwise the neighbour groups are searched instead.
                        if (mcc == lMcc && mnc == lMnc)
                        {
                            if (!String.IsNullOrEmpty(mainCED[(int)CEDIdx.RxLev]))
                            {
                                // A level of 99 counts as no signal. Other levels are scaled from
                                // 0..63 to percent with integer division, so 31 gives 100*31/63 =
                                // 49 and 63 gives 100.
                                int x = int.Parse(mainCED[(int)CEDIdx.RxLev]);
                                if (x == 99)
                                    strength = 0;
                                else
                                {
                                    strength = 100 * x / 63;
                                }
                            }

                        }
                        #endregion // Check main cell

                        #region Check neighbour cells
                        else
                        {
                            // Neighbour groups start at field 13, right after the serving-cell
                            // fields, and are 7 fields each. The loop needs more than 7 fields
                            // from i: with 21 fields, the group at 13..19 is read, and the next
                            // start, 20, stops the loop because 27 is not below 21.
                            int i = mainCED.Length - 1;
                            int j = 0;
                            neighborCED.Initialize();
                            while (i + 7 < lines.Length)
                            {
                                // Each group gets 8 slots but only 7 fields are copied, so the
                                // last slot stays null. The MCC, MNC and RxLev positions (0, 1 and
                                // 6) all fall within the copied fields.
                                neighborCED[j] = new string[8];
                                Array.Copy(lines, i, neighborCED[j], 0, 7);
                                try
                                {
                                    lMnc = Byte.Parse(neighborCED[j][(int)CEDIdx.MNC]);
                                }
                                catch
                                {
                                    lMnc = 0;
                                }
                                try
                                {
                                    lMcc = UInt16.Parse(neighborCED[j][(int)CEDIdx.MCC]);
                                }
                                catch
                                {
                                    lMcc = 0;
                                }
                                if (mcc == lMcc && mnc == lMnc)
                                {
                                    if (!String.IsNullOrEmpty(neighborCED[j][(int)CEDIdx.RxLev]))
                                    {
                                        // The first matching neighbour with a level decides the
                                        // result. Its raw level is divided by 12 with integer
                                        // division, so 40 gives 3.
                                        if (strength == 0)
                                        {
                                            int x = int.Parse(neighborCED[j][(int)CEDIdx.RxLev]);
                                            strength = x / 12;
                                        }
                                        break;
                                    }
                                }
                                i += 7;
                                j++;
                            }
                        }
                        #endregion // Check neighbour cells
                    }
                }
            }
            return strength;
        }

        private string GetOperatorName(ModemComm modemComm)
        {
            try
            {
                string response;
                // AT+COPS=3,0 first sets the operator format that the following AT+COPS? uses. If
                // either query fails, opn is left unchanged.
                if ((modemComm.Query("AT+COPS=3,0", out response) == (int)FlashIt.CommonError.NoError) &&
                    (modemComm.Query("AT+COPS?", out response) == (int)FlashIt.CommonError.NoError))
                {
                    string[] lines = modemComm.ParseResponse(response);
                    if (lines != null && lines.Length > 2)
                    {
                        // The third parsed field holds the name; its quotes are trimmed, so "NET"
                        // in quotes becomes NET.
                        string s = lines[2];
                        opn = s.Trim('\"');
                        // Registration is queried again here, which overwrites modemError. Unless
                        // the modem is registered home or roaming, the name is wrapped as (NET);
                        // otherwise it stays as read.
                        nHardware.ModemError enm = RegisterStateCSD(modemComm);
                        if (nHardware.ModemError.REGISTRED_HOME == enm || nHardware.ModemError.REGISTRED_ROAMING == enm)
                        {
                            string.Format("{0}", opn);
                        }
                        else
                        {
                            opn = string.Format("({0})", opn);
                        }
                    }
                    else
                    {
                        // A reply with fewer than three fields clears the name.
                        opn = string.Empty;
                    }
                }
            }
            catch(Exception exception)
            {
                // Exceptions are only logged, and the previous name is returned.
                Console.WriteLine("Can not get network operator name! {0}", exception.Message);
            }
            return opn;

        }

        /// <summary>
        /// Reads GPRS network registration state.
        /// </summary>
        /// <returns>Registration status</returns>
        private nHardware.ModemError RegisterStateGPRS(ModemComm modemComm)
        {
            // REGISTRATION is returned when the query fails or the reply has fewer than two
            // fields.
            modemError = nHardware.ModemError.REGISTRATION;
            string response;

            if (modemComm.Query("AT+CGREG?", out response) == (int)FlashIt.CommonError.NoError)
            {
                string[] lines = modemComm.ParseResponse(response);
                if (lines != null && lines.Length > 1)
                {
                    // The second field is the status, and adding 300 maps it onto ModemError
                    // values. For example, status 1 gives 301, which is returned as that member if
                    // the enum defines it, else REGISTER_UNKOWN. A field that is not numeric makes
                    // int.Parse throw to the caller.
                    int val = int.Parse(lines[1]) + 300;
                    if (Enum.IsDefined(typeof(nHardware.ModemError), val))
                    {
                        modemError = (nHardware.ModemError)val;
                    }
                    else
                    {
                        modemError = nHardware.ModemError.REGISTER_UNKOWN;
                    }
                }
            }

            return modemError;
        }

        /// <summary>
        /// Reads GSM network registration state.
        /// </summary>
        /// <returns>Registration status</returns>
        private nHardware.ModemError RegisterStateCSD(ModemComm modemComm)
        {
            // Works like RegisterStateGPRS but reads circuit-switched registration with AT+CREG?.
            // Both write the modemError field, so after any helper that calls them the field holds
            // this status.
            modemError = nHardware.ModemError.REGISTRATION;
            string response;
            if (modemComm.Query("AT+CREG?", out response) == (int)FlashIt.CommonError.NoError)
            {
                string[] lines = modemComm.ParseResponse(response);
                if (lines != null && lines.Length > 1)
                {
                    int val = int.Parse(lines[1]) + 300;
                    if (Enum.IsDefined(typeof(nHardware.ModemError), val))
                    {
                        modemError = (nHardware.ModemError)val;
                    }
                    else
                    {
                        modemError = nHardware.ModemError.REGISTER_UNKOWN;
                    }
                }
            }
            return modemError;
        }

        /// <summary>
        /// Set the Access Point Name to GSM modem.
        /// </summary>
        /// <returns>Result of APN setting</returns>
        private nHardware.ModemError SetAPN(ModemComm modemComm)
        {
            modemError = nHardware.ModemError.APN_ERROR;
            string currentAPN = GetAPN(modemComm);

            // The APNs are compared ignoring case, and a match sends no command. GetAPN returns an
            // empty string outside Idle and SignalTest, so in those states the APN is always
            // written again.
            if ((currentAPN != null) &&  (string.Compare(apn, currentAPN, true) == 0))
            {
                modemError = nHardware.ModemError.APN_OK;
            }
            else
            {
                // ME extended GPRS error code
                modemError = RegisterStateGPRS(modemComm);

                string response;

                if (modemError == nHardware.ModemError.REGISTRED_HOME || modemError == nHardware.ModemError.REGISTRED_ROAMING)
                {
                    // Drop current PDP context to enable establish new PDP context with new QoS profile.
                    modemComm.Query("AT+CGACT=0", out response);
                }

                // Defines context 1 as IP with the configured APN; for example, APN internet gives
                // AT+CGDCONT=1,"IP", "internet".
                string strApn = string.Format("AT+CGDCONT=1,\"IP\", \"{0}\"", apn);
                // Only a successful Query gives APN_OK. On failure, modemError still holds the
                // GPRS registration status from above, and InitGPRS returns that status.
                if (modemComm.Query(strApn, out response) == (int)FlashIt.CommonError.NoError)
                {
                    modemError = nHardware.ModemError.APN_OK;
                }
            }
            return modemError;
        }

        /// <summary>
        /// Set QoS profiles to PDP (Packet data protocol) context.
        /// </summary>
        /// <returns>Ok if successful</returns>
        private nHardware.ModemError SetQosProfiles(ModemComm modemComm)
        {
            // From QoS Negotiation™ Services, Packet Domain Overview, Issue: 1.0 Doc ID: GPRS_SW_UG_16_001
            // QoS Precedence Class            = Service Precedence
            // QoS Delay Class                 = Transmission Delay          
            // QoS Reliability Class           = Reliability Class
            // QoS Peak Throughput Class       = Peak Throughput (octet/sec)
            // QoS Mean Throughput Class       = Mean Throughput (octet/sec)

            QosProfile qosReq; // Requested QoS profile
            qosReq.delay = 0x04;
            qosReq.precedence = 0x00;
            qosReq.reliability = 0x03;
            qosReq.peak = 0x00;
            qosReq.mean = 0x1f;

            string cgeqReq = "AT+CGQREQ=1,{0},{1},{2},{3},{4}";
            // Fills the values in the order precedence, delay, reliability, peak, mean, which
            // gives "AT+CGQREQ=1,0,4,3,0,31" for context 1.
            string strCgeqReq = string.Format(cgeqReq, qosReq.precedence, qosReq.delay, qosReq.reliability, qosReq.peak, qosReq.mean);

            QosProfile qosMin; // Minimum acceptable QoS profile
            qosMin.delay = 0x00;
            qosMin.precedence = 0x00;
            qosMin.reliability = 0x00;
            qosMin.peak = 0x00;
            qosMin.mean = 0x00;

            string cgeqMin = "AT+CGQMIN=1,{0},{1},{2},{3},{4}";
            string.Format(cgeqMin, qosMin.precedence, qosMin.delay, qosMin.reliability, qosMin.peak, qosMin.mean);

            string response;
            // Returns QOS_REQ_ERROR when the requested profile is rejected and QOS_OK otherwise.
            if ((modemComm.Query(strCgeqReq, out response) != (int)FlashIt.CommonError.NoError))
                return nHardware.ModemError.QOS_REQ_ERROR;

            return nHardware.ModemError.QOS_OK;
        }

        /// <summary>
        /// Attach GPRS
        /// </summary>
        /// <param name="modemComm">Command port</param>
        /// <returns></returns>
        private nHardware.ModemError AttachGPRS(ModemComm modemComm)
        {
            // This local hides the inherited modemError field. Without an APN no command is sent
            // and APN_ERROR is returned.
            nHardware.ModemError modemError = nHardware.ModemError.APN_ERROR;
            if (apn != null)
            {
                // Only the AT+CGACT=1,1 result decides the outcome; the reply to the attach
                // command before it is ignored.
                string response;
                /* 
                 * GPRS ATTACH: Network requested GPRS detach - reattach required (20)
                 */
                // GPRS attach - required by the network
                modemComm.Query("AT+CGATT=1", out response);

                // Activate MT PDP context.
                // One PDP context will be activated (state 1) with first response. Second command will do nothing.
                if (modemComm.Query("AT+CGACT=1,1", out response) != (int)FlashIt.CommonError.NoError)
                {
                    modemError = nHardware.ModemError.GPRS_ERROR;
                }
                else
                {
                    modemError = nHardware.ModemError.NO_ERROR;
                }
            }
            return modemError;
        }

        /// <summary>
        /// Reads MNC and MCC from SIM.
        /// </summary>
        /// <param name="modemComm"></param>
        private void ReadMncMccFromSIM(ModemComm modemComm)
        {
            string response;
            // If the query fails, the previous MCC and MNC stay. On success both are zeroed first,
            // so a reply shorter than 15 characters leaves them 0 and turns signal measurement
            // off.
            if (modemComm.Query("AT+CIMI", out response) == (int)FlashIt.CommonError.NoError)
            {
                mcc = 0;
                mnc = 0;
                // Parsing starts after the first newline, or at index 0 when there is none,
                // because IndexOf gives -1. The next three digits are the MCC and the two after
                // them the MNC, so a line starting 12345 gives 123 and 45. Each code that fails to
                // parse becomes 0 on its own.
                if (response != null && 15 <= response.Length)
                {
                    // ERROR message can be included in MCC and MNC number => 16 
                    int startIndex = response.IndexOf('\n') + 1;
                    try
                    {
                        mcc = UInt16.Parse(response.Substring(startIndex, 3));
                    }
                    catch
                    {
                        mcc = 0;
                    }
                    try
                    {
                        mnc = Byte.Parse(response.Substring(startIndex + 3, 2));
                    }
                    catch
                    {
                        mnc = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Access Point Name from the GSM modem.
        /// </summary>
        /// <param name="modemComm"></param>
        /// <returns>APN</returns>
        string GetAPN(ModemComm modemComm)
        {
            // Returns an empty string unless State is Idle or SignalTest, so callers cannot tell
            // an unset APN from a query that was not sent.
            string apn = string.Empty;
            if (State == nHardware.ModemState.Idle || State == nHardware.ModemState.SignalTest)
            {
                string response;
                modemComm.Query("AT+CGDCONT?", out response);

                string[] lines = modemComm.ParseResponse(response);
                if (lines.Length > 2)
                {
                    // The APN is the third parsed field, with its quotes trimmed.
                    string s = lines[2];
                    apn = s.Trim('\"');
                }
            }
            return apn;
        }

        /// <summary>
        /// Choose a frequency band for GSM.
        /// </summary>
        /// <param name="modemComm"></param>
        private nHardware.ModemError SelectFreqBand(ModemComm modemComm)
        {
            string response;
            // Outside Idle, SignalTest and Undefined, this returns INVALID_FREQUECY at once. The
            // regex below matches a parenthesised list of single digits such as (2,6); a range
            // such as (1-11) does not match.
            if (State == nHardware.ModemState.Idle || State == nHardware.ModemState.SignalTest || State == nHardware.ModemState.Undefined)
            {
                //Find a regular expression.
                Regex regex = new Regex(@"\((\d,)*\d\)", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
                // The outer loop runs 11 passes, with the count going from 0 to 10. Each pass
                // starts with AT+CSQ, and any first field other than 99 returns NO_ERROR at once.
                int signalDroppingsCount = 0;
                do
                {
                    //Check if we are not at bad spot (signal level >20 dBm)
                    if (modemComm.Query("AT+CSQ", out response) == (int)FlashIt.CommonError.NoError)
                    {
                        string[] signalLevel = modemComm.ParseResponse(response);
                        if (signalLevel.Length >= 2 && (signalLevel[0] != null) &&
                            ("99" != signalLevel[0].Trim()))
                        {
                            return nHardware.ModemError.NO_ERROR;
                        }
                    }

                    // Up to three band attempts per outer pass. A failed AT+WMBS? waits 1 s, while
                    // a failed AT+WMBS=? or a reply with no match retries at once.
                    for (int i = 0; i < 3; i++)
                    {
                        // Read modem frequency band
                        if (modemComm.Query("AT+WMBS?", out response) != (int)FlashIt.CommonError.NoError)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }

                        string[] array = null;
                        string[] currentBandsSupported = modemComm.ParseResponse(response);

                        // List of supported frequency bands (MC45 supports quad band)
                        // Response for multiband MC45
                        // +WMBS: (1-11) = (GSM 900),
                        //						(2,6)  = (GSM 900/8000),
                        //						(3,7)  = (GSM 900/DCS 1800),
                        //						(4,8)  = (GSM 900/PCS 1900), 
                        //						(5,9)  = (GSM 900/8000/DCS 1800),
                        //						(10,11)= (GSM 900/DCS 1800/PCS 1900)
                        // Response for multiband MC35i
                        //+WMBS: (1-7) = (GSM 900),
                        //						(2,6)= (GSM 900/8000),
                        //						(3,7)= (GSM 900/DCS 1800),
                        //						(4,8)= (GSM 900/PCS 1900), 
                        //                    (5,9)= (GSM 900/8000/DCS 1800),
                        // Get surpported GSM frequency bands
                        if (modemComm.Query("AT+WMBS=?", out response) != (int)FlashIt.CommonError.NoError)
                            continue;

                        MatchCollection mc = regex.Matches(response);
                        if (mc.Count == 0)
                            continue;

                        // Only the first matched list is used. For example, (4,8) splits into "(4"
                        // and "8)", which trim to 4 and 8.
                        string match = mc[0].Value;
                        array = match.Split(new char[] { ',' });
                        foreach (string s in array)
                        {
                            int band = int.Parse(s.Trim(new char[] { '(', ')' }));
                            // The first field of the current-band reply is the band now in use,
                            // and a listed band equal to it is skipped.
                            int wmbsValue = int.Parse(currentBandsSupported[0]);
                            if (wmbsValue == band) continue;

                            /*
                             * From Multitech - support:
                             * Trying to register to GPRS:
                             * To achive RANGE 0-20, from the manual actual GSM 900 value is 5_Best interfere off
                             * You can try to set WMBS mode to 3 from current mode 5 and try to register to GPRS.
                             * Same error results if you switch to mode 3. Bands 900/1800 work great as well.
                             */
                            // Switching to any dual band results in synchronisation problems
                            // which leads to communication problems.
                            // Mode 5 - dual band GSM 900/PCS1800
                            if (band == 4 || band == 5) // GSM 900/PCS 1900 
                            {
                                // Only bands 4 and 5 are ever selected, and each is followed by
                                // AT+CFUN=1; neither reply is checked. When both bands are listed
                                // and neither is current, both are set in list order and the later
                                // one stays.
                                string strAT = string.Format("AT+WMBS={0}", band);
                                modemComm.Query(strAT, out response);
                                // restart needs to be done!
                                // needed for freq. changes
                                modemComm.Query("AT+CFUN=1", out response);
                            }
                        }
                    }
                }
                while (++signalDroppingsCount <= 10);
            }
            // Reached when all 11 passes end without a usable signal, or when State does not allow
            // band selection.
            return nHardware.ModemError.INVALID_FREQUECY;
        }

        /// <summary>
        /// Log the available networks on GSM.
        /// </summary>
        /// <param name="modemComm"></param>
        [Conditional("DEBUG_MODEM")]
        private void AvailableNetworks(ModemComm modemComm)
        {
            string response;
            // Calls to this method are compiled only where DEBUG_MODEM is defined. The text before
            // the first '(' is dropped, and each later piece is written on its own line.
            if (modemComm.Query("AT+COPS=?", out response) == (int)FlashIt.CommonError.NoError)
            {
                string[] items = response.Split(new char[] { '(' });
                // The file is overwritten on each call, not appended to.
                System.IO.StreamWriter defLog = new System.IO.StreamWriter(nHardware.cHardware.RootPath + "/temp/gsm_avail_nets.txt", false);
                try
                {
                    for (int i = 1; i < items.Length; i++)
                        defLog.WriteLine(items[i]);
                    if (modemComm.Query("AT+CSQ", out response) == (int)FlashIt.CommonError.NoError)
                        defLog.WriteLine("AT+CSQ: {0}", response);
                }
                catch
                {
                }
                // Write errors are swallowed above, so the writer is still closed here.
                defLog.Close();
            }
        }

        /// <summary>
        /// Log data of current cell and all neighbour cells.
        /// </summary>
        [Conditional("DEBUG_MODEM")]
        private void LogCellInformation()
        {
            try
            {
                // Overwrites the file with the cell data left by the last GetSignalStrength. The
                // serving cell is written only when its MCC and MNC are present, empty neighbour
                // slots are skipped, and any exception is swallowed.
                System.IO.StreamWriter defLog = new System.IO.StreamWriter(nHardware.cHardware.RootPath + "/temp/gsm_cells.txt", false);
                defLog.WriteLine("     Cell {0} {1} {2}", "MCC", "MNC", "RxLev");
                if (mainCED[(int)CEDIdx.MCC ] != null && mainCED[(int)CEDIdx.MNC ] != null)
                    defLog.WriteLine("Main Cell {0}  {1} {2}", mainCED[(int)CEDIdx.MCC], mainCED[(int)CEDIdx.MNC], mainCED[(int)CEDIdx.RxLev]);

                foreach (string[] items in neighborCED)
                {
                    if (items != null && items[(int)CEDIdx.MCC ] != null && items[(int)CEDIdx.MNC ] != null)
                        defLog.WriteLine("Neig Cell {0} {1} {2}", items[(int)CEDIdx.MCC ], items[(int)CEDIdx.MNC ], items[(int)CEDIdx.RxLev ]);
                }
                defLog.Close();
            }
            catch
            {
            }
        }
        #endregion // Private methods & properties

        #region Fields

        /// <summary>
        /// Holds the serving-cell fields from the last cell-environment reply. It is cleared and
        /// refilled with up to 13 fields on each measurement.
        /// </summary>
        private string[] mainCED = new string[14];

        /// <summary>
        /// Up to six neighbour groups of 8 slots each. A group from an earlier reply stays until a
        /// later reply writes the same slot, so LogCellInformation can still show it.
        /// </summary>
        private string[][] neighborCED = new string[6][];

        /// <summary>
        /// Current Mobile Country Code
        /// </summary>
        private ushort mcc;

        /// <summary>
        /// Current Mobile Network Code
        /// </summary>
        private byte mnc;

        /// <summary>
        /// Positions of fields within the serving-cell array and within each neighbour group.
        /// Neighbour groups only use positions 0 to 6.
        /// </summary>
        private enum CEDIdx
        {
            MCC = 0,
            MNC,
            LAC,
            CI,
            BSIC,
            BCCHFreq,
            RxLev,
            RxLevFull,
            RxLevSub,
            RxQual,
            RxQualFull,
            RxQualSub,
            IdleTS,
        };

        /// <summary>
        /// Each byte is formatted as a decimal number into the +CGQREQ and +CGQMIN commands, in
        /// field order precedence, delay, reliability, peak, mean.
        /// </summary>
        private struct QosProfile
        {
            public byte precedence;
            public byte delay;
            public byte reliability;
            public byte peak;
            public byte mean;
        };

        /// <summary>
        /// SIM card PIN.
        /// </summary>
        private string pin;

        /// <summary>
        /// GPRS Access Point Name.
        /// </summary>
        private string apn;

        /// <summary>
        /// Last measured signal level [%].
        /// </summary>
        static private int signalStrength;

        /// <summary>
        /// Current network operator name.
        /// </summary>
        static private string opn;

#endregion // Fields
    }
}
