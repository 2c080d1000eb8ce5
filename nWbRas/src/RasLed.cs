using nHardware;

namespace nWbRas
{
	/// <summary> Helper class to use the OQO model 02 and 2+ LED indications.</summary>
	/// <remarks> This class is used by the WebBox class internally, you don't need to
	/// handle this stuff.</remarks>
	internal class RasLed
	{
		/// <summary>
		/// Holds one saved state. Calling Error or ServerConnected twice before Restore overwrites
		/// it with the amber or blinking state, and Restore then brings that back.
		/// </summary>
		private static LedState ledState;

		private RasLed()
		{
		}

		private static ILed Led
		{
			get
			{
				// Every indication here uses the right LED only.
				return cHardware.Led[LedId.Right];
			}
		}

		public static void Restore()
		{
			Led.State = ledState;
		}

		public static void Error()
		{
			// The current state is saved before the change, so Restore can put it back.
			ledState = Led.State;
			Led.State = LedState.Amber;
		}

		public static void ServerConnected()
		{
			ledState = Led.State;
			// Blinks between amber and green, 300 ms each way.
			Led.Blink(LedState.Amber, 300, LedState.Green, 300);
		}
	}
}
