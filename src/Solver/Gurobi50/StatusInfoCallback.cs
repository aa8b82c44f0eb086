/*
 * Forwards Gurobi solver progress to the subscriber delegate while an optimization runs. Log
 * messages are passed on with the elapsed runtime. Each new MIP incumbent is passed on with its
 * objective, node count, optional solution count and the values of all tracked variables.
 */
using System;
using System.Linq;
using Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi50
{
    partial class StatusInfoCallback : GRBCallback
    {
        protected override void Callback()
        {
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
                // The node count comes back from Gurobi as a double and is truncated to an int.
                var nodecnt = (int)GetDoubleInfo(GRB.Callback.MIPSOL_NODCNT);
                int? solcnt = null;

                // The solution count is optional: if Gurobi rejects the query with a GRBException,
                // SolutionCount stays null and the callback continues.
                try
                {
                    solcnt = (int)GetDoubleInfo(GRB.Callback.MIPSOL_SOLCNT);
                }
                catch (GRBException) { }


                // Solution values come back in the same order as the tracked variables, so index i
                // pairs each value with its variable. The dictionary is keyed by VarName, and
                // duplicate names would make ToDictionary throw.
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
