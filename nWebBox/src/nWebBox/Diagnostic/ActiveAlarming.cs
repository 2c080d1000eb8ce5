/*
 * Watches each registered device's mode and error channels, turns their latest archived values
 * into a device state, writes state-change events, and sends alarm messages by SMS, e-mail and
 * portal upload, with escalation after 24 and 48 hours. All per-device data lives in the static
 * _devList, keyed by device key, and every public method works on that shared table. DeviceOnline
 * finds a device's channels and primes its state from the two archive tables and the saved alarm
 * log that InitData loads. The cyclic pass is ReadAllValues, then EvaluateAllAlarming, then
 * SendAlarmingMessage. Send progress is kept as per-device flag bits and saved through the alarm
 * log, so an alarm that was already reported can be restored after a restart.
 */
using nDataBase;
using nFileManager;
using nWbLogging;
using nWebExchange;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using nWbRas;
using nWebBox.Webserver.Culture;
using static nWebBox.Info;

namespace nWebBox.Diagnostic
{
	public class ActiveAlarming
	{
		#region enumeration
		/// <summary>
		/// Stage returned by CheckAlarmState: which of the three messages, if any, is due for a
		/// device on one channel.
		/// </summary>
		public enum ALARMMSG : uint
		{
			NO_ALARM_MSG	= 0x0000,
			ALARM_MSG_1ST	= 0x0001,
			ALARM_MSG_2ND	= 0x0002,
			ALARM_MSG_3RD	= 0x0003
		}

		/// <summary>
		/// Ordered by severity, and DataMustBeChecked relies on that order: any value above
		/// STATE_OK counts as a problem.
		/// </summary>
		public enum DEVICESTATE : uint
		{
			STATE_UNKNOWN	   = 0x0000,
			STATE_OK		= 0x0001,
			STATE_WARNING	   = 0x0002,
			STATE_DISTURBANCE   = 0x0003,
			STATE_ERROR   	 = 0x0004
		}

		/// <summary>
		/// Per-device alarm progress. Detected marks an error that still needs reporting. For each
		/// channel (portal, SMS, mail) and stage, a Do bit means a message is under way and the
		/// matching Ok bit, which is the Do bit shifted left by four, means it was sent. For
		/// example, DoSendSMS1st 0x200 becomes OkSendSMS1st 0x2000.
		/// </summary>
		[Flags()]
		public enum ALARMSTATEFLAGS : uint
		{
			Nothing			= 0x00000000,
			Detected		= 0x00000001,

			DoSendPortal1st	= 0x00000002,
			DoSendPortal2nd	= 0x00000004,
			DoSendPortal3rd	= 0x00000008,
			DoSendPortalMsk	= 0x0000000E, //DoSendPortal1st | DoSendPortal2nd | DoSendPortal3rd
			OkSendPortal1st	= 0x00000020,
			OkSendPortal2nd	= 0x00000040,
			OkSendPortal3rd	= 0x00000080,

			DoSendSMS1st	= 0x00000200,
			DoSendSMS2nd	= 0x00000400,
			DoSendSMS3rd	= 0x00000800,
			DoSendSMSMsk	= 0x00000E00, //DoSendSMS1st | DoSendSMS2nd | DoSendSMS3rd
			OkSendSMS1st	= 0x00002000,
			OkSendSMS2nd	= 0x00004000,
			OkSendSMS3rd	= 0x00008000,

			DoSendMail1st	= 0x00020000,
			DoSendMail2nd	= 0x00040000,
			DoSendMail3rd	= 0x00080000,
			DoSendMailMsk	= 0x000E0000, //DoSendMail1st | DoSendMail2nd | DoSendMail3rd,
			OkSendMail1st	= 0x00200000,
			OkSendMail2nd	= 0x00400000,
			OkSendMail3rd	= 0x00800000,

			/// <summary>
			/// ANDing with FullMask keeps every bit, so the comparisons against Detected below test
			/// for a state that is exactly Detected and has no Do or Ok bit set.
			/// </summary>
			FullMask		= 0xFFFFFFFF
		}

		/// <summary>
		/// The second-stage Do and Ok bits of all three channels. If none is set, no channel has
		/// started the 24-hour escalation yet.
		/// </summary>
		private const ALARMSTATEFLAGS ESCALATION_STAGE_1 = ALARMSTATEFLAGS.DoSendPortal2nd | ALARMSTATEFLAGS.OkSendPortal2nd |
														 ALARMSTATEFLAGS.DoSendSMS2nd | ALARMSTATEFLAGS.OkSendSMS2nd |													 
														 ALARMSTATEFLAGS.DoSendMail2nd | ALARMSTATEFLAGS.OkSendMail2nd;

		/// <summary>
		/// The same for the third stage. CheckAlarmState uses it to write the 48-hour escalation
		/// event only once, for whichever channel reaches it first.
		/// </summary>
		private const ALARMSTATEFLAGS ESCALATION_STAGE_2 = ALARMSTATEFLAGS.DoSendPortal3rd | ALARMSTATEFLAGS.OkSendPortal3rd |
														 ALARMSTATEFLAGS.DoSendSMS3rd | ALARMSTATEFLAGS.OkSendSMS3rd |
														 ALARMSTATEFLAGS.DoSendMail3rd | ALARMSTATEFLAGS.OkSendMail3rd;
		#endregion

		/// <summary>
		/// Candidate names for the mode channel, passed to GetChanAndStates. Its state list decides
		/// error and disturbance.
		/// </summary>
		private static readonly string[]  _stateChan  = { "Status", "Mode", "BFR-Status" };
		/// <summary>
		/// Candidate names for the error channel. Its state list supplies the no-error value and
		/// the error texts.
		/// </summary>
		private static readonly string[]  _errorChan  = { "Error", "Fehler" };

		/// <summary>
		/// Mode state names treated as disturbance. GetStatVal takes the first name in this order
		/// that appears in the device's list.
		/// </summary>
		private static readonly string[]  _distValues = { "Disturbance", "Stoer.", "Stoerung", "Störung" };
		/// <summary>
		/// Mode state names treated as error.
		/// </summary>
		private static readonly string[]  _errorValues = { "Error", "FAULT", "Fehler" };
		/// <summary>
		/// Error-channel state names that mean no error. A device whose error channel has none of
		/// them is excluded from alarming.
		/// </summary>
		private static readonly string[]  _noErrorValues = { "---", "----", "-----", "------", "-------", "--------", "None" };

