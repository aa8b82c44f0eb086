/*
 * Reports progress of CPLEX's MIP search to an optional callback each time CPLEX runs Main. Every
 * call reports the node count. A call whose incumbent objective differs from the last one reported
 * also carries that objective and the incumbent value of each variable in the name map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.CPLEX;
using ILOG.Concert;
using Optimization.Solver.Interfaces;


namespace Optimization.Solver.Cplex124
{
    class StatusCallback : ILOG.CPLEX.Cplex.MIPInfoCallback
    {
        private readonly Action<StatusInfo> _statusInfoSubject;
        private readonly Dictionary<string, INumVar> _variablesInCplex;
        /// <summary>
        /// Objective of the last incumbent reported; for objectives 10, 10 and 8 on three calls,
        /// variable values go out on the first and third calls only.
        /// </summary>
        private double? _lastIncumbent;

        public StatusCallback(Action<StatusInfo> statusInfoSubject, Dictionary<string, INumVar> variablesInCplex)
        {
            this._statusInfoSubject = statusInfoSubject;
            this._variablesInCplex = variablesInCplex;
        }


        public override void Main()
        {
            if (HasIncumbent())
            {
                if (!_lastIncumbent.HasValue || _lastIncumbent != this.IncumbentObjValue)
                {
                    // Updated even when no callback is set, so the comparison stays current.
                    _lastIncumbent = this.IncumbentObjValue;
                    if (this._statusInfoSubject != null)
                    {
                        this._statusInfoSubject(new StatusInfo
                        {
                            Incumbent = this._lastIncumbent,
                            NodeCount = this.Nnodes,
                            VariableValues = this._variablesInCplex.ToDictionary(pair => pair.Key, pair => this.GetIncumbentValue(pair.Value))
                        });
                    }
                }
                else if (this._statusInfoSubject != null)
                {
                    this._statusInfoSubject(new StatusInfo { NodeCount = this.Nnodes });
                }
            }
            else if (this._statusInfoSubject != null)
            {
                this._statusInfoSubject(new StatusInfo { NodeCount = this.Nnodes });
            }
        }        
    }
}
