namespace RENMENO.Mlc.Interfaces.Rpc
{
    /// <summary>
    /// 	Identification strings for the various RPC procedures
    /// </summary>
    public static class Procedures
    {
        /// <summary>
        /// 	Name of the procedure for getting plant overview informations.
        /// </summary>
        public const string RPC_GET_PLANT_OVERVIEW = "GetPlantOverview";
        
        /// <summary>
        ///     Name of the procedure for getting device informations.
        /// </summary>
        public const string RPC_GET_DEVICES = "GetDevices";
        
        /// <summary>
        /// 	Name of the procedure for getting the data channel informations
        /// </summary>
        public const string RPC_GET_PROCESS_DATA_CHANNELS = "GetProcessDataChannels";
        
        /// <summary>
        /// 	Name of the procedure for getting process data values
        /// </summary>
        public const string RPC_GET_PROCESS_DATA = "GetProcessData";
    }

    /// <summary>
    /// 	Channel names for the RPC data values
    /// </summary>
    public static class Channels
    {
        /// <summary>
        /// 	Channel name: met_init_9000, met_init_verge_9002, met_init_1DayAgo_1, met_init_1DayAgo_1
        /// </summary>
        public const string MeteringTotWhOut = @"E-Total";

        /// <summary>
        /// 	Channel name: met_init_9012, met_init_verge_9015, met_init_last_9012, met_init_yesterday_9012
        /// </summary>
        public const string OperationGriSwCnt = @"Netz-Ein";

        /// <summary>
        /// 	Channel name: met_init_9071, met_init_verge_9076, met_init_lastupd_9071, met_init_lastUpd_yesterday_9071
        /// </summary>
        public const string MeteringTotOpTms = @"h-Total";

        /// <summary>
        /// 	Channel name: met_init_9072, met_init_verge_9077, met_init_lastupd_9072, met_init_lastUpd_yesterday_9072
        /// </summary>
        public const string MeteringTotFeedTms = @"h-On";

        /// <summary>
        /// 	Channel name: met_init_9051
        /// </summary>
        public const string GridMsTotW = @"Pac";

        /// <summary>
        /// 	Channel name: met_init_9057
        /// </summary>
        public const string GridMsTotA = @"Iac-Ist";

        /// <summary>
        /// 	Channel name: met_init_9065
        /// </summary>
        public const string GridMsHz = @"Fac";

        /// <summary>
        /// 	Channel name: met_init_9027
        /// </summary>
        public const string IsolationLeakRis = @"Riso";

        /// <summary>
        /// 	Channel name: met_init_9580
        /// </summary>
        public const string DcMsVol = @"Upv-Ist";

        /// <summary>
        /// 	Channel name: met_init_9580
        /// </summary>
        public const string DcMsAmp = @"Ipv";

        /// <summary>
        /// 	Channel name: met_init_9557
        /// </summary>
        public const string EnvTmpVal = @"TmpAmb C";

        /// <summary>
        /// 	Channel name: met_init_9552
        /// </summary>
        public const string MdulTmpVal = @"TmpMdul C";

        /// <summary>
        /// 	Channel name: met_init_9555
        /// </summary>
        public const string EnvHorWSpd = @"WindVel m/s";

        /// <summary>
        /// 	Channel name: met_init_2
        /// </summary>
        public const string EnvTotInsol = @"IntSolIrr";
    }
}