		private static readonly string EVENT_CATEGORY = "DEVMON";
		/// <summary>
		/// Ends each device record in the persisted alarm log written by Data2String.
		/// </summary>
		private const char DEVSEPERATOR = '#';
		/// <summary>
		/// Separates entries in a channel's state list and the fields of one alarm log record.
		/// </summary>
		private const char DATSEPERATOR = '|';
		/// <summary>
		/// Kept out of the range of a real index so a missing disturbance or error state name never
		/// matches a mode value in CalcDeviceState.
		/// </summary>
		private const uint STATE_NOT_FOUND = 99999;

		/// <summary>
		/// Time since the error's timestamp after which the second message is sent, if escalation
		/// is enabled.
		/// </summary>
		private static readonly TimeSpan  _escalationStage_1 = TimeSpan.FromHours(24);
		/// <summary>
		/// Time after which the third message is sent.
		/// </summary>
		private static readonly TimeSpan  _escalationStage_2 = TimeSpan.FromHours(48);

		private static AlarmLog cAlarmLog = new AlarmLog(73);

		/// <summary>
		/// Per-device working record. cinf fields describe the channels, cdat fields hold the
		/// current and previous readings, and adat fields hold the alarm state last acted on.
		/// </summary>
		private class AlarmingData
		{
			// base data
			public  string   devFamily;
			/// <summary>
			/// Cleared when the mode or error channel, or a no-error value, cannot be found. Every
			/// cyclic method then skips the device.
			/// </summary>
			public  bool	 devUseAlarming;
			/// <summary>
			/// False while DeviceOnline primes the record and after DeviceOffline. Online-mode
			/// reads, evaluations and sends skip the device while it is false.
			/// </summary>
			public  bool	 devIsOnline;

			 // active data
			public  string			cinfErrChan;
			/// <summary>
			/// Channel keys have the form "devKey:channelName", as built in DeviceOnline.
			/// </summary>
			public  string			cinfModeChan;
			/// <summary>
			/// Indices into the state lists. The error and disturbance mode indices are
			/// STATE_NOT_FOUND when no matching name exists.
			/// </summary>
			public  uint			cinfErrNoError;
			public  uint			cinfModeError;
			public  uint			cinfModeWarn;
			public  uint			cinfModeDist;
			public  string			cinfErrStates;
			public  string			cinfModeStates;

			/// <summary>
			/// Previous reading. ReadValues moves the current values here before storing a new one.
			/// </summary>
			public  uint			cdatErrOld;
			public  uint			cdatModeOld;
			public  DateTime	 	cdatTimeOld;
			public  DEVICESTATE		cdatStateOld;

			/// <summary>
			/// Latest reading. cdatTimeAct comes only from the error channel's value.
			/// </summary>
			public  uint			cdatErrAct;
			public  uint			cdatModeAct;
			public  DateTime	 	cdatTimeAct;
			public  DEVICESTATE		cdatStateAct;

			// alarming data
			public  DEVICESTATE		adatDevState;
			/// <summary>
			/// For a device in a problem state this holds the error-channel index. After a return
			/// to OK it holds the mode index instead.
			/// </summary>
			public  uint			adatDevValue;
			public  ALARMSTATEFLAGS	adatAlarmState;
			/// <summary>
			/// Error value captured when the first message is chosen. Message texts and the portal
			/// XML report this value.
			/// </summary>
			public  uint			adatMsgValue;
			/// <summary>
			/// Time the current problem was first seen. Escalation delays are measured from it.
			/// </summary>
			public  DateTime		adatDevTimeStamp;
			public  DateTime		adatMsgTimeStamp;
		} // cAlarmingData

		/// <summary>
		/// Shared table of every device that has come online. Entries are never removed;
		/// DeviceOffline only clears devIsOnline.
		/// </summary>
		private static Dictionary<string, AlarmingData> _devList = new Dictionary<string, AlarmingData>();

		/// <summary>
		/// Archive tables loaded by InitData and read only while DeviceOnline primes a device: the
		/// newest and the second-newest.
		/// </summary>
		private static nDataBase.ArchivesDB.cMeanDT _dtMeanLast    = new nDataBase.ArchivesDB.cMeanDT("MeanPublic");
		private static nDataBase.ArchivesDB.cMeanDT _dtMeanB4Last  = new nDataBase.ArchivesDB.cMeanDT("MeanPublic");

		/// <summary>
		/// Records from the last saved alarm log, split on DEVSEPERATOR. Stays null if no log text
		/// was available.
		/// </summary>
		private static string[] _lastDeviceAlarmLogs = null;

		/// <summary>
		/// For PV_INVERTER devices a problem counts only once two readings in a row agree on state,
		/// mode and error value. Other families count on the first reading above STATE_OK.
		/// </summary>
		private static bool DataMustBeChecked( string DevKey)
		{
			bool ret = false;
		
			if (_devList[DevKey].devFamily == "PV_INVERTER")
			{
				if (_devList[DevKey].cdatStateAct == _devList[DevKey].cdatStateOld &&
					_devList[DevKey].cdatModeAct == _devList[DevKey].cdatModeOld &&
					_devList[DevKey].cdatErrAct == _devList[DevKey].cdatErrOld)
				{
					ret = (_devList[DevKey].cdatStateAct > DEVICESTATE.STATE_OK);
				}
			}
			else
			{
				ret = (_devList[DevKey].cdatStateAct > DEVICESTATE.STATE_OK);
			}
			
			return ret;
			
		}// DataMustBeChecked
		
		
		/// <summary>
		/// Returns the state name at a zero-based index, or an empty string for an empty list or an
		/// index past its end. For example, "Off|Mpp|Error" with 2 gives "Error" and with 5 gives
		/// "".
		/// </summary>
		private static string GetStatString(string states, uint value)
		{
			if (states != string.Empty)
			{
				string[] stats = states.Split(DATSEPERATOR);
				if (value < stats.Length)
				{
					 return stats[value];
				}
			}

			return string.Empty;
		} // getStatString

		/// <summary>
		/// Looks for each candidate name in order and stops at the first one that occurs in the
		/// list, so the order of names outweighs the position in the list. For example,
		/// "Stoerung|Disturbance" searched with _distValues yields 1, because "Disturbance" is
		/// tried first. The value is left unchanged when nothing matches.
		/// </summary>
		private static bool GetStatVal(string states, string[] stateNames, ref uint value)
		{
			if (states != string.Empty)
			{
				string[] stats = states.Split(DATSEPERATOR);
				foreach (string stateName in stateNames)
				{
					for (uint i = 0; i < stats.Length; i++)
					{
						if (stats[i].CompareTo(stateName) == 0)
						{
							value = i;
							return true;
						}
					}
				}
			}

			return false;
		} // GetStatVal


