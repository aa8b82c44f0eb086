/*
 * Reports each branching decision of the CPLEX search to the solver's subscribers. Main fills
 * three two-slot arrays, one slot per child node, with branching variables, bound values and
 * directions. GetBranches turns them into an up (left) and a down (right) branch.
 * GetPreviousBranches adds the variables whose bounds at the node differ from their model bounds.
 * Everything goes to the solver's OnBranched together with Prune, Abort, the remaining node count
 * and the objective value.
 */
using System.Collections.Generic;
using System.Linq;
using ILOG.Concert;
using ILOG.CPLEX;

namespace Optimization.Solver.Cplex11
{
    using Cplex = ILOG.CPLEX.Cplex;

    class BranchCallback : ILOG.CPLEX.Cplex.BranchCallback
    {
        private readonly CplexSolver _cplexSolver;
        /// <summary>
        /// The outer index is the child node and the inner index a variable of that child; the
        /// arrays are refilled by each call to Main.
        /// </summary>
        private readonly INumVar[][] _numVars = new INumVar[2][];
        private readonly double[][] _values = new double[2][];
        private readonly Cplex.BranchDirection[][] _directions = new Cplex.BranchDirection[2][];

        public BranchCallback(CplexSolver cplexSolver)
        {
            _cplexSolver = cplexSolver;
        }

        /// <summary>
        /// Runs at each node where the solver branches: hands the node's branches to the solver's Branched
        /// subscribers; their prune and abort act on the search.
        /// </summary>
        public override void Main()
        {
            // This must run first, because GetBranches() reads the fields this call fills.
            GetBranches(_numVars, _values, _directions);
            _cplexSolver.OnBranched(new Optimization.Solver.Cplex.CplexBranchingEventArgs(GetBranches(), Prune, Abort, Nremainingnodes, ObjValue));
        }

        private Optimization.Solver.Cplex.CplexBranches GetBranches()
        {
            var previousBranches = GetPreviousBranches();

            Optimization.Solver.Cplex.CplexBranch leftBranch = null;
            Optimization.Solver.Cplex.CplexBranch rightBranch = null;

            // An Up direction sets the left branch and any other sets the right one, e.g. x in
            // [0,10] with value 4 Up gives [4,10], and with value 3 down gives [0,3]. When several
            // variables share a direction, the last one read wins; a side stays null if none has
            // that direction.
            for (int i = 0; i < _numVars.GetLength(0); i++)
            {
                for (int j = 0; j < _numVars[i].Length; j++)
                {
                    var nodeBranch = _numVars[i][j];
                    // Each variable of a child is read with its own direction and value.
                    if (_directions[i][j] == Cplex.BranchDirection.Up)
                    {
                        leftBranch = new Optimization.Solver.Cplex.CplexBranch()
                        {
                            LowerBound = _values[i][j],
                            UpperBound = nodeBranch.UB,
                            VariableName = nodeBranch.Name
                        };
                    }
                    else
                    {
                        rightBranch = new Optimization.Solver.Cplex.CplexBranch()
                        {
                            LowerBound = nodeBranch.LB,
                            UpperBound = _values[i][j],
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
            // Keeps only variables whose node bounds from GetLB/GetUB differ from the model's,
            // e.g. model [0,10] with node [0,4] yields a branch from 0 to 4. ToList reads them
            // while the callback is running.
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
