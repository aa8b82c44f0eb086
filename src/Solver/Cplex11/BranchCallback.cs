using System.Collections.Generic;
using System.Linq;
using ILOG.Concert;
using ILOG.CPLEX;
using Optimization.Framework;

namespace Optimization.Solver.Cplex11
{
    /// <summary>
    /// Collects branching data at each node. The three jagged arrays hold two slots each, one per
    /// candidate child.
    /// </summary>
    class BranchCallback : ILOG.CPLEX.Cplex.BranchCallback
    {
        private readonly CplexSolver _cplexSolver;
        /// <summary>
        /// Index i in these three arrays refers to the same child: its variables, bound values and
        /// directions.
        /// </summary>
        private readonly INumVar[][] _numVars = new INumVar[2][];
        private readonly double[][] _values = new double[2][];
        private readonly Cplex.BranchDirection[][] _directions = new Cplex.BranchDirection[2][];

        public BranchCallback(CplexSolver cplexSolver)
        {
            _cplexSolver = cplexSolver;
        }

        private Optimization.Solver.Cplex.CplexBranches GetBranches()
        {
            var previousBranches = GetPreviousBranches();

            Optimization.Solver.Cplex.CplexBranch leftBranch = null;
            Optimization.Solver.Cplex.CplexBranch rightBranch = null;

            for (int i = 0; i < _numVars.GetLength(0); i++)
            {
                foreach (var nodeBranch in _numVars[i])
                {
                    // Only the first direction and value of each child are read, so every variable
                    // in that child is paired with them.
                    if (_directions[i][0] == Cplex.BranchDirection.Up)
                    {
                        // Branching up makes the value the new lower bound; the current upper
                        // bound is kept. A later child with the same direction overwrites this
                        // one.
                        leftBranch = new Optimization.Solver.Cplex.CplexBranch()
                        {
                            LowerBound = _values[i][0],
                            UpperBound = nodeBranch.UB,
                            VariableName = nodeBranch.Name
                        };
                    }
                    else
                    {
                        // Any direction other than Up is treated as down: the value becomes the
                        // upper bound.
                        rightBranch = new Optimization.Solver.Cplex.CplexBranch()
                        {
                            LowerBound = nodeBranch.LB,
                            UpperBound = _values[i][0],
                            VariableName = nodeBranch.Name
                        };
                    }
                }
            }

            var branches = new Optimization.Solver.Cplex.CplexBranches()
            {
                PreviousBranches = previousBranches,
                LeftBranch = leftBranch,
                RightBranch = rightBranch
            };

            return branches;
        }

        private IEnumerable<Optimization.Solver.Cplex.CplexBranch> GetPreviousBranches()
        {
            // A variable counts as tightened only when a node bound differs from its model bound.
            // ToList fixes the result now, while the node bounds are still the ones being read.
            return _cplexSolver.VariablesInCplex.Values.Select(variable => new
                {
                    variable,
                    lb = GetLB(variable)
                }).Select(a => new
                    {
                        a.variable,
                        a.lb,
                        ub = GetUB(a.variable)
                    }).Where(a => !(a.variable.LB == a.lb && a.variable.UB == a.ub)).Select(
                        a => new Optimization.Solver.Cplex.CplexBranch()
                        {
                            LowerBound = a.lb,
                            UpperBound = a.ub,
                            VariableName = a.variable.Name
                        }).ToList();
        }
    }
}