		// **** device online/offline
		public static void DeviceOnline( string devKey)
		{
			cDataBase.cDeviceInfo devInfo = null;
			string channelName = string.Empty;
			string channelItems = string.Empty;

			try
			{
				// If the key is already present, Add throws ArgumentException. The catch below
				// skips all setup, so an existing record keeps its channel data and state and is
				// only marked online again.
				_devList.Add(devKey, new AlarmingData());

				devInfo = new cDataBase.cDeviceInfo(devKey);

				_devList[devKey].devFamily = devInfo.Profile.Family;

				_devList[devKey].devUseAlarming = true;

				_devList[devKey].cinfErrChan = string.Empty;
				_devList[devKey].cinfModeChan = string.Empty;
				_devList[devKey].cinfErrNoError = 0;
				_devList[devKey].cinfModeError = 0;
				_devList[devKey].cinfModeDist = 0;

				// GetChanAndStates fills the channel's name and its '|'-separated state list.
				// Without a mode channel the device takes no part in alarming.
				if (cDataBase.GetChanAndStates(devKey, _stateChan, ref channelName, ref channelItems))
				{
					_devList[devKey].cinfModeChan = devKey + ":" + channelName;
					_devList[devKey].cinfModeStates = channelItems;
					if (!GetStatVal(channelItems, _distValues, ref _devList[devKey].cinfModeDist))
					{
						_devList[devKey].cinfModeDist = STATE_NOT_FOUND;
					}

					if (!GetStatVal(channelItems, _errorValues, ref _devList[devKey].cinfModeError))
					{
						_devList[devKey].cinfModeError = STATE_NOT_FOUND;
					}
				}
				else
				{
					_devList[devKey].devUseAlarming = false;
				}

				// The error channel must also contain a no-error state, because CalcDeviceState
				// treats every other error value as at least a warning.
				if (cDataBase.GetChanAndStates(devKey, _errorChan, ref channelName, ref channelItems))
				{
					_devList[devKey].cinfErrChan = devKey + ":" + channelName;
					_devList[devKey].cinfErrStates = channelItems;
					if (!GetStatVal(channelItems, _noErrorValues, ref _devList[devKey].cinfErrNoError))
					{
						_devList[devKey].devUseAlarming = false;
					}
				}
				else
				{
					_devList[devKey].devUseAlarming = false;
				}

				// The record starts from zero values, so the first priming read only fills the
				// current fields, and the second one gives a real old-versus-current pair.
				_devList[devKey].cdatErrOld = 0;
				_devList[devKey].cdatModeOld = 0;
				_devList[devKey].cdatTimeOld = DateTime.MinValue; 

				_devList[devKey].cdatErrAct = 0;
				_devList[devKey].cdatModeAct = 0;
				_devList[devKey].cdatTimeAct = DateTime.MinValue; 

				_devList[devKey].adatDevState = DEVICESTATE.STATE_UNKNOWN;
				_devList[devKey].adatAlarmState = ALARMSTATEFLAGS.Nothing;
				_devList[devKey].adatMsgValue = 0;
				_devList[devKey].adatMsgTimeStamp = DateTime.MinValue;
				_devList[devKey].adatDevValue = 0;

				// Priming runs in offline mode, so the reads are accepted while devIsOnline is
				// still false and no events are written. Two passes are needed because inverters
				// must see the same state twice before it is taken.
				ReadValues(devKey, ref _dtMeanB4Last, false);
				EvaluateAlarming(devKey, false);
				ReadValues(devKey, ref _dtMeanLast, false);
				EvaluateAlarming(devKey, false);

				// For a device still in error, GetLogData restores earlier send progress when the
				// saved record has the same error value. If the device's record holds a different
				// error value, GetLogData returns without a change and the check below marks the
				// alarm as new.
				if (_devList[devKey].adatDevState == DEVICESTATE.STATE_ERROR)
				{
					GetLogData(devKey);
					if (_devList[devKey].adatAlarmState == ALARMSTATEFLAGS.Nothing)
					{
						_devList[devKey].adatAlarmState = ALARMSTATEFLAGS.Detected;
					}
				}

			}
			catch (System.ArgumentException) { }

			// Runs after a caught ArgumentException as well. It throws KeyNotFoundException if the
			// entry was never added.
			_devList[devKey].devIsOnline = true;
		} // devOnline


		/// <summary>
		/// Keeps the record so the device's alarm state survives until it comes back online.
		/// </summary>
		public static void DeviceOffline( string devKey)
		{
			try
			{
				_devList[devKey].devIsOnline = false;
			}
			catch (System.ArgumentException) { }
			catch (KeyNotFoundException) { }
		} // devOffline

	  

		// **** cyclic
		public static void ReadAllValues( ref nDataBase.ArchivesDB.cMeanDT meanDT)
		{
			foreach (string devKey in _devList.Keys)
			{
				ReadValues(devKey, ref meanDT, true);
			}
		}// ReadAllValues

		/// <summary>
		/// Each successful channel read moves the current value into the old slot before storing
		/// the new one. The state is recalculated and shifted even if neither read succeeded.
		/// </summary>
		private static void ReadValues( string device, ref nDataBase.ArchivesDB.cMeanDT meanDT, bool onlineMode)
		{
			DateTime datVal = DateTime.Now;
			uint dataValue = 0;

			// In online mode only online devices are read. Priming, with onlineMode false, also
			// reads devices that are not yet online.
			if (_devList[device].devUseAlarming && (_devList[device].devIsOnline | !onlineMode))
			{
				if (meanDT.GetLastValue(_devList[device].cinfErrChan, ref datVal, ref dataValue))
				{
					_devList[device].cdatErrOld = _devList[device].cdatErrAct;
					_devList[device].cdatTimeOld = _devList[device].cdatTimeAct;
					_devList[device].cdatErrAct = dataValue;
					_devList[device].cdatTimeAct = datVal;
				}

				if (meanDT.GetLastValue(_devList[device].cinfModeChan, ref datVal, ref dataValue))
				{
					_devList[device].cdatModeOld = _devList[device].cdatModeAct;
					_devList[device].cdatModeAct = dataValue;
				}

				// The state is shifted together with the readings, so DataMustBeChecked can
				// compare two successive evaluations.
				_devList[device].cdatStateOld = _devList[device].cdatStateAct;
				_devList[device].cdatStateAct = CalcDeviceState(device);
			}
		}// ReadValues

		public static void EvaluateAllAlarming()
		{
			foreach (string devKey in _devList.Keys)
			{
				EvaluateAlarming(devKey, true);
			}
		}

