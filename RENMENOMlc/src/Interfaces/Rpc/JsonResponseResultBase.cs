/*
 * Result payloads for responses: a device list with its count, a plant overview of channels, and
 * process data per device.
 */
using RENMENO.Globalization;

namespace RENMENO.Mlc.Interfaces.Rpc
{
    public abstract class JsonResponseResultBase
    {
    }

    public class JsonGetDevicesResponseResult : JsonResponseResultBase
    {
        public JsonDevice[] devices;
        public int totalDevicesReturned;

        /// <summary>
        /// Allocates numDevices empty slots and records the same number as totalDevicesReturned;
        /// the entries stay null until a caller fills them.
        /// </summary>
        public JsonGetDevicesResponseResult(int numDevices)
        {
            this.totalDevicesReturned = numDevices;
            this.devices = new JsonDevice[numDevices];
        }

        public JsonGetDevicesResponseResult()
        {
        }
    }

    public class JsonGetPlantOverviewResponseResult : JsonResponseResultBase
    {
        public JsonChannel[] overview;

        public JsonGetPlantOverviewResponseResult()
        {
            // The overview starts with five null slots for the caller to fill.
            this.overview = new JsonChannel[5];
        }
    }

    public class JsonGetProcessDataResponseResult : JsonResponseResultBase
    {
        public JsonDevice[] devices;
    }
}
