namespace nWbProtocolStack
{
    /// <summary>
    /// Communication Layer
    /// </summary>
    public class SecuritySwitch : CommLayer
    {
        /// <summary>
        /// Constructor entry if no SubLayer is used
        /// </summary>
        public SecuritySwitch()
        {
        }

        /// <summary>
        /// Constructor entry (with SubLayer)
        /// </summary>
        /// <param name="SubLayer">SubLayer</param>
        public SecuritySwitch(CommLayer SubLayer)
        {
            // Without a sublayer, data passed down has nowhere to go.
            UsedSubLayer = SubLayer;
        }

        /// <summary>
        /// Data is received from TopLayer
        /// </summary>
        /// <param name="data">Received data</param>
        /// <param name="args">associated command args</param>
        public override void RxDataFromTopLayer(byte[] data, CommArgs args)
        {
            // Data is passed down unchanged; this layer adds no processing of its own in either
            // direction.
            TxDataToSubLayer(data, args);
        }

        /// <summary>
        /// Data is received from SubLayer
        /// </summary>
        /// <param name="data">Received data</param>
        /// <param name="args">associated command args</param>
        public override void RxDataFromSubLayer(byte[] data, CommArgs args)
        {
            // Data from below goes up unchanged.
            TxDataToTopLayer(data, args);		
        }
    }
}
