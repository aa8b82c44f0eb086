#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Interfaces;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;
using Debug = System.Diagnostics.Debug;

#endregion

namespace Optimization.Solver.Gurobi50
{
    [Solver(SolverName = "Gurobi", Version = "5.0", SolverConfiguration = typeof(GurobiSolverConfiguration))]
    public partial class GurobiSolver : ISolver, ICanSolve<Model, Solution>, IAbortable, ICanManipulateANativeSolver, IDisposable, IStatus<StatusInfo>
    {
        #region Members

        private GurobiSolverConfiguration _configuration;
        private Model _model;

        #endregion

        #region Construction and disposal

        public GurobiSolver(GurobiSolverConfiguration configuration = null)
        {
            if (configuration == null)
            {
                configuration = new GurobiSolverConfiguration();
            }

            // Goes through the setter, which casts to GurobiSolverConfiguration, so the busy check
            // and cast apply here too.
            Configuration = configuration;

            // Runs before any Gurobi object is created in this instance.
            SetupHelpers.SetPathForSolverLib("Gurobi");

            // The ISV constructor is used only when both names are set; otherwise a default
            // environment is created.
            if (configuration.IsvName != null && configuration.ApplicationName != null)
            {
                //Initialize Gurobi-Environment with Isv Key
                _gurobiEnvironment = new GRBEnv(null, configuration.IsvName, configuration.ApplicationName, "");
            }
            else
            {
                //Initialize Gurobi Environment
                _gurobiEnvironment = new GRBEnv();
            }


            _configuration = configuration;

            IsBusy = false;
        }

        /// <summary>
        /// Dispose(false) frees nothing; native objects are released only by Dispose(). Exceptions
        /// are swallowed because an exception escaping a finalizer ends the process.
        /// </summary>
        ~GurobiSolver()
        {
            try
            {
                Dispose(false);
            }
            catch
            {
            }
        }

        protected void Dispose(bool freeManagedObjectsAlso)
        {
            if (freeManagedObjectsAlso)
            {
                // The model is disposed before the environment it was created from.
                if (_grbModel != null) _grbModel.Dispose();
                if (_gurobiEnvironment != null) _gurobiEnvironment.Dispose();
            }
        }

        #endregion

        #region ICanSolve<Model,Solution> Members

