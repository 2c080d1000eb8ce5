/*
 * Acts as the bus master on top of the Renmeno data layer. It owns a device database and an
 * Operations object built on it, runs a background thread that moves between operating modes
 * (initialize, detect, poll, set parameters or limits, pause, quit), and relays data, activity and
 * list-change events upward. Callers plug in handlers for limits, parameters, time, device
 * properties and plant or channel-info storage, and a handler left unset gives false, an empty
 * string or local time. Public requests mostly write ForceMasterOpMode and break the data layer's
 * current activity; the thread adopts that mode on its next pass and then falls back to detection
 * or polling. Binary transfers share one BinDataPollDevice job, which is replaced only while it is
 * idle.
 */
using System;
using System.Collections;
using System.Threading;
using nWbLogging;
using static nWbProtocolStack.RenmenoNetStack;
using nHardware;

namespace nRenmenoData
{
	namespace Master
	{
		public class RenmenoDataMaster
		{
			/// <summary>
			/// Shared data layer, also handed to Operations. Here it supplies packet events,
			/// activity breaks, the collision timeout and channel-info deserialization.
			/// </summary>
			private RenmenoData _HdlRenmenoData;

			/*
			 *	define event related to Upload Data from RenmenoDevices (Master module) 
			 */
			public delegate void ComMessage(msg msg, params object[] args);
			/// <summary>
			/// Raised with the same message and arguments for every message the Messages sub layer
			/// reports.
			/// </summary>
			public event ComMessage EvComMessage;

			/*
			 * define Event to User set limitation
			 */
			public delegate bool DownloadLimits(byte[] binData);
			/// <summary>
			/// Optional callback that supplies limit data; when it is unset, every limits request
			/// from Operations gets false.
			/// </summary>
			private DownloadLimits DownloadLimitsHdl;
			public void SetDownloadLimitsHandler(DownloadLimits hdl)
			{
				DownloadLimitsHdl=hdl;
			}
			private bool DownloadLimitsHandler(byte[] binData)
			{
				if (DownloadLimitsHdl!=null) return DownloadLimitsHdl(binData);
				else return false;
			}
			/// <summary>
			/// Passes the request on only when no detection is running or pending and no forced
			/// parameter write is outstanding; otherwise the call is dropped without notice.
			/// </summary>
			public void ForceSetLimits()
			{
				if (IsDetectionRunning==false && ForceSetParameterDone==true)
					cmd.ForceSetLimits();
			}
			/// <summary>
			/// True when SET_LIMITS is neither waiting to be adopted nor the mode the master thread
			/// is executing.
			/// </summary>
			public bool ForceSetLimitsDone
			{
				get {return (ForceMasterOpMode!=OpMode.SET_LIMITS && MasterOpMode != OpMode.SET_LIMITS );}
			}

			public delegate bool DownloadParameter(string devKey, ref ArrayList dataValues);
			private DownloadParameter DownloadParameterHdl;
			public void SetDownloadParameterHandler (DownloadParameter hdl)
			{
				DownloadParameterHdl= hdl;
			}
			private bool DownloadParameterHandler(string DevKey, ref ArrayList DataValues)
			{
				if (DownloadParameterHdl!=null) return DownloadParameterHdl(DevKey, ref DataValues);
				else return false;
			}
			/// <summary>
			/// Ignored while a limits write is pending or running; otherwise queues SET_PARAMETER
			/// for the master thread and calls BreakActivity on the data layer.
			/// </summary>
			public void ForceSetParameter ()
			{
				if (ForceSetLimitsDone)
				{
					ForceMasterOpMode=OpMode.SET_PARAMETER;
					_HdlRenmenoData.BreakActivity();
				}
			}
			/// <summary>
			/// True when SET_PARAMETER is neither waiting to be adopted nor being executed.
			/// </summary>
			public bool ForceSetParameterDone
			{
				get {return (ForceMasterOpMode!=OpMode.SET_PARAMETER && MasterOpMode != OpMode.SET_PARAMETER );}
			}


			public delegate System.DateTime GetUTCSystemTime	();
			private	GetUTCSystemTime GetUTCSystemTimeHdl;
			public void SetUTCSystemTimeHandler ( GetUTCSystemTime hdl )
			{
				GetUTCSystemTimeHdl=hdl;
			}
			/// <summary>
			/// Without a handler this returns the local DateTime.Now, not a UTC value.
			/// </summary>
			private System.DateTime GetUTCSystemTimeHandler()
			{
				if (GetUTCSystemTimeHdl!=null) return GetUTCSystemTimeHdl();
				else return DateTime.Now;
			}

