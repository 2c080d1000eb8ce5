/*
 * Builds a three-layer communication stack over one ICommAdapter. AdapterInterface, at the bottom,
 * moves bytes between the adapter and the layer above. Frames sends outgoing data through one
 * chosen frame codec and gives incoming data to both codecs. A SecuritySwitch sits on top, and
 * masters and slaves are created on it. Data coming from above enters a layer through
 * RxDataFromTopLayer, and data from below through RxDataFromSubLayer. RenmenoNetStack also keeps a
 * name-keyed adapter registry and selects the frame by name.
 */
namespace nWbProtocolStack {
    using System;
    using System.Collections;

    public class AdapterInterface : CommLayer
    {
        private ICommAdapter UsedAdapter;
        /// <summary>
        /// While true, data is dropped in both directions; Abort sets it and Continue clears it.
        /// </summary>
        private bool stopped;

        /// <summary>
        /// Subscribes to the adapter's ReceiveEvent at once; with a null adapter nothing is
        /// subscribed.
        /// </summary>
        public AdapterInterface (ICommAdapter Adapter)
        {
            this.UsedAdapter = Adapter;
            this.BindToAdapter();
        }

        /// <summary>
        /// The finalizer detaches from the adapter's event so the adapter stops calling into this
        /// object.
        /// </summary>
        ~AdapterInterface ()
        {
            this.UnbindAdapter();
        }

        public virtual void Abort () {
                    stopped = true;
                }
            
            public virtual void Continue () {
                    stopped = false;
                }

        /// <summary>
        /// Outgoing data goes straight to the adapter with its CommArgs unchanged.
        /// </summary>
        public override void RxDataFromTopLayer(byte[] data, CommArgs args) {
                    if (!this.stopped)
                     UsedAdapter.SendData(data,args);
                }
        
            public override void RxDataFromSubLayer(byte[] data, CommArgs args) {
                    if (!this.stopped)
                            this.TxDataToTopLayer(data,args);
                }

        private bool BindToAdapter ()
        {
            if (UsedAdapter == null)
                return false;
            // The adapter event calls the same RxDataFromSubLayer method, so received data passes
            // upward from here.
            UsedAdapter.ReceiveEvent += new RecvHandlerFunc(RxDataFromSubLayer);
            return true;
        }

        public void UnbindAdapter ()
        {
                    if (UsedAdapter != null)
                        UsedAdapter.ReceiveEvent -= new RecvHandlerFunc(this.RxDataFromSubLayer);
                    // Clearing the reference makes later calls, such as the finalizer after an
                    // explicit unbind, do nothing.
                    this.UsedAdapter = null;
        }
    }

    public class Frames : CommLayer
    {
        private RenmenoNet frameRenmenoNet;
        private SunnyNet frameSunnyNet;
        private Frame _UsedFrame;

        /// <summary>
        /// UnbindFrames runs while both codec fields are still null and so has no effect here;
        /// BindFrames then creates and wires the codecs.
        /// </summary>
        public Frames(CommLayer SubLayer) : base(0,"Frames",0,SubLayer) 
        {
            this.UnbindFrames();   
            this.BindFrames();
        }

         /// <summary>
         /// Each call creates new codecs and overwrites the fields. Call UnbindFrames first when
         /// rebinding, or the earlier codecs stay subscribed.
         /// </summary>
         public void BindFrames ()
            {
                frameRenmenoNet = new RenmenoNet();
                frameRenmenoNet.EvDataToSubLayer += new DatHandler(this.OnFrameToSubLayer);
                frameRenmenoNet.EvDataToTopLayer += new DatHandler(this.OnFrameToTopLayer);
                frameSunnyNet = new SunnyNet();
                frameSunnyNet.EvDataToSubLayer += new DatHandler(this.OnFrameToSubLayer);
                frameSunnyNet.EvDataToTopLayer += new DatHandler(this.OnFrameToTopLayer);
            }

            public void UnbindFrames ()
            {
                if (frameRenmenoNet != null)
                {
                    frameRenmenoNet.EvDataToSubLayer -= new DatHandler(this.OnFrameToSubLayer);
                    frameRenmenoNet.EvDataToTopLayer -= new DatHandler(this.OnFrameToTopLayer);
                }
                if (frameSunnyNet != null)
                {
                    frameSunnyNet.EvDataToSubLayer -= new DatHandler(this.OnFrameToSubLayer);
                    frameSunnyNet.EvDataToTopLayer -= new DatHandler(this.OnFrameToTopLayer);
                }
            }


            public Frame UsedFrame
            {
                get {return _UsedFrame;}
                set {_UsedFrame = value;}

            }

