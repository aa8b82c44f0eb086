/*
 * Wraps the Gurobi optimizer behind the library's solver interfaces. Solve translates a Model's
 * variables, its single objective, its range constraints and its SOS sets into a GRBModel,
 * optimizes it, and maps the native status, values, duals, best bound and IIS into a Solution. The
 * native model, the name-to-GRBVar map and the registered model all persist between calls. A
 * repeated Solve on the same change-notifying model therefore only reapplies start values, and the
 * ICanManipulateANativeSolver members edit that kept native model in place. Each constraint
 * becomes up to two native rows named with "_LB" and "_UB" suffixes, and IIS mapping, row removal
 * and bound changes all find rows by those names. IsBusy is set at the start of each public
 * mutating call and cleared in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Interfaces;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi650
{
    [Solver(SolverName = "Gurobi", Version = "6.50", SolverConfiguration = typeof(GurobiSolverConfiguration))]
    public partial class GurobiSolver : ISolver, ICanSolve<Model, Solution>, IAbortable, ICanManipulateANativeSolver, IDisposable, IStatus<StatusInfo>
    {
        /// <summary>
        /// Settings read on every solve by GetSolution and SetSolverConfiguration; the
        /// Configuration setter casts into this field, so assigning any other SolverConfiguration
        /// subtype throws InvalidCastException.
        /// </summary>
        private GurobiSolverConfiguration _configuration;
        /// <summary>
        /// The model last translated into _grbModel. This solver is registered with it, and Solve
        /// compares the incoming model to it by reference to choose between reusing and rebuilding
        /// the native model.
        /// </summary>
        private Model _model;

        /// <summary>
        /// A null configuration is replaced by a default GurobiSolverConfiguration, so
        /// _configuration is non-null after construction.
        /// </summary>
        public GurobiSolver(GurobiSolverConfiguration configuration = null)
        {
            if (configuration == null)
            {
                configuration = new GurobiSolverConfiguration();
            }

            Configuration = configuration;
            // Runs before the first GRBEnv is created, so the library path is set before any
            // native environment exists.
            SetupHelpers.SetPathForSolverLib("Gurobi");
            // Both IsvName and ApplicationName must be non-null to use the five-argument
            // environment constructor; if either is null, the default environment is created
            // instead.
            if (configuration.IsvName != null && configuration.ApplicationName != null)
            {
                _gurobiEnvironment = new GRBEnv(null, configuration.IsvName, configuration.ApplicationName, 0, "");
            }
            else
            {
                _gurobiEnvironment = new GRBEnv();
            }
            // Stores the same instance the Configuration setter already stored.
            _configuration = configuration;

            IsBusy = false;
        }

        #region Dispose
        /// <summary>
        /// Dispose(false) releases nothing, so the native model and environment are freed only
        /// through the public Dispose.
        /// </summary>
        ~GurobiSolver()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception)
            {
                // finalizers should not throw exceptions
            }
        }

        /// <summary>
        /// Disposes the native model before the environment it was created from; with false,
        /// nothing is released.
        /// </summary>
        protected void Dispose(bool freeManagedObjectsAlso)
        {
            if (freeManagedObjectsAlso)
            {
                if (_grbModel != null)
                {
                    _grbModel.Dispose();
                }
                if (_gurobiEnvironment != null)
                {
                    _gurobiEnvironment.Dispose();
                }
            }
        }
        #endregion

        #region ISolver

        /// <summary>
        /// Setting the configuration between solves affects the next GetSolution, which applies it
        /// to the native environment just before Optimize.
        /// </summary>
        public SolverConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                // Changing settings during a solve or a native edit is refused so the parameters
                // pushed by SetSolverConfiguration stay consistent for that run.
                if (IsBusy)
                {
                    throw new InvalidOperationException("solver is busy");
                }
                _configuration = (GurobiSolverConfiguration)value;
            }
        }

        /// <summary>
        /// True only inside Solve and the native-manipulation methods; each of them resets it in a
        /// finally block, so an exception never leaves the solver stuck busy.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Drops all ties to the last model. Because _model becomes null, the next Solve always
        /// takes the full rebuild path, even for the same model instance. When busy, it throws
        /// InvalidOperationException without a message.
        /// </summary>
        public void ClearLastModel()
        {
            if (!IsBusy)
            {
                if (_model != null) ((ICanRegisterSolvers)_model).Unregister(this);
                _model = null;
                if (_grbModel != null)
                {
                    // The native model is reset before it is disposed, and both it and the name
                    // map are replaced so no stale GRBVar survives.
                    _grbModel.Reset();
                    _grbModel.Dispose();
                }
                _grbModel = null;
                _variablesInGurobi = new Dictionary<string, GRBVar>();
                GC.Collect();
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// variableValues holds optional MIP start values keyed by variable name; null means no
        /// starts are set.
        /// </summary>
        public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            // The clock starts before translation, so the reported wall time covers building the
            // native model as well as Optimize.
            var overallWallTimeStart = DateTime.Now;
            try
            {
                IsBusy = true;
                // Reuse path, taken only for the same instance that notifies solvers of changes:
                // the kept native model is not rebuilt. Start values are reapplied and Update
                // flushes any pending native edits before optimizing.
                if (ReferenceEquals(model, _model) && model.NotifySolversIfModelChanges)
                {
                    SetStartingValues(variableValues);
                    _grbModel.Update();
                }
                else
                {
                    // Registration moves from the previous model to the new one, so only the
                    // current model stays registered with this solver.
                    if (_model != null)
                    {
                        ((ICanRegisterSolvers)_model).Unregister(this);
                    }
                    _model = model; 
                    if (_model != null)
                    {
                        ((ICanRegisterSolvers)_model).Register(this);
                    }

                    // Each rebuild starts from an empty native model and an empty name map.
                    // The native model of the previous solve is freed before it is replaced.
                    if (_grbModel != null) _grbModel.Dispose();
                    // Each rebuild creates a fresh native model from the shared environment
                    // created in the constructor.
                    _grbModel = new GRBModel(_gurobiEnvironment);
                    ConfigureCallbacks();
                    _variablesInGurobi = new Dictionary<string, GRBVar>();
                    // Variables are added and flushed with Update before start values or
                    // expressions are built. Gurobi applies additions lazily, and the Start
                    // attributes and the expression visitor need the variables to exist.
                    foreach (var variable in model.Variables)
                    {
                        AddVariable(variable);
                    }
                    _grbModel.Update();
                    SetStartingValues(variableValues);

                    // The visitor is created after the name map is complete, so every variable
                    // referenced in the objective or constraints resolves by name.
                    _ev = new GRBExprVisitor(_variablesInGurobi);
                    // Single() means a model with more than one objective throws
                    // InvalidOperationException here; with none, the native objective stays zero.
                    if (model.ObjectivesCount > 0)
                    {
                        var objective = model.Objectives.Single();
                        AddObjective(objective);
                    }
                    foreach (var constraint in model.Constraints)
                    {
                        AddConstraint(constraint);
                    }

                    // Flushes the objective and constraint rows before SOS sets and the final
                    // result extraction.
                    _grbModel.Update();

                    // For each SOS1 set, the dictionary keys give the variables and the values
                    // give the weights. The vars and weights arrays are filled in the same
                    // enumeration order, so index i pairs them. A member not among model.Variables
                    // throws KeyNotFoundException on the name lookup.
                    foreach (Dictionary<Variable, double> s1Set in model.SOS1Sets)
                    {
                        const int sostype = GRB.SOS_TYPE1;
                        var weight = new double[s1Set.Count];
                        var vars = new GRBVar[s1Set.Count];
                        var i = 0;
                        foreach (var pair in s1Set)
                        {
                            vars[i] = _variablesInGurobi[pair.Key.Name];
                            weight[i] = pair.Value;
                            i++;
                        }
                        _grbModel.AddSOS(vars, weight, sostype);
                    }
                    // SOS2 sets are built exactly like SOS1 sets; only the native SOS type
                    // differs.
                    foreach (Dictionary<Variable, double> s2Set in model.SOS2Sets)
                    {
                        const int sostype = GRB.SOS_TYPE2;
                        var weight = new double[s2Set.Count];
                        var vars = new GRBVar[s2Set.Count];
                        var i = 0;
                        foreach (var pair in s2Set)
                        {
                            vars[i] = _variablesInGurobi[pair.Key.Name];
                            weight[i] = pair.Value;
                            i++;
                        }
                        _grbModel.AddSOS(vars, weight, sostype);
                    }
                    // SOS3 sets have no native counterpart and become an equality row requiring
                    // the member variables to sum to 1. Every coefficient is 1.0, so the
                    // dictionary values are ignored. Example: the first set {x, y, z} yields x + y
                    // + z = 1 named "SOS3_Set1", and the next set is named "SOS3_Set2".
                    var sos3Number = 1;
                    foreach (var s3Set in model.SOS3Sets)
                    {
                        var sum = new GRBLinExpr(0.0);
                        foreach (var pair in s3Set)
                        {
                            sum.AddTerm(1.0, _variablesInGurobi[pair.Key.Name]);
                        }
                        _grbModel.AddConstr(sum, GRB.EQUAL, new GRBLinExpr(1.0), "SOS3_Set" + sos3Number);
                        sos3Number += 1;
                    }
                    _grbModel.Update();
                }
                // Both the reuse and rebuild paths end here, where settings are applied, the model
                // is optimized and the result is assembled.
                return GetSolution(overallWallTimeStart);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The visitor returns either a GRBLinExpr or a GRBQuadExpr, and the exact runtime type
        /// decides which. A linear result is first cast to GRBLinExpr and then converted implicitly
        /// to GRBQuadExpr, so both cases can go through one SetObjective call.
        /// </summary>
        private void AddObjective(Objective objective)
        {
            var expr = _ev.Visit(objective.Expression);
            GRBQuadExpr objexp;
            if (Equals(expr.GetType(), typeof(GRBLinExpr))) // Yeah, Gurobi has problems casting linexprs to quadexprs
            {
                objexp = (GRBLinExpr)expr;
            }
            else
            {
                objexp = (GRBQuadExpr)expr;
            }
            if (objective.Sense == ObjectiveSense.Maximize)
            {
                // A maximization is stored negated. Example: maximize 3x becomes minimize -3x, and
                // a native ObjVal of -12 is later reported as 12 in GetSolution.
                _grbModel.SetObjective(objexp * -1.0); // Gurobi always performs a minimization
            }
            else
            {
                _grbModel.SetObjective(objexp);
            }
            _grbModel.Update();
        }

        /// <summary>
        /// Adds one native variable and records it by name. A name already in the map is skipped,
        /// so the first variable registered under a name wins.
        /// </summary>
        private void AddVariable(IVariable variable)
        {
            if (_variablesInGurobi.ContainsKey(variable.Name))
            {
                return;
            }
            char type;
            if (variable.Type == VariableType.Continuous)
            {
                type = GRB.CONTINUOUS;
            }
            else
            {
                // Any non-continuous variable with bounds exactly 0 and 1 becomes BINARY. Every
                // other non-continuous variable becomes INTEGER, for example one with bounds 0 and
                // 5.
                if (variable.LowerBound == 0 && variable.UpperBound == 1)
                {
                    type = GRB.BINARY;
                }
                else
                {
                    type = GRB.INTEGER;
                }
            }
            // The objective coefficient is passed as 0 because the objective is set separately
            // through SetObjective.
            var g = _grbModel.AddVar(variable.LowerBound, variable.UpperBound, 0, type, variable.Name);
            _variablesInGurobi.Add(variable.Name, g);
        }

        /// <summary>
        /// Only an exact GRBLinExpr is accepted; a quadratic result throws ArgumentException before
        /// any row is added.
        /// </summary>
        private void AddConstraint(Constraint constraint)
        {
            var expr = _ev.Visit(constraint.Expression);
            if (expr.GetType() != typeof(GRBLinExpr))
            {
                throw new ArgumentException("Quadratic expressions are not supported in constraints.");
            }
            var c = (GRBLinExpr)expr;
            // Each finite bound becomes its own row. Example: constraint "c" with bounds [2, 5]
            // yields "c_LB": expr >= 2 and "c_UB": expr <= 5. Bounds [2, +inf] yield only "c_LB",
            // and bounds [3, 3] yield two rows. A lower bound of +inf is written as a >= row with
            // right-hand side 1.0E+100.
            if (!(constraint.LowerBound == double.NegativeInfinity))
            {
                _grbModel.AddConstr(c,
                                    GRB.GREATER_EQUAL,
                                    constraint.LowerBound != double.PositiveInfinity
                                        ? constraint.LowerBound
                                        : 1.0E+100,
                                    constraint.Name + "_LB");
            }
            // Mirrors the lower-bound case: no "_UB" row is created when the upper bound is +inf.
            if (!(constraint.UpperBound == double.PositiveInfinity))
            {
                _grbModel.AddConstr(c,
                                    GRB.LESS_EQUAL,
                                    constraint.UpperBound != double.PositiveInfinity
                                        ? constraint.UpperBound
                                        : 1.0E+100,
                                    constraint.Name + "_UB");
            }
        }

        /// <summary>
        /// Adds the variable only to the native model and the name map; _model itself is not
        /// changed. Update in the finally block runs even if AddVariable throws.
        /// </summary>
        void ICanManipulateANativeSolver.AddVariable(IVariable variable)
        {
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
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
        /// n is a zero-based index into the solutions Gurobi found. Example: with SolCount 3, n may
        /// be 0, 1 or 2, and n = 3 throws ArgumentException. The SolutionNumber parameter stays set
        /// on the model's environment after the call, and Xn is read for every variable in the name
        /// map.
        /// </summary>
        public Dictionary<string, double> GetSubOptimalSolution(int n)
        {
            var numSubOptimalSolutions = _grbModel.Get(GRB.IntAttr.SolCount);
            if (numSubOptimalSolutions <= n)
            {
                throw new
                    ArgumentException("There are only " + numSubOptimalSolutions + " solutions. Can't query solution with number " + n);
            }
            _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, n);
            return _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.Xn));
        }

        /// <summary>
        /// Configuration is pushed before the optional file write, so the written model reflects
        /// the state after the last Update.
        /// </summary>
        private Solution GetSolution(DateTime overallWallTimeStart)
        {
            if (_configuration != null)
            {
                SetSolverConfiguration();
                if (_configuration.OutputFile != null)
                {
                    _grbModel.Write(_configuration.OutputFile.FullName);
                }
            }
            // The Status event's current delegate is handed to the callback, so handlers
            // subscribed after this point are not seen during this optimization, and null is
            // passed when nobody is subscribed.
            var statusInfoCallback = new StatusInfoCallback(_variablesInGurobi.Values, Status);
            _grbModel.SetCallback(statusInfoCallback);
            _grbModel.Optimize();
            // Measured right after Optimize, so result extraction, dual computation and IIS
            // computation are not included in the reported wall time.
            var overallWallTime = DateTime.Now - overallWallTimeStart;
            var set = new HashSet<TimeSpan> {overallWallTime};
            var timers = new Dictionary<string, IEnumerable<TimeSpan>> {{"Gurobi", set}};

            // Gurobi's integer status code is read into the library's SolverStatus enum so the
            // switch can map it.
            var status = (Optimization.Solver.Gurobi.SolverStatus) _grbModel.Get(GRB.IntAttr.Status);
            SolutionStatus solutionStatus;
            ModelStatus modelStatus;
            // Infeasible, unbounded and InfOrUnbd give no values; Optimal is trusted directly. For
            // solution, interruption, time, node and iteration limits, GetSolutionStatus checks
            // whether a solution actually exists.
            switch (status)
            {
                case Optimization.Solver.Gurobi.SolverStatus.InfOrUnbd:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.InfOrUnbd;
                    break;
                case Optimization.Solver.Gurobi.SolverStatus.Infeasible:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Infeasible;
                    break;
                case Optimization.Solver.Gurobi.SolverStatus.Unbounded:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Unbounded;
                    break;
                case Optimization.Solver.Gurobi.SolverStatus.Optimal:
                    solutionStatus = SolutionStatus.Optimal;
                    modelStatus = ModelStatus.Feasible;
                    break;
                case Optimization.Solver.Gurobi.SolverStatus.SolutionLimit:
                case Optimization.Solver.Gurobi.SolverStatus.Interrupted:
                case Optimization.Solver.Gurobi.SolverStatus.TimeLimit:
                    solutionStatus = GetSolutionStatus(out modelStatus);
                    break;
                case Optimization.Solver.Gurobi.SolverStatus.NodeLimit:
                    solutionStatus = GetSolutionStatus(out modelStatus);
                    break;
                case Optimization.Solver.Gurobi.SolverStatus.IterationLimit:
                    solutionStatus = GetSolutionStatus(out modelStatus);
                    break;
                // Every status not listed here yields no values and an unknown model status.
                default:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Unknown;
                    break;
            }

            // All three stay null whenever no solution values are available.
            Dictionary<string, double> objectives = null;
            Dictionary<string, double> variableValues = null;
            Dictionary<string, double> dualValues = null;
            if (solutionStatus != SolutionStatus.NoSolutionValues)
            {
                if (_model.ObjectivesCount > 0)
                {
                    objectives = new Dictionary<string, double>();
                    // The objective value gets the same sign flip as in AddObjective, so a
                    // maximized objective is reported in its original sense.
                    objectives.Add(_model.Objectives.Single().Name,
                                   _model.Objectives.Single().Sense == ObjectiveSense.Maximize
                                       ? _grbModel.Get(GRB.DoubleAttr.ObjVal)*-1.0
                                       : _grbModel.Get(GRB.DoubleAttr.ObjVal));
                }
                // Reads X for every variable in the name map, keyed by name; variables removed
                // through RemoveVariable are absent.
                variableValues = _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.X));
                
                if (_configuration != null && _configuration.CalculateDuals)
                {
                    // GetDualValues receives the still-null local and returns what it builds.
                    dualValues = GetDualValues(dualValues);
                }
            }

            ConflictingSet conflictingSet = null;
            // An IIS is computed only when ComputeIIS is enabled and the status is Infeasible or
            // InfOrUnbd.
            if (_configuration != null && _configuration.ComputeIIS)
            {
                if (modelStatus == ModelStatus.InfOrUnbd || modelStatus == ModelStatus.Infeasible)
                {
                    conflictingSet = ComputeIIS();
                }
            }
            var solution = new Solution(_model.Name,
                                        overallWallTime,
                                        modelStatus,
                                        solutionStatus,
                                        variableValues,
                                        dualValues, // only LPs
                                        objectives,
                                        conflictingSet
                );

            try
            {
                // The best bound is flipped for a maximized objective. A GRBException when reading
                // ObjBound is swallowed, which leaves BestBound at the Solution's default.
                solution.BestBound = _grbModel.Get(GRB.DoubleAttr.ObjBound) * (_model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0);
            }
            catch (GRBException)
            {
                // only for mips
            }

            return solution;
        }

        /// <summary>
        /// Probes the first variable's X value. If it can be read, a solution exists and both
        /// statuses become Feasible. Any exception gives NoSolutionValues with an Unknown model
        /// status, including the InvalidOperationException from First() on a model with no
        /// variables.
        /// </summary>
        private SolutionStatus GetSolutionStatus(out ModelStatus modelStatus)
        {
            SolutionStatus solStatus;
            try
            {
                var v = _variablesInGurobi.First().Value;
                v.Get(GRB.DoubleAttr.X);
                solStatus = SolutionStatus.Feasible;
                modelStatus = ModelStatus.Feasible;
            }
            catch (Exception)
            {
                solStatus = SolutionStatus.NoSolutionValues;
                modelStatus = ModelStatus.Unknown;
            }
            return solStatus;
        }

        /// <summary>
        /// Continuous models get Pi for every native row, keyed by row name. Keys therefore carry
        /// the suffixes (for example "c_LB") and include the SOS3 rows. A mixed MIP gets its duals
        /// from the fixed model. An all-integer MIP returns the argument unchanged, which is null
        /// when called from GetSolution.
        /// </summary>
        private Dictionary<string, double> GetDualValues(Dictionary<string, double> dualValues)
        {
            // A maximised objective was loaded negated, so its duals change sign back.
            var sign = _model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0;
            if (_grbModel.Get(GRB.IntAttr.IsMIP) == 0)
            {
                // LP!
                dualValues = new Dictionary<string, double>();
                foreach (var constr in _grbModel.GetConstrs())
                {
                    dualValues.Add(constr.Get(GRB.StringAttr.ConstrName), constr.Get(GRB.DoubleAttr.Pi) * sign);
                }
            }
            else
            {
                // MIP!
                if (!_model.AreAllVariablesInteger)
                {
                    // FixedModel fixes the integer variables at the incumbent, giving a continuous
                    // model that has duals. Presolve is switched off only on that copy's
                    // environment before it is optimized.
                    var model = _grbModel.FixedModel();
                    model.GetEnv().Set(GRB.IntParam.Presolve, 0);
                    model.Optimize();
                    dualValues = new Dictionary<string, double>();
                    foreach (var constr in model.GetConstrs())
                    {
                        // Rows whose Pi cannot be read are skipped, so the dictionary may hold
                        // fewer entries than the fixed model has rows.
                        try
                        {
                            dualValues.Add(constr.Get(GRB.StringAttr.ConstrName), constr.Get(GRB.DoubleAttr.Pi) * sign);
                        }
                        catch (GRBException)
                        {
                            // As of:
                            // http://www.gurobi.com/documentation/6.0/refman/constrobj.html#attr:Pi
                            // Linear constraints only: this value will be 0 for nonlinear constraints.
                            // and the fixed model may result non-continuous constraints.
                            // Maybe one of the constraints is nonlinear.
                        }
                    }
                    // The fixed copy is only needed for its duals and is disposed once they are
                    // read.
                    model.Dispose();
                }
            }
            return dualValues;
        }

        /// <summary>
        /// Sets Start only for names present both in the name map and in variableValues. Unknown
        /// names are ignored, and variables not listed keep whatever Start they already had, which
        /// matters on the reuse path.
        /// </summary>
        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            foreach (var variable in _variablesInGurobi)
            {
                if (variableValues != null && variableValues.ContainsKey(variable.Key))
                {
                    variable.Value.Set(GRB.DoubleAttr.Start, variableValues[variable.Key]);
                }
            }
        }

        /// <summary>
        /// Maps IIS members back to the model. A row name is stripped of its suffix, so "c_UB"
        /// becomes GetConstraint("c"). Rows without a suffix, such as the SOS3 rows, never appear.
        /// Variable bounds are taken from IISLB and IISUB. Any GRBException yields null instead of
        /// a set.
        /// </summary>
        private ConflictingSet ComputeIIS()
        {
            try
            {
                _grbModel.ComputeIIS();

                var conflictingLowerBoundConstraints = (from c in _grbModel.GetConstrs() 
                                                        select new { c, name = c.Get(GRB.StringAttr.ConstrName) } into a 
                                                        where a.name.EndsWith("_LB") 
                                                        where a.c.Get(GRB.IntAttr.IISConstr) == 1 
                                                        select _model.GetConstraint(a.name.Substring(0, a.name.Length - "_LB".Length))).ToList();

                var conflictingUpperBoundConstraints = (from c in _grbModel.GetConstrs() 
                                                        select new { c, name = c.Get(GRB.StringAttr.ConstrName) } into a 
                                                        where a.name.EndsWith("_UB") 
                                                        where a.c.Get(GRB.IntAttr.IISConstr) == 1 
                                                        select _model.GetConstraint(a.name.Substring(0, a.name.Length - "_UB".Length))).ToList();

                var conflictingLowerBoundVariables = _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISLB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
                var conflictingUpperBoundVariables = _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISUB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();

                // ConflictingSet takes the upper-bound variables first, then the lower-bound
                // variables, then lower- and upper-bound constraints.
                return new ConflictingSet(conflictingUpperBoundVariables,
                                           conflictingLowerBoundVariables,
                                           conflictingLowerBoundConstraints,
                                           conflictingUpperBoundConstraints
                    );
            }
            catch (GRBException)
            {
            }
            return null;
        }

        /// <summary>
        /// Called once per rebuild right after the native model is created.
        /// </summary>
        private void ConfigureCallbacks()
        {
            // nothing to do right now.
        }

        /// <summary>
        /// Asks Gurobi to stop the running Optimize on the current native model. Solve then sees a
        /// status such as Interrupted, which GetSolutionStatus probes for a usable incumbent.
        /// </summary>
        public void Abort()
        {
            _grbModel.Terminate();
        }

        /// <summary>
        /// This method adds a constraint to the native solver. It doesn't change the model the solver currently has in memory.
        /// 
        /// Use this method with caution in production code!!! Only use this method if you're well aware of what you are doing!
        /// 
        /// For example, you used this method to optimize a model, adding a constraint without this method would leed to a situation where the solver doesn't solve this constraint at all. If you add a consraint with the method, the solver solves the model with the additional constraint.
        /// </summary>
        /// <param name="constraint"></param>
        void ICanManipulateANativeSolver.AddConstraint(Constraint constraint)
        {
            // Same guards as the other native edits. The rows get the usual "_LB" and "_UB" names,
            // so RemoveConstraint and the bound-change methods can find them later.
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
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
        /// Removes every row named name + "_LB" or name + "_UB". An unknown name matches nothing
        /// and removes nothing without raising an error. The removals take effect at the Update in
        /// the finally block.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveConstraint(string name)
        {
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                // Both native rows of the constraint go together.
                var constraintsToRemove =
                    _grbModel.GetConstrs()
                             .Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                             .Where(a => (a.internalname == name + "_LB" || a.internalname == name + "_UB")).Select(a => a.c);
                foreach (var c in constraintsToRemove)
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
        /// Removes a variable of the native solver. Use with caution.
        /// </summary>
        /// <param name="name"></param>
        void ICanManipulateANativeSolver.RemoveVariable(string name)
        {
            // First throws InvalidOperationException when no native variable has this name. The
            // name is also dropped from the map, so later start values, solutions and duals skip
            // it. _model is left unchanged.
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                var gurobivar = _grbModel.GetVars().First(x => x.Get(GRB.StringAttr.VarName) == name);
                _grbModel.Remove(gurobivar);
                _variablesInGurobi.Remove(name);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Adds an objective of the native solver. Use with caution.
        /// </summary>
        /// <param name="objective"></param>
        void ICanManipulateANativeSolver.AddObjective(Objective objective)
        {
            // Replaces the native objective using the same negation rule for maximization as in
            // Solve.
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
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
        /// Removes an objective of the native solver. Use with caution.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveObjective()
        {
            // Replaces the objective with the constant 0, which turns the native problem into a
            // pure feasibility problem.
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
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
        /// The indexer throws KeyNotFoundException for an unknown name. The variable's type is not
        /// re-derived, so a BINARY variable stays binary even after its bounds change.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
        {
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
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
        /// Sets only the native UB attribute; the name lookup and the type rule behave as in
        /// ChangeVariableLowerBound.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableUpperBound(string name, double upperbound)
        {
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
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
        /// Picks BINARY or INTEGER from the current native bounds, not from the model's bounds.
        /// Example: after its bounds are changed to 0 and 1, an integer variable becomes BINARY
        /// here.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableType(string name, VariableType type)
        {
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                char t;
                if (type == VariableType.Continuous)
                {
                    t = GRB.CONTINUOUS;
                }
                else
                {
                    if (_variablesInGurobi[name].Get(GRB.DoubleAttr.LB) == 0 &&
                        _variablesInGurobi[name].Get(GRB.DoubleAttr.UB) == 1)
                    {
                        t = GRB.BINARY;
                    }
                    else
                    {
                        t = GRB.INTEGER;
                    }
                }
                _variablesInGurobi[name].Set(GRB.CharAttr.VType, t);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets the right-hand side of the row named name + "_LB". Single() throws when that row
        /// does not exist, for example for a constraint built with a lower bound of -inf.
        /// </summary>
        public void ChangeConstraintLowerBound(string name, double lowerbound)
        {
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                _grbModel.GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                         .Where(a => a.internalname.Equals(name + "_LB"))
                         .Select(a => a.c)
                         .Single()
                         .Set(GRB.DoubleAttr.RHS, lowerbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets the right-hand side of the row named name + "_UB". Single() throws when no such row
        /// exists, for example for a constraint built with an upper bound of +inf.
        /// </summary>
        public void ChangeConstraintUpperBound(string name, double upperbound)
        {
            if (_model == null)
            {
                throw new InvalidOperationException("The model is null");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                _grbModel.GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.internalname.Equals(name + "_UB"))
                    .Select(a => a.c)
                    .Single()
                    .Set(GRB.DoubleAttr.RHS, upperbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases the native model and then the environment. Suppressing finalization is possible
        /// because the finalizer would release nothing more.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Handlers are captured into the StatusInfoCallback at the start of each optimization in
        /// GetSolution.
        /// </summary>
        public event Action<StatusInfo> Status;

        #region GurobiParameters

        /// <summary>
        /// Pushes each configured setting to the native model's environment. Only settings with a
        /// value, or a non-null path, are written. A setting cleared between solves on a kept
        /// native model therefore keeps its previously written value.
        /// </summary>
        private void SetSolverConfiguration()
        {
            if (_configuration.BarIterLimit.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.BarIterLimit, _configuration.BarIterLimit.Value);
            if (_configuration.Cutoff.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.Cutoff, _configuration.Cutoff.Value);
            if (_configuration.IterationLimit.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.IterationLimit, _configuration.IterationLimit.Value);
            if (_configuration.NodeLimit.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.NodeLimit, _configuration.NodeLimit.Value);
            if (_configuration.SolutionLimit.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.SolutionLimit, _configuration.SolutionLimit.Value);
            if (_configuration.TimeLimit.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.TimeLimit, _configuration.TimeLimit.Value);
            if (_configuration.BarConvTol.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.BarConvTol, _configuration.BarConvTol.Value);
            if (_configuration.BarQCPConvTol.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.BarQCPConvTol, _configuration.BarQCPConvTol.Value);
            if (_configuration.FeasibilityTol.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.FeasibilityTol, _configuration.FeasibilityTol.Value);
            if (_configuration.IntFeasTol.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.IntFeasTol, _configuration.IntFeasTol.Value);
            if (_configuration.MarkowitzTol.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.MarkowitzTol, _configuration.MarkowitzTol.Value);
            if (_configuration.MIPGap.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGap, _configuration.MIPGap.Value);
            if (_configuration.MIPGapAbs.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGapAbs, _configuration.MIPGapAbs.Value);
            if (_configuration.OptimalityTol.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.OptimalityTol, _configuration.OptimalityTol.Value);
            if (_configuration.PSDTol.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.PSDTol, _configuration.PSDTol.Value);
            // Boolean settings are sent as 1 for true and 0 for false, since Gurobi takes them as
            // integer parameters.
            if (_configuration.InfUnbdInfo.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.InfUnbdInfo, _configuration.InfUnbdInfo.Value ? 1 : 0);
            if (_configuration.NormAdjust.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.NormAdjust, _configuration.NormAdjust.Value);
            if (_configuration.ObjScale.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.ObjScale, _configuration.ObjScale.Value);
            if (_configuration.PerturbValue.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.PerturbValue, _configuration.PerturbValue.Value);
            if (_configuration.Quad.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Quad, _configuration.Quad.Value);
            if (_configuration.ScaleFlag.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.ScaleFlag, _configuration.ScaleFlag.Value ? 1 : 0);
            if (_configuration.Sifting.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Sifting, _configuration.Sifting.Value);
            if (_configuration.SiftMethod.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.SiftMethod, _configuration.SiftMethod.Value);
            if (_configuration.SimplexPricing.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.SimplexPricing, _configuration.SimplexPricing.Value);
            if (_configuration.BarCorrectors.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.BarCorrectors, _configuration.BarCorrectors.Value);
            if (_configuration.BarHomogeneous.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.BarHomogeneous, _configuration.BarHomogeneous.Value);
            if (_configuration.BarOrder.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.BarOrder, _configuration.BarOrder.Value);
            if (_configuration.Crossover.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Crossover, _configuration.Crossover.Value);
            if (_configuration.CrossoverBasis.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.CrossoverBasis, _configuration.CrossoverBasis.Value ? 1 : 0);
            if (_configuration.QCPDual.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.QCPDual, _configuration.QCPDual.Value ? 1 : 0);
            if (_configuration.BranchDir.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.BranchDir, _configuration.BranchDir.Value);
            if (_configuration.ConcurrentMIP.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.ConcurrentMIP, _configuration.ConcurrentMIP.Value);
            if (_configuration.Disconnected.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Disconnected, _configuration.Disconnected.Value);
            if (_configuration.Heuristics.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.Heuristics, _configuration.Heuristics.Value);
            if (_configuration.ImproveStartGap.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartGap, _configuration.ImproveStartGap.Value);
            if (_configuration.ImproveStartTime.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartTime, _configuration.ImproveStartTime.Value);
            if (_configuration.MinRelNodes.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.MinRelNodes, _configuration.MinRelNodes.Value);
            if (_configuration.MIPFocus.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.MIPFocus, _configuration.MIPFocus.Value);
            if (_configuration.MIQCPMethod.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.MIQCPMethod, _configuration.MIQCPMethod.Value);
            // Path-like string settings are written only when non-null, which plays the role
            // HasValue plays for the numeric ones.
            if (_configuration.NodefileDir != null) _grbModel.GetEnv().Set(GRB.StringParam.NodefileDir, _configuration.NodefileDir);
            if (_configuration.NodefileStart.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.NodefileStart, _configuration.NodefileStart.Value);
            if (_configuration.NodeMethod.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.NodeMethod, _configuration.NodeMethod.Value);
            if (_configuration.PumpPasses.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.PumpPasses, _configuration.PumpPasses.Value);
            if (_configuration.RINS.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.RINS, _configuration.RINS.Value);
            // GetSubOptimalSolution sets SolutionNumber on this same environment, so its choice
            // replaces this value until the next solve writes it again.
            if (_configuration.SolutionNumber.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, _configuration.SolutionNumber.Value);
            if (_configuration.SubMIPNodes.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.SubMIPNodes, _configuration.SubMIPNodes.Value);
            if (_configuration.Symmetry.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Symmetry, _configuration.Symmetry.Value);
            if (_configuration.VarBranch.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.VarBranch, _configuration.VarBranch.Value);
            if (_configuration.ZeroObjNodes.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.ZeroObjNodes, _configuration.ZeroObjNodes.Value);
            if (_configuration.TuneJobs.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.TuneJobs, _configuration.TuneJobs.Value);
            if (_configuration.TuneOutput.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.TuneOutput, _configuration.TuneOutput.Value);
            if (_configuration.TuneResults.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.TuneResults, _configuration.TuneResults.Value);
            if (_configuration.TuneTimeLimit.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.TuneTimeLimit, _configuration.TuneTimeLimit.Value);
            if (_configuration.TuneTrials.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.TuneTrials, _configuration.TuneTrials.Value);
            if (_configuration.Cuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Cuts, _configuration.Cuts.Value);
            if (_configuration.CliqueCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.CliqueCuts, _configuration.CliqueCuts.Value);
            if (_configuration.CoverCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.CoverCuts, _configuration.CoverCuts.Value);
            if (_configuration.FlowCoverCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.FlowCoverCuts, _configuration.FlowCoverCuts.Value);
            if (_configuration.FlowPathCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.FlowPathCuts, _configuration.FlowPathCuts.Value);
            if (_configuration.GUBCoverCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.GUBCoverCuts, _configuration.GUBCoverCuts.Value);
            if (_configuration.ImpliedCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.ImpliedCuts, _configuration.ImpliedCuts.Value);
            if (_configuration.MIPSepCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.MIPSepCuts, _configuration.MIPSepCuts.Value);
            if (_configuration.MIRCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.MIRCuts, _configuration.MIRCuts.Value);
            if (_configuration.ModKCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.ModKCuts, _configuration.ModKCuts.Value);
            if (_configuration.NetworkCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.NetworkCuts, _configuration.NetworkCuts.Value);
            if (_configuration.SubMIPCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.SubMIPCuts, _configuration.SubMIPCuts.Value);
            if (_configuration.ZeroHalfCuts.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.ZeroHalfCuts, _configuration.ZeroHalfCuts.Value);
            if (_configuration.CutAggPasses.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.CutAggPasses, _configuration.CutAggPasses.Value);
            if (_configuration.CutPasses.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.CutPasses, _configuration.CutPasses.Value);
            if (_configuration.GomoryPasses.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.GomoryPasses, _configuration.GomoryPasses.Value);
            if (_configuration.AggFill.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.AggFill, _configuration.AggFill.Value);
            if (_configuration.Aggregate.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Aggregate, _configuration.Aggregate.Value ? 1 : 0);
            if (_configuration.DisplayInterval.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.DisplayInterval, _configuration.DisplayInterval.Value);
            if (_configuration.DualReductions.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.DualReductions, _configuration.DualReductions.Value ? 1 : 0);
            if (_configuration.FeasRelaxBigM.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.FeasRelaxBigM, _configuration.FeasRelaxBigM.Value);
            if (_configuration.IISMethod.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.IISMethod, _configuration.IISMethod.Value);
            if (_configuration.LazyConstraints.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.LazyConstraints, _configuration.LazyConstraints.Value ? 1 : 0);
            if (_configuration.LogFile != null) _grbModel.GetEnv().Set(GRB.StringParam.LogFile, _configuration.LogFile);
            if (_configuration.LogToConsole.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.LogToConsole, _configuration.LogToConsole.Value ? 1 : 0);
            if (_configuration.Method.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Method, _configuration.Method.Value);
            if (_configuration.NumericFocus.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.NumericFocus, _configuration.NumericFocus.Value);
            if (_configuration.OutputFlag.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.OutputFlag, _configuration.OutputFlag.Value ? 1 : 0);
            if (_configuration.PreCrush.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.PreCrush, _configuration.PreCrush.Value ? 1 : 0);
            if (_configuration.PreDepRow.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.PreDepRow, _configuration.PreDepRow.Value);
            if (_configuration.PreDual.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.PreDual, _configuration.PreDual.Value);
            if (_configuration.PrePasses.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.PrePasses, _configuration.PrePasses.Value);
            if (_configuration.PreQLinearize.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.PreQLinearize, _configuration.PreQLinearize.Value);
            // This Presolve setting affects only this model; the fixed copy built for duals always
            // sets Presolve to 0 on its own environment.
            if (_configuration.Presolve.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Presolve, _configuration.Presolve.Value);
            if (_configuration.PreSOS1BigM.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.PreSOS1BigM, _configuration.PreSOS1BigM.Value);
            if (_configuration.PreSOS2BigM.HasValue) _grbModel.GetEnv().Set(GRB.DoubleParam.PreSOS2BigM, _configuration.PreSOS2BigM.Value);
            if (_configuration.PreSparsify.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.PreSparsify, _configuration.PreSparsify.Value);
            if (_configuration.ResultFile != null) _grbModel.GetEnv().Set(GRB.StringParam.ResultFile, _configuration.ResultFile);
            if (_configuration.Seed.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Seed, _configuration.Seed.Value);
            // The parameters are independent of one another, so the order of these assignments
            // does not matter.
            if (_configuration.Threads.HasValue) _grbModel.GetEnv().Set(GRB.IntParam.Threads, _configuration.Threads.Value);
        }

        #endregion
    }
}
