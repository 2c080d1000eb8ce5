using System;

namespace RENMENO.Mlc.Interfaces.Rpc
{
    /// <summary>
    /// Marks the fields of a JSON request or response that must be present.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MandatoryAttribute : Attribute
    {
        public MandatoryAttribute(bool mandatory)
        {
            Mandatory = mandatory;
        }

        public bool Mandatory { get; private set; }
    }
}
