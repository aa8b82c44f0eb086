/*
 * Reports MIP progress to a subscriber action each time CPLEX invokes this info callback. A new
 * incumbent objective value triggers a full report with the objective, the node count and the
 * incumbent value of every mapped variable; otherwise only the node count is sent. The last
 * reported objective is kept between calls, so an unchanged incumbent is not reported again in
 * full.
 */
using System;
using System.Linq;
using ILOG.Concert;
using ILOG.CPLEX;
using System.Collections.Generic;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Cplex125
{
    using Cplex = ILOG.CPLEX.Cplex;

    internal class StatusCallback : Cplex.MIPInfoCallback
    {
        readonly Action<StatusInfo> _statusInfoSubject;
        private readonly Dictionary<string, INumVar> _variablesInCplex;
        /// <summary>
        /// Null until the first incumbent is seen; afterwards holds the objective of the last full
        /// report.
        /// </summary>
        private double? _lastIncumbent;
        public StatusCallback(Action<StatusInfo> statusInfoSubject, Dictionary<string, INumVar> variablesInCplex)
        {
            _statusInfoSubject = statusInfoSubject;
            _variablesInCplex = variablesInCplex;
        }

        public override void Main()
        {
            if(HasIncumbent())
            {
                // Exact comparison: any change in the objective, however small, counts as a new
                // incumbent.
                if(_lastIncumbent == null || _lastIncumbent != IncumbentObjValue)
                {
                    _lastIncumbent = IncumbentObjValue;
                    // With no subscriber nothing is sent, but the incumbent is still remembered.
                    if (_statusInfoSubject != null)
                    {
                        _statusInfoSubject(new StatusInfo()
                                               {
                                                   Incumbent = _lastIncumbent,
                                                   NodeCount = Nnodes,
                                                   VariableValues =
                                                       _variablesInCplex.ToDictionary(pair => pair.Key,
                                                                                      pair => GetIncumbentValue(pair.Value))
                                               });
                    }
                }
                else
                {
                    if(_statusInfoSubject!=null)
                        _statusInfoSubject(new StatusInfo(){NodeCount = Nnodes});
                }                
            }
            else
            {
                if (_statusInfoSubject != null)
                    _statusInfoSubject(new StatusInfo() { NodeCount = Nnodes });
            }
        }
    }
}