			public delegate string					GetDevProperty	(string key, string property);
			private	GetDevProperty GetDevPropertyHdl;
			public void SetDevPropertyHandler ( GetDevProperty hdl )
			{
				GetDevPropertyHdl=hdl;
			}
			/// <summary>
			/// An unset handler yields string.Empty; the plant methods compare this result with
			/// "true", so a device then counts as having no binary-info support.
			/// </summary>
			private string GetDevPropertyHandler(string key, string property)
			{
				if (GetDevPropertyHdl!=null) return GetDevPropertyHdl( key , property );
				else return string.Empty;
			}

			public string FavoriteDevice
			{
				get { return cmd.FavoriteDevice; }
				set { cmd.FavoriteDevice=value; }
			}

			/// <summary>
			/// Each upload event returns its subscriber's result, and the forwarding method returns
			/// false when nobody subscribed.
			/// </summary>
			public delegate bool UploadData(System.DateTime timeStamp, string devKey, ArrayList dataValues);
			public event UploadData EvNewSpotValues;
			public event UploadData EvNewParameterValues;
			public event UploadData EvNewTestValues;
			public event UploadData EvNewBinInfoValues;
			public delegate bool UploadBinData(System.DateTime timeStamp, string devKey, byte index, int start, int size, byte[] dataPart);
			public event UploadBinData EvNewBinDataValues;
			public delegate bool UploadBinDataConfig(System.DateTime timeStamp, string devKey, byte index, int start, int size);
			public event UploadBinDataConfig EvNewBinDataValuesConfig;
			public delegate bool UploadBinDataComplete(System.DateTime timeStamp, string devKey, byte index, int size);
			public event UploadBinDataComplete EvNewBinDataValuesComplete;

			internal delegate void RecorderIF(RenmenoData.cDevInfo devInfo, byte[] buf);
			/// <summary>
			/// Receives raw device buffers passed on by OnEvNewRawData.
			/// </summary>
			internal event RecorderIF EvToRecorder;

			public delegate void RefreshTrigger();
			public event RefreshTrigger EvDeviceListRefresh;
			public event RefreshTrigger EvTypeListRefresh;

			/// <summary>
			/// Raised without arguments for each master packet the data layer reports as sent or
			/// received.
			/// </summary>
			public event Signal EvTxActivity;
			public event Signal EvRxActivity;

			public struct ChannelDataArray
			{
				public string ChName;
				public decimal[] decArr;
			}

			private string				_StackName=	"unknown";
			public string StackName
			{
				get {return _StackName;}
			}

			private DataBase db;

			/// <summary>
			/// Set to DateTime.Now whenever the matching database list reports a change; it stays
			/// MinValue until then.
			/// </summary>
			private DateTime _DeviceListChangedAt = DateTime.MinValue;
			private DateTime _TypeListChangedAt   = DateTime.MinValue;

			/// <summary>
			/// Copied to the data layer's MasterCollisionTimeout by the property setter and again
			/// each time the master thread starts.
			/// </summary>
			private int _IdleTimeOnMasterCollision =5*60*1000; //default: 5 minutes

			public bool AutoGetBin
			{
				get  { return db.Settings.boolAutoGetBin;  }
				set  { db.Settings.boolAutoGetBin=value;  }
			}

			/// <summary>
			/// The database must exist before Operations, which receives it, and before the network
			/// address is set, because that setter writes into db.Settings.
			/// </summary>
			public RenmenoDataMaster(string ProtStackName, RenmenoData  HdlRenmenoData)
			{
				_StackName=ProtStackName;
				_HdlRenmenoData=HdlRenmenoData;

				InitDbIf();
				InitOpIf();

				RenmenoDataNetAdr=DEFAULT_NET_ADDRESS;

				//forward event from sub layer to top layer of Renmeno stack
				Messages.EvComMessage +=new Messages.ComMessage(this.HdlSubLayerComMessage);

				//forward event from sub layer to top layer of Renmeno stack
				_HdlRenmenoData.EvMasterRxPacket += new Signal(OnRxPacket);
				_HdlRenmenoData.EvMasterTxPacket += new Signal(OnTxPacket);
			}

			/////////////////////////////////////
			// Store/read binary data 
			/////////////////////////////////////
			public delegate bool ReadBinary(string name, out byte[] binDat);
			public delegate bool StoreBinary(string name, byte[] binDat);
			/// <summary>
			/// Both handlers are stored on Operations; MasterReadPlant also uses readCInfo to load
			/// channel info for device types not yet known.
			/// </summary>
			public void SetCInfoStorageHandler(ReadBinary readFct, StoreBinary storeFct)
			{
				cmd.readCInfo=readFct;
				cmd.storeCInfo=storeFct;
			}