            /// <summary>
            /// Both codecs report through this handler and OnFrameToTopLayer, so output from either
            /// one continues through this single layer.
            /// </summary>
            public void OnFrameToSubLayer(byte[] data, CommArgs args)
            {
                TxDataToSubLayer(data, args);
            }

            public void OnFrameToTopLayer(byte[] data, CommArgs args)
            {
                TxDataToTopLayer(data, args);
            }

            public override void RxDataFromTopLayer(byte[] data, CommArgs args)
            {
                // Only the selected codec handles outgoing data, and args.Frame is tagged to
                // match. A UsedFrame value that matches neither case drops the data without
                // notice.
                switch (this._UsedFrame)
                {
                    case Frame.RenmenoNet:
                        args.Frame = CommArgs.FrameList.RENMENO_NET;
                        frameRenmenoNet.RxDataFromTopLayer(data, args);
                        break;

                    case Frame.SunnyNet:
                        args.Frame = CommArgs.FrameList.SUNNY_NET;
                        frameSunnyNet.RxDataFromTopLayer(data, args);
                        break;

                }
            }

            public override void RxDataFromSubLayer(byte[] data, CommArgs args)
            {
                // Each incoming buffer goes to both codecs with the same args object. Once the
                // RenmenoNet codec returns, the Frame tag is overwritten to SUNNY_NET.
                args.Frame = CommArgs.FrameList.RENMENO_NET;
                frameRenmenoNet.RxDataFromSubLayer(data, args);
                args.Frame = CommArgs.FrameList.SUNNY_NET;
                frameSunnyNet.RxDataFromSubLayer(data, args);
            }

    }

    public class RenmenoNetStack
    {
        public delegate void Signal();
        private ICommAdapter _UsedAdapter;
        private AdapterInterface LayerAdapterIF;
        private Frames LayerFrames;
        private SecuritySwitch LayerSecSwitch;
        /// <summary>
        /// Registry of adapters by AdapterName, kept apart from the adapter wired into the layers;
        /// editing it leaves the chain unchanged.
        /// </summary>
        private Hashtable htAdapterNames = new Hashtable();
        
        /// <summary>
        /// The layers are built bottom-up, because each constructor takes the layer beneath it.
        /// </summary>
        public RenmenoNetStack(ICommAdapter Adapter)
                  {
                _UsedAdapter = Adapter;
                        this.LayerAdapterIF = new AdapterInterface(Adapter);
                        this.LayerFrames = new Frames(this.LayerAdapterIF);
                        this.LayerSecSwitch = new SecuritySwitch(this.LayerFrames);
                  }

        public string AdapterName
        {
            get { return this._UsedAdapter.AdapterName; }
        }

        /// <summary>
        /// Copies the registry keys; Hashtable gives them in no fixed order.
        /// </summary>
        public string[] AdapterNames
        {
            get
            {
                string[] names = new string[this.htAdapterNames.Count];
                htAdapterNames.Keys.CopyTo(names, 0);
                return names;
            }
        }

        public bool BindAdapter(ICommAdapter Adapter)
        {
            // Hashtable.Add throws ArgumentException for a name already present, so this either
            // returns true or throws.
            this.htAdapterNames.Add(Adapter.AdapterName, Adapter);
            return true;
        }

        public bool UnbindAdapter(ICommAdapter Adapter)
        {
            // Returns false for an unknown name. Removal goes by name, so it also removes a
            // different adapter object that has the same AdapterName.
            if (!this.htAdapterNames.Contains(Adapter.AdapterName)) return false;
            this.htAdapterNames.Remove(Adapter.AdapterName);
            return true;
        }

        public string[] FrameNames
        {
            get
            {
                string[] names = new string[2];
                names[0] = "RENMENO-NET";
                names[1] = "SUNNY-NET";
                return names;
            }
        }


        public string FrameUsed
        {
            get
            {
                if (this.LayerFrames.UsedFrame == Frame.RenmenoNet)
                    return "RENMENO-NET";
                else if (this.LayerFrames.UsedFrame == Frame.SunnyNet)
                    return "SUNNY-NET";
                else
                    return "unknown";
            }

            set
            {
                // Matching is exact and case-sensitive; any other string leaves the current frame
                // unchanged.
                if (value == "RENMENO-NET") this.LayerFrames.UsedFrame = Frame.RenmenoNet;
                if (value == "SUNNY-NET") this.LayerFrames.UsedFrame = Frame.SunnyNet;
            }
        }
        /// <summary>
        /// Each call creates a new master on the shared SecuritySwitch layer; NewSlave does the
        /// same for slaves.
        /// </summary>
        public RenmenoNetMaster StartMaster()
        {
            return new RenmenoNetMaster(LayerSecSwitch);
        }
        public RenmenoNetSlave NewSlave()
        {
            return new RenmenoNetSlave(LayerSecSwitch);
        }

    }
}
