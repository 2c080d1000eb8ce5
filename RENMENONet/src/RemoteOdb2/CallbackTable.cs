/*
 * Maps ODB2 event-handler ids to callback delegates and calls the callback registered for an
 * incoming event.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using RENMENO.Net.OdbCom;

namespace RENMENO.Net.RemoteOdb2
{
    /// <summary>
    /// CallbackTable
    /// </summary>
    public class CallbackTable
    {
        /// <summary>
        /// Keys are boxed UInt16 values. A lookup with a boxed int of the same number does not
        /// match, because the key types differ.
        /// </summary>
        private Hashtable _eventDelegates = new Hashtable();

		public CallbackTable()
		{
		}

		public void AddEvent(UInt16 id, odb_EventCallbackHandler eventHandler)
		{
           // Adding an id that already exists replaces its callback.
           _eventDelegates[id] = eventHandler;
		}
		
		public void RemoveEvent(UInt16 id)
		{
            if(_eventDelegates.Contains(id))
			{
               _eventDelegates.Remove(id);
			}
		}

        /// <summary>
        /// handle ODB2-Event
        /// </summary>
        /// <param name="evtHdlID"></param>
        /// <param name="Event"></param>
        /// <returns></returns>
        public Int16 InvokeEvent(UInt16 evtHdlID, odb_EventStruct Event)
		{
			// The `as` cast yields null for an unknown id. InvokeEvent then returns -1 without
			// calling anything; it returns 0 after a callback runs.
			odb_EventCallbackHandler eventMethod = _eventDelegates[evtHdlID] as odb_EventCallbackHandler;
			if (eventMethod != null)
			{
				eventMethod.Invoke(Event);
				return 0;
			}

			return -1;
		}
    }
}
