/*
 * Envelope fields shared by requests. JsonRequest<T> adds a typed param field whose type derives
 * from JsonRequestParamsBase and has a parameterless constructor.
 */
using RENMENO.Globalization;

namespace RENMENO.Mlc.Interfaces.Rpc
{
    public class JsonRequestBase
    {
        [Mandatory(true)]
        public string format;
        [Mandatory(true)]
        public string id;
        public string passwd;
        [Mandatory(true)]
        public string proc;
        [Mandatory(true)]
        public string version;
    }

    public class JsonRequest<T> : JsonRequestBase where T : JsonRequestParamsBase, new()
    {
        public T param;
    }
}
