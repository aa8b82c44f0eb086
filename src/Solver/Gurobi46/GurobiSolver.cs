/*
 * Translates the library's Model into a native Gurobi model, runs the optimizer and maps the
 * result back into a Solution. Solve either reuses the native model from the previous call or
 * rebuilds it from variables, objective, constraints and SOS sets, then hands off to GetSolution,
 * which applies the configuration, optimizes and reads status, values, duals, bounds and an
 * optional IIS. The ICanManipulateANativeSolver members edit _grbModel in place between solves;
 * each is guarded by IsBusy and ends with an Update. Every model constraint becomes one native row
 * per finite bound, named with an "_LB" or "_UB" suffix, and removal, bound changes, duals and IIS
 * mapping all depend on those names. A maximised objective is loaded negated, and every value read
 * back from it is negated again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Optimization.Interfaces;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;
using Gurobi;

namespace Optimization.Solver.Gurobi46
{
    [Solver(SolverName = "Gurobi", Version = "4.6", SolverConfiguration = typeof(GurobiSolverConfiguration))]
    public partial class GurobiSolver : ISolver, ICanSolve<Model, Solution>, IAbortable, ICanManipulateANativeSolver, IDisposable, IStatus<StatusInfo>
    {
        #region StatusInfoActions
        /// <summary>
        /// Its current delegate is handed to the StatusInfoCallback when an optimization starts, so
        /// handlers must be attached before Solve is called to be seen during that run.
        /// </summary>
        public event Action<StatusInfo> Status;
        #endregion StatusInfoActions

        /// <summary>
        /// Same object the Configuration property exposes; it is read again at every solve, so a
        /// change between solves takes effect on the next Optimize.
        /// </summary>
        private GurobiSolverConfiguration _configuration;
        /// <summary>
        /// Model of the most recent Solve; Solve compares against it to decide whether the native
        /// model can be reused, and the manipulation members refuse to work while it is null.
        /// </summary>
        private Model _model;

        #region constructors

        /// <summary>
        /// A null configuration is replaced by a default one, so the solver always starts with a
        /// configuration object; the Gurobi environment is created once here and kept for the life
        /// of the solver.
        /// </summary>
        public GurobiSolver(GurobiSolverConfiguration configuration = null)
        {
            if (configuration == null)
            {
                configuration = new GurobiSolverConfiguration();
            }
            Configuration = configuration;
            // Runs before the first GRBEnv is constructed, so whatever it prepares is in place
            // before any native Gurobi object exists.
            SetupHelpers.SetPathForSolverLib("Gurobi");
            // Only when both names are set is the environment built with the four-argument
            // constructor; if either is null the parameterless environment is used instead.
            if (configuration.IsvName != null && configuration.ApplicationName != null)
            {
                _gurobiEnvironment = new GRBEnv(null, configuration.IsvName, configuration.ApplicationName, "");
            }
            else
            {
                _gurobiEnvironment = new GRBEnv();
            }
            _configuration = configuration;
            IsBusy = false;
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing, and swallows any exception so none escapes
        /// from the finalizer thread.
        /// </summary>
        ~GurobiSolver()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion constructors

        /// <summary>
        /// Setting is refused while a solve or edit is running, so parameters cannot change under a
        /// running optimization.
        /// </summary>
        public SolverConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                if (IsBusy)
                {
                    throw new InvalidOperationException("solver is busy");
                }
                // Any SolverConfiguration that is not a GurobiSolverConfiguration throws
                // InvalidCastException here; a null value is accepted and makes GetSolution skip
                // all parameter setting.
                _configuration = (GurobiSolverConfiguration)value;
            }
        }

        /// <summary>
        /// Set to true for the duration of Solve and of every native edit and reset in their
        /// finally blocks, so a failed call still leaves the solver usable.
        /// </summary>
        public bool IsBusy { get; private set; }

        #region public methods
        /// <summary>
        /// Drops every link to the last model: unregisters from it, resets and disposes the native
        /// model, and empties the name map, so the next Solve has to rebuild from scratch. Throws
        /// InvalidOperationException while busy.
        /// </summary>
        public void ClearLastModel()
        {
            if (IsBusy == false)
            {
                if (_model != null) ((ICanRegisterSolvers)_model).Unregister(this);
                _model = null;
                if (_grbModel != null)
                {
                    // Reset discards the solution information held by the native model before
                    // Dispose frees it.
                    _grbModel.Reset();
                    _grbModel.Dispose();
                }
                _grbModel = null;
                // A fresh empty map, not null, so later lookups and enumerations over it still
                // work.
                _variablesInGurobi = new Dictionary<string, GRBVar>();
                GC.Collect();
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Solve the problem on the Gurobi Solver
        /// </summary>
        /// <param name="model">The <see cref="Model"/> to solve encapsulates all decision variables, constraints and the objective.</param>
        /// <param name="variableValues">A dictionary containing decision variable starting values so that the optimization process can be accelerated.
        /// If no values are given Gurobi will choose reasonable values.</param>
        /// <returns>A <see cref="Solution"/> instance presenting, among other things, what values the <see cref="Variable"/>'s have to take to achieve an optimal solution.</returns>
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

            // Captured before the native model is built, so the reported elapsed time covers model
            // construction as well as optimization.
            DateTime dtNow = DateTime.Now;
            try
            {
                IsBusy = true;
                // Check if it is a different model as during the last solve
                if (model == _model && model.NotifySolversIfModelChanges)
                {
                    // There is an already existing Gurobi Model and we only need to change some 
                    // changeable elements
                    // E.g. the starting point
                    SetStartingValues(variableValues);
                    // In the reuse path only starting values change; Update commits them before
                    // GetSolution optimizes the already existing native model.
                    _grbModel.Update();
                    return GetSolution(dtNow);
                }

                // Unregistering happens before _model is overwritten, because after that the
                // previous model is no longer reachable from here.
                if (_model != null) ((ICanRegisterSolvers)_model).Unregister(this);
                _model = model;
                if (_model != null) ((ICanRegisterSolvers)_model).Register(this);

                // The native model of the previous solve is freed before it is replaced.
                if (_grbModel != null) _grbModel.Dispose();
                _grbModel = new GRBModel(_gurobiEnvironment);
                ConfigureCallbacks();

                // The map is rebuilt with the native model so every name maps to a GRBVar of the
                // current _grbModel.
                _variablesInGurobi = new Dictionary<string, GRBVar>();
                foreach (var var in model.Variables)
                {
                    AddVariable(var);
                }
                // New variables are only usable after Update in this Gurobi API, so this has to
                // come before setting Start values and before any expression references them.
                _grbModel.Update();
                SetStartingValues(variableValues);
                // The visitor is created after all variables are in the map, because it resolves
                // variable references in expressions through that map.
                _ev = new GRBExprVisitor(_variablesInGurobi);
                Objective currentObjective = null;
                if (model.ObjectivesCount > 0)
                {
                    // Single() throws InvalidOperationException when the model holds more than one
                    // objective, so only single-objective models can be solved.
                    currentObjective = model.Objectives.Single();
                    AddObjective(currentObjective);
                }
                foreach (var cons in model.Constraints)
                {
                    AddConstraint(cons);
                }
                // Commits the constraints before SOS sets are added against the same variables.
                _grbModel.Update();
                // Each SOS set becomes one native SOS constraint whose weights are the set's
                // values, in the set's enumeration order.
                foreach (var sosset in model.SOS1Sets)
                {
                    var type = GRB.SOS_TYPE1;
                    var weights = new double[sosset.Count];
                    var vars = new GRBVar[sosset.Count];
                    int i = 0;
                    foreach (var pair in sosset)
                    {
                        // The lookup is by name and throws KeyNotFoundException if an SOS member
                        // was not among model.Variables.
                        vars[i] = _variablesInGurobi[pair.Key.Name];
                        weights[i] = pair.Value;
                        i++;
                    }
                    _grbModel.AddSOS(vars, weights, type);
                }
                foreach (var sosset in model.SOS2Sets)
                {
                    var type = GRB.SOS_TYPE2;
                    var weights = new double[sosset.Count];
                    var vars = new GRBVar[sosset.Count];
                    int i = 0;
                    foreach (var pair in sosset)
                    {
                        vars[i] = _variablesInGurobi[pair.Key.Name];
                        weights[i] = pair.Value;
                        i++;
                    }
                    _grbModel.AddSOS(vars, weights, type);
                }
                // Counter for naming the SOS3 rows; three sets produce rows named SOS3_Set1,
                // SOS3_Set2 and SOS3_Set3.
                int j = 1;
                foreach (var sosset in model.SOS3Sets)
                {
                    // An SOS3 set is expressed as a plain linear row: the sum of its members with
                    // coefficient 1 must equal 1.
                    GRBLinExpr constLHs = 0.0;
                    foreach (var pair in sosset)
                    {
                        constLHs.AddTerm(1.0, _variablesInGurobi[pair.Key.Name]);
                    }
                    _grbModel.AddConstr(constLHs, GRB.EQUAL, 1.0, "SOS3_Set" + j);
                    j++;
                }
                // Commits the SOS data so the native model is complete before GetSolution starts
                // the optimization.
                _grbModel.Update();
                // Do the actual optimization
                return GetSolution(dtNow);
            }
            finally
            {
                // Runs on every exit, including an exception while building or optimizing, so the
                // solver is never left marked busy.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Used both by Solve and by the AddObjective manipulation; it replaces the native
        /// objective rather than adding a second one.
        /// </summary>
        private void AddObjective(Objective objective)
        {
            var grbObj = _ev.Visit(objective.Expression);
            GRBQuadExpr gurobiExpression;
            // An exact type test: the visitor's result is either a linear or a quadratic
            // expression, and the linear case is converted to GRBQuadExpr so one SetObjective call
            // serves both.
            if (grbObj.GetType().Equals(typeof(GRBLinExpr)))
            {
                gurobiExpression = (GRBLinExpr)grbObj;
            }
            else
            {
                gurobiExpression = (GRBQuadExpr)grbObj;
            }
            if (objective.Sense == ObjectiveSense.Maximize)
            {
                // The native model minimizes, so a maximisation is loaded as its negation;
                // maximising 3x with x at most 2 becomes minimising -3x, which reaches -6, and
                // GetSolution reports 6.
                _grbModel.SetObjective(gurobiExpression * -1.0);
            }
            else
            {
                _grbModel.SetObjective(gurobiExpression);
            }
            _grbModel.Update();
        }

        /// <summary>
        /// Adds one native variable and records it under its name; used when building the model and
        /// by the AddVariable manipulation.
        /// </summary>
        private void AddVariable(IVariable variable)
        {
            // A name already in the map is skipped, so with duplicate names only the first
            // variable's bounds and type reach Gurobi.
            if (_variablesInGurobi.ContainsKey(variable.Name))
                return;
            char grbType;
            // Any non-continuous variable with bounds exactly 0 and 1 becomes BINARY; other
            // non-continuous variables become INTEGER, e.g. bounds 0 and 5 give INTEGER.
            if (variable.Type == VariableType.Continuous)
            {
                grbType = GRB.CONTINUOUS;
            }
            else if (variable.LowerBound == 0.0 && variable.UpperBound == 1d)
            {
                grbType = GRB.BINARY;
            }
            else
            {
                grbType = GRB.INTEGER;
            }
            // The objective coefficient is 0 here because the objective is set as a whole
            // expression later by AddObjective.
            var gurobiVar = _grbModel.AddVar(variable.LowerBound, variable.UpperBound, 0.0, grbType, variable.Name);
            _variablesInGurobi.Add(variable.Name, gurobiVar);
        }

        /// <summary>
        /// Turns one range constraint into up to two native rows named after it; a bound of
        /// negative infinity below or positive infinity above produces no row.
        /// </summary>
        private void AddConstraint(Constraint constraint)
        {
            var expr = _ev.Visit(constraint.Expression);
            // Only a linear expression passes; any quadratic result from the visitor throws
            // ArgumentException before anything is added.
            if(expr.GetType() != typeof(GRBLinExpr))
            {
                throw new ArgumentException("Quadratic expressions are not supported in constraints.");
            }
            GRBLinExpr gurobiExpression = (GRBLinExpr)expr;

            // For a constraint "c" with 1 ≤ expr ≤ 5 this adds c_LB (expr ≥ 1) and then c_UB (expr
            // ≤ 5); an equality 3 ≤ expr ≤ 3 likewise yields two rows.
            if (constraint.LowerBound != Double.NegativeInfinity)
            {
                // A lower bound of positive infinity is passed to Gurobi as GRB.INFINITY.
                _grbModel.AddConstr(gurobiExpression, GRB.GREATER_EQUAL, constraint.LowerBound == Double.PositiveInfinity ? GRB.INFINITY : constraint.LowerBound, constraint.Name + "_LB");
            }
            // Skipped when the upper bound is positive infinity, so a one-sided constraint yields
            // only its _LB row.
            if (constraint.UpperBound != Double.PositiveInfinity)
            {
                _grbModel.AddConstr(gurobiExpression, GRB.LESS_EQUAL, constraint.UpperBound == Double.PositiveInfinity ? GRB.INFINITY : constraint.UpperBound,
                    constraint.Name + "_UB");
            }
        }

        /// <summary>
        /// Edits the existing native model in place; the busy guard, the try and the Update in
        /// finally follow the same pattern as the other manipulation members.
        /// </summary>
        void ICanManipulateANativeSolver.AddVariable(IVariable variable)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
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
                // Update runs even when adding failed, committing whatever reached the native
                // model.
                _grbModel.Update();
                IsBusy = false;
            }
        }



        /// <summary>
        /// Reads the values of the n-th solution Gurobi stored during the last optimization, keyed
        /// by variable name; n counts from 0.
        /// </summary>
        public Dictionary<string, double> GetSubOptimalSolution(int n)
        {
            var nSolutions = _grbModel.Get(GRB.IntAttr.SolCount);
            // With SolCount 3, n may be 0, 1 or 2; n equal to 3 or more throws ArgumentException.
            if (nSolutions <= n)
            {
                throw new ArgumentException("There are only " + nSolutions + " solutions. Can't query solution with number " + n);
            }
            // SolutionNumber selects which stored solution the Xn attribute returns; it stays set
            // on the model's environment afterwards.
            _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, n);

            return _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.Xn));
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Copies each configured parameter into the environment of the current native model; a
        /// null setting leaves whatever value that environment already holds, including one applied
        /// by an earlier solve on the same native model.
        /// </summary>
        private void SetSolverConfiguration()
        {
            if (_configuration.BarIterLimit != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.BarIterLimit, (int)_configuration.BarIterLimit);
            }
            if (_configuration.Cutoff != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.Cutoff, (double)_configuration.Cutoff);
            }
            if (_configuration.IterationLimit != null)
            {
                // IterationLimit and NodeLimit are double parameters in Gurobi, so these values
                // are passed as doubles even though they count iterations and nodes.
                _grbModel.GetEnv().Set(GRB.DoubleParam.IterationLimit, (double)_configuration.IterationLimit);
            }
            if (_configuration.NodeLimit != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.NodeLimit, (double)_configuration.NodeLimit);
            }
            if (_configuration.SolutionLimit != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.SolutionLimit, (int)_configuration.SolutionLimit);
            }
            if (_configuration.TimeLimit != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.TimeLimit, (double)_configuration.TimeLimit);
            }
            if (_configuration.FeasibilityTol != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.FeasibilityTol, (double)_configuration.FeasibilityTol);
            }
            if (_configuration.IntFeasTol != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.IntFeasTol, (double)_configuration.IntFeasTol);
            }
            if (_configuration.MarkowitzTol != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.MarkowitzTol, (double)_configuration.MarkowitzTol);
            }
            if (_configuration.MIPGap != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGap, (double)_configuration.MIPGap);
            }
            if (_configuration.MIPGapAbs != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.MIPGapAbs, (double)_configuration.MIPGapAbs);
            }
            if (_configuration.OptimalityTol != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.OptimalityTol, (double)_configuration.OptimalityTol);
            }
            if (_configuration.PSDTol != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.PSDTol, (double)_configuration.PSDTol);
            }
            if (_configuration.InfUnbdInfo != null)
            {
                // Boolean settings are sent as integer parameters: true becomes 1, false becomes
                // 0.
                _grbModel.GetEnv().Set(GRB.IntParam.InfUnbdInfo, (bool)_configuration.InfUnbdInfo ? 1 : 0);
            }
            if (_configuration.NormAdjust != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.NormAdjust, (int)_configuration.NormAdjust);
            }
            if (_configuration.ObjScale != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.ObjScale, (double)_configuration.ObjScale);
            }
            if (_configuration.PerturbValue != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.PerturbValue, (double)_configuration.PerturbValue);
            }
            if (_configuration.Quad != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Quad, (int)_configuration.Quad);
            }
            if (_configuration.ScaleFlag != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.ScaleFlag, (bool)_configuration.ScaleFlag ? 1 : 0);
            }
            if (_configuration.Sifting != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Sifting, (int)_configuration.Sifting);
            }
            if (_configuration.SiftMethod != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.SiftMethod, (int)_configuration.SiftMethod);
            }
            if (_configuration.SimplexPricing != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.SimplexPricing, (int)_configuration.SimplexPricing);
            }
            if (_configuration.BarCorrectors != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.BarCorrectors, (int)_configuration.BarCorrectors);
            }
            if (_configuration.BarOrder != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.BarOrder, (int)_configuration.BarOrder);
            }
            if (_configuration.Crossover != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Crossover, (int)_configuration.Crossover);
            }
            if (_configuration.CrossoverBasis != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.CrossoverBasis, (bool)_configuration.CrossoverBasis ? 1 : 0);
            }
            if (_configuration.BranchDir != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.BranchDir, (int)_configuration.BranchDir);
            }
            if (_configuration.Heuristics != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.Heuristics, (double)_configuration.Heuristics);
            }
            if (_configuration.ImproveStartGap != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartGap, (double)_configuration.ImproveStartGap);
            }
            if (_configuration.ImproveStartTime != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartTime, (double)_configuration.ImproveStartTime);
            }
            if (_configuration.MinRelNodes != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.MinRelNodes, (int)_configuration.MinRelNodes);
            }
            if (_configuration.MIPFocus != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.MIPFocus, (int)_configuration.MIPFocus);
            }
            if (_configuration.NodefileDir != null)
            {
                // String parameters are passed as they are, without a cast.
                _grbModel.GetEnv().Set(GRB.StringParam.NodefileDir, _configuration.NodefileDir);
            }
            if (_configuration.NodefileStart != null)
            {
                _grbModel.GetEnv().Set(GRB.DoubleParam.NodefileStart, (double)_configuration.NodefileStart);
            }
            if (_configuration.NodeMethod != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.NodeMethod, (int)_configuration.NodeMethod);
            }
            if (_configuration.PumpPasses != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.PumpPasses, (int)_configuration.PumpPasses);
            }
            if (_configuration.RINS != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.RINS, (int)_configuration.RINS);
            }
            // A configured SolutionNumber is reapplied at each solve, replacing any value
            // GetSubOptimalSolution left on the environment.
            if (_configuration.SolutionNumber != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, (int)_configuration.SolutionNumber);
            }
            if (_configuration.SubMIPNodes != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.SubMIPNodes, (int)_configuration.SubMIPNodes);
            }
            if (_configuration.Symmetry != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Symmetry, (int)_configuration.Symmetry);
            }
            if (_configuration.VarBranch != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.VarBranch, (int)_configuration.VarBranch);
            }
            if (_configuration.ZeroObjNodes != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.ZeroObjNodes, (int)_configuration.ZeroObjNodes);
            }
            if (_configuration.Cuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Cuts, (int)_configuration.Cuts);
            }
            if (_configuration.CliqueCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.CliqueCuts, (int)_configuration.CliqueCuts);
            }
            if (_configuration.CoverCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.CoverCuts, (int)_configuration.CoverCuts);
            }
            if (_configuration.FlowCoverCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.FlowCoverCuts, (int)_configuration.FlowCoverCuts);
            }
            if (_configuration.FlowPathCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.FlowPathCuts, (int)_configuration.FlowPathCuts);
            }
            if (_configuration.GUBCoverCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.GUBCoverCuts, (int)_configuration.GUBCoverCuts);
            }
            if (_configuration.ImpliedCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.ImpliedCuts, (int)_configuration.ImpliedCuts);
            }
            if (_configuration.MIPSepCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.MIPSepCuts, (int)_configuration.MIPSepCuts);
            }
            if (_configuration.MIRCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.MIRCuts, (int)_configuration.MIRCuts);
            }
            if (_configuration.ModKCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.ModKCuts, (int)_configuration.ModKCuts);
            }
            if (_configuration.NetworkCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.NetworkCuts, (int)_configuration.NetworkCuts);
            }
            if (_configuration.SubMIPCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.SubMIPCuts, (int)_configuration.SubMIPCuts);
            }
            if (_configuration.ZeroHalfCuts != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.ZeroHalfCuts, (int)_configuration.ZeroHalfCuts);
            }
            if (_configuration.CutAggPasses != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.CutAggPasses, (int)_configuration.CutAggPasses);
            }
            if (_configuration.CutPasses != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.CutPasses, (int)_configuration.CutPasses);
            }
            if (_configuration.GomoryPasses != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.GomoryPasses, (int)_configuration.GomoryPasses);
            }
            if (_configuration.AggFill != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.AggFill, (int)_configuration.AggFill);
            }
            if (_configuration.Aggregate != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Aggregate, (bool)_configuration.Aggregate ? 1 : 0);
            }
            if (_configuration.DisplayInterval != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.DisplayInterval, (int)_configuration.DisplayInterval);
            }
            if (_configuration.IISMethod != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.IISMethod, (int)_configuration.IISMethod);
            }
            if (_configuration.LogFile != null)
            {
                _grbModel.GetEnv().Set(GRB.StringParam.LogFile, _configuration.LogFile);
            }
            if (_configuration.Method != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Method, (int)_configuration.Method);
            }
            if (_configuration.OutputFlag != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.OutputFlag, (bool)_configuration.OutputFlag ? 1 : 0);
            }
            if (_configuration.PreCrush != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.PreCrush, (bool)_configuration.PreCrush ? 1 : 0);
            }
            if (_configuration.PreDepRow != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.PreDepRow, (int)_configuration.PreDepRow);
            }
            if (_configuration.PreDual != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.PreDual, (int)_configuration.PreDual);
            }
            if (_configuration.PrePasses != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.PrePasses, (int)_configuration.PrePasses);
            }
            if (_configuration.Presolve != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Presolve, (int)_configuration.Presolve);
            }
            if (_configuration.ResultFile != null)
            {
                _grbModel.GetEnv().Set(GRB.StringParam.ResultFile, _configuration.ResultFile);
            }
            if (_configuration.Threads != null)
            {
                _grbModel.GetEnv().Set(GRB.IntParam.Threads, (int)_configuration.Threads);
            }
        }

        /// <summary>
        /// Applies the configuration, runs the Gurobi optimization and extracts the solution
        /// </summary>
        /// <returns></returns>
        private Solution GetSolution(DateTime overallWallTimeStart)
        {
            // Configuration is applied before every Optimize, so the reuse path in Solve also
            // picks up parameters changed between solves.
            if (_configuration != null)
            {
                SetSolverConfiguration();
                // The model is written before optimization, so the file holds the model as built,
                // not a solution.
                if (_configuration.OutputFile != null)
                    _grbModel.Write(_configuration.OutputFile.FullName);
            }

            // A new callback per optimization, given all native variables and the Status delegate
            // as it stands at this moment.
            var statusCallback = new StatusInfoCallback(_variablesInGurobi.Values, Status);
            _grbModel.SetCallback(statusCallback);
            _grbModel.Optimize();

            // Wall time since Solve started, not only the optimizer's own run time.
            var elapsedTime = DateTime.Now - overallWallTimeStart;
            var TimeList = new HashSet<TimeSpan> { elapsedTime };
            var lstTimes = new Dictionary<string, IEnumerable<TimeSpan>>()
            {
                {"Gurobi", TimeList}
            };

            #region return values

            // The native integer status code is cast directly to the SolverStatus enum, so the
            // enum's values have to match Gurobi's codes.
            var status = (Optimization.Solver.Gurobi.SolverStatus)_grbModel.Get(GRB.IntAttr.Status);

            ModelStatus modelStatus;
            SolutionStatus solutionStatus;
            switch (status)
            {
                case Gurobi.SolverStatus.Infeasible:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Infeasible;
                    break;
                case Gurobi.SolverStatus.InfOrUnbd:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.InfOrUnbd;
                    break;
                case Gurobi.SolverStatus.Unbounded:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Unbounded;
                    break;
                case Gurobi.SolverStatus.Optimal:
                    solutionStatus = SolutionStatus.Optimal;
                    modelStatus = ModelStatus.Feasible;
                    break;
                // Runs that stopped at a limit or were interrupted may or may not have an
                // incumbent, so GetSolutionStatus probes for one instead of assuming either.
                case Gurobi.SolverStatus.SolutionLimit:
                case Gurobi.SolverStatus.Interrupted:
                case Gurobi.SolverStatus.TimeLimit:
                    solutionStatus = GetSolutionStatus(out modelStatus);
                    break;
                case Gurobi.SolverStatus.NodeLimit:
                    solutionStatus = GetSolutionStatus(out modelStatus);
                    break;
                case Gurobi.SolverStatus.IterationLimit:
                    solutionStatus = GetSolutionStatus(out modelStatus);
                    break;
                // Any other status code yields no values and an unknown model status.
                default:
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    modelStatus = ModelStatus.Unknown;
                    break;
            }
            Dictionary<string, double> objectiveValues = null;
            Dictionary<string, double> variableValues = null;
            Dictionary<string, double> dualValues = null;
            // Objective, variable and dual values are read only when the status says values exist;
            // otherwise all three stay null in the Solution.
            if (solutionStatus != SolutionStatus.NoSolutionValues)
            {
                if (_model.ObjectivesCount > 0)
                {
                    objectiveValues = new Dictionary<string,double>();
                    // ObjVal is negated back for a maximisation, undoing the negation applied in
                    // AddObjective.
                    objectiveValues.Add(_model.Objectives.Single().Name, _model.Objectives.Single().Sense == ObjectiveSense.Maximize ?
                        _grbModel.Get(GRB.DoubleAttr.ObjVal) * -1.0 : _grbModel.Get(GRB.DoubleAttr.ObjVal));
                }
                // Every name in the map gets a value, so variables added later through AddVariable
                // are included as well.
                variableValues = _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.X));

                // Duals are computed only on request, since for a mixed-integer model this runs a
                // second optimization.
                if (_configuration != null && _configuration.CalculateDuals)
                {
                    dualValues = GetDualValues(dualValues);
                }
            }
            ConflictingSet conflicingSet = null;
            // The IIS is computed only when requested and only for an infeasible or
            // infeasible-or-unbounded result.
            if (_configuration != null && _configuration.ComputeIIS)
            {
                if (modelStatus == ModelStatus.InfOrUnbd || modelStatus == ModelStatus.Infeasible)
                {
                    conflicingSet = ComputeIIS();
                }
            }
            // Names, times and status go together here; BestBound is filled in afterwards because
            // reading it can fail.
            var solution = new Solution(_model.Name, elapsedTime, modelStatus, solutionStatus, variableValues, dualValues, objectiveValues, conflicingSet, 0);
            try
            {
                // ObjBound is negated for a maximisation like ObjVal; if reading it throws
                // GRBException, BestBound stays as the constructor set it.
                solution.BestBound = _grbModel.Get(GRB.DoubleAttr.ObjBound) * (_model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0);
            }
            catch (GRBException) { }
            return solution;
            #endregion return values
        }

        /// <summary>
        /// Called only from the limit and interrupt branches of GetSolution; it sets both statuses
        /// from the result of a single probe.
        /// </summary>
        private SolutionStatus GetSolutionStatus(out ModelStatus modelStatus)
        {
            try
            {
                // This probes for an incumbent after a limit was hit. Reading X throws when no
                // solution is available, and First() throws when the model has no variables. Both
                // cases are reported as Unknown with no values, so a model without variables
                // that stops at a limit is never reported as feasible.
                var first = _variablesInGurobi.First();
                var b = first.Value.Get(GRB.DoubleAttr.X);
                modelStatus = ModelStatus.Feasible;
                return SolutionStatus.Feasible;
            }
            catch (Exception)
            {
                modelStatus = ModelStatus.Unknown;
                return SolutionStatus.NoSolutionValues;
            }

        }

        /// <summary>
        /// Returns constraint duals keyed by native row name, so a constraint "c" may appear as
        /// both c_LB and c_UB.
        /// </summary>
        private Dictionary<string, double> GetDualValues(Dictionary<string, double> dualValues)
        {
            // A maximised objective was loaded negated, so its duals change sign back.
            var sign = _model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0;
            // For a pure LP the Pi attribute is available directly on every row of the solved
            // model.
            if (_grbModel.Get(GRB.IntAttr.IsMIP) == 0)
            {
                dualValues = new Dictionary<string, double>();
                foreach (var constraint in _grbModel.GetConstrs())
                {
                    dualValues.Add(constraint.Get(GRB.StringAttr.ConstrName), constraint.Get(GRB.DoubleAttr.Pi) * sign);
                }
            }
            else if (!_model.AreAllVariablesInteger)
            {
                // For a mixed model, FixedModel gives a copy with the integer variables fixed at
                // their solution values, which can be solved as a continuous model to obtain
                // duals.
                var fixedModel = _grbModel.FixedModel();
                // Presolve is turned off for the fixed copy before it is optimized to get its
                // duals.
                fixedModel.GetEnv().Set(GRB.IntParam.Presolve, 0);
                fixedModel.Optimize();

                dualValues = new Dictionary<string, double>();
                foreach (var constraint in fixedModel.GetConstrs())
                {
                    // A row whose Pi cannot be read is left out of the result instead of aborting
                    // the whole dual extraction.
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
            // When every variable is integer neither branch runs and the argument comes back
            // unchanged; GetSolution passes null, so no duals are reported.
            return dualValues;
        }

        /// <summary>
        /// Sets the starting values of the variables
        /// </summary>
        /// <param name="variableValues"></param>
        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            // Only variables present in both the map and the dictionary get a Start value; extra
            // keys are ignored, and a null dictionary sets nothing, so Start values from an
            // earlier solve remain in the reuse path.
            foreach (var grbVar in _variablesInGurobi)
            {
                if (variableValues != null && variableValues.ContainsKey(grbVar.Key))
                {
                    grbVar.Value.Set(GRB.DoubleAttr.Start, variableValues[grbVar.Key]);
                }
            }
        }

        /// <summary>
        /// Maps Gurobi's irreducible infeasible subsystem back to model objects by name; returns
        /// null if any Gurobi call in it throws GRBException.
        /// </summary>
        private ConflictingSet ComputeIIS()
        {
            try
            {
                // Marks the rows and variable bounds in the subsystem; the IIS attributes read
                // below are only filled after this call.
                _grbModel.ComputeIIS();
                // Combine all constraint that could be conflicting
                var violatedConstraintLowerbound = _grbModel.GetConstrs()
                    .Select(c => new { c, name = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.name.EndsWith("_LB") && a.c.Get(GRB.IntAttr.IISConstr) == 1)
                    .Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_LB".Length))).ToList();

                // Same as the lower-bound pass: the "_UB" suffix is stripped, so native row c_UB
                // maps back to the model constraint named c.
                var violatedConstraintUpperbound = _grbModel.GetConstrs()
                    .Select(c => new { c, name = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.name.EndsWith("_UB") && a.c.Get(GRB.IntAttr.IISConstr) == 1)
                    .Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_UB".Length))).ToList();

                // Variable bounds in the subsystem are reported separately through IISLB and IISUB
                // and mapped back by variable name.
                var violatedVariableLowerBound = _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISLB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
                var violatedVariableUpperBound = _grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISUB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();

                return new ConflictingSet(violatedVariableUpperBound,
                    violatedVariableLowerBound, violatedConstraintLowerbound, violatedConstraintUpperbound, null);
            }
            catch (GRBException) { }
            // Reached only after a GRBException, and the caller then stores no conflicting set in
            // the Solution.
            return null;
        }

        private void ConfigureCallbacks() { }

        #endregion private methods

        /// <summary>
        /// Asks a running Optimize to stop, which ends with the Interrupted status; it needs
        /// _grbModel, so it only works after Solve has built a native model.
        /// </summary>
        public void Abort()
        {
            _grbModel.Terminate();
        }

        /// <summary>
        /// Adds a constraint to the existing native model, producing its _LB and _UB rows under the
        /// same naming as a full build.
        /// </summary>
        void ICanManipulateANativeSolver.AddConstraint(Constraint constraint)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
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
        /// Removes every native row of the named constraint, both its _LB and _UB row; an unknown
        /// name removes nothing and does not throw.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveConstraint(string name)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                // The rows are found by their suffixed names, which is why the naming in
                // AddConstraint must be kept.
                foreach (var grbConstr in _grbModel.GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.internalname == name + "_LB" || a.internalname == name + "_UB").Select(a => a.c))
                {
                    _grbModel.Remove(grbConstr);
                }
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Removes the variable from both the native model and the name map, so later solves no
        /// longer return a value for it.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveVariable(string name)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                // First throws InvalidOperationException when no native variable has this name,
                // before anything is removed.
                var var = _grbModel.GetVars().First(x => x.Get(GRB.StringAttr.VarName) == name);
                _grbModel.Remove(var);
                _variablesInGurobi.Remove(name);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the native objective through AddObjective, so a maximisation is again loaded
        /// negated.
        /// </summary>
        void ICanManipulateANativeSolver.AddObjective(Objective objective)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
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
        /// Sets a constant zero objective, so the next optimization only searches for a feasible
        /// point.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveObjective()
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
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
        /// Changes the bound on the native variable only; an unknown name throws
        /// KeyNotFoundException from the map.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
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
        /// Same as the lower-bound change, for the UB attribute.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableUpperBound(string name, double upperbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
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
        /// Changes only the native variable type; unknown names throw KeyNotFoundException.
        /// </summary>
        void ICanManipulateANativeSolver.ChangeVariableType(string name, VariableType type)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                char grbType;
                // The same rule as AddVariable, but tested against the variable's current native
                // bounds, so a variable whose bounds were set to 0 and 1 after creation becomes
                // BINARY.
                if (type == VariableType.Continuous)
                {
                    grbType = GRB.CONTINUOUS;
                }
                else if (_variablesInGurobi[name].Get(GRB.DoubleAttr.LB) == 0.0 && _variablesInGurobi[name].Get(GRB.DoubleAttr.UB) == 1d)
                {
                    grbType = GRB.BINARY;
                }
                else
                {
                    grbType = GRB.INTEGER;
                }
                _variablesInGurobi[name].Set(GRB.CharAttr.VType, grbType);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Moves the right-hand side of the named constraint's _LB row, which holds its lower
        /// bound.
        /// </summary>
        public void ChangeConstraintLowerBound(string name, double lowerbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                // Single throws InvalidOperationException unless exactly one row has that name,
                // e.g. when the constraint was added with a lower bound of negative infinity and
                // so has no _LB row.
                var constr = _grbModel.GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.internalname.Equals(name + "_LB")).Select(a => a.c).Single();
                constr.Set(GRB.DoubleAttr.RHS, lowerbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Moves the right-hand side of the named constraint's _UB row; a constraint added with an
        /// upper bound of positive infinity has no such row, and Single then throws.
        /// </summary>
        public void ChangeConstraintUpperBound(string name, double upperbound)
        {
            if (_model == null) throw new InvalidOperationException("The model is null");
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                var constr = _grbModel.GetConstrs().Select(c => new { c, internalname = c.Get(GRB.StringAttr.ConstrName) })
                    .Where(a => a.internalname.Equals(name + "_UB")).Select(a => a.c).Single();
                constr.Set(GRB.DoubleAttr.RHS, upperbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Frees the native model and the environment and stops the finalizer from running
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the true path releases anything: first the native model, then the environment it
        /// was created from. With false, as from the finalizer, nothing is freed.
        /// </summary>
        protected void Dispose(bool freeManagedObjectsAlso)
        {
            if (freeManagedObjectsAlso)
            {
                if (_grbModel != null) _grbModel.Dispose();
                if (_gurobiEnvironment != null) _gurobiEnvironment.Dispose();
            }
        }
    }
}
