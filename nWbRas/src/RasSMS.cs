using System;
using nHardware;

namespace nWbRas
{
	/// <summary>
	/// Summary description for RasSMS.
	/// </summary>
	public class RasSMS
	{
		/// <summary>
		/// TimeOut in seconds for the send SMS function. Default is 60 seconds.
		/// </summary>
		public int TimeOut
		{
			get { return _timeOut; }
			set
			{
				_timeOut = value;
				// The new timeout goes to RasManager right away only while the modem is held for
				// the GSM query that SendSMS uses; otherwise it only takes effect on the next
				// send.
				if (RasManager.CurrentModemState == ModemState.QueryingGsmNetwork)
					RasManager.TimeOut = value;
			}
		}

		/// <summary>
		/// The field is static and shared, although the property is an instance member and the
		/// constructor is private.
		/// </summary>
		private static int _timeOut = 60;

		private RasSMS()
		{
		}

		/// <summary>
		/// Connect to the RAS and send an SMS to phoneNumber. If a connection does not exists one will be
		/// returned.
		/// </summary>
		/// <param name="phoneNumber">The phone number of the unit to whom to send the message.</param>
		/// <param name="messageBody">The message to send.</param>
		public static bool SendSMS(string phoneNumber, string messageBody)
		{
			bool notConnected = false;
			// Trim throws on a null phoneNumber; an empty or all-blank number returns false
			// without touching the modem.
			if (phoneNumber.Trim() == String.Empty)
				return false;

			RasManager.DebugMsg("RasSMS.SendSMS", "Sending SMS.");

			RasManager.SetError(ModemError.NoError);
			IModem modem = RasManager.Modem;
			if (modem != null && modem.State == ModemState.Connected)
			{
				// A live data connection is dropped so the SMS can use the modem; notConnected
				// records that it is to be redialled afterwards.
				RasManager.AbortConnections();	// will also close the modem
				notConnected = true;
			}
			else
				modem = RasManager.RequestModem(ModemState.QueryingGsmNetwork);	// GSmNetwork seems enough

			// With a fake modem nothing is sent and the result is false with NoModemAvailable.
			if (modem != null && !RasManager.FakeModem)
			{// we've got one
				bool sent = true;
				try
				{
					// The timer is armed before the modem state is changed, so a send that hangs
					// still hits the timeout.
					RasManager.StartTimer(_timeOut);


					modem.State = ModemState.QueryingGsmNetwork;	// set the right state for the modem
					RasManager.SetError(ModemError.NoError);

					if (RasManager.Modem.SendSMS(phoneNumber, messageBody) != ModemError.NoError)
					{
						RasManager.DebugMsg("RasSMS", "SendSMS ERROR");
						sent = false;
					}
					else
						RasManager.DebugMsg("RasSMS", "SendSMS OK");
				}
				catch (ArgumentException )
				{ sent = false; }
				finally
				{
					// The modem is released on every path, including a send error, so a failed
					// send does not keep it locked.
					RasManager.ReleaseModem(ModemState.QueryingGsmNetwork);
				}

				if (notConnected)
				{
					// Redialling runs after every send attempt, whether or not the SMS was sent.
					RasClient.Connect();
					modem = RasManager.RequestModem(ModemState.Connected);
				}

				return sent;
			}
			else
			{
				RasManager.SetError(ModemError.NoModemAvailable);
				return false;
			}
		}
	}
}