			///////////////////////////////////////////////////////
			//  Helper functions for storing and loading of plant
			///////////////////////////////////////////////////////
			public delegate bool StorePlant(string name, RenmenoData.cDevInfo[] devList);
			public delegate bool ReadPlant(string name, out RenmenoData.cDevInfo[] devList);
			private StorePlant storePlant;
			private ReadPlant  readPlant;

			/// <summary>
			/// Without these handlers MasterStorePlant and MasterReadPlant do nothing and return
			/// false.
			/// </summary>
			public void SetPlantStorageHandler(ReadPlant readFct, StorePlant storeFct)
			{
				readPlant	=readFct;
				storePlant	=storeFct;
			}

			////////////////////////////////////////////////
			// Setters for IP-Settings
			////////////////////////////////////////////////
			public string RenmenoDataNetAdr
			{
				get {
					// Joined as bus/string/master, so the default "0/0/254" reads back as bus 0,
					// string 0, master 254.
					return string.Format("{0}/{1}/{2}",db.Settings.NetAdrBus,db.Settings.NetAdrString, db.Settings.NetAdrMaster);
				}
				set {
					string adr=value;
					string[] dual=adr.Split('/');
					// A value without exactly three slash-separated parts is ignored. byte.Parse
					// throws on a part that is not a number from 0 to 255, and any parts before it
					// are already written.
					if (dual.Length==3) 

					{
						db.Settings.NetAdrBus=byte.Parse(dual[0]);
						db.Settings.NetAdrString=byte.Parse(dual[1]);
						db.Settings.NetAdrMaster=byte.Parse(dual[2]);
					}
				}
			}

			////////////////////////////////////////////////
			// Setters for Other operation specific settings
			////////////////////////////////////////////////
			public byte Devices
			{
				// Expected device count; the master thread keeps choosing detection while the
				// database holds fewer devices than this.
				get {return db.Settings.bDevices;}
				set {db.Settings.bDevices=value;}
			}
			private const ushort MAX_DEVICES			=50;
			private const ushort MAX_CHANNELS			=50000;
			private const ushort MAX_CINFO_SIZE			=60000;
			private const int DEVICE_OFFLINETIME		=10;

			private const string DEFAULT_NET_ADDRESS="0/0/254";
			
			/////////////////////////////////////////////////////
			// Sub layer message forward
			////////////////////////////////////////////////////
			private void HdlSubLayerComMessage(msg msg, params object[] args)
			{
				if (EvComMessage!=null) EvComMessage(msg, args);
			}

			/////////////////////////////////////////////////
			// Events form operation interface
			/////////////////////////////////////////////////
			private Operations cmd;
			/// <summary>
			/// Each Operations event is forwarded through a private handler below. The pull
			/// callbacks point at the wrappers above, so a missing user handler yields a default
			/// value.
			/// </summary>
			private void InitOpIf()
			{
				cmd=new Operations(_HdlRenmenoData, db);

				cmd.EvNewSpotValues += new Operations.UploadData(OnEvNewSpotValues);
				cmd.EvNewTestValues += new Operations.UploadData(OnEvNewTestValues);
				cmd.EvNewParameterValues += new Operations.UploadData(OnEvNewParameterValues);
				cmd.DownloadParameter = new Operations.DownloadData(DownloadParameterHandler);
				cmd.DownloadLimits = new Operations.DownloadLimitsData(DownloadLimitsHandler);
				cmd.GetDeviceProperty = new Operations.GetDevProperty(GetDevPropertyHandler );
				cmd.SystemTimestamp = new Operations.GetSystemTimestamp(GetUTCSystemTimeHandler );
				
				cmd.EvNewRawData +=new Operations.UploadRawData(OnEvNewRawData);

				cmd.EvNewBinInfoValues+=new Operations.UploadData(OnEvNewBinInfoValues);
				cmd.EvNewBinDataValues+=new Operations.UploadBinData(OnEvNewBinDataValues);
				cmd.EvNewBinDataValuesConfig+=new Operations.UploadBinDataConfig(OnEvNewBinDataValuesConfig);
				cmd.EvNewBinDataValuesComplete+=new Operations.UploadBinDataComplete(OnEvNewBinDataValuesComplete);
			}

