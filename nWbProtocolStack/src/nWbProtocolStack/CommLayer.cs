/*
 * Links protocol layers into a stack through events, with each layer bound to at most one layer
 * below it. Binding subscribes this layer's RxDataFromSubLayer to the lower layer's
 * EvDataToTopLayer and the lower layer's RxDataFromTopLayer to this layer's EvDataToSubLayer.
 * Subclasses override the Rx methods and call TxDataToTopLayer or TxDataToSubLayer to pass bytes
 * up or down.
 */
namespace nWbProtocolStack
{
    #region CommLayer - Klasse

    public class CommLayer
    {
        public delegate void DatHandler(byte[] buf, CommArgs args);

        #region EVENTS
        /// <summary>
        /// Für Unterprotokolle
        /// </summary>
        public event DatHandler EvDataToTopLayer;
        /// <summary>
        /// Für Unterprotokolle
        /// </summary>
        public event DatHandler EvDataToSubLayer;
        #endregion EVENTS

        #region ANDERE ATTRIBUTE
        private CommLayer _UsedSubLayer;
        private ushort protId;
        private string name;
        private byte version;
        /// <summary>
        /// Only stored and returned through PacketError; nothing in this class sets it.
        /// </summary>
        private uint _PacketError;
        #endregion ANDERE ATTRIBUTE

        #region OPERATIONS

        #region Daten empfangen
        /// <summary>
        /// The base version discards the data; a subclass overrides it to handle bytes coming down
        /// from the layer above.
        /// </summary>
        public virtual void RxDataFromTopLayer(byte[] data, CommArgs args)
        {
        }

        public virtual void RxDataFromSubLayer(byte[] data, CommArgs args)
        {
        }
        #endregion Daten empfangen
        #endregion OPERATIONS
        #region CONSTRUCTORS

        /// <summary>
        /// KOnstruktor der Kommunikationsschicht
        /// </summary>
        public CommLayer(ushort id, string name, byte version, CommLayer subLayer)
        {
            protId = id;
            this.name = name;
            this.version = version;
            // Assigning through the property rather than the field wires the events; a null
            // subLayer leaves the layer unbound.
            UsedSubLayer = subLayer;
        }
        /// <summary>
        /// Standard - Konstruktor
        /// </summary>
        public CommLayer()
        {
        }
        #endregion CONSTRUCTORS
        #region PACHTET ERROR
        /// <summary>
        /// Umgebaut zu einer Protokol - Fehlernummer
        /// </summary>
        public uint PacketError
        {
            get { return _PacketError; }
            set { _PacketError = value; }
        }
        #endregion PACKET ERROR

        #region Event - Verkabelung

        #region HALTEN Zugriff

        #region Lesen UsedSubLayer
        public CommLayer UsedSubLayer
        {
            get { return _UsedSubLayer; }
            set
            {
                // Unbinding first removes the old layer's handlers so data is not delivered to
                // both layers; assigning the same layer again unbinds and rebinds, keeping a
                // single subscription.
                UnbindSubLayer();
                _UsedSubLayer = value;
                BindToSubLayer();

            }
        }
        #endregion

        #region Anbinden Unterprotokolle
        /// <summary>
        /// Anbinden an darunterliegenden Protokoll
        /// </summary>
        private bool BindToSubLayer()
        {
            if (_UsedSubLayer == null)
            {
                return false;
            }
            _UsedSubLayer.EvDataToTopLayer += new DatHandler(RxDataFromSubLayer);
            EvDataToSubLayer += new DatHandler(_UsedSubLayer.RxDataFromTopLayer);
            return true;
        }

        /// <summary>
        /// Trennen der Verbindung zu darunterliegendem Protokoll
        /// </summary>
        private void UnbindSubLayer()
        {
            if (_UsedSubLayer != null)
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method, so the handler added in BindToSubLayer is found.
                _UsedSubLayer.EvDataToTopLayer -= new DatHandler(RxDataFromSubLayer);
                EvDataToSubLayer -= new DatHandler(_UsedSubLayer.RxDataFromTopLayer);
            }
            _UsedSubLayer = null;
        }
        #endregion Anbinden

        #endregion HALTEN Zugriff

        #region Senden

        #region TxDATA to TOP
        public void TxDataToTopLayer(byte[] data, CommArgs args)
        {
            // The event is null when no upper layer has bound to this one, and the data is then
            // silently dropped.
            if (EvDataToTopLayer != null)
            {
                EvDataToTopLayer(data, args);
            }
        }
        #endregion TX DATA to TOP

        #region TxDATA to SUB
        public void TxDataToSubLayer(byte[] data, CommArgs args)
        {
            // Without a bound sub layer the event is null and the data goes nowhere.
            if (EvDataToSubLayer != null)
            {
                EvDataToSubLayer(data, args);
            }
        }
        #endregion TX DATA to SUB

        #endregion Senden

        #endregion Event - Verkabelung
    }
    #endregion CommLayer - Klasse
}
