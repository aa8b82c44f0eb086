/*
 * Makes a solver's native library findable by appending its configured folder, as an absolute
 * path, to this process's PATH.
 */
using System;
using System.IO;
using Optimization.Configuration;

namespace Optimization.Solver
{

    /// <summary>
    /// Setup helper for solvers
    /// </summary>
    internal static class SetupHelpers
    {
        internal static void SetPathForSolverLib(string solvername)
        {
			string solverLibPath = "";

			//Reads the central Config
			var solverConfigSection = OptimizationConfigSection.Instance;

			// A solver with no configured entry leaves PATH unchanged.
			if (solverConfigSection != null && solverConfigSection.SolverItems[solvername] != null)
			{
				solverLibPath = solverConfigSection.SolverItems[solvername].Path;
				solverLibPath  = Path.GetFullPath(solverLibPath);
				if(!Environment.GetEnvironmentVariable("PATH").Contains(solverLibPath))
				{
					// The Process target changes only this process's environment, so native loads
					// made later in it, such as the MOPS library probe, can resolve the library.
					Environment.SetEnvironmentVariable("PATH", 
				                                   Environment.GetEnvironmentVariable("PATH") + 
													";" +
													solverLibPath,
			                                       EnvironmentVariableTarget.Process);
				}
			}
		}
	}
}
