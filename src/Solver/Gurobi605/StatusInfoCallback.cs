/*
 * Forwards Gurobi progress to the _statusInfoSubject delegate while a model is solved. For solver
 * log messages it sends the text and elapsed runtime, and for each new MIP incumbent it sends the
 * objective, runtime, node count, solution count and the values of _gurobiVariables keyed by name.
 * Other where codes are ignored, and nothing is reported while _statusInfoSubject is null.
 */
using Gurobi;
using Optimization.Solver.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Optimization.Solver.Gurobi605
{
    internal partial class StatusInfoCallback : GRBCallback
    {
        protected override void Callback()
        {
            if (where == GRB.CB_MESSAGE)
            {
                string line = GetStringInfo(GRB.CB_MSG_STRING);
                double runtime = GetDoubleInfo(GRB.CB_RUNTIME);
                if (_statusInfoSubject != null)
                {
                    _statusInfoSubject(new StatusInfo
                        {
                            LogMessage = line,
                            SolverTime = runtime
                        });
                }
            }
            else if (where == GRB.CB_MIPSOL)
            {
                double objBest = GetDoubleInfo(GRB.CB_MIPSOL_OBJ);
                double runtime = GetDoubleInfo(GRB.CB_RUNTIME);
                int nodecount = (int)GetDoubleInfo(GRB.CB_MIPSOL_NODCNT);
                int? objSolCount = null;
                try
                {
                    // The solution count is optional; if this query throws GRBException,
                    // SolutionCount stays null and the callback continues.
                    objSolCount = (int)GetDoubleInfo(GRB.CB_MIPSOL_SOLCNT);
                }
                catch (GRBException) { }
                // GetSolution returns values in the order of the array given, so the index i in
                // Select matches each variable to its value.
                double[] solutionValues = GetSolution(_gurobiVariables.ToArray());
                var solution = _gurobiVariables.Select(
                    (variable, i) => new KeyValuePair<string, double>(variable.Get(GRB.StringAttr.VarName), solutionValues[i]));
                // ToDictionary throws if two variables share a name, so names must be unique.
                Dictionary<string, double> variableValuePairs = solution.ToDictionary(pair => pair.Key, pair => pair.Value);

                if (_statusInfoSubject != null)
                {
                    _statusInfoSubject(new StatusInfo
                        {
                            Incumbent = objBest,
                            VariableValues = variableValuePairs,
                            SolverTime = runtime,
                            NodeCount = nodecount,
                            SolutionCount = objSolCount
                        });
                }
            }
        }
    }
}
