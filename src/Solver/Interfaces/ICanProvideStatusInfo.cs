/*
 * Nullable best bound and relative gap exposed by solvers that implement this.
 */
namespace Optimization.Solver.Interfaces
{
    public interface ICanProvideStatusInfo
    {
        double? BestBound { get; }
        double? RelativeGap { get; }
    }
}
