/*
 * Mirrors Gurobi's optimization status codes with explicit integer values, so a native status code
 * can be cast straight to this enum; the declaration order differs from the numeric order.
 */
namespace Optimization.Solver.Gurobi
{
    public enum SolverStatus : int
    {
        Cutoff = 6,
        Infeasible = 3,
        InfOrUnbd = 4,
        Interrupted = 11,
        IterationLimit = 7,
        Loaded = 1,
        NodeLimit = 8,
        Numeric = 12,
        Optimal = 2,
        SolutionLimit = 10,
        TimeLimit = 9,
        Unbounded = 5,
        Suboptimal = 13
    }
}
