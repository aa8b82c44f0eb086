/*
 * Reports MIP progress from CPLEX to a caller-supplied action. CPLEX invokes Main during branch
 * and bound, and each call reports the node count. A full snapshot with the incumbent objective
 * and each mapped variable's incumbent value is sent only when the incumbent objective differs
 * from the last one reported. A null action suppresses all reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.CPLEX;
using ILOG.Concert;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Cplex126
{
    using Cplex = ILOG.CPLEX.Cplex;

    internal class StatusCallback : Cplex.MIPInfoCallback
    {
        #region Fields

        private readonly Action<StatusInfo> _statusInfoSubject;
        private readonly Dictionary<string, INumVar> _variablesInCplex;

        /// <summary>
        /// Stays null until the first incumbent is seen. If incumbents of 10, 10, then 8 arrive,
        /// the first and third calls send full snapshots and the second sends only the node count.
        /// </summary>
        private double? _lastIncumbent;

        #endregion

        public StatusCallback(Action<StatusInfo> statusInfoSubject, Dictionary<string, INumVar> variablesInCplex)
        {
            _statusInfoSubject = statusInfoSubject;
            _variablesInCplex = variablesInCplex;
        }

        #region Overrides

        public override void  Main()
        {
 	        if (HasIncumbent())
            {
                if (!_lastIncumbent.HasValue || _lastIncumbent != IncumbentObjValue)
                {
                    _lastIncumbent = IncumbentObjValue;
                    if (_statusInfoSubject != null)
                        _statusInfoSubject(   new StatusInfo
                      {
                          Incumbent = _lastIncumbent,
                          NodeCount = Nnodes,
                          VariableValues =  _variablesInCplex.ToDictionary(pair => pair.Key, pair => GetIncumbentValue(pair.Value))
                      });

                }
                else
                {
                    if(_statusInfoSubject!=null)
                        _statusInfoSubject(new StatusInfo { NodeCount = Nnodes });
                }
            }
            else
            {
                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo { NodeCount = Nnodes });
            }
        }

        #endregion
    }

}