        public SolverConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                if (IsBusy)
                {
                    throw new InvalidOperationException("solver is busy");
                }
                // Any configuration that is not a GurobiSolverConfiguration throws
                // InvalidCastException.
                _configuration = (GurobiSolverConfiguration) value;
            }
        }

        public bool IsBusy { get; private set; }

        public void ClearLastModel()
        {
            // Reset discards the native solution information and Dispose frees the model before
            // it is dropped. Before any Solve there is no model to free.
            if (!IsBusy)
            {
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
            else
            {
                throw new InvalidOperationException();
            }
        }

        public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            // IsBusy guards against re-entry. It is set and cleared in try/finally on the calling
            // thread, so a throwing solve still clears it.
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }

            DateTime overallWallTimeStart = DateTime.Now;
            try
            {
                IsBusy = true;
                // Re-solving the same instance keeps the native model as it is, since edits have
                // already been forwarded through ICanManipulateANativeSolver. Only the start
                // values are refreshed. Any other model, or one that does not notify, is rebuilt
                // from scratch below.
                if (ReferenceEquals(model, _model) && model.NotifySolversIfModelChanges)
                {
                    SetStartingValues(variableValues);
                    _grbModel.Update();
                    return GetSolution(overallWallTimeStart);
                }

                // Solver registration moves from the previously solved model to the new one.
                if (_model != null && _model != null)
                {
                    ((ICanRegisterSolvers) _model).Unregister(this);
                }
                _model = model;
                if (_model != null)
                {
                    ((ICanRegisterSolvers) _model).Register(this);
                }


                // A fresh native model is created on the shared environment for each rebuild. The
                // native model of the previous solve is freed before it is replaced.
                if (_grbModel != null) _grbModel.Dispose();
                _grbModel = new GRBModel(_gurobiEnvironment);



                ConfigureCallbacks();


                _variablesInGurobi = new Dictionary<string, GRBVar>();
                foreach (IVariable variable in model.Variables)
                {
                    AddVariable(variable);
                }
                // The Update must come before start values and constraints: variables added since
                // the last Update cannot yet be referenced or have attributes set.
                _grbModel.Update();
                SetStartingValues(variableValues);

                // The visitor is built only after all variables exist, because it resolves
                // variable names through _variablesInGurobi.
                _ev = new GRBExprVisitor(_variablesInGurobi);
                if (model.ObjectivesCount > 0)
                {
                    // Single() throws InvalidOperationException when the model has more than one
                    // objective; only one is supported.
                    Objective objective = model.Objectives.Single();
                    AddObjective(objective);
                }

                foreach (Constraint constraint in model.Constraints)
                {
                    AddConstraint(constraint);
                }

                _grbModel.Update();

                // The third AddSOS argument is the SOS type. Weights are the dictionary values, in
                // the dictionary's enumeration order.
                foreach (Dictionary<Variable, double> sOS1Set in model.SOS1Sets)
                {
                    int type = GRB.SOS_TYPE1;
                    var weights = new double[sOS1Set.Count];
                    var vars = new GRBVar[sOS1Set.Count];
                    int counter = 0;
                    foreach (var variable in sOS1Set)
                    {
                        vars[counter] = _variablesInGurobi[variable.Key.Name];
                        weights[counter] = variable.Value;
                        counter++;
                    }
                    _grbModel.AddSOS(vars, weights, type);
                }

                foreach (Dictionary<Variable, double> sOS2Set in model.SOS2Sets)
                {
                    int type = GRB.SOS_TYPE2;
                    var weights = new double[sOS2Set.Count];
                    var vars = new GRBVar[sOS2Set.Count];
                    int counter = 0;
                    foreach (var variable in sOS2Set)
                    {
                        vars[counter] = _variablesInGurobi[variable.Key.Name];
                        weights[counter] = variable.Value;
                        counter++;
                    }
                    _grbModel.AddSOS(vars, weights, type);
                }

                int number = 1;
                // An SOS3 set is not a native SOS. It becomes the linear row sum(vars) = 1, named
                // "SOS3_Set1", "SOS3_Set2", and so on. These names carry no _LB/_UB suffix, so the
                // IIS and bound-changing code skip them, but they do appear among the duals.
                foreach (Dictionary<Variable, double> sOS3Set in model.SOS3Sets)
                {
                    GRBLinExpr expr = 0;
                    foreach (var variable in sOS3Set)
                    {
                        expr.AddTerm(1.0, _variablesInGurobi[variable.Key.Name]);
                    }

                    _grbModel.AddConstr(expr, GRB.EQUAL, 1, "SOS3_Set" + number);
                    number++;
                }

                _grbModel.Update();
                return GetSolution(overallWallTimeStart);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void AddObjective(Objective objective)
        {
            var expr = (GRBExpr) _ev.Visit(objective.Expression);
            GRBQuadExpr quadExpr;
            if (Equals(expr.GetType(), typeof (GRBLinExpr)))
            {
                quadExpr = ((GRBLinExpr) expr);
            }
            else
            {
                quadExpr = (GRBQuadExpr) expr;
            }

            if (objective.Sense == ObjectiveSense.Maximize)
            {
                // Gurobi only minimizes here, so a Maximize objective is stored negated and the
                // sign is flipped back when ObjVal is read. Example: maximize 3x with x <= 2 is
                // solved as minimize -3x, ObjVal is -6, and 6 is reported.
                _grbModel.SetObjective(quadExpr*-1.0);
            }
            else
            {
                _grbModel.SetObjective(quadExpr);
            }

            _grbModel.Update();
        }

        private void AddVariable(IVariable variable)
        {
            // Duplicate names are ignored: the first variable registered under a name wins.
            if (_variablesInGurobi.ContainsKey(variable.Name))
            {
                return;
            }

            // An integer variable whose bounds are exactly [0, 1] becomes BINARY. Any other
            // integer range, such as [0, 2], stays INTEGER.
            char type;
            if (variable.Type == VariableType.Continuous)
            {
                type = GRB.CONTINUOUS;
            }
            else if (variable.LowerBound == 0.0 && variable.UpperBound == 1.0)
            {
                type = GRB.BINARY;
            }
            else
            {
                type = GRB.INTEGER;
            }

            GRBVar intVar = _grbModel.AddVar(variable.LowerBound, variable.UpperBound, 0.0, type, variable.Name);
            _variablesInGurobi.Add(variable.Name, intVar);
        }

        private void AddConstraint(Constraint constraint)
        {
            GRBExpr exprs = _ev.Visit(constraint.Expression);
            if (exprs.GetType() != typeof (GRBLinExpr)) throw new ArgumentException("Quadratic expressions are not supported in constraints.");

            var expr = (GRBLinExpr) exprs;
            // Each finite bound becomes its own Gurobi row named after the constraint plus "_LB"
            // or "_UB". A range or equality constraint gives two rows, and a constraint with both
            // bounds infinite adds none. ComputeIIS, RemoveConstraint and ChangeConstraint*Bound
            // all find rows through these suffixes.
            if (constraint.LowerBound != Double.NegativeInfinity)
            {
                _grbModel.AddConstr(expr, GRB.GREATER_EQUAL,
                                    (constraint.LowerBound != Double.PositiveInfinity ? constraint.LowerBound : GRB.INFINITY),
                                    constraint.Name + "_LB");
            }
            if (constraint.UpperBound != Double.PositiveInfinity)
            {
                _grbModel.AddConstr(expr, GRB.LESS_EQUAL,
                                    (constraint.UpperBound != Double.PositiveInfinity ? constraint.UpperBound : GRB.INFINITY),
                                    constraint.Name + "_UB");
            }
        }

        /// <summary>
        /// No Update follows here, unlike the other edits. The variable becomes visible at the next
        /// Update, which every other edit and every solve performs.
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
        /// Returns the value of each variable in (case of an integer or MIP-model) the n. solution
        /// Note: n is zero-based; 
        /// e.g. in case of second optimal solution n= 1
        /// </summary>
        /// <param name="n">zero-based value of the number of suboptimal solution</param>
        /// <returns>variable-name-value pair</returns>
        public Dictionary<string, double> GetSubOptimalSolution(int n)
        {
            // n is zero-based; an n equal to or above SolCount throws. Setting SolutionNumber
            // persists on the model's environment until the next solve, where a configured
            // SolutionNumber overwrites it.
            int nSols = _grbModel.Get(GRB.IntAttr.SolCount);
            if (nSols <= n)
            {
                throw new ArgumentException("There are only " + nSols + " solutions. Can't query solution with number " + n);
            }

            _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, n);
            return _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.Xn));
        }

        private Solution GetSolution(DateTime overallWallTimeStart)
        {
            if (_configuration != null)
            {
                // Settings are applied just before each Optimize, so a Configuration change
                // between solves takes effect. Only values that are set are written. A value
                // cleared later leaves the earlier setting in place on a reused model.
                SetSolverConfiguration();

                // The file is written before Optimize and shows the model as built, including a
                // negated objective for Maximize.
                if (_configuration.OutputFile != null)
                    _grbModel.Write(_configuration.OutputFile.FullName);
            }

            // Passes the current value of the Status event. Handlers subscribed after this point
            // do not receive updates for this run.
            var statUpdater = new StatusInfoCallback(_variablesInGurobi.Values, Status);

            _grbModel.SetCallback(statUpdater);
            _grbModel.Optimize();

            // Measured from the start of Solve, so it includes model building and configuration as
            // well as Optimize, but not result extraction.
            TimeSpan multiThreadWallTime = DateTime.Now - overallWallTimeStart;
            // The cast assumes the SolverStatus enum values match Gurobi's integer status codes.
            SolverStatus solverStatus = (SolverStatus) _grbModel.Get(GRB.IntAttr.Status);

            SolutionStatus _SolutionStatus;
            ModelStatus _modelStatus;
            switch (solverStatus)
            {
                    // The model was proven to be either infeasible or unbounded. To obtain
                    // a more definitive conclusion, set the DualReductions parameter to 0 and
                    // reoptimize.
                case SolverStatus.InfOrUnbd:
                    _SolutionStatus = SolutionStatus.NoSolutionValues;
                    _modelStatus = ModelStatus.InfOrUnbd;
                    break;
                    // The model was proven to be infeasible.
                case SolverStatus.Infeasible:
                    _SolutionStatus = SolutionStatus.NoSolutionValues;
                    _modelStatus = ModelStatus.Infeasible;
                    break;
                    // The model was proven to be unbounded. Important note: an unbounded status
                    // indicates the presence of an unbounded ray that allows the objective to
                    // improve without limit. It says nothing about whether the model has a
                    // feasible solution. If you require information on feasibility, you should
                    // set the objective to zero and reoptimize.
                case SolverStatus.Unbounded:
                    _SolutionStatus = SolutionStatus.NoSolutionValues;
                    _modelStatus = ModelStatus.Unbounded;
                    break;
                    // Optimal solution was found.
                case SolverStatus.Optimal:
                    _SolutionStatus = SolutionStatus.Optimal;
                    _modelStatus = ModelStatus.Feasible;
                    break;
                case SolverStatus.SolutionLimit:
                case SolverStatus.Interrupted:
                case SolverStatus.TimeLimit:
                case SolverStatus.NodeLimit:
                case SolverStatus.IterationLimit:
                    _SolutionStatus = GetSolutionStatus(out _modelStatus);
                    break;
                // Every other status reports Unknown and no values are read. A solution limit or
                // an abort through Terminate is probed like a limit above.
                default:
                    _SolutionStatus = SolutionStatus.NoSolutionValues;
                    _modelStatus = ModelStatus.Unknown;
                    break;
            }

            Dictionary<string, double> objectiveValues = null;
            Dictionary<string, double> variableValues = null;
            Dictionary<string, double> dualValues = null;
            if (_SolutionStatus != SolutionStatus.NoSolutionValues)
            {
                if (_model.ObjectivesCount > 0)
                {
                    objectiveValues = new Dictionary<string, double>();
                    // Undoes the negation from AddObjective. The sense comes from the objective
                    // still held by the model, not from whatever was last passed to the native
                    // model.
                    objectiveValues.Add(_model.Objectives.Single().Name,
                                        (_model.Objectives.Single().Sense == ObjectiveSense.Maximize
                                             ? _grbModel.Get(GRB.DoubleAttr.ObjVal)*-1.0d
                                             : _grbModel.Get(GRB.DoubleAttr.ObjVal)));
                }

                variableValues = _variablesInGurobi.ToDictionary(
                    pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.X));
                if (_configuration != null && _configuration.CalculateDuals)
                    dualValues = GetDualValues(dualValues);
            }
            ConflictingSet iis = null;
            // The IIS is only attempted when the status says infeasible or InfOrUnbd, and
            // independently of CalculateDuals.
            if (_configuration != null && _configuration.ComputeIIS)
            {
                if (_modelStatus == ModelStatus.InfOrUnbd || _modelStatus == ModelStatus.Infeasible)
                {
                    iis = ComputeIIS();
                }
            }

            var solution = new Solution(_model.Name,
                                    multiThreadWallTime,
                                    _modelStatus,
                                    _SolutionStatus,
                                    variableValues,
                                    dualValues,
                                    objectiveValues,
                                    iis,
                                    0);

            try
            {
                // ObjBound is reported on the minimized objective, so for Maximize its sign is
                // flipped back, as for the objective value. The attribute is unavailable for some
                // outcomes; the GRBException is swallowed and BestBound keeps its default.
                solution.BestBound = _grbModel.Get(GRB.DoubleAttr.ObjBound) * (_model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0);
            }
            catch (GRBException)
            {
            }

            return solution;
        }


        private SolutionStatus GetSolutionStatus(out ModelStatus modelStatus)
        {
            SolutionStatus ret;
            try
            {
                // Reached for limits and aborts. Reading X throws when no incumbent
                // exists, so that case reports no values. A model with no variables makes First()
                // throw, and it lands in the same branch.
                KeyValuePair<string, GRBVar> firstVar = _variablesInGurobi.First();
                double retSolVal = firstVar.Value.Get(GRB.DoubleAttr.X);
                ret = SolutionStatus.Feasible;
                modelStatus = ModelStatus.Feasible;
            }
            catch (Exception)
            {
                ret = SolutionStatus.NoSolutionValues;
                modelStatus = ModelStatus.Unknown;
            }

            return ret;
        }

        private Dictionary<string, double> GetDualValues(Dictionary<string, double> dualValues)
        {
            // A maximised objective was loaded negated, so its duals change sign back.
            var sign = _model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0;
            // The LP case reads Pi straight from every Gurobi row. Keys are Gurobi row names, so
            // they carry the _LB/_UB or SOS3 names, and a range constraint yields two entries.
            if (_grbModel.Get(GRB.IntAttr.IsMIP) == 0)
            {
                dualValues = new Dictionary<string, double>();
                foreach (GRBConstr constraint in _grbModel.GetConstrs())
                {
                    dualValues.Add(constraint.Get(GRB.StringAttr.ConstrName), constraint.Get(GRB.DoubleAttr.Pi) * sign);
                }
            }
            else if (_model.AreAllVariablesInteger == false)
            {
                // A MIP with continuous variables gets duals from the fixed model, a continuous
                // copy with integer variables fixed at the incumbent. It is re-solved with
                // presolve off on its own environment, and rows whose Pi cannot be read are
                // skipped. An all-integer model falls through and returns null.
                GRBModel fixedModel = _grbModel.FixedModel();
                fixedModel.GetEnv().Set(GRB.IntParam.Presolve, 0);
                fixedModel.Optimize();
                dualValues = new Dictionary<string, double>();
                foreach (GRBConstr constraint in fixedModel.GetConstrs())
                {
                    try
                    {
                        dualValues.Add(constraint.Get(GRB.StringAttr.ConstrName), constraint.Get(GRB.DoubleAttr.Pi) * sign);
                    }
                    catch (GRBException)
                    {
                    }
                }
                fixedModel.Dispose();
            }
            return dualValues;
        }

        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            foreach (var nameNumberPair in _variablesInGurobi)
            {
                // Only names present in both dictionaries get a Start value. Variables not
                // mentioned keep any Start set by an earlier call, and a null dictionary changes
                // nothing.
                if (variableValues != null && variableValues.ContainsKey(nameNumberPair.Key))
                {
                    nameNumberPair.Value.Set(GRB.DoubleAttr.Start, variableValues[nameNumberPair.Key]);
                }
            }
        }

        private ConflictingSet ComputeIIS()
        {
            try
            {
                // Any GRBException, for example when the solver finds no conflict to compute,
                // yields null, so the Solution carries no conflicting set.
                _grbModel.ComputeIIS();

                // Only rows ending in _LB are taken here, and only those the IIS marks with
                // IISConstr = 1.
                var conflictLB =
                    _grbModel
                        .GetConstrs()
                        .Select(c => new {c, name = c.Get(GRB.StringAttr.ConstrName)})
                        .Where(a => a.name.EndsWith("_LB"))
                        .Where(a => a.c.Get(GRB.IntAttr.IISConstr) == 1)
                        .Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - 3))).ToList();
                var conflictUB =
                    _grbModel
                        .GetConstrs()
                        .Select(c => new {c, name = c.Get(GRB.StringAttr.ConstrName)})
                        .Where(a => a.name.EndsWith("_UB"))
                        .Where(a => a.c.Get(GRB.IntAttr.IISConstr) == 1)
                        .Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - 3))).ToList();


                // Variable bounds in the IIS are mapped back to model variables by their Gurobi
                // names, which equal the model's variable names.
                List<IVariable> confUB =
                    _grbModel
                        .GetVars()
                        .Where(v => v.Get(GRB.IntAttr.IISUB) == 1)
                        .Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName)))
                        .ToList();
                List<IVariable> confLB =
                    _grbModel
                        .GetVars()
                        .Where(v => v.Get(GRB.IntAttr.IISLB) == 1)
                        .Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName)))
                        .ToList();


                var con = new ConflictingSet(confUB, confLB, conflictLB, conflictUB);
                return con;
            }
            catch (GRBException)
            {
            }
            return null;
        }

        private void ConfigureCallbacks()
        {
        }

        public void Abort()
        {
            // Only meaningful once Solve has created the native model. It is meant to be called
            // while Optimize runs on another thread.
            _grbModel.Terminate();
        }

        void ICanManipulateANativeSolver.AddConstraint(Constraint constraint)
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

                AddConstraint(constraint);
            }
            finally
            {
                // Update runs in finally, so edits made before an exception still reach the native
                // model, and the busy flag is always cleared.
                _grbModel.Update();
                IsBusy = false;
            }
        }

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

                // Removes the _LB and _UB rows of the constraint.
                foreach (
                    GRBConstr constraint in
                        _grbModel
                            .GetConstrs()
                            .Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)})
                            .Where(a => (a.internalname == name + "_LB" || a.internalname == name + "_UB"))
                            .Select(a => a.c))
                {
                    _grbModel.Remove(constraint);
                }
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        void ICanManipulateANativeSolver.RemoveVariable(string name)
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
                // First() throws InvalidOperationException for an unknown name. Removing the name
                // from _variablesInGurobi keeps it out of later results and start values.
                GRBVar variable =
                    _grbModel.GetVars().First(x => x.Get(GRB.StringAttr.VarName) == name);
                _grbModel.Remove(variable);
                _variablesInGurobi.Remove(name);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        void ICanManipulateANativeSolver.AddObjective(Objective objective)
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

                AddObjective(objective);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        void ICanManipulateANativeSolver.RemoveObjective()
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

                // A zero constant replaces the objective, which turns the native model into a pure
                // feasibility problem.
                _grbModel.SetObjective(new GRBLinExpr(0));
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }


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

                // An unknown name throws KeyNotFoundException from the dictionary lookup.
                _variablesInGurobi[name].Set(GRB.DoubleAttr.LB, lowerbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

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

                // The binary decision reads the variable's current native bounds, the same rule as
                // in AddVariable. Change bounds first if the type should follow them.
                char newtype;
                if (type == VariableType.Continuous)
                {
                    newtype = GRB.CONTINUOUS;
                }
                else if (_variablesInGurobi[name].Get(GRB.DoubleAttr.LB) == 0 &&
                         _variablesInGurobi[name].Get(GRB.DoubleAttr.UB) == 1)
                {
                    newtype = GRB.BINARY;
                }
                else
                {
                    newtype = GRB.INTEGER;
                }
                _variablesInGurobi[name].Set(GRB.CharAttr.VType, newtype);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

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
                // Single() throws when the constraint had no finite lower bound when it was built,
                // since then no _LB row exists. This only changes an existing row's RHS and never
                // creates one.
                IsBusy = true;
                (_grbModel
                     .GetConstrs()
                     .Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)})
                     .Where(a => a.internalname.Equals(name + "_LB"))
                     .Select(a => a.c))
                    .Single()
                    .Set(GRB.DoubleAttr.RHS, lowerbound);
            }
            finally
            {
                _grbModel.Update();

                IsBusy = false;
            }
        }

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
                // Same rule as for the lower bound: only an existing _UB row is changed.
                IsBusy = true;
                (_grbModel
                     .GetConstrs()
                     .Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)})
                     .Where(a => a.internalname.Equals(name + "_UB"))
                     .Select(a => a.c))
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

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IStatus<StatusInfo> Members

        public event Action<StatusInfo> Status;

        #endregion

        #region Gurobi Config

        /// <summary>
        /// Every parameter is set on the model's own environment, obtained through GetEnv, not on
        /// the shared _gurobiEnvironment. Booleans are passed as 1 or 0.
        /// </summary>
        private void SetSolverConfiguration()
        {
// ReSharper restore CSharpWarnings::CS1591
// ReSharper disable CSharpWarnings::CS1591


            #region Node Relaxation Problem

            if (_configuration.BarIterLimit.HasValue)
                //Sets the barrier iteration limit. The default limit is infinity (a nearly unlimited number of barrier iterations can be performed). 
                _grbModel.GetEnv().Set(GRB.IntParam.BarIterLimit, _configuration.BarIterLimit.Value);

            if (_configuration.Cutoff.HasValue)
                //Used to set a cutoff value. If you know that the optimal objective for your model is no worse than some value, 
                //you can use that value here. Nodes whose relaxation is greater than that value will then be cut off. In some cases, using this term can speed up 
                //the search. If this value cuts off all solutions, then GRBModel.optimize will result in a GRB.Status.CUTOFF status code.
                _grbModel.GetEnv().Set(GRB.DoubleParam.Cutoff, _configuration.Cutoff.Value);
            if (_configuration.IterationLimit.HasValue)
                //Limits the total number of simplex iterations performed.
                //Counts across all threads when used in combination with a parallel MIP solve. Also, no obvious relation between simplex iterations and other limits such as MIP nodes
                _grbModel.GetEnv().Set(GRB.DoubleParam.IterationLimit, _configuration.IterationLimit.Value);
            if (_configuration.NodeLimit.HasValue)
                //Node count at which the MIP solve should terminate
                _grbModel.GetEnv().Set(GRB.DoubleParam.NodeLimit, _configuration.NodeLimit.Value);
            if (_configuration.SolutionLimit.HasValue)
                //Limits the number of feasible solutions found.
                //The MIP solve will stop after it finds this many more solutions than it had at the start of the optimize call.
                _grbModel.GetEnv().Set(GRB.IntParam.SolutionLimit, _configuration.SolutionLimit.Value);
            if (_configuration.TimeLimit.HasValue)
                //Time limit of model optimization in seconds.
                _grbModel.GetEnv().Set(GRB.DoubleParam.TimeLimit, _configuration.TimeLimit.Value);
            if (_configuration.BarConvTol.HasValue)
                //Controls termination of the barrier algorithm. The barrier algorithm terminates when the relative difference
                //between the primal and dual objective is less than the specified tolerance(for models without quadratics constraints)
                _grbModel.GetEnv().Set(GRB.DoubleParam.BarConvTol, _configuration.BarConvTol.Value);
            if (_configuration.BarQCPConvTol.HasValue)
                //Controls termination of the barrier algorithm for models with quadratic constraints.
                _grbModel.GetEnv().Set(GRB.DoubleParam.BarQCPConvTol, _configuration.BarQCPConvTol.Value);
            if (_configuration.FeasibilityTol.HasValue)
                //All constraints must be satisfied to a tolerance of FeasibilityTol.
                //The tolerance used is the maximum of FeasibilityTol and the factorization’s own feasibility tolerance.
                _grbModel.GetEnv().Set(GRB.DoubleParam.FeasibilityTol, _configuration.FeasibilityTol.Value);
            if (_configuration.IntFeasTol.HasValue)
                //An integer restriction on a variable is considered satisfied when the difference between the value in the solution and the nearest integer is less than this tolerance.
                _grbModel.GetEnv().Set(GRB.DoubleParam.IntFeasTol, _configuration.IntFeasTol.Value);
            if (_configuration.MarkowitzTol.HasValue)
                //Pivots are not allowed if they are smaller (in absolute value) than this tolerance (times the largest absolute value in the row of the basis matrix being factored).
                _grbModel.GetEnv().Set(GRB.DoubleParam.MarkowitzTol, _configuration.MarkowitzTol.Value);
            if (_configuration.MIPGap.HasValue)
                //When your solver determines that the difference between the incumbent and the best bound is less than (MIPGap * incumbent), it will stop. 
                _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGap, _configuration.MIPGap.Value);
            if (_configuration.MIPGapAbs.HasValue)
                _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGapAbs, _configuration.MIPGapAbs.Value);
            if (_configuration.OptimalityTol.HasValue)
                //All reduced costs must be positive (for minimization) or negative (for maximization) by at least OptimalityTol.
                _grbModel.GetEnv().Set(GRB.DoubleParam.OptimalityTol, _configuration.OptimalityTol.Value);
            if (_configuration.PSDTol.HasValue)
                //Controls the threshold on negative eigenvalues that are permitted before a quadratic function is deemed "not positive semi-definite".
                _grbModel.GetEnv().Set(GRB.DoubleParam.PSDTol, _configuration.PSDTol.Value);
            if (_configuration.InfUnbdInfo.HasValue)
                //Decides if additional work should be performed to determine whether a model that is found to be either infeasible or unbounded 
                //is definitively infeasible or unbounded. When set to (1,true), the LP solver will not exploit the fact that you only wish to distinguish between OPTIMAL and INF_OR_UNBD, and will instead perform additional work to determine whether there is a more definitive answer. Note that the parameter has no impact for infeasible MIP models; the search will always continue until it has either found a solution or proven that none exists.
                _grbModel.GetEnv().Set(GRB.IntParam.InfUnbdInfo, _configuration.InfUnbdInfo.Value ? 1 : 0);
            if (_configuration.NormAdjust.HasValue)
                //Alters the norm used for steepest-edge and Devex pricing.
                _grbModel.GetEnv().Set(GRB.IntParam.NormAdjust, _configuration.NormAdjust.Value);
            if (_configuration.ObjScale.HasValue)
                _grbModel.GetEnv().Set(GRB.DoubleParam.ObjScale, _configuration.ObjScale.Value);
            if (_configuration.PerturbValue.HasValue)
                //The amount of perturbation in case perturbation is applied to the problem. 
                _grbModel.GetEnv().Set(GRB.DoubleParam.PerturbValue, _configuration.PerturbValue.Value);
            if (_configuration.Quad.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.Quad, _configuration.Quad.Value);
            if (_configuration.ScaleFlag.HasValue)
                //Controls model scaling. By default, the rows and columns of the model are scaled in order to improve the numerics of the simplex and barrier algorithms. Scaling can be turned off with a parameter setting of 0.
                _grbModel.GetEnv().Set(GRB.IntParam.ScaleFlag, _configuration.ScaleFlag.Value ? 1 : 0);
            if (_configuration.Sifting.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.Sifting, _configuration.Sifting.Value);
            if (_configuration.SiftMethod.HasValue)
                //Controls the algorithm used to solve the LP subproblems when SIFT is activated.
                _grbModel.GetEnv().Set(GRB.IntParam.SiftMethod, _configuration.SiftMethod.Value);
            if (_configuration.SimplexPricing.HasValue)
                //The variable selection rule, more commonly known in the optimization community as the pricing rule, can have a 
                //dramatic impact on the speed with which a model is solved. The default pricing rule that we have chosen works well for 
                //most problems, but you may want to experiment with other options when confronted with a very challenging model.

                _grbModel.GetEnv().Set(GRB.IntParam.SimplexPricing, _configuration.SimplexPricing.Value); // See GroubiConfiguration Class for Options

            #endregion
            #region LP Method

            if (_configuration.BarCorrectors.HasValue)
                //Limits the number of central corrections performed in each barrier iteration. The default choice (-1) lets the code decide. 
                //Settings larger than the default may sometimes reduce the iteration count, at the cost of more time per iteration.
                _grbModel.GetEnv().Set(GRB.IntParam.BarCorrectors, _configuration.BarCorrectors.Value);
            if (_configuration.BarHomogeneous.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.BarHomogeneous, _configuration.BarHomogeneous.Value);
            if (_configuration.BarOrder.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.BarOrder, _configuration.BarOrder.Value);
            if (_configuration.Crossover.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.Crossover, _configuration.Crossover.Value);
            if (_configuration.CrossoverBasis.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.CrossoverBasis, _configuration.CrossoverBasis.Value ? 1 : 0);
            if (_configuration.QCPDual.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.QCPDual, _configuration.QCPDual.Value ? 1 : 0);

            #endregion

            #region MIP Method

            if (_configuration.BranchDir.HasValue)
                //Determines which child node the MIP solver explores first when it does branching. -1 explores the "down" child first, while 1 explores the "up" child first.
                _grbModel.GetEnv().Set(GRB.IntParam.BranchDir, _configuration.BranchDir.Value);
            if (_configuration.Heuristics.HasValue)
                //Controls how much total effort to devote to MIP heuristics. 
                _grbModel.GetEnv().Set(GRB.DoubleParam.Heuristics, _configuration.Heuristics.Value);
            if (_configuration.ImproveStartGap.HasValue)
                //Defines a target MIP gap value. Once this value has been reached, the heuristic focus changes to find improved solutions rather than better solutions to satisfy constraints.
                _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartGap, _configuration.ImproveStartGap.Value);
            if (_configuration.ImproveStartTime.HasValue)
                //Defines a target wall clock time after which the heuristic focus changes to find improved solutions rather than better solutions to satisfy constraints. Measured in seconds.
                _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartTime, _configuration.ImproveStartTime.Value);
            if (_configuration.MinRelNodes.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.MinRelNodes, _configuration.MinRelNodes.Value);
            if (_configuration.MIPFocus.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.MIPFocus, _configuration.MIPFocus.Value);
            if (_configuration.MIQCPMethod.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.MIQCPMethod, _configuration.MIQCPMethod.Value);
            if (_configuration.NodefileDir != null)
                //Instructs the MIP solver to write tree nodes to disk when memory is exhausted.
                _grbModel.GetEnv().Set(GRB.StringParam.NodefileDir, _configuration.NodefileDir);
            if (_configuration.NodefileStart.HasValue)
                //Default: Infinity
                //Instructs the MIP solver to write tree nodes to disk when the in-core tree size (in GB) reaches the specified value.
                //Note: This only applies to disk-based solving , i.e. the setting only works if the parameter NodefileDir is set. A value of infinity disables the tree size trigger.
                _grbModel.GetEnv().Set(GRB.DoubleParam.NodefileStart, _configuration.NodefileStart.Value);
            if (_configuration.NodeMethod.HasValue)
                //Simplex method used to solve MIP node relaxations.
                _grbModel.GetEnv().Set(GRB.IntParam.NodeMethod, _configuration.NodeMethod.Value);
            if (_configuration.PumpPasses.HasValue)
                //Controls how much total effort to devote to the feasibility pump heuristic.
                _grbModel.GetEnv().Set(GRB.IntParam.PumpPasses, _configuration.PumpPasses.Value);
            if (_configuration.RINS.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.RINS, _configuration.RINS.Value);
            // A configured value here overrides any SolutionNumber left by GetSubOptimalSolution.
            if (_configuration.SolutionNumber.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, _configuration.SolutionNumber.Value);
            if (_configuration.SubMIPNodes.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.SubMIPNodes, _configuration.SubMIPNodes.Value);
            if (_configuration.Symmetry.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.Symmetry, _configuration.Symmetry.Value);
            if (_configuration.VarBranch.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.VarBranch, _configuration.VarBranch.Value);
            if (_configuration.ZeroObjNodes.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.ZeroObjNodes, _configuration.ZeroObjNodes.Value);

            #endregion

            #region MIP CUTS

            if (_configuration.Cuts.HasValue)
                //Default value: -1
                //Overall cut aggressiveness control. Use this parameter to turn off cuts or to adjust the aggressiveness of cut generation.
                //A setting of 0 shuts off cuts of this type, 
                //1 is a moderate level of cut generation, 2 means generate cuts aggressively, and 3 is very aggressive cut generation.
                _grbModel.GetEnv().Set(GRB.IntParam.Cuts, _configuration.Cuts.Value);
            if (_configuration.CliqueCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.CliqueCuts, _configuration.CliqueCuts.Value);
            if (_configuration.CoverCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.CoverCuts, _configuration.CoverCuts.Value);
            if (_configuration.FlowCoverCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.FlowCoverCuts, _configuration.FlowCoverCuts.Value);
            if (_configuration.FlowPathCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.FlowPathCuts, _configuration.FlowPathCuts.Value);
            if (_configuration.GUBCoverCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.GUBCoverCuts, _configuration.GUBCoverCuts.Value);
            if (_configuration.ImpliedCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.ImpliedCuts, _configuration.ImpliedCuts.Value);
            if (_configuration.MIPSepCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.MIPSepCuts, _configuration.MIPSepCuts.Value);
            if (_configuration.MIRCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.MIRCuts, _configuration.MIRCuts.Value);
            if (_configuration.ModKCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.ModKCuts, _configuration.ModKCuts.Value);
            if (_configuration.NetworkCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.NetworkCuts, _configuration.NetworkCuts.Value);
            if (_configuration.SubMIPCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.SubMIPCuts, _configuration.SubMIPCuts.Value);
            if (_configuration.ZeroHalfCuts.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.ZeroHalfCuts, _configuration.ZeroHalfCuts.Value);
            if (_configuration.CutAggPasses.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.CutAggPasses, _configuration.CutAggPasses.Value);
            if (_configuration.CutPasses.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.CutPasses, _configuration.CutPasses.Value);
            if (_configuration.GomoryPasses.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.GomoryPasses, _configuration.GomoryPasses.Value);

            #endregion

            #region Overall Setting

            if (_configuration.AggFill.HasValue)
                //Limits the amount of fill-in that can be introduced when an aggregation step is performed.
                _grbModel.GetEnv().Set(GRB.IntParam.AggFill, _configuration.AggFill.Value);
            if (_configuration.Aggregate.HasValue)
                //Controls whether or not the presolver performs aggregation.
                _grbModel.GetEnv().Set(GRB.IntParam.Aggregate, _configuration.Aggregate.Value ? 1 : 0);
            if (_configuration.DisplayInterval.HasValue)
                //Controls the frequency at which the log is updated.
                _grbModel.GetEnv().Set(GRB.IntParam.DisplayInterval, _configuration.DisplayInterval.Value);
            if (_configuration.DualReductions.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.DualReductions, _configuration.DualReductions.Value ? 1 : 0);
            if (_configuration.FeasRelaxBigM.HasValue)
                //Controls how FeasRelaxS interprets a big-M term
                _grbModel.GetEnv().Set(GRB.DoubleParam.FeasRelaxBigM, _configuration.FeasRelaxBigM.Value);
            if (_configuration.IISMethod.HasValue)
                //Chooses the algorithm used to find an IIS.
                _grbModel.GetEnv().Set(GRB.IntParam.IISMethod, _configuration.IISMethod.Value);
            if (_configuration.LogFile != null)
                //Contains the name of the log file.
                _grbModel.GetEnv().Set(GRB.StringParam.LogFile, _configuration.LogFile);
            if (_configuration.LogToConsole.HasValue)
                //Controls whether or not the log is sent to the console.
                _grbModel.GetEnv().Set(GRB.IntParam.LogToConsole, _configuration.LogToConsole.Value ? 1 : 0);
            if (_configuration.Method.HasValue)
                //The optimization method.
                _grbModel.GetEnv().Set(GRB.IntParam.Method, _configuration.Method.Value);
            if (_configuration.OutputFlag.HasValue)
                //Controls solver output.
                _grbModel.GetEnv().Set(GRB.IntParam.OutputFlag, _configuration.OutputFlag.Value ? 1 : 0);
            if (_configuration.PreCrush.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.PreCrush, _configuration.PreCrush.Value ? 1 : 0);
            if (_configuration.PreDepRow.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.PreDepRow, _configuration.PreDepRow.Value);
            if (_configuration.PreDual.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.PreDual, _configuration.PreDual.Value);
            if (_configuration.PrePasses.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.PrePasses, _configuration.PrePasses.Value);
            if (_configuration.PreQLinearize.HasValue)
                _grbModel.GetEnv().Set(GRB.IntParam.PreQLinearize, _configuration.PreQLinearize.Value);
            if (_configuration.Presolve.HasValue)
                //Controls the presolve level. A value of -1 corresponds to an automatic setting.
                //Other options are off (0), conservative (1), or aggressive (2). More aggressive application of presolve takes more time, but can sometimes lead to a significantly tighter model.
                _grbModel.GetEnv().Set(GRB.IntParam.Presolve, _configuration.Presolve.Value);
            if (_configuration.ResultFile != null)
                //If provided, the result file will be written when Model.optimize() is called. 
                _grbModel.GetEnv().Set(GRB.StringParam.ResultFile, _configuration.ResultFile);
            if (_configuration.Threads.HasValue)
                //Controls the number of Threads to utilise..
                _grbModel.GetEnv().Set(GRB.IntParam.Threads, _configuration.Threads.Value);

            #endregion

            // ReSharper restore CSharpWarnings::CS1591
// ReSharper restore InconsistentNaming
        }
        #endregion
    }
}
