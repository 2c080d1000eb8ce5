/*
 * Wraps a System.IO.Ports.SerialPort for byte-oriented serial links, with line settings taken from
 * a semicolon-separated string. The constructor and ChangeConfig parse that string into a
 * PortSettings object; Open uses it to create the port, and a port that already exists gets it at
 * once. Open wires DataReceived to Receive, which hands the waiting bytes to ReceiveDataEvent
 * subscribers, and ErrorReceived to OnError. OnError also collects the failures caught inside the
 * class, raises OnPortError and counts errors. The rx_stopped and tx_stopped flags gate receiving
 * and sending: Open clears them, and Close and Abort set them.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace nWbHardware.Comm
{
    public class PortSettings
    {
        /// <summary>
        /// These defaults apply until a configuration string is parsed: BaudRates.CBR_19200, 8 data
        /// bits and one stop bit. Parity and Handshake start at their zero values, Parity.None and
        /// Handshake.None.
        /// </summary>
        public BaudRates BaudRate = BaudRates.CBR_19200;
        public byte ByteSize = 8;
        public Parity Parity;
        public StopBits StopBits = StopBits.One;
        public Handshake Handshake;
    }
    /// <summary>
    /// Settings object with handshaking set explicitly to none; the other values keep the
    /// PortSettings defaults.
    /// </summary>
    public class HandshakeNone : PortSettings
    {
        public HandshakeNone()
        {
            this.Handshake = Handshake.None;
        }
    }
    public class RS232Port
    {
        public delegate void CommErrorEvent(string Description);
        public delegate void RecvDataHandlerFunc(byte[] data);

        private RecvDataHandlerFunc recvDataHandler;
        private CommErrorEvent commErrorHandler;
        private SerialPort port;

        /// <summary>
        /// Handshake applied by HlpSetHsMode. ConfigureByString resets it to None before each
        /// parse.
        /// </summary>
        private Handshake HandshakeMode;

        public virtual event RecvDataHandlerFunc ReceiveDataEvent
        {
            // Synchronized add and remove lock on the instance, the same monitor that lock(this)
            // takes in Open, Close and Receive, so subscribing waits while a receive is being
            // delivered.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.recvDataHandler = (RecvDataHandlerFunc)
                  Delegate.Combine(this.recvDataHandler, value);
            }


            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.recvDataHandler = (RecvDataHandlerFunc)
                  Delegate.Remove(this.recvDataHandler, value);
            }
        }
        public event CommErrorEvent OnPortError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.commErrorHandler = (CommErrorEvent)
                  Delegate.Combine(this.commErrorHandler, value);
            }


            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.commErrorHandler = (CommErrorEvent)
                  Delegate.Remove(this.commErrorHandler, value);
            }
        }

        public bool IsOpen()
        {
            // Stays true after Abort; IsActive also checks the stop flags.
            return port != null && port.IsOpen;
        }

        private string strName = string.Empty;
        protected int bytesSend;
        protected bool rx_stopped;
        protected bool tx_stopped;

        private PortSettings portSettings = new PortSettings();

        protected string usedConfig = string.Empty;

        private int _ErrorCnt;
        /// <summary>
        /// Environment.TickCount values in milliseconds. The counter wraps to negative after about
        /// 24.9 days, so elapsed times taken by subtraction stay correct across the wrap.
        /// </summary>
        private int _LastRxTime = Environment.TickCount;
        private int _LastTxTime = Environment.TickCount;
        private int _StartupTime = Environment.TickCount;

        public RS232Port(string strPort, string config)
        {
            // A name without the COM prefix leaves strName empty, and Open then returns false
            // without touching hardware.
            if (strPort.StartsWith("COM"))
                strName = strPort;
            else
                strName = string.Empty;

            // No error handler can be subscribed yet, so a parse error here shows only in
            // ErrorCnt. usedConfig is not set here, so a later ChangeConfig with the same string
            // still reparses it.
            this.ConfigureByString(config);
        }


        public bool IsActive
        {
            get
            {
                if (port == null || !port.IsOpen) return false;
                if (rx_stopped) return false;
                if (tx_stopped) return false;
                return true;
            }
        }
        public int StartupTime
        {
            get
            {
                return _StartupTime;
            }
        }
        public int LastRxTime
        {
            get
            {
                return _LastRxTime;
            }
        }
        public int LastTxTime
        {
            get
            {
                return _LastTxTime;
            }
        }
        public int ErrorCnt
        {
            get
            {
                return _ErrorCnt;
            }
        }

        public void ErrorReceived(
          object sender,
          SerialErrorReceivedEventArgs args)
        {
            // Passes the enum name of the serial error, such as Frame or RXOver, to OnError.
            OnError(((SerialError)
              args.EventType).ToString());
        }

        public void OnError(string evMessage)
        {
            // Subscribers run synchronously on the calling thread, which for line errors is the
            // SerialPort event thread.
            if (commErrorHandler != null)
            {
                commErrorHandler(evMessage);
            }
            // The count stops at Int32.MaxValue instead of wrapping to a negative number.
            if (_ErrorCnt < Int32.MaxValue)
                _ErrorCnt++;
        }


        public bool Open()
        {
            lock (this)
            {
                if (strName == string.Empty)
                    return false;
                // The startup time is reset on every attempt with a usable name, including one
                // that fails or finds a port object already present.
                _StartupTime = Environment.TickCount;
                // While a port object exists, Open returns false; only the call that creates and
                // opens the port returns true.
                if (port == null)
                {
                    try
                    {
                        port = new SerialPort(
                            strName,
                            (int)portSettings.BaudRate,
                            portSettings.Parity,
                            (int)portSettings.ByteSize,
                            portSettings.StopBits);
                        port.Handshake = portSettings.Handshake;
                        port.DataReceived +=
                            new SerialDataReceivedEventHandler(Receive);
                        port.ErrorReceived +=
                          new SerialErrorReceivedEventHandler(ErrorReceived);
                        // DTR and RTS are raised. A threshold of 1 raises DataReceived as soon as
                        // any byte is waiting.
                        port.DtrEnable = true;
                        port.RtsEnable = true;
                        port.ReceivedBytesThreshold = 1;
                        port.Open();
                        if (port.IsOpen)
                        {
                            rx_stopped = false;
                            tx_stopped = false;
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        // On failure the half-built port is disposed and dropped, so the next Open
                        // starts fresh.
                        if (port != null)
                            port.Dispose();
                        port = null;
                        OnError("Open:" + e.Message);
                        return false;
                    }
                }
                return false;
            }
        }



        public bool Close()
        {
            // The flags are set before taking the lock, so a Receive that gets the lock after this
            // finds rx_stopped and reads nothing.
            rx_stopped = true;
            tx_stopped = true;
            lock (this)
            {
                if (port != null)
                {
                    try
                    {
                        // ErrorReceived is detached before closing and DataReceived after. If the
                        // port still reports open, the object is kept and false is returned.
                        port.ErrorReceived -=
                            new SerialErrorReceivedEventHandler(ErrorReceived);
                        port.Close();
                        port.DataReceived -= new SerialDataReceivedEventHandler(Receive);
                        if (port.IsOpen)
                            return false;
                        port.Dispose();
                        port = null;
                    }
                    catch (Exception e)
                    {
                        OnError("Close" + e.Message);
                        return false;
                    }
                }
                // Also true when there was no port to close.
                return true;
            }
        }

        public void Abort()
        {
            // Stops traffic without closing: Receive ignores data events and Send returns -1 while
            // IsOpen stays true. Only Open clears the flags again.
            rx_stopped = true;
            tx_stopped = true;
        }


        public bool ChangePort(string port)
        {
            if (strName == port) return false;
            try
            {
                bool needConnect = false;
                if (this.IsOpen())
                {
                    needConnect = true;
                    this.Close();
                }
                // The new name is stored as given, without the constructor's COM check, and the
                // result of the reopening Open is not passed on.
                strName = port;
                if (needConnect)
                {
                    Open();
                }
            }
            catch (Exception e)
            {
                OnError("ChangePort:" + e.Message);
                return false;
            }
            return true;
        }

        public bool ChangeConfig(string newConfig)
        {
            // usedConfig is updated before parsing, so a string that fails is still taken as
            // current on the next call. Parse errors are reported inside ConfigureByString, so
            // this method returns true for them too.
            if (newConfig == usedConfig) return false;
            usedConfig = newConfig;
            try
            {
                ConfigureByString(newConfig);
            }
            catch (Exception e)
            {
                OnError("ChangeConfig:" + e.Message);
                return false;
            }
            return true;
        }


        public virtual void Receive(object sender,
          SerialDataReceivedEventArgs args)
        {
            lock (this)
            {
                if (!rx_stopped)
                {
                    // The receive time is updated even with no subscriber; in that case the bytes
                    // stay waiting for ReceiveData.
                    _LastRxTime = Environment.TickCount;
                    if (recvDataHandler != null)
                    {
                        // Reads only the bytes waiting at this moment, possibly none, and hands
                        // the new array to all subscribers while the lock is held.
                        int bytesToRead = port.BytesToRead;
                        byte[] localBuffer = new byte[bytesToRead];
                        port.Read(localBuffer, 0, bytesToRead);
                        recvDataHandler(localBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Polling alternative to the event. On any failure, including a missing port, it reports
        /// the error and returns an empty array.
        /// </summary>
        public byte[] ReceiveData()
        {
            try
            {
                int bytesToRead = port.BytesToRead;
                byte[] localBuffer = new byte[bytesToRead];
                port.Read(localBuffer, 0, bytesToRead);
                return localBuffer;
            }
            catch (Exception e)
            {
                OnError("ReceiveData:" + e.Message);
                return new byte[0];
            }
        }

        public int Send(byte[] buffer)
        {
            // The send time is stamped before the checks, so it moves even when nothing is
            // written.
            _LastTxTime = Environment.TickCount;
            // Returns the byte count written, or -1 when stopped, without a port, or when the
            // write throws. bytesSend grows only on successful writes.
            if (!tx_stopped && port != null)
            {
                try
                {
                    port.Write(buffer, 0, buffer.Length);
                    bytesSend += buffer.Length;
                    return buffer.Length;
                }
                catch (Exception e)
                {
                    OnError("SendData:" + e.Message);
                }
            }
            return -1;
        }
        private void HlpSetHsMode(BaudRates br, byte bs, Parity pa, StopBits sb)
        {
            // wird x-malig aufgerufen
            this.portSettings.BaudRate = br;
            this.portSettings.ByteSize = bs;
            this.portSettings.Parity = pa;
            this.portSettings.StopBits = sb;
            this.portSettings.Handshake = HandshakeMode;

            // With a port object present the values take effect on the live port at once;
            // otherwise Open uses them later.
            if (this.port != null)
            {
                this.port.BaudRate = (int)this.portSettings.BaudRate;
                this.port.DataBits = this.portSettings.ByteSize;
                this.port.Parity = this.portSettings.Parity;
                this.port.StopBits = this.portSettings.StopBits;
                this.port.Handshake = this.portSettings.Handshake;
            }
        }

        private void ConfigureByString(string config)
        {
            HandshakeMode = Handshake.None;
            try
            {
                string[] list = config.Split(';');

                // Expects baud;databits;parity;stopbits. For example, 9600;8;e;2 gives
                // (BaudRates)9600, 8 bits, Parity.Even and StopBits.Two. The baud integer is cast
                // without checking it against the BaudRates names.
                BaudRates baudRate = (BaudRates)Convert.ToInt32(list[0]);
                byte byteSize = Convert.ToByte(list[1]);

                Parity parity;
                // Parity letters are trimmed and matched without regard to case; an unknown letter
                // falls back to None.
                switch (list[2].Trim().ToUpper())
                {
                    case "N": parity = Parity.None; break;
                    case "O": parity = Parity.Odd; break;
                    case "E": parity = Parity.Even; break;
                    case "M": parity = Parity.Mark; break;
                    case "S": parity = Parity.Space; break;
                    default: parity = Parity.None; break;
                }


                StopBits stopBits;
                switch (list[3].Trim().ToUpper())
                {
                    case "1": stopBits = StopBits.One; break;
                    case "2": stopBits = StopBits.Two; break;
                    // Any stop field other than 1 or 2, such as 1.5, selects OnePointFive.
                    default: stopBits = StopBits.OnePointFive; break;
                }
                HlpSetHsMode(
                    baudRate,
                    byteSize,
                    parity,
                    stopBits);
            }
            catch (Exception e)
            {
                // Missing fields or bad numbers end up here, before HlpSetHsMode runs, so the
                // previous settings stay in force.
                OnError("ConfigureByString:" + e.Message);
            }
        }
    }
}
