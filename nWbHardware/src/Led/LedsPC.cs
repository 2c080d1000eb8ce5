/*
 * Builds the PC set of status lights, one LedPC per LedId name. Each light drives a pair of LptLed
 * lines, one for its OK colour and one for its error colour, and alias names in LedId reach the
 * same objects.
 */
using System;
using nHardware;

namespace nWbHardware.Led
{
    class LedsPC : nWbHardware.Led.Leds
    {
        /// <summary>
        /// SetLpt sends only bits 0 to 11 to the port, which covers lines up to Led12. So only the
        /// first six lights show on the parallel port; the rest change only the bit field.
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
			  LedPC.LptLed.Led11, LedPC.LptLed.Led12),
			new LedPC(LedId.SDCard.ToString(),
			  LedPC.LptLed.Led13, LedPC.LptLed.Led14),
			new LedPC(LedId.GPRS.ToString(),
			  LedPC.LptLed.Led15, LedPC.LptLed.Led16),
			new LedPC(LedId.SMANET.ToString(),
			  LedPC.LptLed.Led17, LedPC.LptLed.Led18),
			new LedPC(LedId.Blue.ToString(),
			  LedPC.LptLed.Led19, LedPC.LptLed.Led20),
			new LedPC(LedId.Right.ToString(),
			  LedPC.LptLed.Led21, LedPC.LptLed.Led22)
        })
        {
            // A light with two names (SDCard, SdCard) answers to both.
            foreach (string name in Enum.GetNames(typeof(LedId)))
                if (this[name] == null)
                    this[name] = this[((LedId)Enum.Parse(typeof(LedId), name)).ToString()];
        }
	}
}
