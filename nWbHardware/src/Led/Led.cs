/*
 * Drives one LED from a timer that fires every 100 ms and applies one of two states according to a
 * blink pattern. Blink stores a pattern under the instance lock and restarts it. On the timer
 * thread, Blinking shows state1 for period1 ms, then state2 for period2 ms. After cycles full
 * cycles it turns the LED off, and cycles 0 means the pattern never ends. Subclasses supply the
 * hardware calls for off, green, red and orange.
 */
using System.Threading;

namespace nWbHardware.Led
{
	internal abstract class Led 
		: nHardware.ILed
	{
		public const uint	ENDLESS = 0;
		private const uint	LOOP_TIME = 100;
		
		private uint		count;
		private string		name;
		private nHardware.LedState	state1;
		private nHardware.LedState	state2;
		private uint		period1;
		private uint		period2;
		private uint		cycles;
		private uint		cycleCnt;
		private Timer 		blink;
		
		protected abstract void Off();
		protected abstract void Green();
		protected abstract void Red();
		protected abstract void Orange();
		
		public Led(string name)
		{
			this.name = name;
			state1 = nHardware.LedState.OFF;
			state2 = nHardware.LedState.OFF;
			period1 = 0;
			period2 = 0;
			count = 0;
			// Starts at once and repeats every LOOP_TIME ms, so patterns are timed in 100 ms
			// steps.
			blink = new Timer(new TimerCallback(Blinking), null, 0, LOOP_TIME);
		}
		~Led()
		{
			Set(nHardware.LedState.OFF);
		}
		private void Set(nHardware.LedState state)
		{
			switch (state)
			{
				case nHardware.LedState.GREEN:
					Green();
					break;
				case nHardware.LedState.RED:
					Red();
					break;
				case nHardware.LedState.ORANGE:
					Orange();
					break;
				// Any state other than green, red or orange turns the LED off.
				default:
					Off();
					break;
			}
		}
		
		#region ILed members		
		public virtual nHardware.LedState State
		{
			get { return this.state1; }
			
			// With both states equal and period1 at 0, Blinking applies state1 on every tick,
			// giving a steady color.
			set
			{
				this.state1 = value;
				this.state2 = value;
				this.Blink(value, 0);
			}
		}
		
		public string Name
		{
			get { return name; }
		}
		#endregion
		
		/// <summary>
		/// Example with Blink(RED, 300, OFF, 200, 2): the ticks at count 0, 100 and 200 show red
		/// and the ticks at 300 and 400 show off. Then count resets and cycleCnt rises, and after
		/// two cycles every tick sets OFF.
		/// </summary>
		private void Blinking(object o)
		{
			lock(this)
			{
				if ((cycles == 0) || (cycleCnt < cycles))
				{
					if ((period1 == 0) || (count < period1))
					{
						// state 1 
						Set(state1);
					}
					else if ((period2 == 0) || (count >= period1))
					{
						// state 2
						Set(state2);
					}

					// Tested after count is advanced, so one cycle lasts period1+period2 ms. For
					// example, 200+200 gives 400 ms.
					count += LOOP_TIME;

					if (count >= (period1 + period2))
					{
						count = 0;
						cycleCnt++;
					}
				}
				else 
				{
					Set(nHardware.LedState.OFF);
				}
			}
		}
		public void Blink(nHardware.LedState state1, uint period1, nHardware.LedState state2, uint period2, uint cycles)
		{
			lock(this)
			{
				this.state1 = state1;
				this.period1 = period1;
				this.state2 = state2;
				this.period2 = period2;
				this.cycles = cycles;
				this.count = 0;
				this.cycleCnt = 0;
			}
		}
		public void Blink(nHardware.LedState state1, uint period1, nHardware.LedState state2, uint period2)
		{
			this.Blink(state1, period1, state2, period2, 0);
		}
		/// <summary>
		/// Uses the same period for both halves, alternating with off, endlessly.
		/// </summary>
		public void Blink(nHardware.LedState state1, uint period1)
		{
			this.Blink(state1, period1, nHardware.LedState.OFF, period1, 0);
		}
		/// <summary>
		/// Default blink: 200 ms on, 200 ms off, endless.
		/// </summary>
		public void Blink(nHardware.LedState state1)
		{
			this.Blink(state1, 200, nHardware.LedState.OFF, 200, 0);
		}
	}
}
