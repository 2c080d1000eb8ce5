/*
 * The empty abstract base lets JsonRequest<T> constrain its param type. The derived classes hold a
 * single device string or an array of devices, each with a Mandatory key and optional channels.
 */
using RENMENO.Globalization;

namespace RENMENO.Mlc.Interfaces.Rpc
{
    public abstract class JsonRequestParamsBase
    {
    }

    public class JsonGetProcessDataChannelsRequestParams : JsonRequestParamsBase
    {
        public string device;
    }

    public class JsonGetProcessDataDevice
    {
        public string[] channels;
        [Mandatory(true)]
        public string key;
    }

    public class JsonGetProcessDataRequestParams : JsonRequestParamsBase
    {
        public JsonGetProcessDataDevice[] devices;
    }
}
