using nWbLogging;

namespace nWebBox.Diagnostic
{
	/// <summary>
	/// Event codes of the device alarming (the ALARMING codes of the event log): an error of a
	/// device, its escalations after 24 and 48 hours (as event, e-mail and SMS text), the superseded
	/// error (DEVMON_INFO) and the free messages of the sending (ALARM).
	/// </summary>
	public enum ActiveAlarmingEvents
	{
		DEVMON_INFO = EventCode.ALARMING_LogEntry,
		DEV_ERROR = EventCode.ALARMING_LogEntry,
		DEV_ERROR_2ND = EventCode.ALARMING_LogEntry_2nd,
		DEV_ERROR_3RD = EventCode.ALARMING_LogEntry_3rd,
		DEV_ERROR_2ND_SMS = EventCode.ALARMING_LogEntrySMS_2nd,
		DEV_ERROR_3RD_SMS = EventCode.ALARMING_LogEntrySMS_3rd,
		ALARM = EventCode.FREE_MESSAGE
	}
}
