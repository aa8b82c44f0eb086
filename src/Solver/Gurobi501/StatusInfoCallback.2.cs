using System;
using System.Linq;
using Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi501
{
    partial class StatusInfoCallback : GRBCallback
    {
        protected override void Callback()
        {
            // Only log messages and new integer solutions reach the listener. Other callback
            // locations do nothing.
            if (where == Convert.ToInt32(GRB.Callback.MESSAGE))
            {
                var message = GetStringInfo(GRB.Callback.MSG_STRING);
                var runtime = GetDoubleInfo(GRB.Callback.RUNTIME);
                if (_statusInfoSubject != null)
                {
                    _statusInfoSubject(new StatusInfo{ LogMessage = message, SolverTime = runtime});
                }
            }
            else if (where == Convert.ToInt32(GRB.Callback.MIPSOL))
            {
                var incumbent = GetDoubleInfo(GRB.Callback.MIPSOL_OBJ);
                var runtime = GetDoubleInfo(GRB.Callback.RUNTIME);
                // The node count is delivered as a double, and the int cast drops any fraction.
                var nodecnt = (int)GetDoubleInfo(GRB.Callback.MIPSOL_NODCNT);
                int? solcnt = null;

                // A GRBException on the solution count is swallowed, so SolutionCount stays null
                // and listeners must handle that.
                try
                {
                    solcnt = (int)GetDoubleInfo(GRB.Callback.MIPSOL_SOLCNT);
                }
                catch (GRBException) { }


                // Solution values come back in the order of the array passed, pairing index i with
                // variable i. Duplicate variable names make ToDictionary throw.
                var solutionValues = GetSolution(_gurobiVariables.ToArray());
                var variableValues = _gurobiVariables.Select((variable, i) => new
                                                          {
                                                              Key = variable.Get(GRB.StringAttr.VarName),
                                                              Value = solutionValues[i]
                                                          })
                    .ToDictionary(x => x.Key, x => x.Value);

                if (_statusInfoSubject != null)
                {
                    _statusInfoSubject(new StatusInfo
                        {
                            Incumbent = incumbent,
                            VariableValues = variableValues,
                            SolverTime = runtime,
                            NodeCount = nodecnt,
                            SolutionCount = solcnt
                        });
                }
            }
        }
    }
}
