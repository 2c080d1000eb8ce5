using nHardware;
using nWbHardware.Led;

namespace nWbHardware.Led
{
    class LedsPC : nHardware.Led.Leds
    {
        /// <summary>
        /// Each named light gets one OK bit and one error bit of its own. No bit is used by two
        /// lights, since all of them share one static field.
        /// </summary>
        public LedsPC() :base(new Led[] 
        {
            new LedPC(LedId.SYSTEM.ToString(),
			  LedPC.LptLed.Led1, LedPC.LptLed.Led2),
			new LedPC(LedId.REPORT.ToString(),
			  LedPC.LptLed.Led3, LedPC.LptLed.Led4),
			new LedPC(LedId.MEMORY.ToString(),
			  LedPC.LptLed.Led5, LedPC.LptLed.Led6),
			new LedPC(LedId.SMACOM.ToString(),
			  LedPC.LptLed.Led7, LedPC.LptLed.Led8),
			new LedPC(LedId.NETCOM.ToString(),
			  LedPC.LptLed.Led9, LedPC.LptLed.Led10),
			new LedPC(LedId.USBCOM.ToString(),
			  LedPC.LptLed.Led11, LedPC.LptLed.Led12)
        })
        { }
	}
}
