using Optimization.Interfaces;
using System.IO;

namespace Optimization.Solver.Cplex11
{
    /// <summary>
    /// Solver configuration settings for CPLEX 11.0
    /// </summary>
    public class CplexSolverConfiguration : SolverConfiguration
    {
        /// <summary>
        /// If set, an extended MPS file will be written of the computed model. Even a model containing SOS constraints is output.
        /// This is also the case when the model is developed within OptimizedLibrary but outputted by CPLEX. 
        /// In the case of non-integer SOS sets, the approximation of the original model is exported.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public FileInfo OutputFile { get; set; }

        /// <summary>
        /// Maximal memory size for search tree. Search node storage can exceed this limit for a very short time, but CPLEX will reduce the size of the search tree back below the limit. 
        /// If this limit is reached and CPLEX cannot reduce it, CPLEX will terminate with CPXERR_NO_MEMORY. 
        /// Recommendation is to set the value as high as possible; however, CPLEX may not be able to completely observe the node file size limit, and thus overstep the limit. Value is in megabytes.
        /// Default 1e+75.
        /// </summary>
        /// <value>The maximal memory size for search tree.</value>
        public double TreeMemoryLimit { get; set; }
     }
}
