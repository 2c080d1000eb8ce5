/*
 * Names the object ids of the ODB objects that code refers to.
 */
namespace RENMENO.Net.OdbCom
{
    /// <summary>
    /// Object ids of ODB objects named in code
    /// </summary>
    public static class odb_Object
    {
        /// <summary>
        /// Backed by ushort, so a member casts directly to the 16-bit object id that ODB reads
        /// take.
        /// </summary>
        public enum ObjectId : ushort
        {
            WebboxWANCommunication = 0x5d00,
            RDComFlashMemory = 0x6d00,
            DCDeviceBindsOfAC = 0x7000,
            DiagnosisConnectionUser = 0x7010,
            DiagnosisUserReconnectHours = 0x7012,
            DiagnosisUserSendMail = 0x7014,
            DiagnosisUserFTPUpload = 0x7016,
            DiagnosisConnectDaily = 0x7020,
            RegFilterMask = 0xfffd,
        }
    }
}
