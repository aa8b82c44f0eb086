using System.IO;
using System.Xml.Serialization;

namespace Optimization.Solver.Cplex124
{
    #region Classes
    
    /// <summary>
    /// This adds CPLEX-specific settings to the shared configuration; CplexSolver requires this
    /// type.
    /// </summary>
    public class CplexSolverConfiguration : SolverConfiguration
    {
        /// <summary>
        /// FileInfo cannot be XML-serialized, so it is excluded.
        /// </summary>
        [XmlIgnore]
        /// <summary>
        /// Gets or sets the output file.
        /// </summary>
        /// <value>
        /// The output file.
        /// </value>
        public FileInfo OutputFile { get; set; }

        /// <summary>
        /// Gets or sets the memory limit [MB] of the branch-and-bound tree. When this limit is reached the CPLEX solver will make best-effort to not exceed the memory limit [e.g. the solver 
        /// might start to clean up nodes in the branch-and-bound tree]. By default the limit is internal to the solver, but can be changed through this configuration.
        /// </summary>
        public double TreeMemoryLimit { get; set; }
    }


    #endregion
}
