/*
 * Forwards solver progress to the _statusInfoSubject delegate as StatusInfo objects. At message
 * callbacks it passes the log line and runtime. At each new MIP incumbent it passes the objective,
 * runtime, node count, solution count and the value of every variable in _gurobiVariables keyed by
 * name. Other callback points are ignored, and nothing is sent while the delegate is null.
 */
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi502
{
    internal partial class StatusInfoCallback : GRBCallback
    {
        /// <summary>
        /// This function is called by GUROBI during the solution process.
        /// </summary>
        protected override void Callback()
        {
            if (where == GRB.CB_MESSAGE) {
                // Message callback
                string message = GetStringInfo(GRB.CB_MSG_STRING);
                double solverTime = GetDoubleInfo(GRB.CB_RUNTIME);

                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo
                    {
                        LogMessage = message,
                        SolverTime = solverTime
                    });
            } else if (where == GRB.CB_MIPSOL) {
                // New MIP solution callback
                double best = GetDoubleInfo(GRB.CB_MIPSOL_OBJ);
                double solverTime = GetDoubleInfo(GRB.CB_RUNTIME);
                // The node count arrives as a double and the cast truncates it, e.g. 12.0 becomes
                // 12.
                int nodeCount = (int) GetDoubleInfo(GRB.CB_MIPSOL_NODCNT);

                int? solutionCount = null;
                // If the solver cannot report a solution count, the GRBException is swallowed and
                // SolutionCount stays null.
                try // for Gurobi 4.6 compatibility
                {
                    solutionCount = (int) GetDoubleInfo(GRB.CB_MIPSOL_SOLCNT);
                }
                catch (GRBException) { }

                double[] solutionValues = GetSolution(_gurobiVariables.ToArray());
                // Values are paired with names by position, so both passes over _gurobiVariables
                // must give the same order; two variables with the same name make ToDictionary
                // throw.
                Dictionary<string, double> values = _gurobiVariables.Select((variable, i) => new KeyValuePair<string, double>(variable.Get(GRB.StringAttr.VarName), solutionValues[i])).ToDictionary(pair => pair.Key, pair => pair.Value);

                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo
                    {
                        Incumbent = best,
                        VariableValues = values,
                        SolverTime = solverTime,
                        NodeCount = nodeCount,
                        SolutionCount = solutionCount
                    });
            }
        }
    }
}
