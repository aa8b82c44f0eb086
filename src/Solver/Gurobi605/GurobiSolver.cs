/*
 * Translates a solver-neutral Model into a Gurobi model, runs the optimisation and maps the
 * outcome back into a Solution. Solve rebuilds the native model from variables, objective,
 * constraints and SOS sets, except when it gets the same model instance again and that model
 * notifies solvers of changes. In that case only start values are reapplied, and edits are
 * expected to have arrived through the ICanManipulateANativeSolver members. Every entry point
 * shares IsBusy as a guard that is set on entry and cleared in a finally block. Variables are
 * found by name through _variablesInGurobi, and each model constraint becomes up to two native
 * rows with "_LB" and "_UB" suffixes, which IIS mapping, removal and bound changes depend on. A
 * maximised objective is loaded negated, so the objective value, bound and duals are negated back
 * when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Interfaces;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi605
{
    [Solver(SolverName = "Gurobi", Version = "6.05", SolverConfiguration = typeof(GurobiSolverConfiguration))]
    public partial class GurobiSolver : ISolver,
                                ICanSolve<Model, Solution>,
                                IAbortable,
                                ICanManipulateANativeSolver,
                                IDisposable,
                                IStatus<StatusInfo>
    {
        /// <summary>
        /// Configuration applied to the native model before each optimisation; the Configuration
        /// setter casts into this field, so assigning any other SolverConfiguration type throws
        /// InvalidCastException.
        /// </summary>
        private GurobiSolverConfiguration _configuration;
        /// <summary>
        /// The model last built into _grbModel and registered with this solver; Solve compares it
        /// by reference to decide between rebuilding and reusing the native model.
        /// </summary>
        private Model _model;

        /// <summary>
        /// A null configuration is replaced by a default one. The native environment gets the ISV
        /// and application names only when both are set; otherwise a default GRBEnv is created. The
        /// environment lives until Dispose(true) and is shared by every native model this solver
        /// builds.
        /// </summary>
        public GurobiSolver(GurobiSolverConfiguration configuration = null)
        {
            if (configuration == null) configuration = new GurobiSolverConfiguration();
            Configuration = configuration;
            SetupHelpers.SetPathForSolverLib("Gurobi");
            if ((configuration.IsvName != null) && (configuration.ApplicationName != null))
                _gurobiEnvironment = new GRBEnv(null, configuration.IsvName, configuration.ApplicationName, 0, "");
            else
                _gurobiEnvironment = new GRBEnv();
            _configuration = configuration;
            IsBusy = false;
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which releases nothing; any exception is swallowed
        /// because it must not escape the finalizer thread.
        /// </summary>
        ~GurobiSolver()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the explicit Dispose path passes true, and only then are the native model and the
        /// environment released; the model is disposed before the environment it was created from.
        /// </summary>
        protected void Dispose(bool freeManagedObjectsAlso)
        {
            if (freeManagedObjectsAlso)
            {
                if (_grbModel != null) _grbModel.Dispose();
                if (_gurobiEnvironment != null) _gurobiEnvironment.Dispose();
            }
        }

        /// <summary>
        /// The setter is refused while a solve or edit runs, because GetSolution and
        /// SetSolverConfiguration read _configuration during optimisation.
        /// </summary>
        public SolverConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                if (IsBusy) throw new InvalidOperationException("solver is busy");
                _configuration = (GurobiSolverConfiguration)value;
            }
        }

        public bool IsBusy { get; private set; }

        /// <summary>
        /// Detaches the current model, resets and frees the native model, and starts an empty
        /// variable map, so the next Solve always rebuilds because _model is null. It throws when
        /// busy.
        /// </summary>
        public void ClearLastModel()
        {
            if (IsBusy) throw new InvalidOperationException();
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
        /// Builds or reuses the native model, then optimises through GetSolution. The rebuild test
        /// is true unless both hold: the same instance as _model, and NotifySolversIfModelChanges.
        /// For example, calling Solve(m) twice with notification on reuses the native model the
        /// second time; passing another model, or m with notification off, rebuilds from scratch.
        /// </summary>
        public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (IsBusy) throw new InvalidOperationException("solver is busy");
            // Wall time starts here, so the reported time includes building the model and not only
            // Optimize.
            var overAllWallTimeStart = DateTime.Now;
            Solution retVal = null;
            try
            {
                IsBusy = true;
                if ((ReferenceEquals(model, _model) && model.NotifySolversIfModelChanges) == false)
                {
                    // The previous model is unregistered before the new one is registered, so only
                    // the current model holds this solver.
                    if (_model != null) ((ICanRegisterSolvers)_model).Unregister(this);
                    _model = model;
                    if (_model != null) ((ICanRegisterSolvers)_model).Register(this);

                    // The native model of the previous solve is freed before it is replaced.
                    if (_grbModel != null) _grbModel.Dispose();
                    _grbModel = new GRBModel(_gurobiEnvironment);
                    ConfigureCallbacks();
                    _variablesInGurobi = new Dictionary<string, GRBVar>();
                    // Variables come first, and Update follows, because Gurobi applies additions
                    // lazily and new variables must be in the model before start values,
                    // expressions and constraints can use them.
                    foreach (var variable in model.Variables)
                    {
                        AddVariable(variable);
                    }
                    _grbModel.Update();
                    // Start values are set only after Update, when the native variables can take
                    // attributes.
                    SetStartingValues(variableValues);
                    // The expression visitor gets the filled variable map, so objective and
                    // constraint expressions are translated only after every variable exists.
                    _ev = new GRBExprVisitor(_variablesInGurobi);
                    if (model.ObjectivesCount > 0)
                    {
                        // Single() throws InvalidOperationException when there is more than one
                        // objective, so at most one objective is supported.
                        Objective objective = model.Objectives.Single();
                        AddObjective(objective);
                    }
                    foreach (var constraint in model.Constraints)
                    {
                        AddConstraint(constraint);
                    }
                    _grbModel.Update();
                    //Add SOS sets
                    foreach (Dictionary<Variable, double> sos1Set in model.SOS1Sets)
                    {
                        // Each SOS1 set maps variables to weights; both arrays are filled in the
                        // dictionary's enumeration order. A variable whose name is not in the map
                        // throws KeyNotFoundException.
                        int type = GRB.SOS_TYPE1;
                        var weights = new double[sos1Set.Count];
                        var vars = new GRBVar[sos1Set.Count];
                        int counter = 0;
                        foreach (var element in sos1Set)
                        {
                            vars[counter] = _variablesInGurobi[element.Key.Name];
                            weights[counter] = element.Value;
                            counter++;
                        }
                        _grbModel.AddSOS(vars, weights, type);
                    }
                    foreach (Dictionary<Variable, double> sos2Set in model.SOS2Sets)
                    {
                        // SOS2 sets are built in the same way as SOS1 sets, with the type-2 flag.
                        int type = GRB.SOS_TYPE2;
                        var weights = new double[sos2Set.Count];
                        var vars = new GRBVar[sos2Set.Count];
                        int counter = 0;
                        foreach (var element in sos2Set)
                        {
                            vars[counter] = _variablesInGurobi[element.Key.Name];
                            weights[counter] = element.Value;
                            counter++;
                        }
                        _grbModel.AddSOS(vars, weights, type);
                    }
                    {
                        // SOS3 sets have no native form and become equality rows in which the
                        // members sum to 1, with weights ignored. For example, the first set {x,
                        // y, z} gives x + y + z = 1 named "SOS3_Set1". These rows carry no "_LB"
                        // or "_UB" suffix, so IIS mapping and constraint edits do not see them.
                        int counter = 1;
                        foreach (var sos in model.SOS3Sets)
                        {
                            var expr = new GRBLinExpr(0);
                            foreach (var varinSos in sos)
                            {
                                expr.AddTerm(1, _variablesInGurobi[varinSos.Key.Name]);
                            }
                            _grbModel.AddConstr(expr, GRB.EQUAL, new GRBLinExpr(1), "SOS3_Set" + counter);
                            counter++;
                        }
                    }
                    _grbModel.Update();
                }
                else
                {
                    // Reuse path: the native model already reflects the model, so only the given
                    // start values are applied before the solve.
                    SetStartingValues(variableValues);
                    _grbModel.Update();
                }
                // retVal stays null if GetSolution throws, and the exception propagates after the
                // finally block clears IsBusy.
                retVal = GetSolution(overAllWallTimeStart);
            }
            finally
            {
                IsBusy = false;
            }
            return retVal;
        }

        /// <summary>
        /// The visitor returns either a linear or a quadratic expression, matched by exact type; a
        /// linear one converts to GRBQuadExpr. Gurobi minimises, so a maximised objective is loaded
        /// negated. For example, maximise 3x becomes minimise -3x, and an ObjVal of -6 is later
        /// reported as 6.
        /// </summary>
        private void AddObjective(Objective objective)
        {
            var ge = _ev.Visit(objective.Expression);
            GRBQuadExpr expr;
            if (Equals(ge.GetType(), typeof(GRBLinExpr)))
            {
                expr = (GRBLinExpr)ge;
            }
            else
            {
                expr = (GRBQuadExpr)ge;
            }
            if (objective.Sense == ObjectiveSense.Maximize)
            {
                _grbModel.SetObjective(expr * -1);
            }
            else
            {
                _grbModel.SetObjective(expr);
            }
            _grbModel.Update();
        }

        /// <summary>
        /// A name already in the map is skipped, so duplicates keep their first definition. Integer
        /// variables with bounds exactly 0 and 1 become BINARY, and all other integers become
        /// INTEGER. For example, integer [0,1] is binary, integer [0,2] is integer, and continuous
        /// [0,1] stays continuous. The objective coefficient is 0 because AddObjective sets the
        /// objective separately.
        /// </summary>
        private void AddVariable(IVariable variable)
        {
            if (_variablesInGurobi.ContainsKey(variable.Name)) return;
            char type;
            if (variable.Type == VariableType.Continuous)
                type = GRB.CONTINUOUS;
            else
            {
                if ((System.Math.Abs(variable.LowerBound - 0.0) < double.Epsilon) && (System.Math.Abs(variable.UpperBound - 1.0) < double.Epsilon))
                    type = GRB.BINARY;
                else
                    type = GRB.INTEGER;
            }
            GRBVar gvar = _grbModel.AddVar(variable.LowerBound, variable.UpperBound, 0.0, type, variable.Name);
            _variablesInGurobi.Add(variable.Name, gvar);
        }

        /// <summary>
        /// Only linear expressions are accepted. A finite lower bound gives a "&gt;=" row named
        /// Name_LB, and a finite upper bound gives a "&lt;=" row named Name_UB. For example, 2
        /// &lt;= x + y &lt;= 5 named "c" gives c_LB: x + y &gt;= 2 and c_UB: x + y &lt;= 5. An
        /// equality gives both rows, and a constraint with both bounds infinite adds no row.
        /// </summary>
        private void AddConstraint(Constraint constraint)
        {
            var ge = _ev.Visit(constraint.Expression);

            if (ge.GetType() != typeof(GRBLinExpr))
                throw new ArgumentException("Quadratic expressions are not supported in constraints.");

            var expr = (GRBLinExpr)ge;

            if (constraint.LowerBound != double.NegativeInfinity)
            {
                // A lower bound of +infinity is passed to the solver as GRB.INFINITY rather than
                // as infinity.
                _grbModel.AddConstr(expr, GRB.GREATER_EQUAL, new GRBLinExpr(constraint.LowerBound != double.PositiveInfinity ? constraint.LowerBound : GRB.INFINITY), constraint.Name + "_LB");
            }
            if (constraint.UpperBound != double.PositiveInfinity)
            {
                _grbModel.AddConstr(expr, GRB.LESS_EQUAL, new GRBLinExpr(constraint.UpperBound != double.PositiveInfinity ? constraint.UpperBound : GRB.INFINITY), constraint.Name + "_UB");
            }
        }

        /// <summary>
        /// Adds one variable to the current native model and calls Update even when adding fails. A
        /// name already present is ignored by AddVariable.
        /// </summary>
        void ICanManipulateANativeSolver.AddVariable(IVariable variable)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");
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
        /// n is a zero-based index and must be below SolCount. For example, with 3 solutions, n may
        /// be 0, 1 or 2, and n = 3 throws ArgumentException. It sets SolutionNumber on the model's
        /// environment and then reads Xn for every mapped variable. The parameter stays set
        /// afterwards and is overwritten only if a later configuration sets SolutionNumber.
        /// </summary>
        public Dictionary<string, double> GetSubOptimalSolution(int n)
        {
            int numberOfSolutions = _grbModel.Get(GRB.IntAttr.SolCount);
            if (numberOfSolutions <= n)
                throw new ArgumentException("There are only " + numberOfSolutions + " solutions. Can't query solution with number " + n);
            _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, n);
            return _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.Xn));
        }

        /// <summary>
        /// Applies the configuration and writes the model to OutputFile, if one is set, before
        /// optimising, so the written file shows the model as loaded. It then maps Gurobi's status
        /// to solution and model status and collects objective, values, duals, IIS and bound.
        /// </summary>
        private Solution GetSolution(DateTime overallWallTimeStart)
        {
            if (_configuration != null)
            {
                SetSolverConfiguration();
                if (_configuration.OutputFile != null) _grbModel.Write(_configuration.OutputFile.FullName);
            }
            // The Status argument passes the event's delegate as it is at this moment, so handlers
            // added during Optimize are not seen until the next solve.
            var statusCallback = new StatusInfoCallback(_variablesInGurobi.Values, Status);
            _grbModel.SetCallback(statusCallback);
            _grbModel.Optimize();
            TimeSpan overallWalltime = DateTime.Now - overallWallTimeStart;
            var walltimes = new HashSet<TimeSpan>();
            walltimes.Add(overallWalltime);
            var additionalinformationOnTime = new Dictionary<string, IEnumerable<TimeSpan>>();
            additionalinformationOnTime.Add("Gurobi", walltimes);

            // The cast maps by numeric value, so SolverStatus members must carry Gurobi's status
            // codes.
            var status = (SolverStatus)_grbModel.Get(GRB.IntAttr.Status);
            SolutionStatus solutionStatus;
            ModelStatus modelstatus;

            switch (status)
            {
                // Infeasible or unbounded results carry no values. Optimal is reported as feasible
                // with an optimal solution. Limit and interrupt stops are probed for an incumbent.
                // Any other code gives no values and an unknown model status.
                case SolverStatus.InfOrUnbd:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelstatus = ModelStatus.InfOrUnbd;
                    break;
                case SolverStatus.Infeasible:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelstatus = ModelStatus.Infeasible;
                    break;
                case SolverStatus.Unbounded:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelstatus = ModelStatus.Unbounded;
                    break;
                case SolverStatus.Optimal:
                    solutionStatus = SolutionStatus.Optimal;
                    modelstatus = ModelStatus.Feasible;
                    break;
                case SolverStatus.SolutionLimit:
                case SolverStatus.Interrupted:
                case SolverStatus.TimeLimit:
                case SolverStatus.NodeLimit:
                case SolverStatus.IterationLimit:
                    solutionStatus = GetSolutionStatus(out modelstatus);
                    break;
                default:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelstatus = ModelStatus.Unknown;
                    break;
            }
            Dictionary<string, double> objectives = null;
            Dictionary<string, double> variablevalues = null;
            Dictionary<string, double> dualValues = null;
            // Values are read only when a solution exists. The objective is keyed by its name and
            // negated back for maximisation, and X is read for every mapped variable.
            if (solutionStatus != SolutionStatus.NoSolutionValues)
            {
                if (_model.ObjectivesCount > 0)
                {
                    objectives = new Dictionary<string, double>();
                    objectives.Add(_model.Objectives.Single().Name, _model.Objectives.Single().Sense == ObjectiveSense.Maximize ? _grbModel.Get(GRB.DoubleAttr.ObjVal) * -1 : _grbModel.Get(GRB.DoubleAttr.ObjVal));
                }
                variablevalues = _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.X));
                if (_configuration != null && _configuration.CalculateDuals)
                {
                    // GetDualValues receives null and may return it unchanged, in which case the
                    // Solution has no duals.
                    dualValues = GetDualValues(dualValues);
                }
            }
            ConflictingSet conflict = null;
            // An IIS is computed only on request and only for infeasible or
            // infeasible-or-unbounded results.
            if (_configuration != null && _configuration.ComputeIIS)
            {
                if (modelstatus == ModelStatus.InfOrUnbd || modelstatus == ModelStatus.Infeasible)
                {
                    conflict = ComputeIIS();
                }
            }
            var retval = new Solution(_model.Name, overallWalltime, modelstatus, solutionStatus, variablevalues, dualValues, objectives, conflict, 0L);
            try
            {
                // ObjBound cannot be read for every model or status; when reading it throws,
                // BestBound keeps the value the Solution constructor gave it. The sign flip
                // matches the negated maximisation objective.
                retval.BestBound = _grbModel.Get(GRB.DoubleAttr.ObjBound) * (_model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0);
            }
            catch (GRBException)
            { }
            return retval;
        }

        /// <summary>
        /// Probes only the first mapped variable; if its X can be read, an incumbent is assumed,
        /// and the caller then reads X for every variable.
        /// </summary>
        private SolutionStatus GetSolutionStatus(out ModelStatus modelStatus)
        {
            SolutionStatus solutionStatus;
            try
            {
                // A limit stop may or may not have an incumbent. Reading X of any variable throws
                // when none exists, and so does First() on a model with no variables. Both cases
                // report no solution values and an unknown model status.
                var a = _variablesInGurobi.First();
                var val = a.Value.Get(GRB.DoubleAttr.X);
                solutionStatus = SolutionStatus.Feasible;
                modelStatus = ModelStatus.Feasible;
            }
            catch (Exception)
            {
                solutionStatus = SolutionStatus.NoSolutionValues;
                modelStatus = ModelStatus.Unknown;
            }
            return solutionStatus;
        }

        /// <summary>
        /// Three cases. Without integer variables (Gurobi counts binaries among them), Pi is read
        /// from each native row. With mixed variables, FixedModel fixes the integers at the
        /// incumbent, giving a continuous model that is re-solved with presolve off in its own
        /// environment, and rows whose Pi cannot be read are skipped. When every variable is
        /// integer, the argument is returned unchanged. Keys are native row names, so constraint
        /// "c" yields "c_LB" and "c_UB".
        /// </summary>
        private Dictionary<string, double> GetDualValues(Dictionary<string, double> dualValues)
        {
            // A maximised objective was loaded negated, so its duals change sign back.
            var sign = _model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0;

            //Compute dual values
            int numberOfIntegers = _grbModel.Get(GRB.IntAttr.NumIntVars);
            if (numberOfIntegers == 0)
            {
                dualValues = new Dictionary<string, double>();
                foreach (GRBConstr c in _grbModel.GetConstrs())
                {
                    dualValues.Add(c.Get(GRB.StringAttr.ConstrName), c.Get(GRB.DoubleAttr.Pi) * sign);
                }
            }
            else if (!_model.AreAllVariablesInteger)
            {
                GRBModel relaxedModel = _grbModel.FixedModel();
                relaxedModel.GetEnv().Set(GRB.IntParam.Presolve, 0);
                relaxedModel.Optimize();
                dualValues = new Dictionary<string, double>();
                foreach (GRBConstr c in relaxedModel.GetConstrs())
                {
                    try
                    {
                        dualValues.Add(c.Get(GRB.StringAttr.ConstrName), c.Get(GRB.DoubleAttr.Pi) * sign);
                    }
                    catch (GRBException)
                    {
                    }
                }
                // The fixed model is a separate native model and is freed here; if its Optimize
                // throws, this line is not reached.
                relaxedModel.Dispose();
            }
            return dualValues;
        }

        /// <summary>
        /// Only variables named both in the map and in the dictionary get a Start value. Others
        /// keep any earlier Start, which matters on the reuse path; a null dictionary sets nothing,
        /// and unknown keys are ignored.
        /// </summary>
        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            foreach (var var in _variablesInGurobi)
            {
                if (variableValues != null && variableValues.ContainsKey(var.Key))
                    var.Value.Set(GRB.DoubleAttr.Start, variableValues[var.Key]);
            }
        }

        /// <summary>
        /// Maps IIS members back to model objects by name. A row in the IIS whose name ends in
        /// "_LB" or "_UB" has its suffix stripped and is looked up as a model constraint, so
        /// "cap_UB" puts constraint "cap" in the upper-bound list. Rows without a suffix, such as
        /// SOS3 rows, are dropped. Variables are chosen by their IISLB and IISUB flags. When Gurobi
        /// throws, for example because the model is not infeasible, the result is null.
        /// </summary>
        private ConflictingSet ComputeIIS()
        {
            try
            {
                _grbModel.ComputeIIS();
                var conflictingLowerBoundConstraints = _grbModel.GetConstrs().Select(c => new { c, name = c.Get(GRB.StringAttr.ConstrName) })
                            .Where(a => a.name.EndsWith("_LB") && (a.c.Get(GRB.IntAttr.IISConstr) == 1))
                            .Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_LB".Length))).ToList();
                var conflictingUpperBoundConstraints = _grbModel.GetConstrs().Select(c => new { c, name = c.Get(GRB.StringAttr.ConstrName) })
                            .Where(a => a.name.EndsWith("_UB") && (a.c.Get(GRB.IntAttr.IISConstr) == 1))
                            .Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_UB".Length))).ToList();
                var conflictingLowerBoundVariables = _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISLB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
                var conflictingUpperBoundVariables = _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISUB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
                var conflict = new ConflictingSet(conflictingUpperBoundVariables, conflictingLowerBoundVariables, conflictingLowerBoundConstraints, conflictingUpperBoundConstraints, null);
                return conflict;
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
        /// Raised through the StatusInfoCallback that GetSolution installs; subscribers must be
        /// attached before Solve to receive updates from that run.
        /// </summary>
        public event Action<StatusInfo> Status;

        /// <summary>
        /// Does not check IsBusy, so it can be called while Solve is running. It needs a native
        /// model from an earlier Solve.
        /// </summary>
        public void Abort()
        {
            // Terminate asks a running Optimize to stop early. The solve then ends with an
            // interrupted status, which is probed for an incumbent like a limit.
            _grbModel.Terminate();
        }

        /// <summary>
        /// Adds the native "_LB" and "_UB" rows for one constraint to the current native model. A
        /// quadratic expression throws ArgumentException, and Update and the IsBusy reset still
        /// run.
        /// </summary>
        void ICanManipulateANativeSolver.AddConstraint(Constraint constraint)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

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
            return;
        }

        /// <summary>
        /// Matches native row names exactly with each suffix; an unknown name removes nothing and
        /// raises no error.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveConstraint(string name)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

            try
            {
                IsBusy = true;
                // Both the "_LB" and the "_UB" rows created for the constraint are removed.
                foreach (GRBConstr c in _grbModel.GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) }).Where(a => (a.internalname == name + "_LB" || a.internalname == name + "_UB")).Select(a => a.c))
                {
                    _grbModel.Remove(c);
                }
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Finds the native variable by scanning native names; First throws
        /// InvalidOperationException when none matches. The map entry is dropped too, so later
        /// start values and solutions leave it out.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveVariable(string name)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

            try
            {
                IsBusy = true;
                GRBVar variablesToBeRemove = _grbModel.GetVars().First(x => x.Get(GRB.StringAttr.VarName) == name);
                // remove the variable from the Gurobi model
                _grbModel.Remove(variablesToBeRemove);
                _variablesInGurobi.Remove(name);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// SetObjective replaces any earlier native objective, with the same negation for
        /// maximisation as in Solve.
        /// </summary>
        void ICanManipulateANativeSolver.AddObjective(Objective objective)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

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
        /// Only the native objective is cleared, to the constant 0, which turns the solve into a
        /// pure feasibility search; _model is not changed here.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveObjective()
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

            try
            {
                IsBusy = true;
                _grbModel.SetObjective(new GRBLinExpr(0.0));
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException from the map. The variable type is not
        /// re-derived, so a binary stays binary whatever the new bound.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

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
        /// Same lookup rules as the lower-bound change; only UB is set.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableUpperBound(string name, double upperbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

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
        /// For an integer type, the current native bounds decide: exactly 0 and 1 give BINARY, and
        /// anything else gives INTEGER. For example, a continuous [0,1] variable switched to
        /// integer becomes binary, and one on [0,5] becomes integer.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableType(string name, VariableType type)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

            try
            {
                IsBusy = true;
                char grbtype;
                if (type == VariableType.Continuous)
                    grbtype = GRB.CONTINUOUS;
                else
                {
                    if (_variablesInGurobi[name].Get(GRB.DoubleAttr.LB) == 0.0 && _variablesInGurobi[name].Get(GRB.DoubleAttr.UB) == 1.0)
                        grbtype = GRB.BINARY;
                    else
                        grbtype = GRB.INTEGER;
                }
                _variablesInGurobi[name].Set(GRB.CharAttr.VType, grbtype);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rewrites the right-hand side of the Name_LB row. For example, c_LB: x + y &gt;= 2 set to
        /// 3 becomes x + y &gt;= 3. Single throws when no such row exists, as for a constraint
        /// whose lower bound was -infinity.
        /// </summary>
        public void ChangeConstraintLowerBound(string name, double lowerbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                _grbModel
                    .GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.internalname.Equals(name + "_LB")).Select(a => a.c)
                    .Single().Set(GRB.DoubleAttr.RHS, lowerbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rewrites the right-hand side of the Name_UB row; Single throws when the constraint had
        /// no finite upper bound and so has no such row.
        /// </summary>
        public void ChangeConstraintUpperBound(string name, double upperbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy) throw new InvalidOperationException("solver is busy");
            try
            {
                IsBusy = true;
                _grbModel
                    .GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.internalname.Equals(name + "_UB")).Select(a => a.c)
                    .Single().Set(GRB.DoubleAttr.RHS, upperbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Releases the native model and environment now, and suppresses the finalizer because
        /// nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Writes each configured value onto the native model's environment just before Optimize.
        /// Settings that are not given are skipped, so on the reuse path a parameter set by an
        /// earlier solve stays in force. A rebuilt native model starts from the shared environment
        /// instead.
        /// </summary>
        private void SetSolverConfiguration()
        {
            GRBEnv env = _grbModel.GetEnv();

            if (_configuration.BarIterLimit.HasValue) env.Set(GRB.IntParam.BarIterLimit, _configuration.BarIterLimit.Value);
            if (_configuration.Cutoff.HasValue) env.Set(GRB.DoubleParam.Cutoff, _configuration.Cutoff.Value);
            // IterationLimit and NodeLimit are double parameters in Gurobi, while BarIterLimit
            // above is an integer one.
            if (_configuration.IterationLimit.HasValue) env.Set(GRB.DoubleParam.IterationLimit, _configuration.IterationLimit.Value);
            if (_configuration.NodeLimit.HasValue) env.Set(GRB.DoubleParam.NodeLimit, _configuration.NodeLimit.Value);
            if (_configuration.SolutionLimit.HasValue) env.Set(GRB.IntParam.SolutionLimit, _configuration.SolutionLimit.Value);
            if (_configuration.TimeLimit.HasValue) env.Set(GRB.DoubleParam.TimeLimit, _configuration.TimeLimit.Value);
            if (_configuration.BarConvTol.HasValue) env.Set(GRB.DoubleParam.BarConvTol, _configuration.BarConvTol.Value);
            if (_configuration.BarQCPConvTol.HasValue) env.Set(GRB.DoubleParam.BarQCPConvTol, _configuration.BarQCPConvTol.Value);
            if (_configuration.FeasibilityTol.HasValue) env.Set(GRB.DoubleParam.FeasibilityTol, _configuration.FeasibilityTol.Value);
            if (_configuration.IntFeasTol.HasValue) env.Set(GRB.DoubleParam.IntFeasTol, _configuration.IntFeasTol.Value);
            if (_configuration.MarkowitzTol.HasValue) env.Set(GRB.DoubleParam.MarkowitzTol, _configuration.MarkowitzTol.Value);
            if (_configuration.MIPGap.HasValue) env.Set(GRB.DoubleParam.MIPGap, _configuration.MIPGap.Value);
            if (_configuration.MIPGapAbs.HasValue) env.Set(GRB.DoubleParam.MIPGapAbs, _configuration.MIPGapAbs.Value);
            if (_configuration.OptimalityTol.HasValue) env.Set(GRB.DoubleParam.OptimalityTol, _configuration.OptimalityTol.Value);
            if (_configuration.PSDTol.HasValue) env.Set(GRB.DoubleParam.PSDTol, _configuration.PSDTol.Value);
            // Boolean options are written as 1 or 0 because Gurobi takes them as integer
            // parameters.
            if (_configuration.InfUnbdInfo.HasValue) env.Set(GRB.IntParam.InfUnbdInfo, _configuration.InfUnbdInfo.Value ? 1 : 0);
            if (_configuration.NormAdjust.HasValue) env.Set(GRB.IntParam.NormAdjust, _configuration.NormAdjust.Value);
            if (_configuration.ObjScale.HasValue) env.Set(GRB.DoubleParam.ObjScale, _configuration.ObjScale.Value);
            if (_configuration.PerturbValue.HasValue) env.Set(GRB.DoubleParam.PerturbValue, _configuration.PerturbValue.Value);
            if (_configuration.Quad.HasValue) env.Set(GRB.IntParam.Quad, _configuration.Quad.Value);
            if (_configuration.ScaleFlag.HasValue) env.Set(GRB.IntParam.ScaleFlag, _configuration.ScaleFlag.Value ? 1 : 0);
            if (_configuration.Sifting.HasValue) env.Set(GRB.IntParam.Sifting, _configuration.Sifting.Value);
            if (_configuration.SiftMethod.HasValue) env.Set(GRB.IntParam.SiftMethod, _configuration.SiftMethod.Value);
            if (_configuration.SimplexPricing.HasValue) env.Set(GRB.IntParam.SimplexPricing, _configuration.SimplexPricing.Value);
            if (_configuration.BarCorrectors.HasValue) env.Set(GRB.IntParam.BarCorrectors, _configuration.BarCorrectors.Value);
            if (_configuration.BarHomogeneous.HasValue) env.Set(GRB.IntParam.BarHomogeneous, _configuration.BarHomogeneous.Value);
            if (_configuration.BarOrder.HasValue) env.Set(GRB.IntParam.BarOrder, _configuration.BarOrder.Value);
            if (_configuration.Crossover.HasValue) env.Set(GRB.IntParam.Crossover, _configuration.Crossover.Value);
            if (_configuration.CrossoverBasis.HasValue) env.Set(GRB.IntParam.CrossoverBasis, _configuration.CrossoverBasis.Value ? 1 : 0);
            if (_configuration.QCPDual.HasValue) env.Set(GRB.IntParam.QCPDual, _configuration.QCPDual.Value ? 1 : 0);
            if (_configuration.BranchDir.HasValue) env.Set(GRB.IntParam.BranchDir, _configuration.BranchDir.Value);
            if (_configuration.ConcurrentMIP.HasValue) env.Set(GRB.IntParam.ConcurrentMIP, _configuration.ConcurrentMIP.Value);
            if (_configuration.Disconnected.HasValue) env.Set(GRB.IntParam.Disconnected, _configuration.Disconnected.Value);
            if (_configuration.Heuristics.HasValue) env.Set(GRB.DoubleParam.Heuristics, _configuration.Heuristics.Value);
            if (_configuration.ImproveStartGap.HasValue) env.Set(GRB.DoubleParam.ImproveStartGap, _configuration.ImproveStartGap.Value);
            if (_configuration.ImproveStartTime.HasValue) env.Set(GRB.DoubleParam.ImproveStartTime, _configuration.ImproveStartTime.Value);
            if (_configuration.MinRelNodes.HasValue) env.Set(GRB.IntParam.MinRelNodes, _configuration.MinRelNodes.Value);
            if (_configuration.MIPFocus.HasValue) env.Set(GRB.IntParam.MIPFocus, _configuration.MIPFocus.Value);
            if (_configuration.MIQCPMethod.HasValue) env.Set(GRB.IntParam.MIQCPMethod, _configuration.MIQCPMethod.Value);
            // String parameters are written only when non-null, since they have no HasValue.
            if (_configuration.NodefileDir != null) env.Set(GRB.StringParam.NodefileDir, _configuration.NodefileDir);
            if (_configuration.NodefileStart.HasValue) env.Set(GRB.DoubleParam.NodefileStart, _configuration.NodefileStart.Value);
            if (_configuration.NodeMethod.HasValue) env.Set(GRB.IntParam.NodeMethod, _configuration.NodeMethod.Value);
            if (_configuration.PumpPasses.HasValue) env.Set(GRB.IntParam.PumpPasses, _configuration.PumpPasses.Value);
            if (_configuration.RINS.HasValue) env.Set(GRB.IntParam.RINS, _configuration.RINS.Value);
            // A configured SolutionNumber is set before every optimisation and overwrites any
            // value left by GetSubOptimalSolution.
            if (_configuration.SolutionNumber.HasValue) env.Set(GRB.IntParam.SolutionNumber, _configuration.SolutionNumber.Value);
            if (_configuration.SubMIPNodes.HasValue) env.Set(GRB.IntParam.SubMIPNodes, _configuration.SubMIPNodes.Value);
            if (_configuration.Symmetry.HasValue) env.Set(GRB.IntParam.Symmetry, _configuration.Symmetry.Value);
            if (_configuration.VarBranch.HasValue) env.Set(GRB.IntParam.VarBranch, _configuration.VarBranch.Value);
            if (_configuration.ZeroObjNodes.HasValue) env.Set(GRB.IntParam.ZeroObjNodes, _configuration.ZeroObjNodes.Value);
            if (_configuration.TuneJobs.HasValue) env.Set(GRB.IntParam.TuneJobs, _configuration.TuneJobs.Value);
            if (_configuration.TuneOutput.HasValue) env.Set(GRB.IntParam.TuneOutput, _configuration.TuneOutput.Value);
            if (_configuration.TuneResults.HasValue) env.Set(GRB.IntParam.TuneResults, _configuration.TuneResults.Value);
            if (_configuration.TuneTimeLimit.HasValue) env.Set(GRB.DoubleParam.TuneTimeLimit, _configuration.TuneTimeLimit.Value);
            if (_configuration.TuneTrials.HasValue) env.Set(GRB.IntParam.TuneTrials, _configuration.TuneTrials.Value);
            if (_configuration.Cuts.HasValue) env.Set(GRB.IntParam.Cuts, _configuration.Cuts.Value);
            if (_configuration.CliqueCuts.HasValue) env.Set(GRB.IntParam.CliqueCuts, _configuration.CliqueCuts.Value);
            if (_configuration.CoverCuts.HasValue) env.Set(GRB.IntParam.CoverCuts, _configuration.CoverCuts.Value);
            if (_configuration.FlowCoverCuts.HasValue) env.Set(GRB.IntParam.FlowCoverCuts, _configuration.FlowCoverCuts.Value);
            if (_configuration.FlowPathCuts.HasValue) env.Set(GRB.IntParam.FlowPathCuts, _configuration.FlowPathCuts.Value);
            if (_configuration.GUBCoverCuts.HasValue) env.Set(GRB.IntParam.GUBCoverCuts, _configuration.GUBCoverCuts.Value);
            if (_configuration.ImpliedCuts.HasValue) env.Set(GRB.IntParam.ImpliedCuts, _configuration.ImpliedCuts.Value);
            if (_configuration.MIPSepCuts.HasValue) env.Set(GRB.IntParam.MIPSepCuts, _configuration.MIPSepCuts.Value);
            if (_configuration.MIRCuts.HasValue) env.Set(GRB.IntParam.MIRCuts, _configuration.MIRCuts.Value);
            if (_configuration.ModKCuts.HasValue) env.Set(GRB.IntParam.ModKCuts, _configuration.ModKCuts.Value);
            if (_configuration.NetworkCuts.HasValue) env.Set(GRB.IntParam.NetworkCuts, _configuration.NetworkCuts.Value);
            if (_configuration.SubMIPCuts.HasValue) env.Set(GRB.IntParam.SubMIPCuts, _configuration.SubMIPCuts.Value);
            if (_configuration.ZeroHalfCuts.HasValue) env.Set(GRB.IntParam.ZeroHalfCuts, _configuration.ZeroHalfCuts.Value);
            if (_configuration.CutAggPasses.HasValue) env.Set(GRB.IntParam.CutAggPasses, _configuration.CutAggPasses.Value);
            if (_configuration.CutPasses.HasValue) env.Set(GRB.IntParam.CutPasses, _configuration.CutPasses.Value);
            if (_configuration.GomoryPasses.HasValue) env.Set(GRB.IntParam.GomoryPasses, _configuration.GomoryPasses.Value);
            if (_configuration.AggFill.HasValue) env.Set(GRB.IntParam.AggFill, _configuration.AggFill.Value);
            if (_configuration.Aggregate.HasValue) env.Set(GRB.IntParam.Aggregate, _configuration.Aggregate.Value ? 1 : 0);
            if (_configuration.DisplayInterval.HasValue) env.Set(GRB.IntParam.DisplayInterval, _configuration.DisplayInterval.Value);
            if (_configuration.DualReductions.HasValue) env.Set(GRB.IntParam.DualReductions, _configuration.DualReductions.Value ? 1 : 0);
            if (_configuration.FeasRelaxBigM.HasValue) env.Set(GRB.DoubleParam.FeasRelaxBigM, _configuration.FeasRelaxBigM.Value);
            if (_configuration.IISMethod.HasValue) env.Set(GRB.IntParam.IISMethod, _configuration.IISMethod.Value);
            if (_configuration.LazyConstraints.HasValue) env.Set(GRB.IntParam.LazyConstraints, _configuration.LazyConstraints.Value ? 1 : 0);
            // LogFile is set only from the configuration; setting it to null here is not possible,
            // so once set on this environment it stays until changed.
            if (_configuration.LogFile != null) env.Set(GRB.StringParam.LogFile, _configuration.LogFile);
            if (_configuration.LogToConsole.HasValue) env.Set(GRB.IntParam.LogToConsole, _configuration.LogToConsole.Value ? 1 : 0);
            if (_configuration.Method.HasValue) env.Set(GRB.IntParam.Method, _configuration.Method.Value);
            if (_configuration.NumericFocus.HasValue) env.Set(GRB.IntParam.NumericFocus, _configuration.NumericFocus.Value);
            if (_configuration.OutputFlag.HasValue) env.Set(GRB.IntParam.OutputFlag, _configuration.OutputFlag.Value ? 1 : 0);
            if (_configuration.PreCrush.HasValue) env.Set(GRB.IntParam.PreCrush, _configuration.PreCrush.Value ? 1 : 0);
            if (_configuration.PreDepRow.HasValue) env.Set(GRB.IntParam.PreDepRow, _configuration.PreDepRow.Value);
            if (_configuration.PreDual.HasValue) env.Set(GRB.IntParam.PreDual, _configuration.PreDual.Value);
            if (_configuration.PrePasses.HasValue) env.Set(GRB.IntParam.PrePasses, _configuration.PrePasses.Value);
            if (_configuration.PreQLinearize.HasValue) env.Set(GRB.IntParam.PreQLinearize, _configuration.PreQLinearize.Value);
            // Presolve set here applies to the main solve only; the fixed model used for duals
            // turns presolve off on its own environment.
            if (_configuration.Presolve.HasValue) env.Set(GRB.IntParam.Presolve, _configuration.Presolve.Value);
            if (_configuration.PreSOS1BigM.HasValue) env.Set(GRB.DoubleParam.PreSOS1BigM, _configuration.PreSOS1BigM.Value);
            if (_configuration.PreSOS2BigM.HasValue) env.Set(GRB.DoubleParam.PreSOS2BigM, _configuration.PreSOS2BigM.Value);
            if (_configuration.PreSparsify.HasValue) env.Set(GRB.IntParam.PreSparsify, _configuration.PreSparsify.Value);
            if (_configuration.ResultFile != null) env.Set(GRB.StringParam.ResultFile, _configuration.ResultFile);
            if (_configuration.Seed.HasValue) env.Set(GRB.IntParam.Seed, _configuration.Seed.Value);
            // Threads is the last parameter written before Optimize starts.
            if (_configuration.Threads.HasValue) env.Set(GRB.IntParam.Threads, _configuration.Threads.Value);
        }
    }
}
