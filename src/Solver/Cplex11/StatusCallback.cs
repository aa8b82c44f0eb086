/*
 * Reports MIP progress from the CPLEX info callback to an optional handler: every call sends the
 * current node count, and when an incumbent exists whose objective differs from the last one
 * reported, the report also carries that objective and the incumbent value of every variable in
 * the name map.
 */
using System;
using System.Collections.Generic;
using ILOG.CPLEX;
using ILOG.Concert;
using Optimization.Solver.Interfaces;
using System.Linq;

namespace Optimization.Solver.Cplex11
{
    internal class StatusCallback : ILOG.CPLEX.Cplex.MIPInfoCallback
    {
        private readonly Action<StatusInfo> _statusInfoSubject;
        private readonly Dictionary<string, INumVar> _variablesInCplex;
        /// <summary>
        /// Last incumbent objective sent; null until the first incumbent, so the first one found is
        /// reported in full.
        /// </summary>
        private double? _lastIncumbent;

        public StatusCallback(Action<StatusInfo> statusInfoSubject, Dictionary<string, INumVar> variablesInCplex)
        {
            _statusInfoSubject = statusInfoSubject;
            _variablesInCplex = variablesInCplex;
        }

        public override void Main()
        {
            if (HasIncumbent())
            {
                if (!_lastIncumbent.HasValue || _lastIncumbent != IncumbentObjValue)
                {
                    _lastIncumbent = IncumbentObjValue;
                    if (_statusInfoSubject != null)
                    {
                        _statusInfoSubject(new StatusInfo
                        {
                            Incumbent = _lastIncumbent,
                            NodeCount = Nnodes,
                            VariableValues = _variablesInCplex.ToDictionary(pair => pair.Key, pair => GetIncumbentValue(pair.Value))
                        });
                    }
                }
                else
                {
                    // Unchanged incumbent: only the node count is sent, without rereading the
                    // variable values.
                    if (_statusInfoSubject != null) _statusInfoSubject(new StatusInfo { NodeCount = Nnodes });
                }
            }
            else
            {
                if (_statusInfoSubject != null) _statusInfoSubject(new StatusInfo { NodeCount = Nnodes });
            }
        }
    }
}