		/// <summary>
		/// Compares the newest derived state with the stored alarm state. In online mode it writes
		/// events and sets or clears Detected. In offline priming it updates only the stored state,
		/// value and timestamp.
		/// </summary>
		private static void EvaluateAlarming(string device, bool onlineMode)
		{
			if (_devList[device].devUseAlarming && (_devList[device].devIsOnline || !onlineMode))
			{
				string modeText = GetStatString(_devList[device].cinfModeStates, _devList[device].cdatModeAct);
				string errText = GetStatString(_devList[device].cinfErrStates, _devList[device].cdatErrAct);

				// Non-OK path. For inverters the timestamp is that of the earlier of the two
				// matching readings, which is when the problem was first seen.
				if (DataMustBeChecked(device))
				{
					DateTime timeStamp = _devList[device].devFamily == "PV_INVERTER" ?
										 _devList[device].cdatTimeOld : _devList[device].cdatTimeAct;

					bool devHasChanged = false;
					// A change of state or of error value replaces the stored problem. If the
					// previous alarm was detected but no message had been started for it, an info
					// event is written first with the previous error text.
					if (_devList[device].adatDevState != _devList[device].cdatStateAct)
					{
						if ((_devList[device].adatAlarmState & ALARMSTATEFLAGS.FullMask) == ALARMSTATEFLAGS.Detected)
						{
							if(cWebExchange.DM_Usage)
							{
								cEventLog.User.Information("WebBox", "Diagnose", string.Empty, (evt)ActiveAlarmingEvents.DEVMON_INFO,
									device, GetStatString(_devList[device].cinfErrStates, _devList[device].adatDevValue) );
							}
						}
						_devList[device].adatDevState = _devList[device].cdatStateAct;
						_devList[device].adatDevValue = _devList[device].cdatErrAct;
						_devList[device].adatDevTimeStamp = timeStamp;
						devHasChanged = true;
					}
					else
					{
						if (_devList[device].adatDevValue != _devList[device].cdatErrAct)
						{
							if ((_devList[device].adatAlarmState & ALARMSTATEFLAGS.FullMask) == ALARMSTATEFLAGS.Detected)
							{
								if(cWebExchange.DM_Usage)
								{
									cEventLog.User.Information("WebBox", "Diagnose", string.Empty, (evt)ActiveAlarmingEvents.DEVMON_INFO,
										device, GetStatString(_devList[device].cinfErrStates, _devList[device].adatDevValue) );
								}
							}

							_devList[device].adatDevValue = _devList[device].cdatErrAct;
							_devList[device].adatDevTimeStamp = timeStamp;
							devHasChanged = true;
						}
					}

					// Offline priming, or an unchanged problem, stops here. This prevents the same
					// event from being logged again on every cycle.
					if (!(devHasChanged && onlineMode))
					{
						return;
					}

					switch (_devList[device].cdatStateAct)
					{
						// Only an error sets Detected, and assigning it drops any Do or Ok bits. A
						// new error therefore starts a fresh message cycle, while a disturbance or
						// warning clears the alarm state.
						case DEVICESTATE.STATE_ERROR:

							cEventLog.User.Error( timeStamp, device, EVENT_CATEGORY, device, (evt)ActiveAlarmingEvents.DEV_ERROR,
												modeText, errText );
							_devList[device].adatAlarmState = ALARMSTATEFLAGS.Detected;
							break;

						case DEVICESTATE.STATE_DISTURBANCE:

							cEventLog.User.Disturbance( timeStamp, device, EVENT_CATEGORY, device, (evt)ActiveAlarmingEvents.DEV_ERROR,
														modeText, errText );
							_devList[device].adatAlarmState = ALARMSTATEFLAGS.Nothing;
							break;

						case DEVICESTATE.STATE_WARNING:

							cEventLog.User.Warning( timeStamp, device, EVENT_CATEGORY, device, (evt)ActiveAlarmingEvents.DEV_ERROR,
												modeText, errText );
							_devList[device].adatAlarmState = ALARMSTATEFLAGS.Nothing;
							break;
					}
				}
				else
				{
					// check if to go OK
					if (_devList[device].cdatStateAct == DEVICESTATE.STATE_OK)
					{
						// Recovery path. The return to OK is logged when the stored state was not
						// OK, or when it was OK but with a different stored mode value. The alarm
						// state is cleared on every OK reading.
						if ( (_devList[device].adatDevState != DEVICESTATE.STATE_OK) ||
							((_devList[device].adatDevState == DEVICESTATE.STATE_OK) && 
							(_devList[device].adatDevValue != _devList[device].cdatModeAct)) )
						{
							if (onlineMode)
							{
								if ((_devList[device].adatAlarmState & ALARMSTATEFLAGS.FullMask) == ALARMSTATEFLAGS.Detected)
								{
								   if(cWebExchange.DM_Usage)
									{
										cEventLog.User.Information("WebBox", "Diagnose", string.Empty, (evt)ActiveAlarmingEvents.DEVMON_INFO,
											device, GetStatString(_devList[device].cinfErrStates, _devList[device].adatDevValue) );
									}
								}
						
								cEventLog.User.Information( _devList[device].cdatTimeAct, device, EVENT_CATEGORY, device, (evt)ActiveAlarmingEvents.DEV_ERROR,
												modeText, errText );
							}

							_devList[device].adatDevState = DEVICESTATE.STATE_OK;
							_devList[device].adatDevValue = _devList[device].cdatModeAct;
						}
						
						_devList[device].adatAlarmState = ALARMSTATEFLAGS.Nothing;
					}
				}
			}
		} // EvaluateAlarming

	  
		/// <summary>
		/// Precedence: mode equal to the error index, then mode equal to the disturbance index,
		/// then an error value other than the no-error index gives a warning, and otherwise OK. For
		/// example, with error 2 and disturbance 1 in the mode list and no-error 0, mode 0 with
		/// error value 3 yields STATE_WARNING.
		/// </summary>
		private static DEVICESTATE CalcDeviceState( string strDevice)
		{
			DEVICESTATE ret = DEVICESTATE.STATE_UNKNOWN;

			if (_devList[strDevice].cdatModeAct == _devList[strDevice].cinfModeError)
			{
				ret = DEVICESTATE.STATE_ERROR;
			}
			else if (_devList[strDevice].cdatModeAct == _devList[strDevice].cinfModeDist)
			{
				ret = DEVICESTATE.STATE_DISTURBANCE;
			}

			if ((ret == DEVICESTATE.STATE_UNKNOWN) && (_devList[strDevice].cdatErrAct != _devList[strDevice].cinfErrNoError))
			{
				ret = DEVICESTATE.STATE_WARNING;
			}

			if (ret == DEVICESTATE.STATE_UNKNOWN)
			{
				ret = DEVICESTATE.STATE_OK;
			}

			return ret;
		} // CalcDeviceState

		
		/// <summary>
		/// Loads the newest and second-newest "Mean." archives of the file log (where
		/// cArchives.StoreData writes them) into the two priming tables, ordered by creation-time
		/// stamp. Files with the same stamp overwrite each other in the hashtable, so only one is kept.
		/// </summary>
		public static void InitData()
		{
			cPathInfo publicPath = new cPathInfo( Drive.FileSystem, "\\public");
			
			cFileInfo[] files = publicPath.GetFileInfos();
			
			if( files.Length > 0 )
			{
				// Keyed by the creation-time stamp string and mapped to the file name, with only
				// "Mean." files taken.
				Hashtable csFileNames = new Hashtable();
				
				for(int i=0; i< files.Length;i++)
				{
					if (files[i].Name.StartsWith("Mean."))
					{
						csFileNames[cFileManager.FileTimeStamp(files[i].CreationTime)] = files[i].Name;
					}
				}
				
				string[] timestamps = new string[csFileNames.Count];
				
				csFileNames.Keys.CopyTo(timestamps,0);
				
				// Sorted ascending, so the last key and the one before it select the two archives
				// used.
				Array.Sort<string>(timestamps);
				
				MemoryStream csXMLStream = new MemoryStream() ;
				
				if( timestamps.Length > 0 )
				{
					//===== get last one
					if(cFileManager.ReadXmlFromZip(Drive.FileSystem,"\\public", 
													(csFileNames[timestamps[timestamps.Length-1]]).ToString(),
													ref csXMLStream) == 0)
					{
						// A table is loaded only when ReadXmlFromZip returns 0.
						_dtMeanLast.ReadXml( csXMLStream );
					}
					//===== get before last one
					if( timestamps.Length > 1 && 
						cFileManager.ReadXmlFromZip(Drive.FileSystem, "\\public",
													(csFileNames[timestamps[timestamps.Length-2]]).ToString(),
													ref csXMLStream) == 0) 
					{
						_dtMeanB4Last.ReadXml( csXMLStream );
					}
				}
			}
			
			string logData = null;

			// A null result makes Split throw, and the catch leaves _lastDeviceAlarmLogs null.
			// GetLogData accepts null.
			cAlarmLog.GetLastLog(ref logData);
			
			try
			{
				_lastDeviceAlarmLogs = logData.Split( DEVSEPERATOR );
			}
			catch { }
		} // InitData
		
		
		/// <summary>
		/// Does nothing unless diagnosis messaging is enabled and at least one device's stored
		/// state is ERROR. Each channel first marks the due devices with Do bits, and only a
		/// confirmed send turns them into Ok bits through SetAlarmingSendFlags. A failed send
		/// leaves the Do bits set and the Ok bits clear, so the stage is picked again on a later
		/// cycle.
		/// </summary>
		public static void SendAlarmingMessage()
		{
			if (cWebExchange.DM_Usage)
			{
				int devError = 0;
				int devDataTurb = 0;
				int devNotice = 0;

				bool firstSMS = false;
				string smsMsg = string.Empty;
				string messageText = string.Empty;

				bool doEMail = false;
				string msgBody = string.Empty;
				string msgSubject = string.Empty;
				int i, j;

				GetNumberOfEvents(ref devError, ref devDataTurb, ref devNotice);

				if (devError == 0)
				{
					// no error -> no message
					return;
				}
				
				if( cWebExchange.DM_SMSUsage && RasManager.GsmModemInstalled )
				{
					/**************
					 * SMS Part
					 */

					smsMsg = string.Empty;
					messageText = string.Empty;
					string smsMoreEvents = cLanguage.t("Alarming.SMS.MoreEvents");

					firstSMS = false;
					i = 0;
					j = 0;

					smsMsg = cLanguage.t("Alarming.SMS.Header") + "\n";
					smsMsg = smsMsg + cWebExchange.NS_Plantname + "\n";
					smsMsg += cLanguage.t("Alarming.SMS.SerialNumber") + ":" + cWebBox.HW_SerialNo + "\n";
					smsMsg += "\n";

					// Every device due for an SMS gets its Do bit, but only the first one's text
					// goes into the message. The firstSMS flag blocks the rest.
					foreach (string device in _devList.Keys)
					{
						// While more error devices remain than have been included, j reserves room
						// for the "more events" suffix in the length check.
						if (i + 1 < devError)
						{
							j = smsMoreEvents.Length;
						}
						else
						{
							j = 0;
						}
						
						switch (CheckAlarmState(device, ALARMSTATEFLAGS.OkSendSMS1st, ALARMSTATEFLAGS.OkSendSMS2nd, ALARMSTATEFLAGS.OkSendSMS3rd))
						{
							case ALARMMSG.ALARM_MSG_1ST:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendSMS1st;
								if (!firstSMS)
								{
									firstSMS = true;
									messageText = GetMessageText(device, (evt)ActiveAlarmingEvents.DEV_ERROR, true);
									// Text is added only while the total, including the reserved
									// suffix, stays below 155 characters. For example, a
									// 60-character header, 80 characters of text and a
									// 20-character suffix give 160, so nothing is added.
									if ((smsMsg.Length + messageText.Length + j) < 155)
									{
										smsMsg = smsMsg + messageText + "\n";
										i++;
									}
								}
								break;

							case ALARMMSG.ALARM_MSG_2ND:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendSMS2nd;
								if (!firstSMS)
								{
									firstSMS = true;
									messageText = GetMessageText(device, (evt)ActiveAlarmingEvents.DEV_ERROR_2ND_SMS, true);
									if ((smsMsg.Length + messageText.Length + j) < 155)
									{
										smsMsg = smsMsg + messageText + "\n";
										i++;
									}
								}
								break;

							case ALARMMSG.ALARM_MSG_3RD:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendSMS3rd;
								if (!firstSMS)
								{
									firstSMS = true;
									messageText = GetMessageText(device, (evt)ActiveAlarmingEvents.DEV_ERROR_3RD_SMS, true);
									if ((smsMsg.Length + messageText.Length + j) < 155)
									{
										smsMsg = smsMsg + messageText + "\n";
										i++;
									}
								}
								break;
						}
					}

					// For example, with three error devices and one included text, the suffix
					// reports 2.
					if (i < devError)
					{
						smsMoreEvents = smsMoreEvents.Replace("{0}", (devError - i).ToString());
						smsMsg += smsMoreEvents;
					}

					// Do bits become Ok bits only when SendSMS returns true.
					if (firstSMS && RasSMS.SendSMS(cWebExchange.DM_SMSNumber, smsMsg))
					{
						SetAlarmingSendFlags(ALARMSTATEFLAGS.DoSendSMSMsk, ALARMSTATEFLAGS.DoSendSMS1st, ALARMSTATEFLAGS.OkSendSMS1st,
							ALARMSTATEFLAGS.DoSendSMS2nd, ALARMSTATEFLAGS.OkSendSMS2nd, ALARMSTATEFLAGS.DoSendSMS3rd, ALARMSTATEFLAGS.OkSendSMS3rd);
									
						cEventLog.Service.Information("WebBox", EVENT_CATEGORY, string.Empty, (evt)ActiveAlarmingEvents.ALARM, "Sending Alarm SMS ok");
					}
				}

				if(cWebExchange.DM_EMailUsage)
				{
					/**************
					 * EMail Part
					 */

					msgBody = string.Empty;

					// Unlike the SMS, the mail lists every device that has a mail stage due, one
					// text block each.
					foreach (string device in _devList.Keys)
					{
						switch (CheckAlarmState(device, ALARMSTATEFLAGS.OkSendMail1st, ALARMSTATEFLAGS.OkSendMail2nd, ALARMSTATEFLAGS.OkSendMail3rd))
						{
							case ALARMMSG.ALARM_MSG_1ST:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendMail1st;
								doEMail = true;
								if (msgBody.Length > 0)
								{
									msgBody += "\n";
								}
								msgBody += GetMessageText(device, (evt)ActiveAlarmingEvents.DEV_ERROR, false);
								break;

							case ALARMMSG.ALARM_MSG_2ND:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendMail2nd;
								doEMail = true;
								if (msgBody.Length > 0)
								{
									msgBody += "\n";
								}
								msgBody += GetMessageText(device, (evt)ActiveAlarmingEvents.DEV_ERROR_2ND, false);
								break;

							case ALARMMSG.ALARM_MSG_3RD:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendMail3rd;
								doEMail = true;
								if (msgBody.Length > 0)
								{
									msgBody += "\n";
								}
								msgBody += GetMessageText(device, (evt)ActiveAlarmingEvents.DEV_ERROR_3RD, false);
								break;
						}
					}

					if (doEMail)
					{
						msgBody = cLanguage.t("Alarming.eMail.Body.T1") + " " + cWebExchange.NS_Plantname +
							"\n" + cLanguage.t("Alarming.eMail.Body.T2") + ": " + cWebBox.HW_SerialNo +
							"\n\n------------------------------------------------------------------------------\n" +
							msgBody +
							"------------------------------------------------------------------------------\n\n" +
							cLanguage.t("Alarming.eMail.Body.T3") + ": " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + 
							"\n" + cLanguage.t("Alarming.eMail.Body.T4");

						msgSubject = cLanguage.t("Alarming.eMail.Subject");
						msgSubject = msgSubject.Replace("{0}", cWebExchange.NS_Plantname);
						msgSubject = msgSubject.Replace("{1}", devError.ToString());

						// When portal use and a modem are both enabled, firstSMS is set here. The
						// portal part below then passes the mail subject and body to
						// ProcessAlarmUpload instead of sending the mail separately.
						if (cWebExchange.PortalUsage && cWebExchange.ModemInstalled)
						{
							firstSMS = true;
						}
					} // doEMail
				} // DM_EMailUsage

				/**************
				 * Portal Part
				 */

				if( cWebExchange.PortalUsage )
				{
					MemoryStream xmlStream = new MemoryStream();
					bool doUpload = false;

					// Every device due for a portal message appends one Event element to the
					// shared stream, and the whole stream is written as one "Log." upload file.
					foreach (string device in _devList.Keys)
					{
						switch (CheckAlarmState(device, ALARMSTATEFLAGS.OkSendPortal1st, ALARMSTATEFLAGS.OkSendPortal2nd, ALARMSTATEFLAGS.OkSendPortal3rd))
						{
							case ALARMMSG.ALARM_MSG_1ST:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendPortal1st;
								doUpload = true;
								AlarmEventToXML(device, (evt)ActiveAlarmingEvents.DEV_ERROR, xmlStream);
								break;

							case ALARMMSG.ALARM_MSG_2ND:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendPortal2nd;
								doUpload = true;
								AlarmEventToXML(device, (evt)ActiveAlarmingEvents.DEV_ERROR_2ND, xmlStream);
								break;

							case ALARMMSG.ALARM_MSG_3RD:
								_devList[device].adatAlarmState |= ALARMSTATEFLAGS.DoSendPortal3rd;
								doUpload = true;
								AlarmEventToXML(device, (evt)ActiveAlarmingEvents.DEV_ERROR_3RD, xmlStream);
								break;
						}
					}
					
					if (doUpload)
					{
						string fileName;

						fileName = "Log." + cFileManager.FileTimeStamp(DateTime.Now);
						
						cFileManager.WriteXmlToZip(Drive.ConfigReadWrite,
							MainClass.PortalExchange.AlarmUploadDirectory , fileName, xmlStream);

						// firstSMS may also be true from the SMS part, and this overload is then
						// called with whatever subject and body the mail part produced, which may
						// be empty.
						if (firstSMS)
						{
							int retVal = -1;
							
							if (MainClass.PortalExchange.ProcessAlarmUpload(cWebExchange.SP_UploadCycle != "MAX", msgSubject, msgBody, out retVal) == 0)
							{
								SetAlarmingSendFlags(ALARMSTATEFLAGS.DoSendPortalMsk, ALARMSTATEFLAGS.DoSendPortal1st, ALARMSTATEFLAGS.OkSendPortal1st,
									ALARMSTATEFLAGS.DoSendPortal2nd, ALARMSTATEFLAGS.OkSendPortal2nd, ALARMSTATEFLAGS.DoSendPortal3rd, ALARMSTATEFLAGS.OkSendPortal3rd);
							}

							// A retVal of 0 counts as the mail having been sent through the
							// portal. The mail flags are confirmed here and doEMail is cleared, so
							// no second mail goes out.
							if (retVal == 0)
							{
								SetAlarmingSendFlags(ALARMSTATEFLAGS.DoSendMailMsk, ALARMSTATEFLAGS.DoSendMail1st, ALARMSTATEFLAGS.OkSendMail1st,
									ALARMSTATEFLAGS.DoSendMail2nd, ALARMSTATEFLAGS.OkSendMail2nd, ALARMSTATEFLAGS.DoSendMail3rd, ALARMSTATEFLAGS.OkSendMail3rd);

								cEventLog.Service.Information("WebBox", EVENT_CATEGORY, string.Empty, (evt)ActiveAlarmingEvents.ALARM,
									"Send Alarm E-Mail ok");

								doEMail = false;
							}
						}
						else
						{
							if (MainClass.PortalExchange.ProcessAlarmUpload(cWebExchange.SP_UploadCycle != "MAX") == 0)
							{
								SetAlarmingSendFlags(ALARMSTATEFLAGS.DoSendPortalMsk, ALARMSTATEFLAGS.DoSendPortal1st, ALARMSTATEFLAGS.OkSendPortal1st,
									ALARMSTATEFLAGS.DoSendPortal2nd, ALARMSTATEFLAGS.OkSendPortal2nd, ALARMSTATEFLAGS.DoSendPortal3rd, ALARMSTATEFLAGS.OkSendPortal3rd);
							}
						}
					}
				}

				// Direct mail sending is taken as successful only when ProcessEMailSend returns 1,
				// unlike the portal upload, which succeeds on 0.
				if (doEMail)
				{
					if(MainClass.PortalExchange.ProcessEMailSend(msgSubject, msgBody) == 1)
					{
						SetAlarmingSendFlags(ALARMSTATEFLAGS.DoSendMailMsk, ALARMSTATEFLAGS.DoSendMail1st, ALARMSTATEFLAGS.OkSendMail1st,
							ALARMSTATEFLAGS.DoSendMail2nd, ALARMSTATEFLAGS.OkSendMail2nd, ALARMSTATEFLAGS.DoSendMail3rd, ALARMSTATEFLAGS.OkSendMail3rd);

						cEventLog.Service.Information("WebBox", EVENT_CATEGORY, string.Empty, (evt)ActiveAlarmingEvents.ALARM,
							"Sending Alarm E-Mail ok");
					}
				}
			}
		} // SendAlarmingMessage