			private bool OnEvNewSpotValues(System.DateTime timeStamp, string devKey, ArrayList dataValues)
			{
				if (EvNewSpotValues!=null)
					return EvNewSpotValues(timeStamp, devKey, dataValues);
				else 
					return false;
			}
			private bool OnEvNewParameterValues(System.DateTime timeStamp, string devKey, ArrayList dataValues)
			{
				if (EvNewParameterValues!=null)
					return EvNewParameterValues(timeStamp, devKey, dataValues);
				else 
					return false;
			}
			private bool OnEvNewTestValues(System.DateTime timeStamp, string devKey, ArrayList dataValues)
			{
				if (EvNewTestValues!=null)
					return EvNewTestValues(timeStamp, devKey, dataValues);
				else 
					return false;
			}
			private bool OnEvNewBinInfoValues(System.DateTime timeStamp, string devKey, ArrayList dataValues)
			{
				if (EvNewBinInfoValues!=null)
					return EvNewBinInfoValues(timeStamp, devKey, dataValues);
				else
					return false;
			}
			private bool OnEvNewBinDataValues(System.DateTime timeStamp, string devKey,byte index, int start, int size, byte[] dataPart)
			{
				if (EvNewBinDataValues!=null)
					return EvNewBinDataValues(timeStamp, devKey, index, start, size, dataPart);
				else 
					return false;
			}
			private bool OnEvNewBinDataValuesConfig(System.DateTime timeStamp, string devKey, byte index, int start, int size)
			{
				if (EvNewBinDataValuesConfig!=null)
					return EvNewBinDataValuesConfig(timeStamp, devKey, index, start,size);
				else 
					return false;
			}
			private bool OnEvNewBinDataValuesComplete(System.DateTime timeStamp, string devKey, byte index, int size)
			{
				if (EvNewBinDataValuesComplete!=null)
					return EvNewBinDataValuesComplete(timeStamp, devKey, index, size);
				else 
					return false;
			}
	
			/// <summary>
			/// Raw buffers go only to the internal recorder event.
			/// </summary>
			private void OnEvNewRawData(RenmenoData.cDevInfo DevInfo, byte[] buf)
			{
				if (EvToRecorder!=null)
					EvToRecorder(DevInfo, buf);
			}

			private void OnRxPacket()
			{
				if (EvRxActivity!=null) EvRxActivity();
			}
			private void OnTxPacket()
			{
				if (EvTxActivity!=null) EvTxActivity();
			}

			/////////////////////////////////////////////
			// Special operations related to binary data
			////////////////////////////////////////////
			public bool GetBinActivity()
			{
				// True while a binary job is under way, meaning its status is neither idle nor
				// ready.
				return (cmd.BinDataDevice.Status!=Operations.BinDataPollDevice.status.idle && cmd.BinDataDevice.Status!=Operations.BinDataPollDevice.status.ready);
			}

			public bool TestActivity(string devKey, Operations.BinDataPollDevice.Cmd command, ref int progress, ref int status)
			{
				// Progress is written only when the job matches both the device key and the
				// command, but status is always written.
				bool res=(cmd.BinDataDevice.DevKey==devKey && cmd.BinDataDevice.Command==command);
				if (res) progress=cmd.BinDataDevice.Progress;
				status=(int)cmd.BinDataDevice.Status;
				return res;
			}
			public void GetBinStatus(ref string devKey, ref string status, ref int progress)
			{
				devKey=cmd.BinDataDevice.DevKey;
				status=cmd.BinDataDevice.Status.ToString();
				progress=cmd.BinDataDevice.Progress;
			}
				
			public void GetBinStatus(ref string devKey, ref byte index, ref bool idle)
			{
				devKey=cmd.BinDataDevice.DevKey;
				index=cmd.BinDataDevice.Index;
				idle=cmd.BinDataDevice.Idle;
			}
			/// <summary>
			/// Starts a bin-info read only if the current job is idle, replacing it with a new job
			/// for devKey, and returns whether it started. The lock is taken on the job object in
			/// place before the replacement, and GetBinData and SetBinData follow the same pattern.
			/// </summary>
			public bool GetBinInfoList(string devKey)
			{
				bool Started=false;
				lock(cmd.BinDataDevice)
				{
					if (cmd.BinDataDevice.Idle)
					{
						cmd.BinDataDevice=new Operations.BinDataPollDevice(devKey);
						cmd.BinDataDevice.StartOperation(Operations.BinDataPollDevice.Cmd.GET_BINFO);
						Started=true;
					}
				}
				return Started;
			}

