using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;

using OpenNETCF.Win32;
using OpenNETCF.ToolHelp;

using nWbLogging;

namespace nWebBox.Diagnostic
{
	public class Monitoring
	{
		#region Message constants

		private const string LogDevice = "WebBox";
		private const string LogCategory = "System";
		private const string LogModule = "Monitor";
		private const cEventLog.AccessLevel LogLevel = cEventLog.AccessLevel.Debug;

		#endregion

		private Timer timerMonitor;

		// Memory min/max measurements
		private uint minMemUsed;
		private uint minMemLoad;
		private uint maxMemUsed;
		private uint maxMemLoad;
		/// <summary>
		/// Set after the first high-load message and cleared only in TimerEndOfPeriod, so at most
		/// one message is logged per reporting period.
		/// </summary>
		private bool flagMemoryLoadMsg;  // for just one entry per timer period
		private DateTime maxMemUsedTimeStamp;

		public Monitoring()
		{
			
			// Initialize measurements
			minMemUsed = 0xFFFFFFFF;  		// initialize to maximum
			// 0x64 is 100, the highest possible load percentage.
			minMemLoad = 0x00000064;        // initialize to 100%
			maxMemUsed = 0x00000000;  		// initialize to minimum
			maxMemLoad = 0x00000000; 		// initialize to 0%
			
			// Make the first run shortly after startup and then 
			// at cycles of 30 seconds to monitor memory state.
			timerMonitor = new Timer(new TimerCallback(TimerCallback), null, 250, 30000);
		}
		

		/// <summary>
		/// Memory status structure used in P/Invoke call GlobalMemoryStatus().
		/// </summary>
		/// <remarks> Total memory, available physical/pagefile/virtual memory and time stamp 
		/// are retained under the respective property: Max,Min.
		/// </remarks>
		public struct MEMORYSTATUS
		{
			/// <summary>
			/// dwLength is never assigned and is passed as zero. Field order and widths must match
			/// the native structure for the marshaller.
			/// </summary>
			uint dwLength;
			public uint dwMemoryLoad;	// Global memory utilization (%)
			public uint dwTotalPhys;
			public uint dwAvailPhys; 	// available physical memory
			public uint dwTotalPageFile;
			public uint dwAvailPageFile; // available pagefile memory
			public uint dwTotalVirtual;
			public uint dwAvailVirtual; 	 // available virtual memory
		} ;
		
		[DllImport("coredll.dll", EntryPoint = "GlobalMemoryStatus", SetLastError = true)]
		public extern static void WbGlobalMemoryStatus(ref MEMORYSTATUS memStat);	    // references a MEMORYSTATUS structure

		
		#region Memory monitor

		public uint MaxMemUsed
		{
			get { return maxMemUsed; }
			set 
			{
				maxMemUsed = value;
				maxMemUsedTimeStamp = DateTime.Now;
			}
		}

		public DateTime MaxMemUsedTimeStamp
		{
			get { return maxMemUsedTimeStamp; }
		}

		private void TimerCallback(Object o) 
		{
			MonitorMem();
		}

		private void MonitorMem()
		{
			MEMORYSTATUS memStat = new MEMORYSTATUS();	/* contains memory statistics */

			WbGlobalMemoryStatus(ref memStat);
	
			// Retain maximum measurement
			if (maxMemUsed < (memStat.dwTotalPhys - memStat.dwAvailPhys))
			{
				// The property setter is used so that the timestamp of the peak is recorded too.
				this.MaxMemUsed = memStat.dwTotalPhys - memStat.dwAvailPhys;
				maxMemLoad = memStat.dwMemoryLoad;
			}
			
			// Retain minimum measurement
			if (minMemUsed > (memStat.dwTotalPhys - memStat.dwAvailPhys))
			{
				minMemUsed = memStat.dwTotalPhys - memStat.dwAvailPhys;
				minMemLoad = memStat.dwMemoryLoad;
			}

			// Log message memory load greater than 80%
			if (!flagMemoryLoadMsg && memStat.dwMemoryLoad > 80)
			{
				cEventLog.Add(cEventLog.EvType.Information, LogLevel, LogCategory, LogDevice, LogModule, evt.UnknownError,
					String.Format("Memoryload:{0}% - {1:#,#}bytes available", memStat.dwMemoryLoad, memStat.dwAvailPhys));
				flagMemoryLoadMsg = true;
			}
		}
		
