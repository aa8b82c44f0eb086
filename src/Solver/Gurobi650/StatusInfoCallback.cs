/*
 * Relays Gurobi solver progress to the _statusInfoSubject delegate as StatusInfo objects. Message
 * events send the log line with the runtime. New MIP incumbent events send the objective, runtime,
 * node count, an optional solution count and each variable's value from _gurobiVariables, keyed by
 * its name.
 */
#region

using System.Linq;
using Gurobi;
using Optimization.Solver.Interfaces;

#endregion

namespace Optimization.Solver.Gurobi650
{
    internal partial class StatusInfoCallback : GRBCallback
    {
        /// <summary>
        ///     Gets called at the event of Gurobi API
        /// </summary>
        protected override void Callback()
        {
            if (where == GRB.Callback.MESSAGE)
            {
                string log = GetStringInfo(GRB.Callback.MSG_STRING);
                double time = GetDoubleInfo(GRB.Callback.RUNTIME);

                // With no subscriber nothing is sent, although the values above are still queried
                // from Gurobi.
                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo
                    {
                        LogMessage = log,
                        SolverTime = time
                    });
            }

            if (where == GRB.Callback.MIPSOL)
            {
                double incumbent = GetDoubleInfo(GRB.Callback.MIPSOL_OBJ);
                double time = GetDoubleInfo(GRB.Callback.RUNTIME);
                // The node count comes back as a double, and the cast truncates it to int.
                int nodeCount = (int)GetDoubleInfo(GRB.Callback.MIPSOL_NODCNT);

                int? solutionCount = null;
                try
                {
                    solutionCount = (int)GetDoubleInfo(GRB.Callback.MIPSOL_SOLCNT);
                }
                catch (GRBException)
                {
                    // The solution count is optional; if it is unavailable, leave it empty.
                }

                // GetSolution returns values in the order of the array passed, so index i pairs
                // each value with element i of _gurobiVariables.
                double[] solutionValues = GetSolution(_gurobiVariables.ToArray());
                // ToDictionary throws if two variables share the same name.
                System.Collections.Generic.Dictionary<string, double> variableValues = _gurobiVariables.Select(
                    (variable, i) => new
                    {
                        name = variable.Get(GRB.StringAttr.VarName),
                        solution = solutionValues[i]
                    }).ToDictionary(pair => pair.name, pair => pair.solution);

                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo
                    {
                        Incumbent = incumbent,
                        VariableValues = variableValues,
                        SolverTime = time,
                        NodeCount = nodeCount,
                        SolutionCount = solutionCount
                    });

            }
        }
    }
}
