/*
 * Byte-backed serializable kind of special ordered set: S1, S2 or S3, valued zero to two.
 */
using System.Runtime.Serialization;

namespace Optimization
{
    [DataContract]
    public enum SOSType : byte
    {
        [EnumMember]
        S1,
        [EnumMember]
        S2,
        [EnumMember]
        S3
    }
}
