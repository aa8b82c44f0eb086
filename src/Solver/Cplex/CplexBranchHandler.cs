using ILOG.Concert;
using System;
using System.Collections.Generic;

namespace Optimization.Solver.Cplex
{
    /// <summary>
    /// Describes a branch
    /// </summary>
    public class CplexBranch
    {
        /// <summary>
        /// Null bounds mean no bound was recorded for that side of the branch.
        /// </summary>
        public string VariableName { get; set; }
        public double? LowerBound { get; set; }
        public double? UpperBound { get; set; }
    }

    /// <summary>
    /// Describes branches
    /// </summary>
    public class CplexBranches
    {
        /// <summary>
        /// Tightened variables at node
        /// </summary>
        public IEnumerable<CplexBranch> PreviousBranches { get; set; }

        /// <summary>
        /// Left branch
        /// </summary>
        public CplexBranch LeftBranch { get; set; }

        /// <summary>
        /// Right branch
        /// </summary>
        public CplexBranch RightBranch { get; set; }
    }

    /// <summary>
    /// Arguments for notifying branching
    /// </summary>
    public class CplexBranchingEventArgs : EventArgs
    {
        /// <summary>
        /// The branch information
        /// </summary>
        public CplexBranches Branches { get; set; }

        private readonly Action prune;
        private readonly Action abort;

        /// <summary>
        /// Stop solving deeper
        /// </summary>
        public void Prune()
        {
            // Invokes the delegate supplied by the creator; a null prune action makes this throw,
            // so callers of Prune rely on the constructor receiving one.
            prune();
        }

        /// <summary>
        /// Abort the solve
        /// </summary>
        public void Abort()
        {
            // Same rule as Prune: the abort delegate must have been supplied, or this throws.
            abort();
        }


        /// <summary>
        /// Create an argument
        /// </summary>
        public CplexBranchingEventArgs(CplexBranches branches, Action prune, Action abort, int remainingNodesCount, double objectiveValue)
        {
            // The actions are stored rather than exposed so subscribers can only trigger pruning
            // or aborting, not replace the behaviour.
            this.prune = prune;
            this.abort = abort;

            Branches = branches;
            RemainingNodesCount = remainingNodesCount;
            ObjectiveValue = objectiveValue;
        }

        /// <summary>
        /// Number of remaining nodes
        /// </summary>
        public int RemainingNodesCount { get; set; }

        /// <summary>
        /// The objective value
        /// </summary>
        public double ObjectiveValue { get; set; }
    }
}