			public bool GetBinData(string devKey, byte index, int start, int size)
			{
				bool Started=false;
				lock(cmd.BinDataDevice)
				{
					if (cmd.BinDataDevice.Idle)
					{
						cmd.BinDataDevice=new Operations.BinDataPollDevice(devKey);
						cmd.BinDataDevice.ConfigGetBin(index, start, size);
						cmd.BinDataDevice.StartOperation(Operations.BinDataPollDevice.Cmd.GET_BIN);
						Started=true;
					}
				}
				return Started;
			}
			public bool SetBinData(string devKey, byte index, int start, int size, byte[] data)
			{
				bool Started=false;
				lock(cmd.BinDataDevice)
				{
					if (cmd.BinDataDevice.Idle)
					{
						cmd.BinDataDevice=new Operations.BinDataPollDevice(devKey);
						// The same index, start and size setup as a read is used here, with the
						// payload then attached through Data.
						cmd.BinDataDevice.ConfigGetBin(index, start, size);
						cmd.BinDataDevice.Data=data;
							cmd.BinDataDevice.StartOperation(Operations.BinDataPollDevice.Cmd.SET_BIN);
						Started=true;
					}
				}
				return Started;
			}
			public bool WaitForReady()
			{
				bool Success=false;
				// An empty device key returns false at once. Otherwise the counter starts at 100
				// and is decremented before each Idle check, so at most 99 sleeps of 100 ms (about
				// 9.9 s) pass before the method gives up with false.
				if (cmd.BinDataDevice.DevKey!=string.Empty)
				{
					int timeout=100;
					while (--timeout>0 && cmd.BinDataDevice.Idle==false)
					{
						Thread.Sleep(100);
					}
					if (timeout>0) Success=true;
				}
				return Success;
			}
			public bool BinAbort()
			{
				// Waits for the job to clear ForceAbort, for up to 299 sleeps of 100 ms (about
				// 29.9 s), and returns false if the flag is still set.
				cmd.BinDataDevice.ForceAbort=true;
				int timeout=300;
				while (cmd.BinDataDevice.ForceAbort==true && --timeout>0)
				{
					Thread.Sleep(100);
				}
				return (timeout>0);
			}
			////////////////////////////////////////////////////////////
			// Device2Log state and error event from Pollcycle
			////////////////////////////////////////////////////////////
			//-1 = processing 
			//-2 = no idle state
			// 0 = ok
			//-3 = device not acceassable
			public int BinRequestEvt()
			{
				// Gives -2 while a bin job is active, and -1 when a manual request is still
				// pending or no device supports bin data. Otherwise it gives the code of the last
				// bin-supported device in list order: 0 if that device is accessible, -3 if not.
				// Example: A accessible and B not, so A is marked WAITING and the result is -3.
				int res=-2;
				if (cmd.BinDataDevice.Idle)

				{
					res=-1;
					if (this.BinGetReqStateIdle())
					{
						DataBase.cDeviceItem devItem;
						foreach(RenmenoData.cDevInfo devInfo in db.DeviceList.DeviceList)
						{
							if (devInfo.BinSupported)
							{
								res=-3;
								devItem=null;
								if (db.DeviceList.GetDeviceItem(devInfo.DevKey, ref devItem) && devItem.IsAccessable)
								{
									// Marks the device as pending, so BinGetReqStateIdle reports
									// false until its state returns to NONE.
									devInfo.ManGetEvtStat=RenmenoData.cDevInfo.manState.WAITING;
									res=0;
								}
							}
						}
					}
				}
				return res;
			}
			//-1 = processing 
			//-2 = no idle state
			// 0 = ok
			//-3 = device not acceassable
			public int BinRequestErr()
			{
				// Same flow and result codes as BinRequestEvt, but it marks the manual error
				// request.
				int res=-2;
				if (cmd.BinDataDevice.Idle)
				{
					res=-1;
					if (this.BinGetReqStateIdle())
					{
						DataBase.cDeviceItem devItem;
						foreach(RenmenoData.cDevInfo devInfo in db.DeviceList.DeviceList)
						{
							if (devInfo.BinSupported)
							{
								res=-3;
								devItem=null;
								if (db.DeviceList.GetDeviceItem(devInfo.DevKey, ref devItem) && devItem.IsAccessable)
								{
									devInfo.ManGetErrStat=RenmenoData.cDevInfo.manState.WAITING;
									res=0;
								}
							}
						}
					}
					
				}
				return res;
			}

