using System.Collections.Generic;

namespace Optimization.Solver.Interfaces
{
    /// <summary>
    /// What a solver reports while it runs, through <see cref="IStatus{T}" />.
    /// </summary>
    public class StatusInfo
    {
        public double? Incumbent { get; set; }
        public int NodeCount { get; set; }
        public IDictionary<string, double> VariableValues { get; set; }
        public double SolverTime { get; set; }
        public int? SolutionCount { get; set; }
        public string LogMessage { get; set; }
    }
}
