/*
 * Header fields common to responses. JsonResponse<T> adds a Mandatory result of a type that can be
 * constructed without arguments.
 */
namespace RENMENO.Mlc.Interfaces.Rpc
{
    public abstract class JsonResponseBase
    {
        [Mandatory(true)]
        public string id;
        [Mandatory(true)]
        public string proc;
        [Mandatory(true)]
        public string version;
    }

    public class JsonResponse<T> : JsonResponseBase where T : new()
    {
        [Mandatory(true)]
        public T result;

        /// <summary>
        /// Sets version to "1.0" and creates a new T, so result is not null afterwards; the
        /// parameterless constructor leaves every field at its default.
        /// </summary>
        public JsonResponse(string proc, string id)
        {
            this.proc = proc;
            this.id = id;
            this.version = "1.0";
            this.result = new T();
        }

        public JsonResponse()
        {
        }
    }
}
