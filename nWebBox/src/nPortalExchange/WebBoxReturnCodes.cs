using System.Security;
using System.Security.Cryptography;




namespace nPortalExchange
{
  using nSecurity;

  /// <summary> machine readable header addon infos </summary>
  /// <seealso cref="nWebBox.MelroBex.RegisterI2.RegisterI2"/>
  /// <seealso cref="nWebBox.MelroBex.WebServices.MelroBexSOAP"/>
  /// <seealso cref="RENMENO.Data.Odb.PropagatedRegistration"/>
  public enum WebBoxReturnCodes
  {
    /// <summary>
    /// Members carry implicit values 0 to 10, so new codes belong only at the end.
    /// </summary>
    OK,
    WRONG_KEY,
    UNKNOWN_ALGORITHM,
    INTERNAL_ERROR,
    SEVERE_INTERNAL_ERROR,
    /// <summary>
    /// Device incompatible, invalid or unknown.
    /// </summary>
    CLASS_ERROR, // device incompatible/invalid/unknown
    /// <summary>
    /// WebBox version is incompatible.
    /// </summary>
    UNKNOWN_VERSION,   // incompatible webbox
    UNKNOWN_WEBBOX,
    PARAMETER_ERROR,
    REGISTER_DEVICETYPE_ERROR,
    CRC_ERROR
  }
}
