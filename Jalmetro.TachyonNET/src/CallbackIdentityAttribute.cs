using System;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// The native callback id of a reply or notification struct.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public class CallbackIdentityAttribute : Attribute
    {
        public uint Identity { get; private set; }

        public CallbackIdentityAttribute(uint identity)
        {
            Identity = identity;
        }
    }
}
