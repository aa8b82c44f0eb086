/*
 * Declares the fields shared by the solver, its expression visitor and its status callback, plus
 * the callback's constructor, which only stores its two arguments.
 */
using System;
using System.Collections.Generic;
using Gurobi;
using Optimization.Interfaces;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi46
{
    /// <summary>
    /// The native environment and model, the native variables by name and the expression visitor.
    /// </summary>
    partial class GurobiSolver
    {
        private GRBEnv _gurobiEnvironment;
        private GRBModel _grbModel;
        /// <summary>
        /// Created empty with each solver object and keyed by variable name.
        /// </summary>
        private Dictionary<string, GRBVar> _variablesInGurobi = new Dictionary<string, GRBVar>();
        private IExpressionVisitor<GRBExpr> _ev;
    }

    partial class GRBExprVisitor
    {
        private readonly Dictionary<string, GRBVar> variablesInGurobi;
    }

    partial class StatusInfoCallback
    {
        private readonly IEnumerable<GRBVar> _gurobiVariables;
        private readonly Action<StatusInfo> _statusInfoSubject;

        /// <summary>
        /// Keeps the caller's sequence itself, not a copy, so later changes to it show through this
        /// field.
        /// </summary>
        public StatusInfoCallback(IEnumerable<GRBVar> gurobiVariables, Action<StatusInfo> statusInfoSubject)
        {
            _gurobiVariables = gurobiVariables;
            _statusInfoSubject = statusInfoSubject;
        }
    }
}
