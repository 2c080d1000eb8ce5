/*
 * Reads signal strength and operator name from the modem managed by RasManager, caching the last
 * values and the time of the last strength reading. Reading the strength claims the modem for a
 * signal test through Start unless it is already in the SignalTest or Error state. Start asks
 * RasManager for the modem and starts a timeout timer; Stop releases it. With a fake modem, a
 * random strength and a fixed operator name are returned instead.
 */
using System;
using nHardware;

using nWbLogging;

namespace nWbRas {
	public class RasSignalTest
    {
        /// <summary>
        /// Timeout passed to RasManager.StartTimer when a test starts; it is static, so every
        /// instance shares it.
        /// </summary>
        static int _timeOut = 20;

        static int _lastKnownSignal = 0;

        static string _lastKnownOperator = "---";

        /// <summary>
        /// Time of the last strength refresh; before any refresh it holds the time the class was
        /// initialised.
        /// </summary>
        static DateTime _lastMeasureTime = DateTime.Now;

        RasSignalTest()
        {

        }

        public static int SignalStrength
        {
            get
            {
                if (RasManager.FakeModem)
                {
                    // Random.Next(0, 100) excludes its upper bound, so fake strengths run from 0
                    // to 99.
                    Random random = new Random();
                    _lastKnownSignal = random.Next(0, 100);
                    _lastMeasureTime = DateTime.Now;
                }
                else if (RasManager.CurrentModemState == ModemState.SignalTest || RasManager.CurrentModemState == ModemState.Error)
                {
                    _lastKnownSignal = RasManager.Modem.SignalStrength;
                    _lastMeasureTime = DateTime.Now;
                }
                else if (Start())
                {
                    // Reached only after Start has claimed the modem for a signal test; when Start
                    // fails, the cached value and time are returned unchanged.
                    _lastKnownSignal = RasManager.Modem.SignalStrength;
                    _lastMeasureTime = DateTime.Now;
                }
                else
                {
                    RasManager.DebugMsg("RasSignalTest.SignalStrength", string.Format("Unable to read signal-strength: {0}", RasManager.CurrentModemState.ToString()));
                }
                return _lastKnownSignal;
            }
        }
        public static string OperatorName
        {
            get
            {
                if (RasManager.FakeModem)
                {
                    _lastKnownOperator = "Operator Name";
                }
                else if (RasManager.CurrentModemState == ModemState.SignalTest)
                {
                    // Outside a signal test the cached name is returned; unlike SignalStrength,
                    // this getter never starts a test.
                    _lastKnownOperator = RasManager.Modem.OperatorName;
                }
                return _lastKnownOperator;
            }
        }
        public static DateTime MeasureTime
        {
            get
            {
                return _lastMeasureTime;
            }
        }
        public int TimeOut
        {
            get
            {
                return _timeOut;
            }
            // Setting it during a running test also updates RasManager.TimeOut at once; otherwise
            // the value applies at the next Start.
            set
            {
                _timeOut = value;
                if (RasManager.CurrentModemState == ModemState.SignalTest)
                {
                    RasManager.TimeOut = value;
                }
            }
        }

        /// <summary>
        /// Returns true only when RasManager hands over a modem and no fake modem is in use. A null
        /// modem, or fake mode, ends with the NotBusy error and false.
        /// </summary>
        public static bool Start()
        {
            RasManager.DebugMsg("RasSignalTest.Start", "Starting signal-test.");
            RasManager.SetError(ModemError.None);
            IModem mdm = RasManager.RequestModem(ModemState.SignalTest);
            if (mdm != null)
            {
                if (!RasManager.FakeModem)
                {
                    RasManager.StartTimer(_timeOut);
                    mdm.State = ModemState.SignalTest;
                    RasManager.SetError(ModemError.None);
                    return true;
                }
            }
            RasManager.SetError(ModemError.NotBusy);

            return false;
        }

        public static void GetStrengthAndOperatorname(out int strength, out string operatorName, out DateTime measureTime)
        {
            // Strength is read first because it may start a signal test, which lets the operator
            // name below refresh instead of returning the cached one.
            strength = SignalStrength;
            operatorName = OperatorName;
            measureTime = MeasureTime;

            // Below 5 the reported operator is replaced with ---, while the cached name itself is
            // kept.
            if (strength < 5)
            {
                operatorName = "---";
            }
        }
        public static void Stop()
        {
            RasManager.DebugMsg("RasSignalTest.Stop", "Stopping signal-test.");
            RasManager.ReleaseModem(ModemState.SignalTest);
        }
    }
}
