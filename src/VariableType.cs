using System.Runtime.Serialization;

namespace Optimization
{
    /// <summary>
    /// Binary variables are Integer with bounds inside [0,1]; Binary is another name of Integer.
    /// </summary>
    [DataContract]
    public enum VariableType : byte
    {
        [EnumMember]
        Integer,
        [EnumMember]
        Continuous,
        Binary = Integer
    }
}
