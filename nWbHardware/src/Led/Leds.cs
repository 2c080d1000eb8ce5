/*
 * Keeps LEDs in a Hashtable keyed by each LED's name and offers group operations. SetAll first
 * stops a running spin animation and waits for its thread to finish, then sets every LED to one
 * state. Spin starts a background thread that walks the LEDs in the order of the LedId names,
 * lighting one at a time over a background color, until SetAll clears the spinning flag.
 */
using System;
using System.Collections;
using System.Threading;

using OpenNETCF;

namespace nWbHardware.Led
{
	public class Leds : Hashtable, nHardware.ILeds
	{
		/// <summary>
		/// Each element is cast to Led, and an element whose name is already present replaces the
		/// earlier entry.
		/// </summary>
		protected Leds(nHardware.ILed[] ledList)
		{
			spinning = false;
			spin = null;
			
			foreach(nHardware.ILed led in ledList)
			{
				Led tmpLed = (Led)led;               
				this[tmpLed.Name] = tmpLed;
			}
		}
		
		public void SetAll(nHardware.LedState state)
		{
			lock (this)
			{
				// stop possibe spinning
				if (spinning)
				{
					spinning = false;
					// Spinning sets spin to null as its last step, so this poll ends only after
					// that thread has turned all LEDs off.
					while (spin != null)
					{
						Thread.Sleep(50);
					}
				}
				
				foreach (Led led in this.Values)
					led.State = state;
			}
		}
		
		// Led spinning
		private bool			spinning;
		private nHardware.LedState	spinColor = nHardware.LedState.GREEN;
		private nHardware.LedState	spinBackColor;
		private nHardware.LedSpinType	spinType;
		private Thread			spin;
		
		/// <summary>
		/// If a spin thread is already running, only the color, background and type change, and the
		/// running loop picks them up on its next step.
		/// </summary>
		public void Spin(nHardware.LedSpinType Type, nHardware.LedState Color, nHardware.LedState BackColor)
		{
			spinColor = Color;
			spinBackColor = BackColor;
			spinType = Type;

			if (spin == null)
			{
				spinning = true;
				spin = new Thread(new ThreadStart(Spinning));
				spin.Start();
			}
		}
		
		private void Spinning()
		{
			// These names are used as Hashtable keys below, so each LedId name is expected to
			// match a stored LED name.
			string[] names = EnumEx.GetNames(typeof(nHardware.LedId));
			
			Led prevLed = null;
			
			foreach (Led led in this.Values)
				led.State = spinBackColor;
			
			while (spinning)
			{
				switch (spinType)
				{
					case nHardware.LedSpinType.NightRider:
						// NightRider sweeps forward over all names and back over the inner ones,
						// lighting each for 250 ms, so the end LEDs are not lit twice in a row.
						for (int i=0; i<names.Length; i++)
						{
							if (!spinning)
								break;
							Led led = (Led)this[names[i]];
							led.State = spinColor;
							
							Thread.Sleep(250);
							led.State = spinBackColor;
						}
						for (int i=names.Length-2; i>0; i--)
						{
							if (!spinning)
								break;
							Led led = (Led)this[names[i]];
							led.State = spinColor;
							
							Thread.Sleep(250);
							led.State = spinBackColor;
						}
						break;
					default:
						foreach (string name in names)
						{
							if (!spinning)
								break;
							
							if (prevLed != null) 
								prevLed.State = spinBackColor;
							
							Led led = (Led)this[name];
							led.State = spinColor;
							
							Thread.Sleep(250);
							
							prevLed = led;
						}
						break;
				}
			}
			foreach (Led led in this.Values)
				led.State = nHardware.LedState.OFF;

			spin = null;
		}
		
		#region ILeds Members
		/// <summary>
		/// Typed access by LedId, using the enum name as the Hashtable key.
		/// </summary>
		public nHardware.ILed this[nHardware.LedId name]
		{
			get
			{
				return (nHardware.ILed) base[name.ToString()];
			}
			set
			{
				base[name.ToString()] = value;
			}
		}
		#endregion
	}
}
