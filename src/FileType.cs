/*
 * Model file formats MPS, OSiL and LP, marked for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Optimization
{
    [DataContract]
    public enum FileType
    {
        [EnumMember]
        MPS,
        [EnumMember]
        OSiL,
        [EnumMember]
        LP
    }
}
