/*
 * An error response whose constructor fills the shared header, with version "1.0", plus an error
 * text.
 */
namespace RENMENO.Mlc.Interfaces.Rpc
{
    public class JsonResponseError : JsonResponseBase
    {
        [Mandatory(true)]
        public string error;

        public JsonResponseError(string proc, string id, string error)
        {
            this.proc = proc;
            this.id = id;
            this.error = error;
            this.version = "1.0";
        }
    }
}
