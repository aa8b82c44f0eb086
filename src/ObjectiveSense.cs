/*
 * Byte-backed serializable objective direction; Minimize is zero and so the default value.
 */
using System.Runtime.Serialization;

namespace Optimization
{
    [DataContract]
    public enum ObjectiveSense : byte
    {
        [EnumMember]
        Minimize,
        [EnumMember]
        Maximize
    }
}
