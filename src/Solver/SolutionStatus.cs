/*
 * Byte-backed solution levels, declared from NoSolutionValues, the default, up to Optimal.
 */
namespace Optimization.Solver
{
    public enum SolutionStatus : byte
    {
        NoSolutionValues,
        FeasibleContinuousRelaxation,
        OptimalContinuousRelaxation,
        Feasible,
        ProbablyLocalOptimal,
        LocalOptimal,
        Optimal
    }
}
