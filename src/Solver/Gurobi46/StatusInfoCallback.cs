/*
 * Forwards Gurobi progress to the _statusInfoSubject handler. Each log message is sent with the
 * solver runtime. Each new MIP incumbent is sent with its objective, runtime, node count, solution
 * count and the value of every variable in _gurobiVariables. Other callback locations are ignored.
 */
using System.Linq;
using Gurobi;
using System.Collections.Generic;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi46
{ 
	internal partial class StatusInfoCallback : GRBCallback
    {
        /// <summary>
        /// Gurobi calls this repeatedly with where set to the current location; nothing is sent
        /// while _statusInfoSubject is null.
        /// </summary>
        protected override void Callback()         
        {
            if (where == GRB.Callback.MESSAGE)
            {
                string logMsg = GetStringInfo(GRB.Callback.MSG_STRING);
                double time = GetDoubleInfo(GRB.Callback.RUNTIME);

                if (_statusInfoSubject != null)
                    _statusInfoSubject(
                        new StatusInfo
                        {
                            LogMessage = logMsg,
                            SolverTime = time
                        }
                    );
            }
            else if (where == GRB.Callback.MIPSOL)             
            {
                double incumbent = GetDoubleInfo(GRB.Callback.MIPSOL_OBJ);
                double time = GetDoubleInfo(GRB.Callback.RUNTIME);
                // The node count arrives as a double and the cast drops any fraction.
                int nodeCount = (int)GetDoubleInfo(GRB.Callback.MIPSOL_NODCNT);
                int? solutionCount = null;
                // If Gurobi cannot supply the solution count here, the GRBException is swallowed
                // and SolutionCount stays null.
                try 
                {
                    solutionCount = (int)GetDoubleInfo(GRB.Callback.MIPSOL_SOLCNT);            
                }
                catch (GRBException)
                {
                    // nop
                }

                // GetSolution returns values in array order, so index i pairs each variable's name
                // with its own value. ToDictionary throws if two variables share a name.
                double[] solutionValues = GetSolution(_gurobiVariables.ToArray());                
                var vars = _gurobiVariables.Select(
                    (variable, i) => new KeyValuePair<string, double>(variable.Get(GRB.StringAttr.VarName),
                                                                      solutionValues[i]));
                Dictionary<string, double> variableValues = vars.ToDictionary(pair => pair.Key, pair => pair.Value);
                if (_statusInfoSubject != null)
                    _statusInfoSubject(
                        new StatusInfo
                        {
                            Incumbent = incumbent,
                            VariableValues = variableValues,
                            SolverTime = time,
                            NodeCount = nodeCount,
                            SolutionCount = solutionCount
                        }
                    );
            }
        }
    }
}
