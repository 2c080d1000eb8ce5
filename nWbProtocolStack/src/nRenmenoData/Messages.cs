/*
 * Routes data-layer user messages to subscribers: Exception and UserMessage pass a msg value and
 * arguments through one static delegate, so each registered handler receives them.
 */
using System;
using nWbLogging;

namespace nRenmenoData
{
	/// <summary>
	/// User messages of the data layer
	/// </summary>
	internal class Messages
	{
        internal delegate void ComMessage(msg msgIdx, params object[] args);

		private static ComMessage _EvComMessage;

		internal static event ComMessage EvComMessage
		{
			add { _EvComMessage += value; }
			remove { _EvComMessage -= value; }
		}

        #region methods

		/// <param name="exSource"></param>
		/// <param name="exMsg"></param>
		internal static void Exception(string exSource, string exMsg) 
		{
			UserMessage(msg.msgEXCEPTION, exSource, exMsg);
		}

		/// <param name="msgIdx"></param>
		/// <param name="args"></param>
        internal static void UserMessage(msg msgIdx, params object[] args) 
        {
            // With no subscriber attached, the message is dropped without error.
            if(_EvComMessage != null) _EvComMessage(msgIdx, args);
        }
        #endregion methods

	}
}
