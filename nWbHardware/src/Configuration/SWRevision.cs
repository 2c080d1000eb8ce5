namespace nWbHardware.Configuration
{
    /// <summary>
    /// Release state of a software version; the value is the letter of the revision (as in the
    /// SIB version pattern "d.ddA"): a released version 1.50.0 is 1.50.0.70 ('F').
    /// </summary>
    public enum SWRevision : byte
    {
        A = (byte)'A', B = (byte)'B', Release = (byte)'F', SC = (byte)'S', T = (byte)'T', X = (byte)'X'
    }
}
