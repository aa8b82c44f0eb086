/*
 * Byte-backed, data-contract serializable switch between Manual and Auto model behavior.
 */
using System.Runtime.Serialization;

namespace Optimization
{
    [DataContract]
    public enum ModelBehavior : byte
    {
        [EnumMember]
        Manual,
        [EnumMember]
        Auto
    }
}
