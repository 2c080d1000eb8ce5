namespace RENMENO.Mlc.Interfaces.Matrix
{
    /// <summary>
    /// 	Port specifications for the Matrix Protocol
    /// </summary>
    /// <remarks>
    ///     Indicates both the corresponging port-number (and port-range when portscanning is activated) 
    ///     and the corresponding consumer (private, public or both).
    ///     
    ///     Accessibility for private consumers: all ports
    ///     Accessibility for public consumers:  34266
    ///     
    ///     <values>
    ///       <summary>These values are used to specify a consumer for which the connection should work</summary>
    ///       <Consumer>
    ///           <Public>Connection is possible only with public consumers</Public>
    ///           <RENMENO>Connection possible only with RENMENO consumers</RENMENO>
    ///       </Consumer>
    /// 	
    ///       <summary>These values are used as udp-port</summary>
    ///       <UdpPort>
    ///           <Public>34266</Public>
    ///           <RENMENO>502</RENMENO>
    ///       </UdpPort>
    ///   </values>
    /// </remarks>
    public enum UdpPort
    {
        /// <summary>
        /// 	Port-Specification: Public consumers
        /// </summary>
        Public = 34266,
        
        /// <summary>
        /// 	Port-Specification: RENMENO consumers (and portscanning)
        /// </summary>
        RENMENO = 502
    }

    /// <summary>
    /// 	Consumer-Specifications
    /// </summary>
    public enum Consumer
    {
        /// <summary>
        /// 	Consumer Specification: Public consumers
        /// </summary>
        Public = 0,
        
        /// <summary>
        /// 	Consumer Specification: RENMENO-consumers
        /// </summary>
        RENMENO = 1
    }
}