		/// <summary>
		/// Callers pass the Ok bits of one channel. The first stage is due whenever its Ok bit is
		/// missing. The second needs escalation enabled, a sent first stage and more than 24 hours
		/// since the problem was first seen. The third needs a sent second stage and more than 48
		/// hours. The result is re-evaluated on each call until SetAlarmingSendFlags sets the Ok
		/// bit.
		/// </summary>
		private static ALARMMSG CheckAlarmState( string device, ALARMSTATEFLAGS stage1st, ALARMSTATEFLAGS stage2nd,
												ALARMSTATEFLAGS stage3rd)
		{
			if (_devList[device].devIsOnline && (_devList[device].adatAlarmState & ALARMSTATEFLAGS.Detected) == ALARMSTATEFLAGS.Detected)
			{
				if ((_devList[device].adatAlarmState & stage1st) == 0)
				{
					// Freezes the error value that the message reports, so the texts of later
					// stages name the same error.
					_devList[device].adatMsgValue = _devList[device].adatDevValue;
					return ALARMMSG.ALARM_MSG_1ST;
				}
				else
				{
					if(cWebExchange.DM_Escalation)
					{
						DateTime currentTimeStamp = DateTime.Now;
						if ((_devList[device].adatAlarmState & stage2nd) == 0)
						{
							if ((currentTimeStamp - _devList[device].adatDevTimeStamp) > _escalationStage_1)
							{
								// The escalation error event is written only when no channel has a
								// second-stage Do or Ok bit. The caller sets a Do bit right after
								// this returns, so later channels and later cycles skip the event.
								if ((_devList[device].adatAlarmState & ESCALATION_STAGE_1) == 0)
								{
									cEventLog.User.Error(currentTimeStamp, device, EVENT_CATEGORY, device, (evt)ActiveAlarmingEvents.DEV_ERROR_2ND,
										GetStatString(_devList[device].cinfModeStates, _devList[device].cdatModeAct),
										GetStatString(_devList[device].cinfErrStates, _devList[device].cdatErrAct));
								}
								return ALARMMSG.ALARM_MSG_2ND;
							}
						}
						else if ((_devList[device].adatAlarmState & stage3rd) == 0)
						{
							// Reached only after the second stage was confirmed on this channel.
							if ((currentTimeStamp - _devList[device].adatDevTimeStamp) > _escalationStage_2)
							{
								if ((_devList[device].adatAlarmState & ESCALATION_STAGE_2) == 0)
								{
									cEventLog.User.Error(currentTimeStamp, device, EVENT_CATEGORY, device, (evt)ActiveAlarmingEvents.DEV_ERROR_3RD,
										GetStatString(_devList[device].cinfModeStates, _devList[device].cdatModeAct),
										GetStatString(_devList[device].cinfErrStates, _devList[device].cdatErrAct));
								}
								return ALARMMSG.ALARM_MSG_3RD;
							}
						}
					}
				}
			}
			return ALARMMSG.NO_ALARM_MSG;
		}