			/////////////////////////////////////////////////
			// Helper for async bin getter
			////////////////////////////////////////////////
			public bool BinGetReqStateIdle()
			{
				// True only when no bin-supported device has a manual error or event request in
				// any state other than NONE; devices without bin support are skipped.
				bool Success=true;
				foreach(RenmenoData.cDevInfo devInfo in db.DeviceList.DeviceList)
				{
					if (devInfo.BinSupported)
					{
						if (devInfo.ManGetErrStat!=RenmenoData.cDevInfo.manState.NONE ||
							devInfo.ManGetEvtStat!=RenmenoData.cDevInfo.manState.NONE)
							Success=false;
					}
				}
				
				return Success;
			}

			////////////////////////////////////////////////
			// Device Database  
			////////////////////////////////////////////////
			private void InitDbIf()
			{
				db=new DataBase();
				db.DeviceList.EvListChanged +=new DataBase.ListChanged(this.OnDeviceListChanged);
				db.DevTypeList.EvListChanged +=new DataBase.ListChanged(this.OnDevTypeListChanged);
			}

			private void OnDeviceListChanged()
			{
				// Runs whenever the database reports a change to its device list.
				_DeviceListChangedAt = DateTime.Now;
				if (EvDeviceListRefresh != null)
					EvDeviceListRefresh();
			}
 
			public string[] DeviceList
			{
				get {
					return db.DeviceList.DeviceKeys;
				}
			}
			public bool GetDeviceInfo(string DevKey, out RenmenoData.cDevInfo DevInfo)
			{
				return db.DeviceList.GetDevice(DevKey, out DevInfo);
			}
			public bool AddDevice(RenmenoData.cDevInfo DevInfo)
			{
				return db.DeviceList.AddDevice(DevInfo);
			}

			public DateTime DeviceListChangedAt
			{
				get { return _DeviceListChangedAt; }
			}
			private void OnDevTypeListChanged()
			{
				_TypeListChangedAt = DateTime.Now;
				if (EvTypeListRefresh!=null)
					EvTypeListRefresh();
			}
			public DateTime DeviceTypeListChangedAt
			{
				get { return _TypeListChangedAt; }
			}
			public string[] DevTypeList
			{
				get {
					return db.DevTypeList.TypeNames;
				}
			}
			public bool GetDeviceType(string TypeName, out RenmenoData.cChInfo[] ChInfoList)
			{
				return db.DevTypeList.GetDeviceType(TypeName, out ChInfoList);
			}


			public bool IsDetectionRunning
			{
					// True while detection is either waiting to be adopted or running.
					get{ return ( ForceMasterOpMode == OpMode.DETECTION || MasterOpMode == OpMode.DETECTION );
			}}

			//request out of polling cycle detection
			public void ForceDetection()
			{
				// A later forced request overwrites this before the thread reads it, so only the
				// last forced mode is adopted.
				ForceMasterOpMode=OpMode.DETECTION;
				_HdlRenmenoData.BreakActivity();
			}

 
			
			/////////////////////////////////////////
			// Master (Polling cycle handling) 
			/////////////////////////////////////////
			public int IdleTimeOnMasterCollision
			{
				set { _IdleTimeOnMasterCollision	=value;
					// Pushed to the data layer at once, so a running master picks up the new value
					// without a restart.
					_HdlRenmenoData.MasterCollisionTimeout=_IdleTimeOnMasterCollision; }
				get { return _IdleTimeOnMasterCollision; }
			}
			public enum OpMode : byte
			{
				NONE			=0,
				INITIALIZE		=1,
				AUTOMATIC		=2,
				SET_PARAMETER	=3,
				SET_LIMITS		=4,
				DETECTION		=5,
				PAUSE			=6,
				QUIT			=7
			};
			/// <summary>
			/// Written only by the master thread at its start and end; MasterStart and MasterAbort
			/// decide what to do from it.
			/// </summary>
			private bool MasterIsAlive=false;
			private bool ChanListOK=false;
			private OpMode MasterOpMode=OpMode.NONE;
			/// <summary>
			/// Written by callers, then read and reset to NONE by the master thread at the top of
			/// each pass; MasterOpMode is the mode the thread executes.
			/// </summary>
			private OpMode ForceMasterOpMode=OpMode.NONE;