		public void ReportMem(DateTime t)
		{
			cEventLog.Add(cEventLog.EvType.Information, LogLevel, LogCategory, LogDevice, LogModule, evt.UnknownError,
				"Memory usage Max: {0:#,#}bytes ({2}% at {1}) Min: {3:#,#} ", 
				this.maxMemUsed, this.maxMemUsedTimeStamp.ToString("HH:mm:ss"),
				this.maxMemLoad, this.minMemUsed);
				
		}

		/// <summary>
		/// Logs the period's min/max values, then resets them so the next period starts fresh. The
		/// elapsed milliseconds are stored in execTimes when it is given.
		/// </summary>
		public void TimerEndOfPeriod(DateTime t, Hashtable execTimes)
		{
			int ticks = Environment.TickCount;
			ReportMem(t);
			//Reset Measurements
			maxMemUsed = 0x00000000;  		// initialize to minimum
			maxMemLoad = 0x00000000; 		// initialize to 0%
			maxMemUsedTimeStamp = DateTime.Now;
			minMemUsed = 0xFFFFFFFF;  		// initialize to maximum
			minMemLoad = 0x00000064;        // initialize to 100%
			flagMemoryLoadMsg = false;
			if( execTimes != null )
				execTimes["TimerEndOfPeriod"] = Environment.TickCount - ticks;
		}

		#endregion

		#region Thread monitoring

		public static void ReportThreadCount( DateTime t, Hashtable execTimes )
		{
			int ticks = Environment.TickCount;
			// patch for the missing toolhelp.dll problem
			if( File.Exists("toolhelp.dll") ) 
			{
				// Locking on the type serialises calls across all instances, because the method is
				// static.
				lock(typeof(Monitoring))
				{
					try
					{
						uint pid = (uint)OpenNETCF.Diagnostics.Process.GetCurrentProcessID();
						cEventLog.Add(cEventLog.EvType.Information, LogLevel, LogCategory, LogDevice, LogModule, evt.UnknownError,
							String.Format("Thread count: {0}", ThreadEntry.GetThreads(pid).Length));
					}
					catch(MissingMethodException e)
					{
						cEventLog.Exception("ReportThreadCount", 
							"{0}: Maybe toolhelp.dll is missing or wrong.",
							e.Message);
					}
					catch(Exception e)
					{
						cEventLog.Exception("ReportThreadCount", 
							e.Message);
					}
				}
			}
			if( execTimes != null )
				execTimes["ReportThreadCount"] = Environment.TickCount - ticks;
		}

		#endregion

		#region PerfCounters

		/// <summary>
		/// Writes the Counters DWORD, 1 or 0, under the .NET CF PerfMonitor key, creating the key
		/// if it does not exist. Any errors are only logged as debug messages.
		/// </summary>
		public static void SetPerfCounters(bool perfOn)
		{
			int perfOnDword;
			string keyName = @"SOFTWARE\Microsoft\.NETCompactFramework\PerfMonitor";

			if (perfOn)
				perfOnDword = 0x00000001;
			else
				perfOnDword = 0x00000000;
			try
			{
				RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName);
				key.SetValue("Counters", perfOnDword, RegistryValueKind.DWord);
				if (perfOn)
					cEventLog.DebugMsg("Monitoring", "Performance Counters On");
				else
					cEventLog.DebugMsg("Monitoring", "Performance Counters Off");
			}
			catch (Exception e)
			{
				cEventLog.DebugMsg("Monitoring", e.Message);
			}
		}

		#endregion

	}
}
