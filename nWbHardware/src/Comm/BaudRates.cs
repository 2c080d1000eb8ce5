namespace nWbHardware.Comm
{
    /// <summary>
    /// Baud rates of the serial ports; each value is the rate itself.
    /// </summary>
    public enum BaudRates
    {
        CBR_1200 = 1200, CBR_2400 = 2400, CBR_4800 = 4800, CBR_9600 = 9600,
        CBR_19200 = 19200, CBR_38400 = 38400, CBR_57600 = 57600, CBR_115200 = 115200
    }
}
