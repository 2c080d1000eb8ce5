using System;
using System.Collections;
using System.Collections.Generic;
using nWbLogging;

namespace nWebExchange
{
	/// <summary>
	/// The event log of the page wb_eventlog.htm: the cached events the logged-in user may see,
	/// newest first, in pages of PageSize lines "time|type|source|category|message".
	/// </summary>
	public class EventLog
	{
		private const int PageSize = 20;
		private const int MaxEvents = 500;

		private static ArrayList Events
		{
			get
			{
				cEventLog.AccessLevel level = cEventLog.AccessLevel.USER;
				switch (cWebExchange.AccessLevel)
				{
					case nSecurity.AccessLevels.INSTALLER: level = cEventLog.AccessLevel.INSTALLER; break;
					case nSecurity.AccessLevels.SERVICE: level = cEventLog.AccessLevel.SERVICE; break;
					case nSecurity.AccessLevels.DEVELOPER: level = cEventLog.AccessLevel.DEVELOPER; break;
				}
				return cEventLog.GetEvents(level, MaxEvents);
			}
		}

		public static int PageCount
		{
			get { return (Events.Count + PageSize - 1) / PageSize; }
		}

		/// <summary>The lines of a page (1 is the newest).</summary>
		public static List<string> GetPage(int page)
		{
			ArrayList events = Events;
			List<string> lines = new List<string>();
			for (int i = Math.Max(page - 1, 0) * PageSize; i < events.Count && lines.Count < PageSize; i++)
			{
				cEventLog.Event e = (cEventLog.Event)events[i];
				string message = Translation.TEventMsg(e.MessageCode, e.Message);
				try
				{
					message = string.Format(message, (object[])e.MessageArgs.Split('|'));
				}
				catch (FormatException)
				{
				}
				lines.Add(Format.DateTimeToString(e.TimeStamp) + "|" + e.EventType + "|" + e.Device + "|" + e.Category + "|" + message.Replace('|', ' '));
			}
			return lines;
		}
	}
}