		/// <summary>
		/// SMS text begins with "Today HH:mm" for an error seen today and with the full date
		/// otherwise, then adds a newline. Mail text begins with the full date and a space. Both
		/// continue with the device key and a translated template filled with the mode's
		/// error-state name and the error text of adatMsgValue.
		/// </summary>
		private static string GetMessageText(string device, evt Event, bool forSMS)
		{
			string messageText;

			if (forSMS)
			{
				if (DateTime.Now.Date == _devList[device].adatDevTimeStamp.Date)
				{
					messageText = cLanguage.t("Alarming.SMS.Today") + " " + _devList[device].adatDevTimeStamp.ToString("HH:mm");
				}
				else
				{
					messageText = _devList[device].adatDevTimeStamp.ToString("dd.MM.yyyy HH:mm");
				}

				messageText += "\n";
			}
			else
			{
				messageText = _devList[device].adatDevTimeStamp.ToString("dd.MM.yyyy HH:mm") + " ";
			}
			
			messageText = messageText + device + "\n";

			messageText = messageText
						+ string.Format(Translation.TEventMsg(((uint)Event).ToString(), Event.ToString()),
											GetStatString(_devList[device].cinfModeStates, _devList[device].cinfModeError),
											GetStatString(_devList[device].cinfErrStates, _devList[device].adatMsgValue))
						+ "\n";

			return messageText;
		} // GetMessageText


