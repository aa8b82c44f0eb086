/*
 * Reports each branching decision of CPLEX to the solver's Branched subscribers. At each branch
 * node the base-class query fills three parallel arrays, indexed by branch and then by variable,
 * with the branch variables, bound values and directions. These become an up branch and a down
 * branch. Together with the bounds already tightened at the node, they go into event args that
 * also carry the callback's prune and abort operations, the remaining node count and the objective
 * value.
 */
using System.Collections.Generic;
using System.Linq;
namespace Optimization.Solver.Cplex126
{
    using ILOG.Concert;
    using ILOG.CPLEX;
    using Optimization.Solver.Cplex;


    internal class BranchCallback : Cplex.BranchCallback
    {
        private readonly CplexSolver _cplexSolver;
        /// <summary>
        /// Outer index is the branch (two slots), inner index the variable within that branch; the
        /// same arrays are refilled at every node.
        /// </summary>
        private readonly INumVar[][] _numVars;
        private readonly double[][] _values;
        private readonly Cplex.BranchDirection[][] _directions;

        public BranchCallback(CplexSolver cplexSolver)
        {
            _numVars = new INumVar[2][];
            _values = new double[2][];
            _directions = new Cplex.BranchDirection[2][];
            _cplexSolver = cplexSolver;
        }

        /// <summary>
        /// Runs at each node where the solver branches: hands the node's branches to the solver's Branched
        /// subscribers; their prune and abort act on the search.
        /// </summary>
        public override void Main()
        {
            // Must run before the private overload below, which only reads the arrays this call
            // fills.
            GetBranches(_numVars, _values, _directions);
            _cplexSolver.OnBranched(new CplexBranchingEventArgs(GetBranches(), Prune, Abort, Nremainingnodes, ObjValue));
        }

        private CplexBranches GetBranches()
        {
            IEnumerable<CplexBranch> prevBranches = GetPreviousBranches(); 
            CplexBranch leftBranch = null;
            CplexBranch rightBranch = null;
            // Example with x bounded 0..10 in the model: if branch 0 sets x Up at 3 and branch 1
            // sets x Down at 2, leftBranch is x in [3, 10] and rightBranch is x in [0, 2].
            for (int i = 0; i < _numVars.GetLength(0); i++)
            {
                for (int j = 0; j < _numVars[i].Length; j++)
                {
                    INumVar var = _numVars[i][j];
                    // An Up branch keeps the variable's upper bound and raises the lower bound to
                    // the branch value.
                    // Otherwise it keeps the lower bound and lowers the upper bound to that value.
                    // A later variable overwrites an earlier variable's branch.
                    if (_directions[i][j] == Cplex.BranchDirection.Up )
                    {
                        leftBranch =
                            new CplexBranch()
                                {
                                    LowerBound = _values[i][j],
                                    UpperBound = var.UB,
                                    VariableName = var.Name
                                };
                        
                    }
                    else
                    {
                        rightBranch =
                            new CplexBranch()
                                {
                                    LowerBound = var.LB,
                                    UpperBound = _values[i][j],
                                    VariableName = var.Name
                                };
                    }
                }
            }

            return
                new CplexBranches()
                    {
                        PreviousBranches = prevBranches,
                        LeftBranch = leftBranch,
                        RightBranch = rightBranch
                    };
        }


        private IEnumerable<CplexBranch> GetPreviousBranches()
        {
            // Keeps only the variables whose bounds at the current node differ from their model
            // bounds, i.e. bounds tightened on the path to this node; ToList reads them now,
            // during the callback, rather than when the caller enumerates.
            return (from variable in _cplexSolver.VariablesInCplex.Values
                   select new
                              {
                                  variable,
                                  lb = GetLB(variable),
                              } into a
                   select new
                              {
                                  // The two chained projections pair each variable first with its
                                  // node lower bound and then with its node upper bound, so
                                  // a.a.variable is the variable and a.ub its node upper bound.
                                  a, ub = GetUB(a.variable)
                              } into a
                   where ((a.a.variable.LB != a.a.lb) || (a.a.variable.UB != a.ub))
                   select
                       new CplexBranch()
                           {
                               LowerBound = a.a.lb,
                               UpperBound = a.ub, 
                               VariableName = a.a.variable.Name
                           }).ToList();
        }
    }
}
