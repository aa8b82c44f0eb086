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
        /// An implementation of Branches
        /// </summary>
        private CplexBranches GetBranches()
        {
            var branches = this.GetPreviousBranches();

            CplexBranch leftBranch = null;
            CplexBranch rightBranch = null;

            for (int i = 0; i < _numVars.GetLength(0); i++)
            {
                foreach (INumVar numVar in _numVars[i])
                {

                    // Only index 0 of each direction and value row is read. Up raises the lower
                    // bound to that value and becomes the left branch. Any other direction lowers
                    // the upper bound and becomes the right branch. If several variables are
                    // listed, the last one processed wins.
                    if (this._directions[i][0] == ILOG.CPLEX.Cplex.BranchDirection.Up)
                    {
                        leftBranch = new CplexBranch()
                        {
                            LowerBound = _values[i][0],
                            UpperBound = numVar.UB,
                            VariableName = numVar.Name
                        };
                    }
                    else
                    {
                        rightBranch = new CplexBranch()
                        {

                            LowerBound = numVar.LB,
                            UpperBound = _values[i][0],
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