			private Thread Master=null;
			public void MasterStart()
			{
				// A running thread is sent back to INITIALIZE, which reads the stored plant again;
				// otherwise a new thread is started.
				if (MasterIsAlive)
				{
					this.ForceMasterOpMode=OpMode.INITIALIZE;
					_HdlRenmenoData.BreakActivity();
				}
				else
				{
					Master = new System.Threading.Thread (new ThreadStart(ThreadMaster));
					Master.Start();
				}
			}
			public void MasterAbort()
			{
				// Repeats the QUIT request every 500 ms until the thread clears MasterIsAlive, and
				// returns at once if no thread is running.
				while (MasterIsAlive)
				{
					this.ForceMasterOpMode=OpMode.QUIT;
					_HdlRenmenoData.BreakActivity();
					Thread.Sleep(500);
				}
			}
			public void MasterResetAll()
			{
				db.DevTypeList.Clear();
				db.DeviceList.Clear();
				// Marks channel info as stale, so the thread fetches it again on its next pass.
				ChanListOK =false;
			}
			public void MasterPause()
			{
				this.ForceMasterOpMode=OpMode.PAUSE;
				// Blocks until the thread has adopted PAUSE. It stays paused until MasterContinue
				// or another forced mode.
				while (MasterOpMode !=OpMode.PAUSE)
				{
					_HdlRenmenoData.BreakActivity();
					Thread.Sleep(500);
				}
			}
			public void MasterContinue()
			{
				// Writing NONE directly takes the thread out of the PAUSE branch: the NONE case
				// sleeps 500 ms, then normal selection picks detection or polling.
				MasterOpMode=OpMode.NONE;			
			}
			
			public bool MasterStorePlant()
			{
				bool Success=false;
				if (storePlant!=null)
				{ 
					// Success only shows that a handler is set, not what the handler returned. The
					// bin-support flags below are set on the in-memory devices after the list is
					// handed over.
					storePlant( _StackName , db.DeviceList.DeviceList);

					Random rnd;
					foreach(RenmenoData.cDevInfo tmpInfo in db.DeviceList.DeviceList)
					{
						if (cmd.GetDeviceProperty(tmpInfo.DevKey,"BInfo2LogSupport").Equals("true", StringComparison.OrdinalIgnoreCase))
						{
							rnd=new Random(5000);
							tmpInfo.BinSupported	=true;
							tmpInfo.LastBIErrNo		=-1;
							// rnd.Next(3) gives 0 to 2, so NextBICnt is 1 to 3, and LastBIErrNo
							// starts at -1.
							tmpInfo.NextBICnt=rnd.Next(3)+1;
						}
						else 
						{
							tmpInfo.BinSupported	=false;
						}
					}
					Success=true;
				}
				return Success;
			}
			public bool MasterReadPlant()
			{
				bool Success=false;
				if (readPlant!=null)
				{ 
					RenmenoData.cDevInfo [] devList;
					readPlant(_StackName , out devList);

					byte [] cInfoBuff;
					RenmenoData.cChInfo [] chInfoList;
					Random rnd;
					// Each stored device is added to the database. Channel info is loaded only for
					// a type not yet in the type list, and bin flags are set in that same branch,
					// so devices of an already known type keep the flags readPlant returned.
					foreach(RenmenoData.cDevInfo tmpInfo in devList)
					{
						db.DeviceList.AddDevice(tmpInfo);
						if (!db.DevTypeList.Contains( tmpInfo.CInfoType))
						{
							if (cmd.readCInfo!=null)
							{
								cInfoBuff=new byte[0];
								if (cmd.readCInfo(tmpInfo.CInfoType, out cInfoBuff))
								{
									// The data layer turns the stored bytes into channel info,
									// which is then registered under the device's type name.
									_HdlRenmenoData.DeserializeCInfo(cInfoBuff, out chInfoList);
									db.DevTypeList.AddDeviceType(tmpInfo.CInfoType, chInfoList);
								}
							}
							if (cmd.GetDeviceProperty(tmpInfo.DevKey,"BInfo2LogSupport").Equals("true", StringComparison.OrdinalIgnoreCase)) 
							{
								rnd=new Random(5000);
								tmpInfo.BinSupported	=true;
								tmpInfo.LastBIErrNo		=-1;
								tmpInfo.NextBICnt=rnd.Next(3)+1;
							}
							else 
							{
								tmpInfo.BinSupported	=false;
							}

						}
					}
					Success=true;
				}
				return Success;
			}

