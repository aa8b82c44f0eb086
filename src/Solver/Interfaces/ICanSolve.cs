using System.Collections.Generic;

namespace Optimization.Solver.Interfaces
{
    /// <summary>
    /// Interface for a class that can solve an optimization problem.
    /// </summary>
    public interface ICanSolve<M, S>
    {
        /// <summary>
        /// Solve a given optimization problem.
        /// </summary>
        /// <param name="model">The optimization model.</param>
        /// <param name="variableValues">Optional starting point.</param>
        /// <returns>Solution to the problem.</returns>
        S Solve(M model, IDictionary<string, double> variableValues = null);
    }
}
