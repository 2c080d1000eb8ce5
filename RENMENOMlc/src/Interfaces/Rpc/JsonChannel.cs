/*
 * Public string fields of one channel; meta and value carry Mandatory(true).
 */
namespace RENMENO.Mlc.Interfaces.Rpc
{
    public class JsonChannel
    {
        public string max;
        [Mandatory(true)]
        public string meta;
        public string min;
        public string name;
        public string[] options;
        public string unit;
        [Mandatory(true)]
        public string value;
    }
}
