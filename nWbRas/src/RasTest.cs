/*
 * Runs a modem connection test on a background thread and publishes its progress through static
 * fields that callers poll. Start launches either a simulated worker, when RasManager.FakeModem is
 * set, or the real one, and waits until the worker has begun. The real worker requests the modem
 * in PPP mode, maps modem errors to a Status, creates and opens a RasClient connection, then asks
 * a web service for the current UTC time, closing the connection in its finally block.
 * CurrentState turns the worker's internal stage and the RasClient's connection state into the
 * public State.
 */
using System;
using System.IO;
using System.Threading;

using nHardware;
using nWbLogging;
using nWbRas.MelroBex.BaseService;
using nWebBox.MelroBex.RegisterI2;

namespace nWbRas
{
	public class RasTest
	{
		/// <summary>
		/// Result of the latest test. It is Unknown until a first test runs; each worker resets it
		/// to OK at start and sets it to the first failure it meets, skipping the later steps.
		/// </summary>
		public enum Status : byte
		{
			Unknown = 0,
			OK = 1,
			NoModem = 2,
			ModemBusy = 3,
			SimCardError = 4,
			SimPinInvalid = 5,
			SimPukRequired = 6,
			RegistrationFailed = 7,
			ApnError = 8,
			InitFailed = 9,
			DialInFailed = 10,
			AuthenticationFailed = 11,
			ConnectionTestFailed = 12,
			SyncPortalTimeFailed = 13
		}

		/// <summary>
		/// Coarse stage reported to callers. After a failed test it stays at the stage last
		/// reported, so a caller can tell where the test stopped.
		/// </summary>
		public enum State : byte
		{
			Init,
			DialIn,
			Authenticate,
			Test,
			SyncPortalTime,
			Done
		}

		/// <summary>
		/// Worker-side stage that only CurrentState reads; the worker returns it to Idle when it
		/// ends.
		/// </summary>
		private enum RasState
		{
			Idle,
			Init,
			Create,
			Open,
			SyncTime
		}

		private static Thread _thread = null;
		private static bool _running = false;
		private static RasState _rasState = RasState.Idle;
		private static State _state = State.Done;
		private static Status _status = Status.Unknown;
		/// <summary>
		/// Set only while the real worker runs, so CurrentState can read the live connection state;
		/// cleared in the worker's finally block.
		/// </summary>
		private static RasClient _rasClient = null;
		private static MelroBexWebBoxBaseService _webBoxService = null;

		public static Status CurrentStatus
		{
			get
			{
				return _status;
			}
		}

		public static State CurrentState
		{
			get
			{
				// Init and Create both report State.Init, and Open asks the RasClient for its
				// connection state. Idle and SyncTime leave _state as it is, so the value carries
				// over from the last call or from the worker.
				switch(_rasState)
				{
					case RasState.Init:
					case RasState.Create:
						_state = State.Init;
						break;
					
					case RasState.Open:
					{
						if(null != _rasClient)
						{
							RasConnState rasState = _rasClient.CurrentState;
							switch(rasState)
							{
								case RasConnState.RASCS_OpenPort:
								case RasConnState.RASCS_PortOpened:
								case RasConnState.RASCS_ConnectDevice:
									_state = State.DialIn;
									break;

								case RasConnState.RASCS_DeviceConnected:
								case RasConnState.RASCS_AllDevicesConnected:
								case RasConnState.RASCS_Authenticate:
								case RasConnState.RASCS_AuthNotify:
								case RasConnState.RASCS_AuthRetry:
								case RasConnState.RASCS_AuthCallback:
								case RasConnState.RASCS_AuthChangePassword:
								case RasConnState.RASCS_AuthProject:
								case RasConnState.RASCS_AuthLinkSpeed:
								case RasConnState.RASCS_AuthAck:
								case RasConnState.RASCS_ReAuthenticate:
									_state = State.Authenticate;
									break;

								case RasConnState.RASCS_Authenticated:
								case RasConnState.RASCS_DONE:
									_state = State.Test;
									break;

								// A disconnect seen before any dial-in stage was reported keeps
								// Init; otherwise it counts as the test stage.
								case RasConnState.RASCS_Disconnected:
									if(State.Init != _state)
									{
										_state = State.Test;
									}

									break;
							}
						}

						break;
					}
				}

				// Done is reported only for a finished successful test; a failed test keeps its
				// last stage.
				if( (Status.OK == _status) && !_running)
				{
					_state = State.Done;
				}

				RasManager.DebugMsg("RasTest.State", String.Format("Current state: {0}", _state));
				return _state;
			}
		}

