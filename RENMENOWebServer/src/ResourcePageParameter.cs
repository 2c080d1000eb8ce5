/*
 * Immutable holder for one value addressed by an object id and a member name; all three are fixed
 * at construction and exposed read-only.
 */
namespace RENMENO.Web.Server
{
    public class ResourcePageParameter
    {
        private string _memberName;
        private string _objId;
        private object _value;

        public ResourcePageParameter(string objId, string memberName, object value)
        {
            _objId = objId;
            _memberName = memberName;
            _value = value;
        }

        public string MemberName
        {
            get { return _memberName; }
        }

        public string ObjId
        {
            get { return _objId; }
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
