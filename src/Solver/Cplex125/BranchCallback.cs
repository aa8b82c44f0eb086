using System.Collections.Generic;
using System.Linq;
using ILOG.CPLEX;
using ILOG.Concert;
using Optimization.Solver.Cplex;

namespace Optimization.Solver.Cplex125
{
    class BranchCallback : ILOG.CPLEX.Cplex.BranchCallback
    {
        private readonly CplexSolver _cplexSolver;
        private readonly INumVar[][] _numVars;
        private readonly double[][] _values;
        private readonly ILOG.CPLEX.Cplex.BranchDirection[][] _directions;

        public BranchCallback(CplexSolver cplexSolver)
        {
            // Each array has two rows, and each row is filled separately before GetBranches runs.
            this._numVars = new INumVar[2][];
            this._values = new double[2][];
            this._directions = new ILOG.CPLEX.Cplex.BranchDirection[2][];
            this._cplexSolver = cplexSolver;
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

        /// <summary>
        /// An implementation of Branches
        /// </summary>
        private CplexBranches GetBranches()
        {
            var branches = this.GetPreviousBranches();

            CplexBranch leftBranch = null;
            CplexBranch rightBranch = null;

            for (int i = 0; i < _numVars.GetLength(0); i++)
            {
                for (int j = 0; j < _numVars[i].Length; j++)
                {
                    INumVar numVar = _numVars[i][j];

                    // Each variable has its own direction and value. Up raises the lower bound to
                    // that value and becomes the left branch. Any other direction lowers the upper
                    // bound and becomes the right branch. If several variables are listed, the last
                    // one processed wins.
                    if (this._directions[i][j] == ILOG.CPLEX.Cplex.BranchDirection.Up)
                    {
                        leftBranch = new CplexBranch()
                        {
                            LowerBound = _values[i][j],
                            UpperBound = numVar.UB,
                            VariableName = numVar.Name
                        };
                    }
                    else
                    {
                        rightBranch = new CplexBranch()
                        {

                            LowerBound = numVar.LB,
                            UpperBound = _values[i][j],
                            VariableName = numVar.Name
                        };
                    }

                }
            }

            // A side that no variable produced stays null.
            var result = new CplexBranches()
            {
                PreviousBranches = branches,
                LeftBranch = leftBranch,
                RightBranch = rightBranch
            };

            return result;
        }


        private IEnumerable<CplexBranch> GetPreviousBranches()
        {
            // Selects the variables whose bounds at the current node differ from their bounds in
            // the model.
            var branches =
                from variable in this._cplexSolver.VariablesInCplex.Values
                let lb = GetLB(variable)
                let ub = GetUB(variable)
                where variable.LB != lb || variable.UB != ub
                select new CplexBranch
                {
                    LowerBound = lb,
                    UpperBound = ub,
                    VariableName = variable.Name
                };

            // ToList runs the query now, inside the callback, not later when the result is
            // enumerated.
            return branches.ToList();
        }
    }
}
