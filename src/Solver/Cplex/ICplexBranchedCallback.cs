/*
 * Exposes a Branched event with CplexBranchingEventArgs so subscribers can follow CPLEX branching.
 */
namespace Optimization.Solver.Cplex
{
    public interface ICplexBranchedCallback
    {
        event System.EventHandler<CplexBranchingEventArgs> Branched;
    }
}
