using System.Runtime.Serialization;

namespace Optimization
{
    /// <summary>
    /// Binary variables are Integer with bounds inside [0,1]; no separate member exists.
    /// </summary>
    [DataContract]
    public enum VariableType : byte
    {
        [EnumMember]
        Integer,
        [EnumMember]
        Continuous
    }
}
