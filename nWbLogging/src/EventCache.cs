/*
 * Keeps an in-memory list of event-log entries with no duplicates and a count per access level,
 * holding level-1 entries to about 500. AddEvent appends new entries. Sort puts them newest first,
 * evicts the oldest until at most 500 level-1 entries remain, and records the oldest kept
 * timestamp as the cut-off for admission. GetEvents copies out entries up to a given level. All
 * methods lock the EventCache type object, so every instance shares one lock.
 */
using System;
using System.Collections;
using System.Threading;

namespace nWbLogging
{
	internal class EventCache
	{
		private readonly ArrayList _eventCache = new ArrayList(500);
		private readonly ArrayList _eventHash = new ArrayList(500);
		private readonly IComparer _sortByDate = new SortByDate();
		/// <summary>
		/// Indexed by AccLevel, one slot per level 0 to 4; slot 1 alone drives trimming and
		/// admission.
		/// </summary>
		private readonly int[] _evtTypeCounter = new int[5];

		/// <summary>
		/// Timestamp of the oldest entry kept by the last Sort; it stays MinValue until Sort runs.
		/// </summary>
		private DateTime _minEventDate = DateTime.MinValue;

		internal ManualResetEvent ReadyEvt = new ManualResetEvent(false);


		private class EventCompare : IComparer
		{
			#region Implementation of IComparer

			int IComparer.Compare(object x, object y)
			{
				cEventLog.Event l = (cEventLog.Event)x;
				cEventLog.Event r = (cEventLog.Event)y;

				int result = r.TimeStamp.CompareTo(l.TimeStamp);
				if (result == 0)
				{
					result = l.Message.CompareTo(r.Message);
					if (result == 0)
					{
						result = l.MessageArgs.CompareTo(r.MessageArgs);
					}
				}

				return result;
			}

			#endregion
		}

		internal class SortByDate : IComparer
		{
			#region Implementation of IComparer

			int IComparer.Compare(object x, object y)
			{
				cEventLog.Event l = (cEventLog.Event)x;
				cEventLog.Event r = (cEventLog.Event)y;

				return r.TimeStamp.CompareTo(l.TimeStamp);
			}
			#endregion
		}

		internal void Clear()
		{
			lock (typeof(EventCache))
			{
				_eventCache.Clear();
				_eventHash.Clear();
				for (int i = 0; i < this._evtTypeCounter.Length; i++)
				{
					this._evtTypeCounter[i] = 0;
				}

				this._minEventDate = DateTime.MinValue;
			}
		}

		internal bool AddEvent(cEventLog.Event evt)
		{
			lock (typeof(EventCache))
			{
				bool result = false;

				// Once 500 level-1 entries are held, only events newer than the cut-off get in.
				// With the cut-off at 10:00, an event stamped 09:59 or exactly 10:00 is dropped.
				// The limit counts level 1 even when evt has another level.
				if (_evtTypeCounter[1] < 500 || evt.TimeStamp > _minEventDate)
				{
					int hash = evt.GetHashCode();

					// Duplicates are found by hash code alone, through a linear search; _eventHash
					// stays parallel to _eventCache.
					if (!_eventHash.Contains(hash))
					{
						this._eventCache.Add(evt);
						this._eventHash.Add(hash);

						int accLevel = evt.AccLevel;
						this._evtTypeCounter[accLevel]++;
						result = true;
					}
				}

				return result;
			}
		}

		internal void Sort()
		{
			lock (typeof(EventCache))
			{
				// SortByDate compares right to left, giving newest first, so the tail holds the
				// oldest entries.
				this._eventCache.Sort(_sortByDate);

				// Evicts from the tail whatever the level, so entries of other levels older than
				// the 500th level-1 entry are dropped too.
				while (_evtTypeCounter[1] > 500)
				{
					cEventLog.Event e = (cEventLog.Event)_eventCache[_eventCache.Count - 1];

					_eventHash.Remove(e.GetHashCode());
					_eventCache.RemoveAt(_eventCache.Count - 1);

					int accLevel = e.AccLevel;
					_evtTypeCounter[accLevel]--;
				}

				_minEventDate = ((cEventLog.Event)_eventCache[_eventCache.Count - 1]).TimeStamp;
			}
		}

		internal ArrayList GetEvents(cEventLog.AccessLevel level, int maxCount)
		{
			// Locks the same object as the other methods, so it excludes concurrent
			// AddEvent or Sort.
			lock (typeof(EventCache))
			{
				ArrayList result = new ArrayList();

				int numEvents = 0;
				foreach (cEventLog.Event evt in _eventCache)
				{
					// Takes entries at or below the requested level in the list's current order,
					// so maxCount keeps the newest only after Sort has run.
					if (evt.AccLevel <= (byte)level)
					{
						result.Add(evt);

						if (++numEvents >= maxCount)
						{
							break;
						}
					}
				}

				result.Sort(_sortByDate);

				return result;
			}
		}
	}
}
