/*
 * A static archive that gathers public and private mean values, test values and parameter changes
 * into one shared cArchivesDB, then writes them out as zipped XML. Every method that reads or
 * writes _db, except SetAveragingInterval, holds lock(typeof(cArchives)). StoreData(timeStamp,
 * execTimes) hands the timestamp to a worker thread that runs the parameterless StoreData. The
 * worker calculates means, writes each non-empty table to a file, passes the public means to the
 * alarming system and clears the tables. Pause and Continue decide whether the worker does
 * anything.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using nFileManager;
using nWbLogging;
using nHardware;

namespace nDataBase
{
	public class cArchives
	{
		/// <summary>
		/// This is the single store shared by all callers and the worker thread, which is why it is
		/// accessed under the type lock.
		/// </summary>
		private static nDataBase.ArchivesDB.cArchivesDB _db = new nDataBase.ArchivesDB.cArchivesDB();

		internal static bool ArchivesRun = true;
		internal static bool ArchivesBusy = false;
		internal static bool ArchivesPause = false;
		private static Thread _storeThread = null;
		private static DateTime _callTimestamp;


		public cArchives()
		{
			
		}

		public static void Abort()
		{
			lock (typeof(cArchives))
			{
				ArchivesRun = false;
			}
		}
		public static void Pause()
		{
			lock (typeof(cArchives))
			{
				ArchivesPause = true;
			}
		}
		public static void Continue()
		{
			lock (typeof(cArchives))
			{
				ArchivesPause = false;
			}
		}
		public static void ResetAll()
		{
			lock (typeof(cArchives))
			{
				_db.Clear();
			}
		}

		#region Mean (private and public for web presentation)

		/// <summary>
		/// Used to store instantaneous values for ODB (Sunny Explorer)
		/// </summary>
		public static void AddPrivateMean(DateTime timeStamp, string datKey, decimal decVal)
		{
			lock (typeof(cArchives))
			{
				_db.dtMeanPrivate.AddItem(datKey, decVal);
			}
		}

		public static void AddPublicMean(DateTime timeStamp, string datKey, decimal decVal)
		{
			lock (typeof(cArchives))
			{
				_db.dtMeanPublic.AddItem(datKey, decVal);
			}
		}

		#endregion
		#region Test

		public static void AddTest(DateTime timeStamp, string datKey, decimal decVal)
		{
			lock (typeof(cArchives))
			{
				_db.dtTest.AddItem(datKey, decVal);
			}
		}

		#endregion
		#region Parameter

		public static string BuildParamKey(string devKey, string chKey)
		{
			return devKey + ':' + chKey;
		}

		/// <summary>
		/// Unlike the cParameterDB tables, this table takes the caller's timestamp and the raw
		/// object value.
		/// </summary>
		public static void AddParameter(string devKey, string chName, object objValue, 
			DateTime timeStamp)
		{
			string key = BuildParamKey(devKey, chName);

			lock (typeof(cArchives))
			{
				_db.dtParameterChanges.AddItem(key, objValue, timeStamp);
			}
		}
		#endregion

		public static void SetAveragingInterval(int meanPeriod)
		{
			// Sets the same averaging period on all three mean tables. It runs without taking the
			// lock.
			_db.dtMeanPublic.MeanPeriod = meanPeriod;
			_db.dtMeanPrivate.MeanPeriod = meanPeriod;
			_db.dtTest.MeanPeriod = meanPeriod;
		}


		public static void StoreData(DateTime timeStamp, Hashtable execTimes)
		{
			if (_storeThread == null)
			{
				IWatchdog wd = cHardware.CreateWatchdog("StoreData");
				// A watchdog task covers only the thread launch. It is stopped and deleted before
				// this method returns.
				wd.StartTask(300); 
				// The elapsed ticks stored in execTimes cover creating and starting the worker.
				// The store itself runs afterwards on that thread.
				int ticks = Environment.TickCount;

				_storeThread = new Thread(new ThreadStart(StoreData));
				// The timestamp is set before Start so that the worker reads it at its first
				// statement.
				_callTimestamp = timeStamp;
				_storeThread.Start();
				
				if (execTimes != null) execTimes["StoreData"] = Environment.TickCount - ticks;

				_storeThread = null;
				wd.StopTask();
				wd.DeleteTask();
			}
		}

		/// <summary>
		/// Used as thread main to detect threaded errors!
		/// </summary>
		public static void StoreData()
		{
			// The timestamp is copied before the lock is taken. While the lock is held, Add calls
			// from other threads block until every file has been written.
			DateTime timeStamp = _callTimestamp;

			lock (typeof(cArchives))
			{
				try
				{
					// ================ Mean values ==============

					if (!ArchivesPause)
					{
						ArchivesBusy = true;
			
						#region Mean values (with alarming)
					
						if (_db.dtMeanPublic.Count > 0)
						{
							// Means are calculated for this timestamp before the table is
							// serialized to XML.
							_db.dtMeanPublic.CalcMeanValues(timeStamp);

							MemoryStream xmlPub = new MemoryStream();
							_db.GetMeanPublicXml(xmlPub);
							cFileManager.WriteXmlToZip(Drive.FileSystem, "\\public", 
								"Mean", timeStamp, xmlPub);

							//====== Alarming system, new version (2007-08-22) ======

							nWebBox.Diagnostic.ActiveAlarming.ReadAllValues(ref _db.dtMeanPublic) ;
							// The table is cleared after alarming has read the values by ref and
							// before alarms are evaluated and messages are sent.
							_db.dtMeanPublic.Clear();

							nWebBox.Diagnostic.ActiveAlarming.EvaluateAllAlarming() ;
							nWebBox.Diagnostic.ActiveAlarming.SendAlarmingMessage();
						}
						
						#endregion
				
						// ================ Instant mean values ==============
					
						#region Private Mean
				
						if (_db.dtMeanPrivate.Count > 0)
						{
							// Without this flag, private means are not written, but the table is
							// still cleared below, so those values are dropped.
							if (nWebExchange.cWebExchange.SendRENMENOMeanChan)
							{
								_db.dtMeanPrivate.CalcMeanValues(timeStamp);
					
								MemoryStream xmlPriv = new MemoryStream();
								_db.GetMeanPrivateXml(xmlPriv);
								cFileManager.WriteXmlToZip(Drive.FileSystem, "\\private", 
									"MeanRenmeno", timeStamp, xmlPriv);
							}
							_db.dtMeanPrivate.Clear();
						}

						#endregion
				
						// ================ Test values ==============
						
						#region Test values

						if (_db.dtTest.Count > 0)
						{
							// Unless all test channels are to be sent, channels matching
							// "RENMENO-" are removed before the means are calculated.
							if (!nWebExchange.cWebExchange.SendAllTestChan)
								_db.dtTest.DeleteChannels("RENMENO-");

							_db.dtTest.CalcMeanValues(timeStamp);

							// If removing the "RENMENO-" channels empties the table, nothing is
							// written, and the table is not cleared either.
							if (_db.dtTest.Count > 0)
							{
								MemoryStream xmlTest = new MemoryStream();
								_db.GetTestXml(xmlTest);
								cFileManager.WriteXmlToZip(Drive.FileSystem, "\\private", 
									"Test", timeStamp, xmlTest);

								_db.dtTest.Clear();
							}
						}

						#endregion

						#region Parameter changes

						// Parameter changes are written whenever any exist, with no flag check.
						if (_db.dtParameterChanges.Count > 0)
						{
							MemoryStream xmlParam = new MemoryStream();
							_db.GetParameterXml(xmlParam);
								cFileManager.WriteXmlToZip(Drive.FileSystem, "\\private", 
								"Param", timeStamp, xmlParam);

							_db.dtParameterChanges.Clear();
						}

						#endregion

						// This is reached only when no exception was thrown; otherwise
						// ArchivesBusy stays true.
						ArchivesBusy = false;
					}
				}
				catch(Exception ex)
				{
					// Only the message is logged. Tables that were not yet cleared keep their data
					// for the next run.
					cEventLog.Exception("cArchives.StoreData", ex.Message);
				}
			}
		}

	}
}