			////////////////////////////////////////////////
			// Master thread
			////////////////////////////////////////////////
			private void ThreadMaster()
			{
				MasterIsAlive=true;
				bool bIsTriggered=false;
				DateTime oldDevTimeStamp=DateTime.MinValue;
				DateTime newDevTimeStamp=DateTime.MinValue;

				MasterOpMode=OpMode.INITIALIZE;
				this.ForceMasterOpMode=OpMode.NONE;

				_HdlRenmenoData.MasterCollisionTimeout=_IdleTimeOnMasterCollision;

				nHardware.IWatchdog Wd;
				Wd = nHardware.cHardware.CreateWatchdog("ThreadMaster");
				// Registers a watchdog task for this thread; the loop below triggers it once per
				// pass.
				Wd.StartTask(900);

				while(MasterOpMode!=OpMode.QUIT)
				{
					// After a generic exception bIsTriggered is true, so the following pass skips
					// the trigger.
					if (bIsTriggered!=true) 
						Wd.Trigger();
					
					try
					{
						if (ForceMasterOpMode!=OpMode.NONE)
						{
							// A forced mode is adopted once and cleared, then the data layer is
							// told a new activity starts.
							this.MasterOpMode=this.ForceMasterOpMode;
							this.ForceMasterOpMode=OpMode.NONE;
							this._HdlRenmenoData.NewActivity();
						}

						switch (MasterOpMode)
						{
							case OpMode.INITIALIZE:
								MasterReadPlant();
								//for determination whether or not device list has changed
								oldDevTimeStamp=db.DeviceList.TimeStamp;
								break;

							case OpMode.AUTOMATIC:
								cEventLog.DebugMsg("RenmenoStack", "+++ Start Polling Cycle +++");
								cmd.VerifyDevices();
								cmd.GetChannelInfo(Wd);
								cmd.PollAllData(true,true,true);

								Thread.Sleep(100);
								break;
							case OpMode.SET_PARAMETER:
								cmd.SetAllParameter();
								break;
							case OpMode.SET_LIMITS:
								cmd.SetLimits();
								break;
							case OpMode.DETECTION:
								cmd.VerifyDevices();
								cmd.DetectDevices(Wd);
								cmd.VerifyDevices();
								cmd.GetChannelInfo(Wd);
								// Marks channel info as stale after detection, so the block below
								// fetches it again.
								ChanListOK=false;
								Thread.Sleep(100);
								break;
							case OpMode.PAUSE:
								if (ForceMasterOpMode==OpMode.NONE)
								{
									Thread.Sleep(500);
									// The continue skips the mode reset below, keeping the thread
									// in PAUSE until a forced mode arrives.
									continue;
								}
								break;
							case OpMode.NONE:
								Thread.Sleep(500);
								break;
							case OpMode.QUIT:
								// The continue jumps to the loop condition, which ends the loop.
								continue;
							default:
							break;
						}
						
						//switch back to polling cycle if all devices are ready
						if (db.DeviceList.DeviceCount < db.Settings.bDevices)
						{
							ChanListOK =false;
							MasterOpMode=OpMode.DETECTION;
						}
						else MasterOpMode=OpMode.AUTOMATIC;

						//try to get channel info until success
						if	(ChanListOK==false)
						{
							// Retried on each pass until it succeeds. The finished message is sent
							// only on a pass where channel info was fetched and the device count
							// equals the expected count.
							ChanListOK=cmd.GetChannelInfo(Wd);
							if (db.DeviceList.DeviceCount == db.Settings.bDevices
								&& ChanListOK)
								Messages.UserMessage(msg.Detection_Finished);

						}


						//check if devicelist has changed -> store
						if (newDevTimeStamp!=db.DeviceList.TimeStamp)
						{
							ChanListOK =false;
							newDevTimeStamp=db.DeviceList.TimeStamp;
						}
						if (oldDevTimeStamp!=newDevTimeStamp)
						{
							MasterStorePlant();
							ChanListOK =false;
							oldDevTimeStamp=db.DeviceList.TimeStamp;
						}

						bIsTriggered=false;
					}
					catch (RenmenoData.RenmenoDataException ex)
					{
						// A collision makes the thread wait 60 s before its next pass. ABORT and
						// other results go straight on with the mode unchanged.
						switch (ex.Res)
						{
						case RenmenoData.Result.COLLISION:
							Thread.Sleep(60*1000);
							break;
						case RenmenoData.Result.ABORT:
							break;
						}
						bIsTriggered=false;
					}
					catch (Exception)
					{
						// Any other failure waits 2 s and sets AUTOMATIC; the next pass still
						// adopts a forced mode first if one is pending.
						Thread.Sleep(2*1000);
						MasterOpMode=OpMode.AUTOMATIC;
						bIsTriggered=true;
					}

				}
				// Clearing this lets MasterAbort return, and the watchdog task is then stopped and
				// removed.
				MasterIsAlive=false;
				Wd.StopTask();
				Wd.DeleteTask();
			}

		}
	}
}
