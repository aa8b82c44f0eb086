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

        private CplexBranches GetBranches()
        {
            var previousBranches = GetPreviousBranches();

            CplexBranch left = null;
            CplexBranch right = null;
            // Only the first variable and value of each branch is considered; a later variable in
            // the same branch overwrites the earlier one. An Up direction yields the left branch
            // with the branch value as lower bound, any other the right branch with it as upper
            // bound.
            for (var index = 0; index < _numVars.GetLength(0); index++)
            {
                foreach (var numVar in _numVars[index])
                {
                    if (_directions[index][0] == ILOG.CPLEX.Cplex.BranchDirection.Up)
                    {
                        left = new CplexBranch
                            {
                                LowerBound = _values[index][0],
                                UpperBound = numVar.UB,
                                VariableName = numVar.Name
                            };
                    }
                    else
                    {
                        right = new CplexBranch
                        {
                            LowerBound = numVar.LB,
                            UpperBound = _values[index][0],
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
            // earlier branching; only those are returned.
            return from variable in _cplexSolver.VariablesInCplex.Values
                   let lb = GetLB(variable)
                   let ub = GetUB(variable)
                   where variable.LB != lb || variable.UB != ub
                   select new CplexBranch { LowerBound = lb, UpperBound = ub, VariableName = variable.Name };
        }
    }
}