		/// <summary>
		/// For every device that has any Do bit in the mask, the message time is stamped and the
		/// first pending Do bit, in 1st, 2nd, 3rd order, is changed to its Ok bit. The alarm log is
		/// rewritten only if some bit changed.
		/// </summary>
		private static void SetAlarmingSendFlags(ALARMSTATEFLAGS mask, ALARMSTATEFLAGS do1st, ALARMSTATEFLAGS ok1st,
				ALARMSTATEFLAGS do2nd, ALARMSTATEFLAGS ok2nd,
				ALARMSTATEFLAGS do3rd, ALARMSTATEFLAGS ok3rd)
		{
			DateTime msgTimeStamp = DateTime.Now;
			bool anySet = false;
			foreach (string device in _devList.Keys)
			{
				if ((_devList[device].adatAlarmState & mask) != 0)
				{
					_devList[device].adatMsgTimeStamp = msgTimeStamp;

					if (CheckAlarmFlag(ref _devList[device].adatAlarmState, do1st, ok1st))
					{
						anySet = true;
					}
					else if (CheckAlarmFlag(ref _devList[device].adatAlarmState, do2nd, ok2nd))
					{
						anySet = true;
					}
					else if (CheckAlarmFlag(ref _devList[device].adatAlarmState, do3rd, ok3rd))
					{
						anySet = true;
					}
				}
			}
			if (anySet)
			{
				LogAlarmingData();
			}
		} // SetSendFlags

