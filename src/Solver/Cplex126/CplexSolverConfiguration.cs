/*
 * Extends the shared solver configuration with an export file, kept out of XML serialization, and
 * a tree memory limit applied when positive.
 */
using Optimization.Solver;
using System.IO;
using System.Xml.Serialization;
using Optimization.Solver.Cplex;

namespace Optimization.Solver.Cplex126
{
	public class CplexSolverConfiguration : SolverConfiguration
	{
		[XmlIgnore]
		public FileInfo OutputFile { get; set; }

        public double TreeMemoryLimit { get; set; }

	}
}
