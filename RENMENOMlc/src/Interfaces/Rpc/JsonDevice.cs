/*
 * A device node with channels and nested child devices; key is Mandatory.
 */
namespace RENMENO.Mlc.Interfaces.Rpc
{
    public class JsonDevice
    {
        public JsonChannel[] channels;
        public JsonDevice[] children;
        [Mandatory(true)]
        public string key;
        public string name;
    }
}
