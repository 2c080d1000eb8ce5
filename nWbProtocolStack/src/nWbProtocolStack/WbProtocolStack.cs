namespace nWbProtocolStack {
	/// <summary>
	/// Builds each master protocol once on demand over one lower layer; repeated Start calls return
	/// the same instance.
	/// </summary>
	public class RenmenoNetMaster {
		private nWbProtocolStack.SecuritySwitch LowerLayer = null;

		private nRenmenoData.RenmenoData					ProtRenmenoData			= null;
		private nRenmenoData.Master.RenmenoDataMaster		ProtRenmenoDataMaster	= null;
		private nRenmenoData.Recorder					ProtRenmenoDataRecorder	= null;
		private nWbProtocolStack.Protocols.BroadcastUpdate.BU  ProtBU  = null;
		private nWbProtocolStack.Protocols.BroadcastUpdate.BU2 ProtBU2 = null;

		public RenmenoNetMaster(nWbProtocolStack.SecuritySwitch UsedLowerLayer) {
			LowerLayer = UsedLowerLayer;
		}

		public nWbProtocolStack.CommLayer SubLayer() {
			return LowerLayer;
		}

		private nRenmenoData.RenmenoData StartRenmenoDataLower() {
			if (null == ProtRenmenoData) {
				ProtRenmenoData = new nRenmenoData.RenmenoData(LowerLayer);
			}
			return ProtRenmenoData;
		}
		public nRenmenoData.Master.RenmenoDataMaster StartRenmenoData() {
			if (null == ProtRenmenoDataMaster) {
				// The master protocol needs a RenmenoData instance; it is created here first so both
				// share one RenmenoData over the lower layer.
				StartRenmenoDataLower();
				ProtRenmenoDataMaster = new nRenmenoData.Master.RenmenoDataMaster("PVCOM", ProtRenmenoData);
			}
			return ProtRenmenoDataMaster;
		}
		public nRenmenoData.Recorder StartRecorder() {
			if (null == ProtRenmenoDataRecorder) {
				// A recorder can only be built on an existing master, so this returns null until
				// StartRenmenoData has been called; no master is created on its behalf.
				if (null == ProtRenmenoDataMaster) {
					return null;
				}
				ProtRenmenoDataRecorder = new nRenmenoData.Recorder(ProtRenmenoDataMaster);
			}
			return ProtRenmenoDataRecorder;
		}
        public nWbProtocolStack.Protocols.BroadcastUpdate.BU StartBU() {
            if (null == ProtBU) {
                ProtBU = new nWbProtocolStack.Protocols.BroadcastUpdate.BU(LowerLayer);
            }
            return ProtBU;
        }
        public nWbProtocolStack.Protocols.BroadcastUpdate.BU2 StartBU2() {
            if (null == ProtBU2) {
                ProtBU2 = new nWbProtocolStack.Protocols.BroadcastUpdate.BU2(LowerLayer);
            }
            return ProtBU2;
        }

		///////////////
		////	Get

		public nRenmenoData.Master.RenmenoDataMaster RenmenoData {
			get {
				return ProtRenmenoDataMaster;
			}
		}
		public nWbProtocolStack.Protocols.BroadcastUpdate.BU BU {
			get {
				return ProtBU;
			}
		}
        public nWbProtocolStack.Protocols.BroadcastUpdate.BU2 BU2 {
            get {
                return ProtBU2;
            }
        }
		///////////////

		///////////////
		////	Steering Master XML-Protokoll

		public void Abort() {
			// The steering calls do nothing before StartRenmenoData, so calling them early is silent
			// rather than an error.
			if (null != ProtRenmenoDataMaster) {
				ProtRenmenoDataMaster.MasterAbort();
			}
		}
		public void Start() {
			if (null != ProtRenmenoDataMaster) {
				ProtRenmenoDataMaster.MasterStart();
			}
		}
		public void Pause() {
			if (null != ProtRenmenoDataMaster) {
				ProtRenmenoDataMaster.MasterPause();
			}
		}
		public void Continue() {
			if (null != ProtRenmenoDataMaster) {
				ProtRenmenoDataMaster.MasterContinue();
			}
		}
		public void ResetAll() {
			if (null != ProtRenmenoDataMaster) {
				ProtRenmenoDataMaster.MasterResetAll();
			}
		}
	}

	/// <summary>
	/// Builds each slave protocol once on demand over one lower layer; only the RenmenoData slave is
	/// steered by Abort, Start and ResetAll.
	/// </summary>
	public class RenmenoNetSlave {
		private nWbProtocolStack.SecuritySwitch LowerLayer = null;

		private nSSP.SspSlave					ProtSspSlave	= null;
		private nSUSy2.SUSySlave				ProtSusySlave	= null;	
		private nRenmenoData.RenmenoData				ProtRenmenoData		= null;
		private nRenmenoData.Slave.RenmenoDataSlave		ProtRenmenoDataSlave= null;

		public RenmenoNetSlave(nWbProtocolStack.SecuritySwitch UsedLowerLayer) {
			LowerLayer = UsedLowerLayer;
		}
		public nSSP.SspSlave StartSspSlave() {
			if (null == ProtSspSlave) {
				ProtSspSlave = new nSSP.SspSlave(LowerLayer); 
			}
			return ProtSspSlave;
		}
		public nSUSy2.SUSySlave StartSusySlave() {
			if (null == ProtSusySlave) {
				// SUSy commands pass only through the SSP slave's secure port of SUSy, once it is started.
				ProtSusySlave = new nSUSy2.SUSySlave(LowerLayer, ProtSspSlave); 
			}
			return ProtSusySlave;
		}

		private nRenmenoData.RenmenoData StartRenmenoDataLower() {
			if (null == ProtRenmenoData) {
				ProtRenmenoData = new nRenmenoData.RenmenoData(LowerLayer);
			}
			return ProtRenmenoData;
		}
		public nRenmenoData.Slave.RenmenoDataSlave StartRenmenoDataSlave() {
			if (null == ProtRenmenoDataSlave) {
				// Same order as the master side: the slave is built on the RenmenoData instance, which
				// is created first if needed.
				StartRenmenoDataLower();
				ProtRenmenoDataSlave = new nRenmenoData.Slave.RenmenoDataSlave(ProtRenmenoData);
			}
			return ProtRenmenoDataSlave;
		}

		///////////////
		////	Get
		public nSUSy2.SUSySlave SUSY {
			get {
                return ProtSusySlave;
			}
		}

        public nSSP.SspSlave SSP {
			get {
                    return ProtSspSlave;
			}
		}

		public nRenmenoData.Slave.RenmenoDataSlave RenmenoDataHandel {
			get {
				return ProtRenmenoDataSlave;
			}
		}
		///////////////

		///////////////
		////	Steering Slave XML-Protokoll 
		public void Abort() {
			if (null != ProtRenmenoDataSlave) {
				ProtRenmenoDataSlave.SlaveAbort();
			}
		}
		public bool Start() {
			// Returns false without starting anything if StartRenmenoDataSlave has not run yet;
			// otherwise it passes on the slave's own result.
			return (null != ProtRenmenoDataSlave) && ProtRenmenoDataSlave.SlaveStart();
		}
		public void ResetAll() {
			if (null != ProtRenmenoDataSlave) {
				ProtRenmenoDataSlave.SlaveReset();
			}
		}
	}
}
