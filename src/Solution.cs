using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Optimization.Solver;
using Optimization.Solver.Interfaces;

namespace Optimization
{
    /// <summary>
    ///     What a solver returns: the status of model and solution, the values it found and, when asked,
    ///     the duals and the conflicting set. A dictionary is null where the solver has no values.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Solution : ICanProvideStatusInfo
    {
        public Solution(string modelName, TimeSpan overallWallTime, ModelStatus modelStatus, SolutionStatus solutionStatus,
            IDictionary<string, double> variableValues, IDictionary<string, double> dualValues,
            IDictionary<string, double> objectiveValues, ConflictingSet conflictingSet, long nodeCount = 0)
        {
            ModelName = modelName;
            OverallWallTime = overallWallTime;
            ModelStatus = modelStatus;
            Status = solutionStatus;
            VariableValues = variableValues;
            DualValues = dualValues;
            ObjectiveValues = objectiveValues;
            ConflictingSet = conflictingSet;
            NodeCount = nodeCount;
        }

        [DataMember]
        public string ModelName { get; private set; }

        [DataMember]
        public TimeSpan OverallWallTime { get; private set; }

        [DataMember]
        public ModelStatus ModelStatus { get; private set; }

        [DataMember]
        public SolutionStatus Status { get; private set; }

        [DataMember]
        public IDictionary<string, double> VariableValues { get; private set; }

        [DataMember]
        public IDictionary<string, double> DualValues { get; private set; }

        [DataMember]
        public IDictionary<string, double> ObjectiveValues { get; private set; }

        public ConflictingSet ConflictingSet { get; private set; }

        [DataMember]
        public long NodeCount { get; private set; }

        /// <summary>
        /// Set by the solver where it knows a bound; otherwise null.
        /// </summary>
        [DataMember]
        public double? BestBound { get; set; }

        [DataMember]
        public double? RelativeGap { get; set; }
    }
}
