/*
 * MOPS settings; a non-empty ConfigFile replaces the default profile path mops.pro.
 */
namespace Optimization.Solver.MOPS
{
	public class MOPSSolverConfiguration : SolverConfiguration
	{
		public MOPSSolverConfiguration(string profile = null)
		{
		}

        public MOPSSolverConfiguration()
		{
		}

		public string ConfigFile { get; set; }

	}
}
