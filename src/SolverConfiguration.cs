using System;
using System.Runtime.Serialization;

namespace Optimization
{
    /// <summary>
    ///     Settings every solver adapter reads. A negative MIPGap or MIPGapAbs, and a TimeLimit or
    ///     OptimalityTolerance of 0, leave the solver's own default.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SolverConfiguration
    {
        public SolverConfiguration()
        {
            MIPGap = -1;
            MIPGapAbs = -1;
        }

        [DataMember]
        public double TimeLimit { get; set; }

        [DataMember]
        public double MIPGap { get; set; }

        [DataMember]
        public double MIPGapAbs { get; set; }

        [DataMember]
        public double OptimalityTolerance { get; set; }

        [DataMember]
        public bool CalculateDuals { get; set; }

        [DataMember]
        public bool ComputeIIS { get; set; }
    }
}
