/*
 * Builds a native Gurobi model from a Model, optimizes it, and turns the outcome into a Solution.
 * Solve either rebuilds the native model (variables, one objective, constraints split into
 * "_LB"/"_UB" rows, SOS1/SOS2 sets and SOS3 equality rows) or reuses it for the same
 * change-notifying model, resetting only start values. Between solves, the
 * ICanManipulateANativeSolver members edit that live native model by variable name and
 * constraint-name suffix. GetSolution applies the configuration, optimizes, maps the status and
 * gathers values, duals, an IIS and the best bound. Maximized objectives are stored negated, and
 * every value read back from them is negated again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Interfaces;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi560
{
    [Solver(SolverName = "Gurobi", Version = "5.60", SolverConfiguration = typeof(GurobiSolverConfiguration))]
    public partial class GurobiSolver : ISolver, ICanSolve<Model, Solution>, IAbortable, ICanManipulateANativeSolver, IDisposable, IStatus<StatusInfo>
    {
        /// <summary>
        /// Subscribers get progress through the StatusInfoCallback that GetSolution installs before
        /// each Optimize. The delegate is captured when the callback is built, so a handler added
        /// during a running solve is only seen from the next solve on.
        /// </summary>
        public event Action<StatusInfo> Status;

        /// <summary>
        /// Read on every GetSolution call, so a configuration set between solves takes effect at
        /// the next Optimize.
        /// </summary>
        GurobiSolverConfiguration _configuration;
        /// <summary>
        /// The model behind the current native model. Solve compares against it to decide between
        /// reuse and rebuild, and the edit members refuse to run while it is null.
        /// </summary>
        Model _model;

        /// <summary>
        /// A null configuration is replaced by a default one. The Gurobi environment is created
        /// once here and shared by every native model this solver builds.
        /// </summary>
        public GurobiSolver(GurobiSolverConfiguration configuration = null)
        {
            if (configuration == null)
                configuration = new GurobiSolverConfiguration();
            Configuration = configuration;
            // Runs before either GRBEnv constructor below.
            SetupHelpers.SetPathForSolverLib("Gurobi");
            // The ISV-style environment is used only when both names are set. With one name
            // missing, the default environment is created and the other name is ignored.
            if (configuration.IsvName != null && configuration.ApplicationName != null)
                _gurobiEnvironment = new GRBEnv((string) null, configuration.IsvName, configuration.ApplicationName, 0, "");
            else
                _gurobiEnvironment = new GRBEnv();
            _configuration = configuration;
            IsBusy = false;
        }


        #region ISolver Members

        /// <summary>
        /// The getter returns the Gurobi-specific configuration. The setter casts, so any other
        /// SolverConfiguration type throws InvalidCastException. Null passes the cast, and
        /// GetSolution then skips parameters, the output file, duals and IIS.
        /// </summary>
        public SolverConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                if (IsBusy)
                    throw new InvalidOperationException("solver is busy");
                _configuration = (GurobiSolverConfiguration) value;
            }
        }


        /// <summary>
        /// True while Solve or one of the edit members runs. Each of them resets it in a finally
        /// block, so a failing call does not leave the solver locked.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Forgets the last model so that the next Solve rebuilds from scratch. It unregisters from
        /// the model's change notifications, resets and disposes the native model, and empties the
        /// name-to-variable map. Throws while a solve or edit is in progress.
        /// </summary>
        public void ClearLastModel()
        {
            if (IsBusy)
                throw new InvalidOperationException();
            if (_model != null) ((ICanRegisterSolvers)_model).Unregister(this);
            _model = null;
            if (_grbModel != null)
            {
                _grbModel.Reset();
                _grbModel.Dispose();
            }
            _grbModel = null;
            _variablesInGurobi = new Dictionary<string, GRBVar>();
            GC.Collect();
        }

        /// <summary>
        /// variableValues optionally supplies MIP start values keyed by variable name. Names that
        /// are not model variables are ignored.
        /// </summary>
        public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
        {
            if (model == null) throw new ArgumentNullException("model");

            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            // Taken before any model construction, so the reported wall time includes building the
            // native model as well as optimizing.
            DateTime overallWallTimeStart = DateTime.Now;


            Solution result;

            try
            {
                IsBusy = true;

                // Reuse path: the same instance is passed again, and it pushes its changes to
                // registered solvers. The native model is assumed to be current already through
                // the ICanManipulateANativeSolver calls, so only start values are applied. Start
                // values set by an earlier call stay in place for names missing from
                // variableValues.
                if (model == _model && model.NotifySolversIfModelChanges)
                {
                    SetStartingValues(variableValues);
                    // Flushes the pending Start attribute changes before the solve.
                    _grbModel.Update();
                    result = GetSolution(overallWallTimeStart);
                }
                else
                {
                    //construct new model and solve
                    if (_model != null)
                        ((ICanRegisterSolvers) _model).Unregister(this);
                    // Registration moves to the new model so that its change notifications reach
                    // this solver, and the previous model's notifications no longer do.
                    _model = model;
                    if (_model != null)
                        ((ICanRegisterSolvers) _model).Register(this);
                    // The native model of the previous solve is freed before it is replaced.
                    if (_grbModel != null) _grbModel.Dispose();
                    // Built in the shared environment. SetSolverConfiguration later sets
                    // parameters on this model's own environment via GetEnv.
                    _grbModel = new GRBModel(_gurobiEnvironment);
                    ConfigureCallbacks();
                    // Keys are variable names. A second variable with an already used name is
                    // skipped by AddVariable, so names must be unique within a model.
                    _variablesInGurobi = new Dictionary<string, GRBVar>();

                    foreach (IVariable variable in model.Variables)
                        AddVariable(variable);
                    // Gurobi applies added variables lazily. This Update makes them usable for
                    // Start attributes and in expressions before either is set.
                    _grbModel.Update();

                    SetStartingValues(variableValues);

                    // The visitor turns model expressions into Gurobi expressions by looking
                    // variables up in the map. For that reason it is created only after all
                    // variables have been added.
                    _ev = new GRBExprVisitor(_variablesInGurobi);

                    // With zero objectives the native objective stays empty, so any feasible point
                    // is optimal. With more than one objective, Single throws.
                    if (model.ObjectivesCount != 0)
                    {
                        Objective obj = model.Objectives.Single();
                        AddObjective(obj);
                    }

                    // Each constraint becomes up to two native rows. A quadratic constraint
                    // expression throws ArgumentException and aborts the solve.
                    foreach (Constraint c in model.Constraints)
                        AddConstraint(c);
                    _grbModel.Update();
                    // Each dictionary maps member variables to SOS weights. The arrays follow the
                    // dictionary's enumeration order, and a member that is not a model variable
                    // throws KeyNotFoundException.
                    foreach (Dictionary<Variable, double> sos1 in model.SOS1Sets)
                    {
                        int type = GRB.SOS_TYPE1;
                        var weight = new double[sos1.Count];
                        var vars = new GRBVar[sos1.Count];
                        var i = 0;
                        foreach (var tuple in sos1)
                        {
                            vars[i] = _variablesInGurobi[tuple.Key.Name];
                            weight[i] = tuple.Value;
                            i++;
                        }
                        _grbModel.AddSOS(vars, weight, type);
                    }
                    // Same construction as SOS1, only with the type-2 constant.
                    foreach (Dictionary<Variable, double> sos2 in model.SOS2Sets)
                    {
                        int type = GRB.SOS_TYPE2;
                        var weight = new double[sos2.Count];
                        var vars = new GRBVar[sos2.Count];
                        var i = 0;
                        foreach (var tuple in sos2)
                        {
                            vars[i] = _variablesInGurobi[tuple.Key.Name];
                            weight[i] = tuple.Value;
                            i++;
                        }
                        _grbModel.AddSOS(vars, weight, type);
                    }
                    // Numbers the SOS3 rows from 1, giving the names "SOS3_Set1", "SOS3_Set2" and
                    // so on.
                    int sos3N = 1;
                    // SOS3 sets are not native. Each one becomes the row sum(members) = 1, and the
                    // weights are ignored. Example: {x: 5, y: 7} gives SOS3_Set1: x + y = 1.
                    // Combined with binary members, this makes exactly one of them 1.
                    foreach (Dictionary<Variable, double> sos3 in model.SOS3Sets)
                    {
                        GRBLinExpr expr = 0;
                        foreach (KeyValuePair<Variable, double> tuple in sos3)
                        {
                            expr.AddTerm(1.0, _variablesInGurobi[tuple.Key.Name]);
                        }
                        _grbModel.AddConstr(expr, GRB.EQUAL, 1.0, "SOS3_Set" + sos3N);
                        sos3N++;
                    }
                    // Flushes the SOS sets and rows before GetSolution optimizes.
                    _grbModel.Update();
                    result = GetSolution(overallWallTimeStart);
                }
                return result;
            }
            finally
            {
                // Runs on success and on exceptions alike. After a failure partway through a
                // rebuild, _model and the native model stay partially built until the next rebuild
                // or ClearLastModel.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the native objective with the visited expression. The model keeps Gurobi's
        /// default minimize sense, so a maximize objective is stored negated: maximize 3x becomes
        /// minimize -3x. GetSolution and GetDualValues undo the sign on the values they read.
        /// </summary>
        private void AddObjective(Objective objective)
        {
            GRBExpr grbObjFunc = _ev.Visit(objective.Expression);

            GRBQuadExpr exp;
            // Exact type comparison. A linear result is converted to GRBQuadExpr so that a single
            // SetObjective overload serves both cases. Any other expression type reaches the
            // quadratic cast and throws InvalidCastException.
            if (grbObjFunc.GetType().Equals(typeof(GRBLinExpr)))
            {
                exp = (GRBLinExpr) grbObjFunc;
            }
            else
            {
                exp = (GRBQuadExpr) grbObjFunc;
            }
            if (objective.Sense == ObjectiveSense.Maximize)
                _grbModel.SetObjective(exp*(-1.0));
            else
                _grbModel.SetObjective(exp);
            _grbModel.Update();
        }

        /// <summary>
        /// Adds one variable to the live native model without rebuilding it. Only valid after a
        /// Solve has set _model. Update runs in finally, so the change is applied even when later
        /// code would not flush it.
        /// </summary>
        void ICanManipulateANativeSolver.AddVariable(IVariable variable)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                AddVariable(variable);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing when the name is already mapped. Non-continuous variables become BINARY
        /// only when their bounds are exactly 0 and 1. Example: integer [0, 1] gives BINARY, while
        /// integer [0, 2] or [-1, 1] gives INTEGER. The objective coefficient is 0 here because
        /// AddObjective sets the objective as a whole.
        /// </summary>
        private void AddVariable(IVariable variable)
        {
            if (_variablesInGurobi.ContainsKey(variable.Name))
                return; //has already been added
            char type;
            if (variable.Type == VariableType.Continuous)
                type = GRB.CONTINUOUS;
            else if (variable.LowerBound == 0.0 && variable.UpperBound == 1.0)
                type = GRB.BINARY;
            else type = GRB.INTEGER;
            GRBVar grbVar = _grbModel.AddVar(variable.LowerBound, variable.UpperBound, 0.0, type, variable.Name);
            _variablesInGurobi.Add(variable.Name, grbVar);
        }

        /// <summary>
        /// Only linear expressions are accepted. The visitor's result type is checked exactly, so a
        /// quadratic expression throws before any row is added.
        /// </summary>
        private void AddConstraint(Constraint constraint)
        {
            GRBExpr grbExpr = _ev.Visit(constraint.Expression);
            if (grbExpr.GetType() != typeof(GRBLinExpr))
                throw new ArgumentException("Quadratic expressions are not supported in constraints.");
            var expr = (GRBLinExpr) grbExpr;
            // One model constraint becomes up to two native rows, "name_LB" (>=) and "name_UB"
            // (<=). An infinite side adds no row, and a constraint with both sides infinite adds
            // nothing. Example: "c" with 2 <= expr <= 5 gives c_LB: expr >= 2 and c_UB: expr <= 5.
            // ChangeConstraint*Bound, RemoveConstraint and ComputeIIS all rely on these suffixes.
            // A lower bound of positive infinity is passed as GRB.INFINITY.
            if (constraint.LowerBound != double.NegativeInfinity)
                _grbModel.AddConstr(expr, GRB.GREATER_EQUAL,
                                    constraint.LowerBound != double.PositiveInfinity ? constraint.LowerBound : GRB.INFINITY,
                                    constraint.Name + "_LB");
            // The upper row uses the bound unchanged, because +infinity was already excluded by
            // the check.
            if (constraint.UpperBound != double.PositiveInfinity)
                _grbModel.AddConstr(expr, GRB.LESS_EQUAL, constraint.UpperBound, constraint.Name + "_UB");
        }

        /// <summary>
        /// n is a zero-based index into the solutions Gurobi found. Example: with SolCount 3, n may
        /// be 0, 1 or 2, and n = 3 throws. SolutionNumber is left set on the model environment
        /// until SetSolverConfiguration or another call overrides it.
        /// </summary>
        public Dictionary<string, double> GetSubOptimalSolution(int n)
        {
            var solutions = _grbModel.Get(GRB.IntAttr.SolCount);
            if (solutions <= n)
                throw new ArgumentException("There are only " + solutions +
                                        " solutions. Can't query solution with number " + n);
            _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, n);
            // Xn returns the values of the solution selected by SolutionNumber for every mapped
            // variable.
            return  _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.Xn));
        }

        /// <summary>
        /// Adds one constraint's _LB/_UB rows to the live native model. A quadratic expression
        /// throws, and Update still runs in finally.
        /// </summary>
        void ICanManipulateANativeSolver.AddConstraint(Constraint constraint)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                AddConstraint(constraint);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// name is the model constraint name without a suffix. A name with no matching rows removes
        /// nothing and raises no error.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveConstraint(string name)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                // Both the _LB and _UB rows of the constraint are removed. GetConstrs
                // returns an array, so removing rows inside the loop does not disturb the
                // enumeration.
                foreach (var grbVar in _grbModel.GetConstrs().Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}).Where(a => (a.internalname == name + "_LB" || a.internalname == name + "_UB")).Select(a => a.c))
                {
                    _grbModel.Remove(grbVar);
                }
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Looks the variable up by its native name. An unknown name makes First throw
        /// InvalidOperationException. Removing the map entry keeps later start values, results and
        /// visitor lookups from referring to the removed variable.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveVariable(string name)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                GRBVar grbVar = _grbModel.GetVars().First(x => x.Get(GRB.StringAttr.VarName) == name);
                _grbModel.Remove(grbVar);
                _variablesInGurobi.Remove(name);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the native objective, including the negation for maximize. The sign flips in
        /// GetSolution and GetDualValues still look at _model's objectives.
        /// </summary>
        void ICanManipulateANativeSolver.AddObjective(Objective objective)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                AddObjective(objective);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets a constant zero objective, which turns the next solve into a pure feasibility
        /// problem.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveObjective()
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                _grbModel.SetObjective(new GRBLinExpr(0));
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Changes the native variable's lower bound through the name map. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                _variablesInGurobi[name].Set(GRB.DoubleAttr.LB, lowerbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Changes the native variable's upper bound through the name map. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableUpperBound(string name, double upperbound)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                _variablesInGurobi[name].Set(GRB.DoubleAttr.UB, upperbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Uses the same binary rule as AddVariable, applied to the native variable's current
        /// bounds. Example: integer with LB 0 and UB 1 gives BINARY, and integer with LB 0 and UB 3
        /// gives INTEGER.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableType(string name, VariableType type)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                char vtype;
                if (type == VariableType.Continuous)
                    vtype = GRB.CONTINUOUS;
                else if (_variablesInGurobi[name].Get(GRB.DoubleAttr.LB) == 0.0 && _variablesInGurobi[name].Get(GRB.DoubleAttr.UB) == 1.0)
                    vtype = GRB.BINARY;
                else vtype = GRB.INTEGER;
                _variablesInGurobi[name].Set(GRB.CharAttr.VType, vtype);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets the right-hand side of the "name_LB" row. Single throws InvalidOperationException
        /// when that row does not exist, for instance when the constraint had a -infinity lower
        /// bound at creation.
        /// </summary>
        public void ChangeConstraintLowerBound(string name, double lowerbound)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                _grbModel.GetConstrs().Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}).Where(a => a.internalname.Equals(name + "_LB")).Select(a => a.c).Single().Set(GRB.DoubleAttr.RHS, lowerbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets the right-hand side of the "name_UB" row. Single throws when the constraint was
        /// created with a +infinity upper bound and so has no such row.
        /// </summary>
        public void ChangeConstraintUpperBound(string name, double upperbound)
        {
            if (_model == null)
                throw new InvalidOperationException("The model is null");
            if (IsBusy)
                throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                _grbModel.GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) }).Where(a => a.internalname.Equals(name + "_UB")).Select(a => a.c).Single().Set(GRB.DoubleAttr.RHS, upperbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Keys are native row names, so duals are reported per "_LB"/"_UB" row and per "SOS3_Set"
        /// row, not per model constraint. A model with only integer variables returns the argument
        /// unchanged, which is null from GetSolution.
        /// </summary>
        private Dictionary<string, double> GetDualValues(Dictionary<string, double> dualValues)
        {
            // A maximised objective was loaded negated, so its duals change sign back.
            var sign = _model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0;
            // For a continuous model, Pi is read directly from every native row.
            if (_grbModel.Get(GRB.IntAttr.IsMIP) == GRB.FALSE) //can't get dual values of MIPS
            {
                dualValues = new Dictionary<string, double>();
                foreach (GRBConstr c in _grbModel.GetConstrs())
                    dualValues.Add(c.Get(GRB.StringAttr.ConstrName), c.Get(GRB.DoubleAttr.Pi) * sign);
            }
            else if (!_model.AreAllVariablesInteger)
            {
                // For a MIP with continuous variables, FixedModel gives an LP with the integer
                // variables fixed at their incumbent values. Solving it without presolve yields
                // row duals, and a row whose Pi cannot be read is skipped.
                GRBModel newModel = _grbModel.FixedModel();
                newModel.GetEnv().Set(GRB.IntParam.Presolve, GRB.FALSE);
                newModel.Optimize();
                dualValues = new Dictionary<string, double>();
                foreach (GRBConstr c in newModel.GetConstrs())
                    try
                    {
                        dualValues.Add(c.Get(GRB.StringAttr.ConstrName), c.Get(GRB.DoubleAttr.Pi) * sign);
                    }
                    catch (GRBException)
                    {
                        //ignore constraint
                    }
                newModel.Dispose();
            }
            return dualValues;
        }


        /// <summary>
        /// Sets Start only for names present both in the map and in variableValues. A null
        /// dictionary sets nothing.
        /// </summary>
        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            foreach (KeyValuePair<string, GRBVar> pair in _variablesInGurobi)
                if (variableValues != null && variableValues.ContainsKey(pair.Key))
                    pair.Value.Set(GRB.DoubleAttr.Start, variableValues[pair.Key]);
        }

        /// <summary>
        /// Asks Gurobi for an irreducible infeasible subsystem and maps it back to model objects. A
        /// GRBException, such as from a model that is not infeasible, yields null.
        /// </summary>
        private ConflictingSet ComputeIIS()
        {
            try
            {
                _grbModel.ComputeIIS();
                // The suffix is stripped to find the model constraint. Example: the IIS row "c_LB"
                // maps to GetConstraint("c"). SOS3 rows have neither suffix and are left out.
                var lowerbound = _grbModel.GetConstrs().Select(c => new {c, name = c.Get(GRB.StringAttr.ConstrName)}).Where(a => a.name.EndsWith("_LB") && a.c.Get(GRB.IntAttr.IISConstr) == GRB.TRUE).Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_LB".Length))).ToList();
                var upperbound = _grbModel.GetConstrs().Select(c => new {c, name = c.Get(GRB.StringAttr.ConstrName)}).Where(a => a.name.EndsWith("_UB") && a.c.Get(GRB.IntAttr.IISConstr) == GRB.TRUE).Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_UB".Length))).ToList();
                // Variables whose lower bound is part of the conflict. The ConflictingSet
                // constructor receives them second, after the upper-bound variables.
                var variables =
                    _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISLB) == GRB.TRUE).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
                var variablesUb =
                    _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISUB) == GRB.TRUE).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
                return new ConflictingSet(variablesUb,variables, lowerbound, upperbound, null);
            }
            catch (GRBException)
            {
                return null;
            }
        }

        private void ConfigureCallbacks()
        {
        }

        /// <summary>
        /// Asks the native model to stop a running Optimize. The solve then ends with an
        /// interrupted status, which GetSolution checks for an incumbent.
        /// </summary>
        public void Abort()
        {
            _grbModel.Terminate();
        }

        /// <summary>
        /// Releases the native model and environment, then skips finalization since nothing remains
        /// to release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Copies each non-null configuration setting onto the model's environment. Nullable
        /// booleans become 1 or 0. A null setting leaves whatever value the environment already
        /// holds. Because this runs before every Optimize, it also overwrites SolutionNumber when
        /// the configuration sets it.
        /// </summary>
        private void SetSolverConfiguration()
        {
            if (_configuration.BarIterLimit != null)
                _grbModel.GetEnv().Set(GRB.IntParam.BarIterLimit, (int) _configuration.BarIterLimit);
            if (_configuration.Cutoff != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.Cutoff, (double) _configuration.Cutoff);
            if (_configuration.IterationLimit != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.IterationLimit, (double) _configuration.IterationLimit);
            if (_configuration.NodeLimit != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.NodeLimit, (double) _configuration.NodeLimit);
            if (_configuration.SolutionLimit != null)
                _grbModel.GetEnv().Set(GRB.IntParam.SolutionLimit, (int) _configuration.SolutionLimit);
            if (_configuration.TimeLimit != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.TimeLimit, (double) _configuration.TimeLimit);
            if (_configuration.BarConvTol != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.BarConvTol, (double) _configuration.BarConvTol);
            if (_configuration.BarQCPConvTol != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.BarQCPConvTol, (double) _configuration.BarQCPConvTol);
            if (_configuration.FeasibilityTol != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.FeasibilityTol, (double) _configuration.FeasibilityTol);
            if (_configuration.IntFeasTol != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.IntFeasTol, (double) _configuration.IntFeasTol);
            if (_configuration.MarkowitzTol != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.MarkowitzTol, (double) _configuration.MarkowitzTol);
            if (_configuration.MIPGap != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGap, (double) _configuration.MIPGap);
            if (_configuration.MIPGapAbs != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGapAbs, (double) _configuration.MIPGapAbs);
            if (_configuration.OptimalityTol != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.OptimalityTol, (double) _configuration.OptimalityTol);
            if (_configuration.PSDTol != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.PSDTol, (double) _configuration.PSDTol);
            if (_configuration.InfUnbdInfo != null)
                _grbModel.GetEnv().Set(GRB.IntParam.InfUnbdInfo, (bool) _configuration.InfUnbdInfo ? 1 : 0);
            if (_configuration.NormAdjust != null)
                _grbModel.GetEnv().Set(GRB.IntParam.NormAdjust, (int) _configuration.NormAdjust);
            if (_configuration.ObjScale != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.ObjScale, (double) _configuration.ObjScale);
            if (_configuration.PerturbValue != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.PerturbValue, (double) _configuration.PerturbValue);
            if (_configuration.Quad != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Quad, (int) _configuration.Quad);
            if (_configuration.ScaleFlag != null)
                _grbModel.GetEnv().Set(GRB.IntParam.ScaleFlag, (bool) _configuration.ScaleFlag ? 1 : 0);
            if (_configuration.Sifting != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Sifting, (int) _configuration.Sifting);
            if (_configuration.SiftMethod != null)
                _grbModel.GetEnv().Set(GRB.IntParam.SiftMethod, (int) _configuration.SiftMethod);
            if (_configuration.SimplexPricing != null)
                _grbModel.GetEnv().Set(GRB.IntParam.SimplexPricing, (int) _configuration.SimplexPricing);
            if (_configuration.BarCorrectors != null)
                _grbModel.GetEnv().Set(GRB.IntParam.BarCorrectors, (int) _configuration.BarCorrectors);
            if (_configuration.BarHomogeneous != null)
                _grbModel.GetEnv().Set(GRB.IntParam.BarHomogeneous, (int) _configuration.BarHomogeneous);
            if (_configuration.BarOrder != null)
                _grbModel.GetEnv().Set(GRB.IntParam.BarOrder, (int) _configuration.BarOrder);
            if (_configuration.Crossover != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Crossover, (int) _configuration.Crossover);
            if (_configuration.CrossoverBasis != null)
                _grbModel.GetEnv().Set(GRB.IntParam.CrossoverBasis, (bool) _configuration.CrossoverBasis ? 1 : 0);
            if (_configuration.QCPDual != null)
                _grbModel.GetEnv().Set(GRB.IntParam.QCPDual, (bool) _configuration.QCPDual ? 1 : 0);
            if (_configuration.BranchDir != null)
                _grbModel.GetEnv().Set(GRB.IntParam.BranchDir, (int) _configuration.BranchDir);
            if (_configuration.ConcurrentMIP != null)
                _grbModel.GetEnv().Set(GRB.IntParam.ConcurrentMIP, (int) _configuration.ConcurrentMIP);
            if (_configuration.ConcurrentMIPJobs != null)
                _grbModel.GetEnv().Set(GRB.IntParam.ConcurrentMIPJobs, (int) _configuration.ConcurrentMIPJobs);
            if (_configuration.Disconnected != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Disconnected, (int) _configuration.Disconnected);
            if (_configuration.Heuristics != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.Heuristics, (double) _configuration.Heuristics);
            if (_configuration.ImproveStartGap != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartGap, (double) _configuration.ImproveStartGap);
            if (_configuration.ImproveStartTime != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartTime, (double) _configuration.ImproveStartTime);
            if (_configuration.MinRelNodes != null)
                _grbModel.GetEnv().Set(GRB.IntParam.MinRelNodes, (int) _configuration.MinRelNodes);
            if (_configuration.MIPFocus != null)
                _grbModel.GetEnv().Set(GRB.IntParam.MIPFocus, (int) _configuration.MIPFocus);
            if (_configuration.MIQCPMethod != null)
                _grbModel.GetEnv().Set(GRB.IntParam.MIQCPMethod, (int) _configuration.MIQCPMethod);
            if (_configuration.NodefileDir != null)
                _grbModel.GetEnv().Set(GRB.StringParam.NodefileDir, _configuration.NodefileDir);
            if (_configuration.NodefileStart != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.NodefileStart, (double) _configuration.NodefileStart);
            if (_configuration.NodeMethod != null)
                _grbModel.GetEnv().Set(GRB.IntParam.NodeMethod, (int) _configuration.NodeMethod);
            if (_configuration.PumpPasses != null)
                _grbModel.GetEnv().Set(GRB.IntParam.PumpPasses, (int) _configuration.PumpPasses);
            if (_configuration.RINS != null)
                _grbModel.GetEnv().Set(GRB.IntParam.RINS, (int) _configuration.RINS);
            if (_configuration.SolutionNumber != null)
                _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, (int) _configuration.SolutionNumber);
            if (_configuration.SubMIPNodes != null)
                _grbModel.GetEnv().Set(GRB.IntParam.SubMIPNodes, (int) _configuration.SubMIPNodes);
            if (_configuration.Symmetry != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Symmetry, (int) _configuration.Symmetry);
            if (_configuration.VarBranch != null)
                _grbModel.GetEnv().Set(GRB.IntParam.VarBranch, (int) _configuration.VarBranch);
            if (_configuration.ZeroObjNodes != null)
                _grbModel.GetEnv().Set(GRB.IntParam.ZeroObjNodes, (int) _configuration.ZeroObjNodes);
            if (_configuration.TuneJobs != null)
                _grbModel.GetEnv().Set(GRB.IntParam.TuneJobs, (int) _configuration.TuneJobs);
            if (_configuration.TuneOutput != null)
                _grbModel.GetEnv().Set(GRB.IntParam.TuneOutput, (int) _configuration.TuneOutput);
            if (_configuration.TuneResults != null)
                _grbModel.GetEnv().Set(GRB.IntParam.TuneResults, (int) _configuration.TuneResults);
            if (_configuration.TuneTimeLimit != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.TuneTimeLimit, (double) _configuration.TuneTimeLimit);
            if (_configuration.TuneTrials != null)
                _grbModel.GetEnv().Set(GRB.IntParam.TuneTrials, (int) _configuration.TuneTrials);
            if (_configuration.Cuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Cuts, (int) _configuration.Cuts);
            if (_configuration.CliqueCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.CliqueCuts, (int) _configuration.CliqueCuts);
            if (_configuration.CoverCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.CoverCuts, (int) _configuration.CoverCuts);
            if (_configuration.FlowCoverCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.FlowCoverCuts, (int) _configuration.FlowCoverCuts);
            if (_configuration.FlowPathCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.FlowPathCuts, (int) _configuration.FlowPathCuts);
            if (_configuration.GUBCoverCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.GUBCoverCuts, (int) _configuration.GUBCoverCuts);
            if (_configuration.ImpliedCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.ImpliedCuts, (int) _configuration.ImpliedCuts);
            if (_configuration.MIPSepCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.MIPSepCuts, (int) _configuration.MIPSepCuts);
            if (_configuration.MIRCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.MIRCuts, (int) _configuration.MIRCuts);
            if (_configuration.ModKCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.ModKCuts, (int) _configuration.ModKCuts);
            if (_configuration.NetworkCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.NetworkCuts, (int) _configuration.NetworkCuts);
            if (_configuration.SubMIPCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.SubMIPCuts, (int) _configuration.SubMIPCuts);
            if (_configuration.ZeroHalfCuts != null)
                _grbModel.GetEnv().Set(GRB.IntParam.ZeroHalfCuts, (int) _configuration.ZeroHalfCuts);
            if (_configuration.CutAggPasses != null)
                _grbModel.GetEnv().Set(GRB.IntParam.CutAggPasses, (int) _configuration.CutAggPasses);
            if (_configuration.CutPasses != null)
                _grbModel.GetEnv().Set(GRB.IntParam.CutPasses, (int) _configuration.CutPasses);
            if (_configuration.GomoryPasses != null)
                _grbModel.GetEnv().Set(GRB.IntParam.GomoryPasses, (int) _configuration.GomoryPasses);
            if (_configuration.ServerPassword != null)
                _grbModel.GetEnv().Set(GRB.StringParam.ServerPassword, _configuration.ServerPassword);
            if (_configuration.ServerPool != null)
                _grbModel.GetEnv().Set(GRB.StringParam.ServerPool, _configuration.ServerPool);
            if (_configuration.AggFill != null)
                _grbModel.GetEnv().Set(GRB.IntParam.AggFill, (int) _configuration.AggFill);
            if (_configuration.Aggregate != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Aggregate, (bool) _configuration.Aggregate ? 1 : 0);
            if (_configuration.DisplayInterval != null)
                _grbModel.GetEnv().Set(GRB.IntParam.DisplayInterval, (int) _configuration.DisplayInterval);
            if (_configuration.DualReductions != null)
                _grbModel.GetEnv().Set(GRB.IntParam.DualReductions, (bool) _configuration.DualReductions ? 1 : 0);
            if (_configuration.FeasRelaxBigM != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.FeasRelaxBigM, (double) _configuration.FeasRelaxBigM);
            if (_configuration.IISMethod != null)
                _grbModel.GetEnv().Set(GRB.IntParam.IISMethod, (int) _configuration.IISMethod);
            if (_configuration.LazyConstraints != null)
                _grbModel.GetEnv().Set(GRB.IntParam.LazyConstraints, (bool) _configuration.LazyConstraints ? 1 : 0);
            if (_configuration.LogFile != null)
                _grbModel.GetEnv().Set(GRB.StringParam.LogFile, _configuration.LogFile);
            if (_configuration.LogToConsole != null)
                _grbModel.GetEnv().Set(GRB.IntParam.LogToConsole, (bool) _configuration.LogToConsole ? 1 : 0);
            if (_configuration.Method != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Method, (int) _configuration.Method);
            if (_configuration.NonBlocking != null)
                _grbModel.GetEnv().Set(GRB.IntParam.NonBlocking, (bool) _configuration.NonBlocking ? 1 : 0);
            if (_configuration.NumericFocus != null)
                _grbModel.GetEnv().Set(GRB.IntParam.NumericFocus, (int) _configuration.NumericFocus);
            if (_configuration.OutputFlag != null)
                _grbModel.GetEnv().Set(GRB.IntParam.OutputFlag, (bool) _configuration.OutputFlag ? 1 : 0);
            if (_configuration.PreCrush != null)
                _grbModel.GetEnv().Set(GRB.IntParam.PreCrush, (bool) _configuration.PreCrush ? 1 : 0);
            if (_configuration.PreDepRow != null)
                _grbModel.GetEnv().Set(GRB.IntParam.PreDepRow, (int) _configuration.PreDepRow);
            if (_configuration.PreDual != null)
                _grbModel.GetEnv().Set(GRB.IntParam.PreDual, (int) _configuration.PreDual);
            if (_configuration.PrePasses != null)
                _grbModel.GetEnv().Set(GRB.IntParam.PrePasses, (int) _configuration.PrePasses);
            if (_configuration.PreQLinearize != null)
                _grbModel.GetEnv().Set(GRB.IntParam.PreQLinearize, (int) _configuration.PreQLinearize);
            if (_configuration.Presolve != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Presolve, (int) _configuration.Presolve);
            if (_configuration.PreSOS1BigM != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.PreSOS1BigM, (double) _configuration.PreSOS1BigM);
            if (_configuration.PreSOS2BigM != null)
                _grbModel.GetEnv().Set(GRB.DoubleParam.PreSOS2BigM, (double) _configuration.PreSOS2BigM);
            if (_configuration.PreSparsify != null)
                _grbModel.GetEnv().Set(GRB.IntParam.PreSparsify, (int) _configuration.PreSparsify);
            if (_configuration.ResultFile != null)
                _grbModel.GetEnv().Set(GRB.StringParam.ResultFile, _configuration.ResultFile);
            if (_configuration.Seed != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Seed, (int) _configuration.Seed);
            if (_configuration.Threads != null)
                _grbModel.GetEnv().Set(GRB.IntParam.Threads, (int) _configuration.Threads);
        }

        /// <summary>
        /// Applies the configuration, writes the model file if one is requested, installs the
        /// status callback and optimizes. It then maps Gurobi's status to a
        /// SolutionStatus/ModelStatus pair and reads the objective, variable values, duals, IIS and
        /// best bound.
        /// </summary>
        private Solution GetSolution(DateTime overallWallTimeStart)
        {
            if (_configuration != null)
            {
                SetSolverConfiguration();
                // Written before Optimize, so the file holds the model as it is submitted.
                if (_configuration.OutputFile != null)
                    _grbModel.Write(_configuration.OutputFile.FullName);
            }
            // A new callback for each solve, built over the current variables and the current
            // Status delegate.
            var callback = new StatusInfoCallback(_variablesInGurobi.Values, Status);
            _grbModel.SetCallback(callback);
            _grbModel.Optimize();
            // Measured right after Optimize, so reading the results is not included.
            TimeSpan wallTime = DateTime.Now - overallWallTimeStart;

            var wallTimes = new HashSet<TimeSpan>();
            wallTimes.Add(wallTime);
            var time = new Dictionary<string, IEnumerable<TimeSpan>>();
            time.Add("Gurobi", wallTimes);

            // Gurobi's integer status code is cast directly to SolverStatus.
            SolverStatus grbSolStatus = (SolverStatus) _grbModel.Get(GRB.IntAttr.Status);
            SolutionStatus status;
            ModelStatus modelStatus;
            switch (grbSolStatus)
            {
                case SolverStatus.InfOrUnbd:
                    status = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.InfOrUnbd;
                    break;
                case SolverStatus.Infeasible:
                    status = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Infeasible;
                    break;
                case SolverStatus.Unbounded:
                    status = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Unbounded;
                    break;
                case SolverStatus.Optimal:
                    status = SolutionStatus.Optimal;
                    modelStatus = ModelStatus.Feasible;
                    break;
                // When a solve is interrupted or stops at a limit, it may still have an incumbent.
                // GetSolutionStatus probes for one.
                case SolverStatus.SolutionLimit:
                case SolverStatus.Interrupted:
                case SolverStatus.TimeLimit: //if the time limit is hit, we still might have a valid solution
                    status = GetSolutionStatus(out modelStatus);
                    break;
                case SolverStatus.NodeLimit: //if the node limit is hit, we still might have a valid solution
                    status = GetSolutionStatus(out modelStatus);
                    break;
                case SolverStatus.IterationLimit: //if the iteration limit is hit, we still might have a valid solution
                    status = GetSolutionStatus(out modelStatus);
                    break;
                // Any other status code yields no values and an unknown model status.
                default:
                    status = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Unknown;
                    break;
            }
            Dictionary<string, double> objectiveValues = null;
            Dictionary<string, double> variableValues = null;
            Dictionary<string, double> dualValues = null;
            // Values are read only when a solution exists. Reading X without an incumbent would
            // throw.
            if (status != SolutionStatus.NoSolutionValues)
            {
                if (_model.ObjectivesCount != 0)
                {
                    objectiveValues = new Dictionary<string, double>();
                    // Undoes the negation from AddObjective. Example: maximize 3x with x = 2 gives
                    // a native ObjVal of -6, reported as 6.
                    objectiveValues.Add(_model.Objectives.Single().Name, _model.Objectives.Single().Sense == ObjectiveSense.Maximize ? (_grbModel.Get(GRB.DoubleAttr.ObjVal) * (-1.0)): _grbModel.Get(GRB.DoubleAttr.ObjVal));
                }
                // One entry per mapped variable, including variables added later through
                // AddVariable.
                variableValues = _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.X));

                if (_configuration != null && _configuration.CalculateDuals)
                    dualValues = GetDualValues(dualValues);
            }
            ConflictingSet conflictingSet = null;
            // IIS is computed only when configured and only for infeasible or
            // infeasible-or-unbounded outcomes.
            if (_configuration != null && _configuration.ComputeIIS)
            {
                if ( modelStatus == ModelStatus.InfOrUnbd || modelStatus == ModelStatus.Infeasible)
                {
                    conflictingSet = ComputeIIS();
                }
            }

            var sol = new Solution(_model.Name, wallTime, modelStatus, status, variableValues,
                                   dualValues, objectiveValues, conflictingSet, 0);
            try
            {
                // The bound is negated back for maximization, as the objective value is. When
                // Gurobi has no bound to report, the GRBException is swallowed and BestBound keeps
                // its default value.
                sol.BestBound = _grbModel.Get(GRB.DoubleAttr.ObjBound) * (_model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0);
            }
            catch (GRBException)
            {
                //cannot retrieve bestbound
            }
            return sol;
        }

        /// <summary>
        /// Maps a limit or interrupt outcome by probing for an incumbent. If reading X of the first
        /// mapped variable succeeds, the result is Feasible/Feasible. Otherwise it is
        /// NoSolutionValues with an unknown model status.
        /// </summary>
        private SolutionStatus GetSolutionStatus(out ModelStatus modelStatus)
        {
            SolutionStatus status;
            try
            {
                // Reading X of one variable probes for an incumbent. An empty model makes First()
                // throw, and that case is reported as unknown too.
                KeyValuePair<string, GRBVar> first = _variablesInGurobi.First();

                first.Value.Get(GRB.DoubleAttr.X);
                status = SolutionStatus.Feasible;
                modelStatus = ModelStatus.Feasible; //as we checked the value of variable X, we know that we have a feasible solution
            }
            catch (Exception)
            {
                //X is not defined, because we don't have a feasible solution
                status = SolutionStatus.NoSolutionValues;
                modelStatus = ModelStatus.Unknown;
            }
            return status;
        }


        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, and Dispose(false) releases nothing. Native objects are
        /// freed only through an explicit Dispose.
        /// </summary>
        ~GurobiSolver()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception)
            {
                //ignored
            }
        }

        /// <summary>
        /// With true, disposes the native model before the environment it was built in. With false,
        /// it does nothing.
        /// </summary>
        protected void Dispose(bool freeManagedObjectsAlso)
        {
            if (freeManagedObjectsAlso)
            {
                if (_grbModel != null)
                    _grbModel.Dispose();
                if (_gurobiEnvironment != null)
                    _gurobiEnvironment.Dispose();
            }
        }

        #endregion
    }
}
