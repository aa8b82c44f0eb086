/*
 * Gurobi callback that passes solver progress to a subscriber delegate as StatusInfo objects. A
 * log message is passed on with the runtime. Each new MIP incumbent is passed on with its
 * objective, runtime, node count, optional solution count and its value for every tracked
 * variable, keyed by Gurobi variable name. The delegate and the tracked variable list are fields,
 * and the list must be set before a MIP incumbent arrives. Other callback locations are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi560
{
    partial class StatusInfoCallback : GRBCallback
    {
        protected override void Callback()
        {
            if (where == GRB.Callback.MESSAGE)
            {
                string message = this.GetStringInfo(GRB.Callback.MSG_STRING);
                double cpuTime = this.GetDoubleInfo(GRB.Callback.RUNTIME);

                // A null delegate is allowed, and the message is then dropped.
                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo() { LogMessage = message, SolverTime = cpuTime });
            }
            else if (where == GRB.Callback.MIPSOL)
            {
                double incumbent = this.GetDoubleInfo(GRB.Callback.MIPSOL_OBJ);
                double cpuTime = this.GetDoubleInfo(GRB.Callback.RUNTIME);
                int nodeCount = (int)this.GetDoubleInfo(GRB.Callback.MIPSOL_NODCNT);
                int? solutionCount = null;
                // The solution count is read separately; if Gurobi refuses, SolutionCount stays
                // null and the callback carries on.
                try
                {
                    solutionCount = (int)this.GetDoubleInfo(GRB.Callback.MIPSOL_SOLCNT);
                }
                catch (GRBException)
                {
                    //cannot read the solution count.
                }

                // The values come back in the order of the array passed in, and the index-based
                // pairing below relies on that order.
                double[] solutionValues = this.GetSolution(_gurobiVariables.ToArray());

                // Keys are each variable's VarName; a repeated name would make ToDictionary throw.
                var variableValues = _gurobiVariables.Select((variable, i) => new KeyValuePair<string, double>(variable.Get(GRB.StringAttr.VarName), solutionValues[i]))
                                                        .ToDictionary(pair => pair.Key, pair => pair.Value);

                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo { Incumbent = incumbent, VariableValues = variableValues, SolverTime = cpuTime, NodeCount = nodeCount, SolutionCount = solutionCount });
            }
        }
    }
}
