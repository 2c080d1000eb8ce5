using nWbLogging;

namespace nWebBox
{
    /// <summary>
    /// Event codes of the device information (Info).
    /// </summary>
    public class cLog
    {
        public const EventCode evtWBUsbOn = EventCode.USBCOM_Adapter_detected_1;
        public const EventCode evtWBUsbOff = EventCode.USBCOM_Adapter_removed_1;
    }
}
