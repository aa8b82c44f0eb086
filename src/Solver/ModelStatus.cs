/*
 * Byte-backed model classification; Unknown is zero and so the default.
 */
namespace Optimization.Solver
{
    public enum ModelStatus : byte
    {
        Unknown,
        Unbounded,
        Infeasible,
        Feasible,
        InfOrUnbd
    }
}
