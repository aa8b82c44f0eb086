using System.Linq;
using ILOG.Concert;
using ILOG.CPLEX;
using Optimization.Solver.Cplex;

namespace Optimization.Solver.Cplex124
{
    /// <summary>
    /// Captures the bounds of the current node and of the candidate branches for the solver.
    /// </summary>
    internal class BranchCallback : ILOG.CPLEX.Cplex.BranchCallback
    {
        private readonly CplexSolver _cplexSolver;
        private readonly INumVar[][] _numVars;
        private readonly double[][] _values;
        private readonly ILOG.CPLEX.Cplex.BranchDirection[][] _directions;

        public BranchCallback(CplexSolver cplexSolver)
        {
            // Two slots, one per child branch.
            _numVars = new INumVar[2][];
            _values = new double[2][];
            _directions = new ILOG.CPLEX.Cplex.BranchDirection[2][];
            _cplexSolver = cplexSolver;
        }

        /// <summary>
        /// Runs at each node where the solver branches: hands the node's branches to the solver's Branched
        /// subscribers; their prune and abort act on the search.
        /// </summary>
        public override void Main()
        {
            GetBranches(_numVars, _values, _directions);
            _cplexSolver.OnBranched(new CplexBranchingEventArgs(GetBranches(), Prune, Abort, Nremainingnodes, ObjValue));
        }

        private CplexBranches GetBranches()
        {
            var previousBranches = GetPreviousBranches();

            CplexBranch left = null;
            CplexBranch right = null;
            // Each variable is read with its own direction and value; a later variable in the
            // same branch overwrites the earlier one. An Up direction yields the left branch
            // with the branch value as lower bound, any other the right branch with it as upper
            // bound.
            for (var index = 0; index < _numVars.GetLength(0); index++)
            {
                for (int j = 0; j < _numVars[index].Length; j++)
                {
                    var numVar = _numVars[index][j];
                    if (_directions[index][j] == ILOG.CPLEX.Cplex.BranchDirection.Up)
                    {
                        left = new CplexBranch
                            {
                                LowerBound = _values[index][j],
                                UpperBound = numVar.UB,
                                VariableName = numVar.Name
                            };
                    }
                    else
                    {
                        right = new CplexBranch
                        {
                            LowerBound = numVar.LB,
                            UpperBound = _values[index][j],
                            VariableName = numVar.Name
                        };
                    }
                }
            }

            // Left or right stays null when no branch has that direction.
            return new CplexBranches
                {
                    PreviousBranches = previousBranches,
                    LeftBranch = left,
                    RightBranch = right
                };
        }

        private System.Collections.Generic.IEnumerable<CplexBranch> GetPreviousBranches()
        {
            // A variable whose node bounds differ from its model bounds has been tightened by
            // earlier branching; only those are returned, read now while the node is current.
            return (from variable in _cplexSolver.VariablesInCplex.Values
                   let lb = GetLB(variable)
                   let ub = GetUB(variable)
                   where variable.LB != lb || variable.UB != ub
                   select new CplexBranch { LowerBound = lb, UpperBound = ub, VariableName = variable.Name }).ToList();
        }
    }
}