		/// <summary>
		/// Does nothing while a test is running. Otherwise it blocks until the worker thread has
		/// set _running (or has already ended, a quick test), so an immediate status read does not
		/// see the previous run's values.
		/// </summary>
		public static void Start()
		{
			if(_running)
			{
				return;
			}

			if(RasManager.FakeModem)
			{
				_thread = new Thread(new ThreadStart(SimulatedTestThread));
			}
			else
			{
				_thread = new Thread(new ThreadStart(TestThread));
			}
			
			_thread.Start();

			while(false == _running && _thread.IsAlive)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Random outcome used when RasManager.FakeModem is set. Each step fails when rnd.Next(100)
		/// returns 81 to 99, which is 19 of 100 draws, and the sleeps between steps mimic real
		/// timing. The first check picks one of four SIM or init errors.
		/// </summary>
		private static void SimulatedTestThread()
		{
			_running = true;
			_status = Status.OK;
			_state = State.Init;
			_rasState = RasState.Init;

			Random rnd = new Random();
			Thread.Sleep(rnd.Next(3000, 10000));
			if(80 < rnd.Next(100))
			{
				switch(rnd.Next(4))
				{
					case 0: _status = Status.SimCardError; break;
					case 1: _status = Status.SimPinInvalid; break;
					case 2: _status = Status.SimPukRequired; break;
					case 3: _status = Status.InitFailed; break;
				}
			}

			if(Status.OK == _status)
			{
				_rasState = RasState.Create;
				Thread.Sleep(1000);
				_status = (80 < rnd.Next(100)) ? Status.InitFailed : Status.OK;

				if(Status.OK == _status)
				{
					_rasState = RasState.Open;
					_state = State.DialIn;
					Thread.Sleep(rnd.Next(3000, 10000));
					_status = (80 < rnd.Next(100)) ? Status.DialInFailed : Status.OK;

					if(Status.OK == _status)
					{
						_state = State.Authenticate;
						Thread.Sleep(2000);
						_status = (80 < rnd.Next(100)) ? Status.AuthenticationFailed : Status.OK;

						if(Status.OK == _status)
						{
							_state = State.Test;
							Thread.Sleep(rnd.Next(1000, 5000));
							_status = (80 < rnd.Next(100)) ? Status.ConnectionTestFailed : Status.OK;
						}
					}
				}
			}

			_running = false;
			_rasState = RasState.Idle;
		}

		private static void TestThread()
		{
			RasManager.DebugMsg("RasTest.TestThread", "Starting modem test ...");

			_running = true;
			_status = Status.OK;
			_state = State.Init;
			_rasState = RasState.Init;

			// Connection handle filled by Open and passed to Close in the finally block; it stays
			// 0 if Open is never reached.
			uint connection = 0;

			try
			{
				IModem modem = RasManager.RequestModem(ModemState.Ppp);

				if (null == modem)
				{
					// Without a modem the status is NoModem; otherwise it comes from RasManager.Error.
					if (null == RasManager.Modem)
						_status = Status.NoModem;
					else
					switch(RasManager.Error)
					{
						case ModemError.SimCradInvalid: _status = Status.SimCardError; break;
						case ModemError.SimPin: _status = Status.SimPinInvalid; break;
						case ModemError.SimPuk: _status = Status.SimPukRequired; break;
						case ModemError.Busy: _status = Status.ModemBusy; break;
						case ModemError.ApnError: _status = Status.ApnError; break;

						case ModemError.RegistrationFail:
						case ModemError.SimNetRegFailed:
						case ModemError.SimNoNetSignal:
							_status = Status.RegistrationFailed;
							break;

						default:
							_status = Status.InitFailed;
							break;
					}
				}

				if(Status.OK == _status)
				{
					_rasState = RasState.Create;
					_rasClient = RasClient.Create();
					if(null == _rasClient)
					{
						_status = Status.InitFailed;
					}

					if(Status.OK == _status)
					{
						_rasState = RasState.Open;
						ClientResult res = _rasClient.Open(out connection);
						if(ClientResult.Success != res)
						{
							switch (res)
							{
								case ClientResult.ConnectionTestFailed:

									_status = Status.ConnectionTestFailed;
									_state = State.Test;
									break;

								default:
									// The failed stage comes from _state, which during Open is
									// advanced only by CurrentState calls from other threads. If
									// no such call happened, it is still Init and the result is
									// InitFailed.
									switch(_state)
									{
										case State.DialIn: _status = Status.DialInFailed; break;
										case State.Authenticate: _status = Status.AuthenticationFailed; break;
										case State.Test: _status = Status.ConnectionTestFailed; break;
										case State.SyncPortalTime: _status = Status.SyncPortalTimeFailed; break;
										default: _status = Status.InitFailed; break;
									}

									break;
							}
						}
						else
						{
							RasManager.DebugMsg("RasTest.TestThread", String.Format("Connected. Own IP = {0}!", RasManager.Modem.GetIPAddress()));
							_rasState = RasState.SyncTime;
							_state = State.SyncPortalTime;
							// Only SyncPortalTimeFailed changes the status, so a working
							// connection whose time sync fails reports that stage.
							ClientResult syncRes = GetUTCNow();
							if (ClientResult.SyncPortalTimeFailed == syncRes)
							{
								_status = Status.SyncPortalTimeFailed;
							}
						}
					}
				}
			}
			finally
			{
				// Runs even if the modem request or RasClient throws. It closes any open
				// connection and clears _running, so Start can launch a new test and CurrentState
				// can report Done.
				_rasState = RasState.Idle;
				if(null != _rasClient)
				{
					_rasClient.Close(connection);
				}

				_rasClient = null;
				_running = false;

				RasManager.DebugMsg("RasTest.TestThread", "Modem test finished!");
			}
		}

		/// <summary>
		/// Creates the web service on first use and reuses it across tests. Returns Success
		/// whenever GetUtcNow returns without throwing, whatever value it returns, and logs the
		/// exception message otherwise.
		/// </summary>
		private static ClientResult GetUTCNow()
		{
			ClientResult syncResult = ClientResult.SyncPortalTimeFailed;
			if (null == _webBoxService)
			{
				_webBoxService = new MelroBexWebBoxBaseService();
			}
			try
			{
				string beUtcNow = _webBoxService.GetUtcNow();
				RasManager.DebugMsg("RasTest.TestThread", String.Format("SyncPortalTime returned {0}", beUtcNow));
				syncResult = ClientResult.Success;
			}
			catch (Exception exInvokeFail)
			{
				cEventLog.Exception("RasTest", "SyncPortalTime failed: {0}", exInvokeFail.Message);
			}
			return syncResult;
		}
	}
}