		/// <summary>
		/// Example: Detected|DoSendSMS1st, 0x201, with DoSendSMS1st and OkSendSMS1st becomes
		/// 0x2001, which is Detected|OkSendSMS1st. Returns false and changes nothing if the check
		/// flag is not fully set.
		/// </summary>
		private static bool CheckAlarmFlag(ref ALARMSTATEFLAGS alarmState, ALARMSTATEFLAGS checkFlag, ALARMSTATEFLAGS setFlag)
		{
			if ((alarmState & checkFlag) == checkFlag)
			{
				alarmState &= ~checkFlag;
				alarmState = alarmState | setFlag;
				return true;
			}
			return false;
		} // CheckAlarmFlag

		private static string Data2String(string device)
		{
			uint i = (uint)_devList[device].adatAlarmState;
			uint j = _devList[device].adatDevValue;
			string DevstampString = _devList[device].adatDevTimeStamp.ToString();
			string MsgstampString = _devList[device].adatMsgTimeStamp.ToString();

			// Record layout read back by GetLogData: device, flags as a number, error value,
			// first-seen time, message time, and a closing '#'.
			string row = "{0}|{1}|{2}|{3}|{4}#";
			string Return = string.Format(row, device, i, j, DevstampString, MsgstampString);

			return Return;
		} // Data2String

		/// <summary>
		/// Saves one record for each device whose stored state is ERROR. With none, an empty string
		/// is saved.
		/// </summary>
		public static void LogAlarmingData()
		{
			uint FirstByte;
			string LogData = string.Empty;

			foreach (string device in _devList.Keys)
			{
				// Other states are not saved, so after a restart only error alarms can have their
				// send progress restored.
				FirstByte = (uint)_devList[device].adatDevState;

				if (FirstByte == (uint)DEVICESTATE.STATE_ERROR)
				{
					LogData += Data2String(device);
				}
			}
			
			
			cAlarmLog.AddLog(LogData);
		} // LogAlarmingData

		private static void GetLogData(string device)
		{
			string[] logData = null;
			
			// Records that do not split into five parsable fields throw, are skipped, and the
			// search goes on. The empty piece after the final '#' matches no device key.
			foreach( string log in _lastDeviceAlarmLogs ?? new string[0] )
			{
				try
				{
					logData = log.Split(DATSEPERATOR);
					
					if (device.CompareTo(logData[0]) == 0)
					{
						// Progress is restored only for the same error value. For example, a
						// record with flags 33 (0x21, Detected|OkSendPortal1st) and value 4 is
						// restored when the current error value is 4, with Detected forced on.
						if (_devList[device].adatDevValue == uint.Parse(logData[2]))
						{
							// same error, restore the data
							_devList[device].adatAlarmState = (ALARMSTATEFLAGS)(uint.Parse(logData[1]) | (uint)ALARMSTATEFLAGS.Detected);
							_devList[device].adatDevTimeStamp = DateTime.Parse(logData[3]);
							_devList[device].adatMsgTimeStamp = DateTime.Parse(logData[4]);
							_devList[device].adatMsgValue = uint.Parse(logData[2]);
						}
						
						// The first record with this device key ends the search, whether or not it
						// was restored.
						return;
					}
				}
				catch
				{
				}
			}

			// no log data found, set the alarm to detected
			_devList[device].adatAlarmState = ALARMSTATEFLAGS.Detected;
		}

		/// <summary>
		/// Counts stored states, not current readings. SendAlarmingMessage uses the error count
		/// both as its gate and as the total in the SMS suffix and the mail subject.
		/// </summary>
		private static void GetNumberOfEvents(ref int errors, ref int disturbances, ref int warnings)
		{
			errors = 0;
			disturbances = 0;
			warnings = 0;

			foreach (string device in _devList.Keys)
			{
				switch (_devList[device].adatDevState)
				{
					case DEVICESTATE.STATE_DISTURBANCE:
						disturbances++;
						break;

					case DEVICESTATE.STATE_ERROR:
						errors++;
						break;

					case DEVICESTATE.STATE_WARNING:
						warnings++;
						break;
				}
			}
		}

		/// <summary>
		/// Appends one Event element to the stream, followed by CR LF. No XML declaration is
		/// written, because WriteStartDocument is never called, so repeated calls produce a
		/// sequence of sibling elements in one stream.
		/// </summary>
		private static void AlarmEventToXML(string device, evt Event, MemoryStream xmlStream)
		{
			XmlTextWriter xmlWriter = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8);

			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.Namespaces = false;

			xmlWriter.WriteStartElement("Event");
			{
				xmlWriter.WriteStartElement("Key");
				xmlWriter.WriteString(_devList[device].adatDevTimeStamp.ToString("s"));
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("DateTime");
				xmlWriter.WriteString(_devList[device].adatDevTimeStamp.ToString("s"));
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("EventType");
				xmlWriter.WriteString("Error");
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("AccessLevel");
				xmlWriter.WriteString("USER");
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Category");
				xmlWriter.WriteString(EVENT_CATEGORY);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Device");
				xmlWriter.WriteString(device);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Module");
				xmlWriter.WriteString(device);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("MessageCode");
				xmlWriter.WriteString(((uint)Event).ToString());
				xmlWriter.WriteEndElement();

				// Carries the raw mode-error index and message error value joined by '|', not
				// their texts.
				xmlWriter.WriteStartElement("MessageArgs");
				xmlWriter.WriteString(_devList[device].cinfModeError.ToString() + DATSEPERATOR + _devList[device].adatMsgValue.ToString());
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Message");
				xmlWriter.WriteString(Event.ToString());
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.Flush();

			xmlStream.WriteByte(0x0D);
			xmlStream.WriteByte(0x0A);
		} // AlarmEventToXML
	} // class ActiveAlarming
} // [namespace]
