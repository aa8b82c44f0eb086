/*
 * Turns the library's Model into a CPLEX model through the Concert API, solves it and maps the
 * outcome to a Solution. Solve either rebuilds everything or, for a model it already holds that
 * notifies solvers of changes, solves the existing native model again. The name-keyed dictionaries
 * of native variables and constraints are shared by the build steps, the explicit
 * ICanManipulateANativeSolver edits, the expression visitor and the status callback. IsBusy is set
 * only while Solve runs and guards configuration changes, clearing and aborting. GetPresolvedModel
 * is separate: it calls the native C library directly to presolve the model through temporary
 * files and loads the result back as a new Model.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.ServiceModel;
using ILOG.Concert;
using ILOG.CPLEX;

using Optimization.Interfaces;
using Guid = System.Guid;
using Optimization.Solver.Interfaces;
using Optimization.Solver.Cplex;
using IConstraint = ILOG.Concert.IRange;

namespace Optimization.Solver.Cplex124
{
    /// <summary>
    /// With InstanceContextMode.Single, a WCF host serves every call with this one instance, so the
    /// native engine, the dictionaries and IsBusy are shared by all callers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    [Solver(SolverName = "Cplex", Version = "12.4", SolverConfiguration = typeof(CplexSolverConfiguration))]
    public class CplexSolver : ICanManipulateANativeSolver, ICanSetCutOff, ISolver, ICanSolve<Model, Solution>, IAbortable, ICplexBranchedCallback, IStatus<StatusInfo>, IDisposable
    {

        #region Fields

        /// <summary>
        /// The model whose contents are loaded into Cplex; Solve compares a new argument with it by
        /// reference to decide whether to rebuild.
        /// </summary>
        internal Model Model;
        internal BranchCallback CplexBranchCallback;
        internal ILOG.CPLEX.Cplex Cplex;
        /// <summary>
        /// Created anew for each native model in ConfigureCallbacks; Abort uses it while a solve
        /// runs.
        /// </summary>
        internal ILOG.CPLEX.Cplex.Aborter CplexAborter;
        /// <summary>
        /// Ev and NumExprVisitor hold the same object, created in BuildUpInternalModel after all
        /// variables exist, so they exist only after a model has been built.
        /// </summary>
        internal IExpressionVisitor<INumExpr> Ev;
        internal NumExprVisitor NumExprVisitor;
        internal Dictionary<string, INumVar> VariablesInCplex = new Dictionary<string, INumVar>();
        /// <summary>
        /// Holds the single type conversion currently applied to each native variable, so
        /// ChangeVariableType can remove it before applying another.
        /// </summary>
        internal Dictionary<INumVar, IConversion> ConversionsInCplex = new Dictionary<INumVar, IConversion>();
        /// <summary>
        /// Filled by AddConstraint under each constraint's name; RemoveConstraint and the
        /// constraint bound setters look constraints up here.
        /// </summary>
        internal Dictionary<string, IConstraint> ConstraintsInCplex;

        private CplexSolverConfiguration _configuration;
        #endregion

        #region Imports

        /// <summary>
        /// Only GetPresolvedModel uses these native entry points; the rest of the class goes
        /// through the Concert objects.
        /// </summary>
        const string DllLocation = "Cplex124.dll";

        [DllImport(DllLocation)]
        internal static extern IntPtr CPXopenCPLEX(ref int statusP);

        [DllImport(DllLocation)]
        internal static extern IntPtr CPXcreateprob(IntPtr env, ref int status, string name);

        [DllImport(DllLocation)]
        internal static extern int CPXfreeprob(IntPtr env, ref IntPtr lp);

        [DllImport(DllLocation)]
        internal static extern int CPXcloseCPLEX(ref IntPtr env);

        [DllImport(DllLocation)]
        internal static extern int CPXreadcopyprob(IntPtr env, IntPtr lp, string filenameStr, string filetypeStr);

        [DllImport(DllLocation)]
        internal static extern int CPXpreslvwrite(IntPtr env, IntPtr lp, string filenameStr, ref double objoffP);

        [DllImport(DllLocation)]
        internal static extern int CPXwriteprob(IntPtr env, IntPtr lp, string filename, string filetype);

        [DllImport(DllLocation)]
        internal static extern int CPXchgprobname(IntPtr env, IntPtr lp, string probname);

        [DllImport(DllLocation)]
        internal static extern IntPtr CPXgeterrorstring(IntPtr env, int errcode,StringBuilder buffer);

        /// <summary>
        /// Gets or sets the output <see cref="TextWriter"/> of the Solver.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        public TextWriter Output { get; set; }

        /// <summary>
        /// Gets or sets the output file.
        /// </summary>
        /// <value>
        /// The output file.
        /// </value>
        public FileInfo OutputFile { get; set; }



        #endregion

        #region Constructors

        /// <summary>
        /// Only a CplexSolverConfiguration is accepted, because the Configuration setter casts the
        /// argument; any other SolverConfiguration type throws InvalidCastException.
        /// </summary>
        public CplexSolver(SolverConfiguration configuration = null)
        {
            if (configuration == null)
            {
                configuration = new CplexSolverConfiguration();
            }
            Configuration = configuration;
            // Runs before any Cplex object is made, so the solver library path is prepared before
            // the native code is first needed.
            SetupHelpers.SetPathForSolverLib("Cplex");
            // Configuration is assigned while IsBusy still has its default false value, so the
            // busy check in the setter passes.
            IsBusy = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CplexSolver"/> class.
        /// </summary>
        public CplexSolver() : this(null) { }

        #endregion

        #region ISolver Members

        /// <summary>
        /// This property configures the Solver.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        /// <exception cref="System.InvalidOperationException">solver is busy</exception>
        public SolverConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                // Configuration is read while the native model is set up, so it cannot change
                // during a solve.
                if (IsBusy)
                {
                    throw new InvalidOperationException("solver is busy");
                }
                // A null value passes the cast and is stored, and later reads of its settings in
                // Solve then throw.
                _configuration = (CplexSolverConfiguration)value;
            }
        }

        /// <summary>
        /// Returns true if the solver is busy with solving a <see cref="Model"/>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy { get; internal set; }

        #endregion

        #region ICanAbortMySolver Members

        /// <summary>
        /// Abort this instance.
        /// </summary>
        public void Abort()
        {
            // The aborter exists only after a first Solve has configured callbacks; outside a
            // solve this call does nothing.
            if (IsBusy)
            {
                CplexAborter.Abort();
            }
        }
        #endregion

        #region ICanClearLastModel

        /// <summary>
        /// Clears the lastly created cplex model.
        /// </summary>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void ClearLastModel()
        {
            // Throws while a solve runs, because the native model is in use.
            if (IsBusy)
            {
                throw new InvalidOperationException();
            }

            // Unregistering first means the dropped model stops reaching this solver.
            if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
            Model = null;
            // Reuses the existing native engine, so it expects that Solve or GetPresolvedModel has
            // created it.
            Cplex.SetName("");
            Cplex.SetWarning(null);
            Cplex.ClearModel();
            // New dictionary objects replace the old ones instead of being cleared.
            VariablesInCplex = new Dictionary<string, INumVar>();
            ConstraintsInCplex = new Dictionary<string, IConstraint>();
        }

        #endregion

        #region ICanSolve<Model,Solution> Members

        /// <summary>
        /// Converts the given <see cref="Model"/> to a CPLEX model and solves it.
        /// Solves the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="variableValues">The variable values.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">model</exception>
        /// <exception cref="System.InvalidOperationException">solver is busy</exception>
        public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
        {
            // Both checks come before IsBusy is set, so a rejected call leaves the solver state as
            // it was.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }

            Solution solution = null;
            // Wall-clock start for the Solution's elapsed time, which therefore covers model
            // building as well as the solve.
            var overallWallTimeStart = DateTime.Now;
            try
            {
                // The finally block resets IsBusy even when building or solving throws.
                IsBusy = true;

                // Same instance with change notification: the native model is assumed to match
                // already, kept current by the ICanManipulateANativeSolver members, so only
                // starting values are applied and it is solved again.
                if(model == Model && model.NotifySolversIfModelChanges)
                {
                    SetStartingValues(variableValues);
                    // Reuses the visitor's variable list from the last build to choose which
                    // values to read back.
                    solution = SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), overallWallTimeStart);
                }
                else
                {
                    if (Model != null && Model != null)
                    {
                        ((ICanRegisterSolvers)Model).Unregister(this);
                    }

                    // New dictionaries are created before the build; ConfigureCallbacks hands the
                    // variable dictionary to the status callback, and BuildUpInternalModel later
                    // fills that same object.
                    VariablesInCplex = new Dictionary<string, INumVar>();
                    ConstraintsInCplex = new Dictionary<string, IConstraint>();
                    Model = model;

                    if (Model != null)
                    {
                        ((ICanRegisterSolvers)Model).Register(this);
                    }

                    #region Set up CPLEX
                    // A fresh native instance is made for each new model. The previous instance is
                    // not ended here; only Dispose calls End.
                    // The previous engine is ended before a new one replaces it.
                    if (Cplex != null) Cplex.End();
                    // Every non-reuse solve gets a new engine, so parameters and callbacks set
                    // below apply only to this model.
                    Cplex = new ILOG.CPLEX.Cplex();
                    if (Output != null)
                    {
                        Cplex.SetOut(Output);
                    }
                    // A setting takes effect only inside its range: TimeLimit of 0 or less keeps
                    // the CPLEX default, while a MIPGap of 0 is applied and a negative MIPGap is
                    // skipped.
                    if (_configuration.TimeLimit > 0.0) Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.TiLim, _configuration.TimeLimit);
                    if (_configuration.MIPGap >= 0.0) Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.EpGap, _configuration.MIPGap);
                    if (_configuration.MIPGapAbs >= 0.0) Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.EpAGap, _configuration.MIPGapAbs);
                    if (_configuration.OptimalityTolerance > .0) Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.EpOpt, _configuration.OptimalityTolerance);
                    if (_configuration.TreeMemoryLimit > 0.0) Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.TreLim, _configuration.TreeMemoryLimit);
                    // Callbacks are attached before the model is built, so they capture the state
                    // at this point, for example whether Branched has handlers.
                    ConfigureCallbacks();

                    Cplex.SetName(model.Name);
                    // Builds, optionally exports and solves; variableValues become the starting
                    // values.
                    solution = GetSolution(overallWallTimeStart, variableValues);
                    #endregion
                }
            }
            finally
            {
                IsBusy = false;
            }

            return solution;
        }

        private Solution GetSolution(DateTime overallWallTimeStart, IDictionary<string, double> variableValues = null)
        {
            // The engine must already hold parameters and callbacks; this fills it with the
            // model's contents.
            BuildUpInternalModel(variableValues);
            
            // The solver's own OutputFile takes precedence over the configuration's; with neither
            // set nothing is exported.
            var outputFile = OutputFile ?? _configuration.OutputFile;
            if (outputFile != null)
            {
                // Export happens after the build and before the solve, so the file shows the model
                // exactly as CPLEX receives it.
                Cplex.ExportModel(outputFile.FullName);
            }

            #region Solve

            return SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), overallWallTimeStart);

            #endregion
        }

        private void BuildUpInternalModel(IDictionary<string, double> variableValues = null)
        {
            // Cleared rather than replaced, so the dictionary already handed to the status
            // callback stays the one being filled.
            VariablesInCplex.Clear();
            ConstraintsInCplex = new Dictionary<string, IConstraint>();

            #region Transfer variables of our model to Cplex

            // Variables come first: starting values, the expression visitor, constraints and SOS
            // sets all look them up by name in VariablesInCplex.
            foreach (var variable in Model.Variables)
            {
                AddVariable(variable);
            }

            #endregion

            // Needs every variable already present; an unknown name throws KeyNotFoundException
            // from the dictionary.
            SetStartingValues(variableValues);

            // The visitor receives the filled dictionary and the engine, so it can map model
            // expressions onto the native variables.
            NumExprVisitor = new NumExprVisitor(VariablesInCplex, Cplex);
            Ev = NumExprVisitor;

            #region objectives
            // Only the first objective is transferred; with no objectives the native model has
            // none.
            if (Model.ObjectivesCount != 0)
            {
                var obj = Model.Objectives.First();
                AddObjective(obj);
            }
            #endregion

            #region constraints
            // Each constraint is added in the model's order and registered by name.
            foreach (var constraint in Model.Constraints)
            {
                AddConstraint(constraint);
            }
            #endregion

            #region SOS
            // SOS sets are added last, as they only reference variables already created.
            AddSOSSetsFromModel();
            #endregion
        }

        private void AddObjective(Objective objective)
        {
            // The expression is converted through the visitor, so every variable it uses must
            // already be in VariablesInCplex.
            var obj = Ev.Visit(objective.Expression);
            // Minimize maps to the Concert minimize sense; every other sense value maps to
            // maximize.
            Cplex.AddObjective((Model.Objectives.First().Sense == Optimization.ObjectiveSense.Minimize) ? ILOG.Concert.ObjectiveSense.Minimize : ILOG.Concert.ObjectiveSense.Maximize, obj);
        }

        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            // A null dictionary leaves any starting values already on the engine unchanged.
            if (variableValues != null)
            {
                // Each value goes to the Cplex variable of its name, in the dictionary's order. The
                // zero-filled arrays are placeholders for the other SetVectors vectors.
                Cplex.SetVectors(variableValues.Values.ToArray(), new double[variableValues.Values.Count], variableValues.Keys.Select(name => VariablesInCplex[name]).ToArray(), new double[variableValues.Values.Count], new double[variableValues.Values.Count], new IConstraint[variableValues.Values.Count]);
            }
        }

        private void AddSOSSetsFromModel()
        {
            // For each SOS1 set the variables and weights are copied into parallel arrays in the
            // set's enumeration order, so vars[i] pairs with index[i].
            foreach (var SOS1s in Model.SOS1Sets)
            {
                var vars = new INumVar[SOS1s.Count];
                var index = new double[SOS1s.Count];
                int i = 0;
                foreach (var variableWithWeight in SOS1s)
                {
                    // Looks up by the model variable's name; a variable not transferred to Cplex
                    // throws KeyNotFoundException.
                    vars[i] = VariablesInCplex[variableWithWeight.Key.Name];
                    index[i] = variableWithWeight.Value;
                    i++;
                }
                // CPLEX orders the set members by these weight values.
                Cplex.AddSOS1(vars, index);
            }
            foreach (var SOS2s in Model.SOS2Sets)
            {
                var vars = new INumVar[SOS2s.Count];
                var index = new double[SOS2s.Count];
                int i = 0;
                foreach (var variableWithWeight in SOS2s)
                {
                    vars[i] = VariablesInCplex[variableWithWeight.Key.Name];
                    index[i] = variableWithWeight.Value;
                    i++;
                }
                Cplex.AddSOS2(vars, index);
            }
            // SOS3 sets are not passed as SOS constraints: each becomes an equality forcing the
            // sum of its variables to 1, named with a counter starting at 1, so two sets become
            // SOS3_Set1 and SOS3_Set2.
            var n = 1;
            foreach (var SOS3s in Model.SOS3Sets)
            {
                // Starts at constant 0, and each member is added with coefficient 1 regardless of
                // its weight.
                var linearNumExpr = Cplex.LinearNumExpr(0.0);
                foreach (var variableWithWeight in SOS3s)
                {
                    linearNumExpr.AddTerm(1.0, VariablesInCplex[variableWithWeight.Key.Name]);
                }
                Cplex.AddEq(linearNumExpr, 1.0, "SOS3_Set" + n);
                n++;
            }
        }

        private void AddConstraint(Constraint constraint)
        {
            var c = Ev.Visit(constraint.Expression);
            // Equal bounds give an equality, e.g. both 5 gives expression == 5; bounds 0 and 10
            // give the range 0 <= expression <= 10.
            if (constraint.LowerBound == constraint.UpperBound)
            {
                // Storing by name overwrites an earlier entry of the same name in the dictionary,
                // though both constraints stay in the native model.
                ConstraintsInCplex[constraint.Name] = Cplex.AddEq(c, constraint.UpperBound, constraint.Name);
            }
            else
            {
                ConstraintsInCplex[constraint.Name] = Cplex.AddRange(constraint.LowerBound, c, constraint.UpperBound, constraint.Name);
            }
        }

        /// <summary>
        /// Explicit interface members edit the live native model without a rebuild, which is what
        /// the reuse path in Solve relies on.
        /// </summary>
        void ICanManipulateANativeSolver.AddVariable(IVariable variable)
        {
            AddVariable(variable);
        }

        void ICanManipulateANativeSolver.RemoveConstraint(string name)
        {
            // Removes from the native model first, then from the lookup; an unknown name throws
            // KeyNotFoundException before anything changes.
            Cplex.Remove(ConstraintsInCplex[name]);
            ConstraintsInCplex.Remove(name);
        }

        /// <summary>
        /// This drops the bookkeeping and leaves the Model. The next Solve then treats any model as new
        /// and rebuilds the native model completely.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveVariable(string name)
        {
            VariablesInCplex = new Dictionary<string, INumVar>();
            ConstraintsInCplex = new Dictionary<string, IConstraint>();
            if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
            Model = null;
        }

        void ICanManipulateANativeSolver.AddObjective(Objective objective)
        {
            AddObjective(objective);
        }

        void ICanManipulateANativeSolver.RemoveObjective()
        {
            // Removes whatever objective the native model currently holds, so a later AddObjective
            // can replace it.
            Cplex.Remove(Cplex.GetObjective());
        }

        void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
        {
            // Changes the bound on the native variable in place, and the change applies at the
            // next solve.
            VariablesInCplex[name].LB = lowerbound;
        }

        void ICanManipulateANativeSolver.ChangeVariableUpperBound(string name, double upperbound)
        {
            VariablesInCplex[name].UB = upperbound;
        }

        void ICanManipulateANativeSolver.ChangeVariableType(string name, VariableType type)
        {
            // A variable holds one conversion at a time: the earlier one is removed first, which
            // leaves the variable at its own Type again.
            IConversion conversion;
            // The removal from the native model happens only when a conversion was stored and its
            // entry was removed.
            if (ConversionsInCplex.TryGetValue(VariablesInCplex[name], out conversion) && ConversionsInCplex.Remove(VariablesInCplex[name]))
                Cplex.Remove(conversion);
            // Continuous: a conversion to Float is added unless the variable was created as Float,
            // in which case removing the old conversion is enough.
            if (type.Equals(VariableType.Continuous))
            {
                if (!VariablesInCplex[name].Type.Equals(NumVarType.Float))
                {
                    Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Float));
                }
            }
            else
            {
                // Any type other than Continuous or Integer only clears the earlier conversion.
                if (type.Equals(VariableType.Integer))
                {
                    // Only variables created as Float need a conversion; one created as Int or
                    // Bool is already integral once its conversion is gone.
                    if (VariablesInCplex[name].Type.Equals(NumVarType.Float))
                    {
                        // Uses the current native bounds: a Float variable with bounds 0 and 1
                        // becomes Bool, while bounds 0 and 5 give Int.
                        if (VariablesInCplex[name].LB == 0 && VariablesInCplex[name].UB == 1)
                        {
                            Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Bool));
                        }
                        else
                        {
                            Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Int));
                        }
                    }
                }
            }
        }

        void ICanManipulateANativeSolver.ChangeConstraintLowerBound(string name, double lowerbound)
        {
            ConstraintsInCplex[name].LB = lowerbound;
        }

        void ICanManipulateANativeSolver.ChangeConstraintUpperBound(string name, double upperbound)
        {
            ConstraintsInCplex[name].UB = upperbound;
        }

        void ICanManipulateANativeSolver.AddConstraint(Constraint constraint)
        {
            AddConstraint(constraint);
        }

        private void AddVariable(IVariable variable)
        {
            // The native type follows the same rule as conversions in ChangeVariableType.
            var type = GetType(variable);
            var cplexVar = Cplex.NumVar(variable.LowerBound, variable.UpperBound, type, variable.Name);
            // Indexed assignment lets a later variable of the same name replace the earlier entry,
            // while both stay in the native model.
            VariablesInCplex[variable.Name] = cplexVar;
        }

        /// <summary>
        /// Continuous maps to Float; every other type maps to Bool with bounds exactly 0 and 1,
        /// e.g. [0,1], and to Int otherwise, e.g. [0,5].
        /// </summary>
        private static NumVarType GetType(IVariable variable)
        {
            NumVarType type;
            if (variable.Type == VariableType.Continuous)
            {
                type = NumVarType.Float;
            }
            else if (variable.LowerBound == 0 && variable.UpperBound == 1)
            {
                type = NumVarType.Bool;
            }
            else
            {
                type = NumVarType.Int;
            }
            return type;
        }

        private void ConfigureCallbacks()
        {
            // The branch callback is installed only if Branched has handlers now; handlers added
            // later take effect after the next rebuild.
            if (Branched != null)
            {
                CplexBranchCallback = new BranchCallback(this);
                Cplex.Use(CplexBranchCallback);
            }

            // Status is passed as a delegate value, so the callback gets the handlers subscribed
            // at this moment, possibly none, together with the shared variable dictionary.
            Cplex.Use(new StatusCallback(Status, VariablesInCplex));

            // A fresh aborter per engine; Abort targets whichever one belongs to the current
            // engine.
            CplexAborter = new ILOG.CPLEX.Cplex.Aborter();
            Cplex.Use(CplexAborter);
        }

        /// <summary>
        /// numVars picks the variables whose values are read; any other variable known to Cplex is
        /// reported as NaN.
        /// </summary>
        private Solution SolveAndPrepairSolution(INumVar[] numVars, DateTime overallWallTimeStart)
        {
            // The cutoff is computed on each solve by the caller's delegate, so it can change
            // between solves of the same model.
            if (((ICanSetCutOff)this).SetCutOff != null)
            {
                SetCutOff(((ICanSetCutOff)this).SetCutOff());
            }

            #region Actually solve
            // Concert's Solve returns true when a feasible solution is available, including when a
            // limit stopped the search early.
            bool isFeasible = Cplex.Solve();
            var reportedStatus = Cplex.GetStatus();
            #endregion

            // Measured after the solve, so this span includes conversion and model building in a
            // full rebuild.
            var elapsedTime = DateTime.Now - overallWallTimeStart;
            var solutionTimes = new HashSet<TimeSpan> { elapsedTime };
            var enumerable = new Dictionary<string, IEnumerable<TimeSpan>> { { "CPLEX", solutionTimes } };

            Solution solution;
            if (!isFeasible)
            {
                ModelStatus status;
                // Without a solution, only Infeasible and Unbounded are told apart; every other
                // status, such as an abort with no incumbent, becomes Unknown.
                if (reportedStatus == ILOG.CPLEX.Cplex.Status.Infeasible)
                {
                    status = ModelStatus.Infeasible;
                }
                else if (reportedStatus == ILOG.CPLEX.Cplex.Status.Unbounded)
                {
                    status = ModelStatus.Unbounded;
                }
                else
                {
                    status = ModelStatus.Unknown;
                }
                // No values, duals or objectives are reported, but the node count is.
                solution = new Solution(Model.Name, elapsedTime, status, SolutionStatus.NoSolutionValues, null, null, null, null, Cplex.Nnodes);
            }
            else
            {
                var variableValues = new Dictionary<string, double>();
                IDictionary<string, double> dualValues = null;

                Dictionary<string, double> objectiveValues = null;
                // The objective value is stored under the first objective's name, matching that
                // only that objective was transferred.
                if (Model.ObjectivesCount != 0)
                {
                    objectiveValues = new Dictionary<string, double>();
                    objectiveValues.Add(Model.Objectives.First().Name, Cplex.GetObjValue());
                }

                // GetValues returns values in the order of numVars, so index i pairs each value
                // with its variable's name.
                var cplexValues = Cplex.GetValues(numVars);
                var i = 0;
                foreach (var numVar in numVars)
                {
                    variableValues.Add(numVar.Name, cplexValues[i]);
                    i++;
                }
                // Example: with x, y and z in Cplex and only x and y read back, z is reported as
                // NaN, so every known name has an entry.
                foreach (var name in VariablesInCplex.Keys.Except(variableValues.Keys))
                {
                    variableValues.Add(name, Double.NaN);
                }

                // Only a proven Optimal status is reported as optimal; a solution left by a time
                // limit or gap is Feasible.
                SolutionStatus solutionStatus = (reportedStatus == ILOG.CPLEX.Cplex.Status.Optimal)
                                                    ? SolutionStatus.Optimal
                                                    : SolutionStatus.Feasible;

                // Duals are computed only on request, since for MIPs this takes an extra fixed
                // solve.
                if (_configuration.CalculateDuals)
                {
                    dualValues = GetDualValues(dualValues);
                }

                solution = new Solution(Model.Name, elapsedTime, ModelStatus.Feasible, solutionStatus, variableValues,
                                        dualValues, objectiveValues, null, Cplex.Nnodes);

                // Best bound is set last and may be left unset.
                SetBestBoundForSolution(solution);
            }
            return solution;
        }

        /// <summary>
        /// The argument is returned unchanged, null from the caller, when the model is
        /// quadratically constrained or is a MIP with only integer variables.
        /// </summary>
        private IDictionary<string, double> GetDualValues(IDictionary<string, double> dualValues)
        {
            // Duals are read only when there are no quadratic constraints.
            if (!Cplex.IsQC())
            {
                if (!Cplex.IsMIP())
                {
                    dualValues = new Dictionary<string, double>();
                    var enumerator = Cplex.GetRangeEnumerator();
                    // Walks every range in the native model, not just those in ConstraintsInCplex,
                    // so SOS3 equalities are included by their names.
                    enumerator.MoveNext();
                    while (enumerator.Current != null)
                    {
                        dualValues.Add(((IConstraint)enumerator.Current).Name, Cplex.GetDual((IConstraint)enumerator.Current));
                        enumerator.MoveNext();
                    }
                }
                else
                {
                    // For a MIP, duals come from the fixed problem, which is only done when some
                    // variable is continuous.
                    if (!Model.AreAllVariablesInteger)
                    {
                        dualValues = new Dictionary<string, double>();
                        // Output is silenced during the extra solve and then restored, so the log
                        // shows only the main solve.
                        var tempOut = Cplex.Output();
                        Cplex.SetOut(null);
                        // Fixes the integer variables at their values in the incumbent and solves
                        // the remaining LP, whose duals are then read.
                        Cplex.SolveFixed();
                        Cplex.SetOut(tempOut);
                        var enumerator = Cplex.GetRangeEnumerator();
                        enumerator.MoveNext();
                        while (enumerator.Current != null)
                        {
                            dualValues.Add(((IConstraint)enumerator.Current).Name, Cplex.GetDual((IConstraint)enumerator.Current));
                            enumerator.MoveNext();
                        }
                    }
                }
            }
            return dualValues;
        }

        private void SetBestBoundForSolution(Solution solution)
        {
            try
            {
                // Any exception from reading the bound is caught, and BestBound keeps its earlier
                // value.
                solution.BestBound = Cplex.BestObjValue;
            }
            catch (Exception)
            {
            }
        }

        private void SetCutOff(double cutoff)
        {
            // Minimizing sets the upper cutoff CutUp and maximizing the lower cutoff CutLo; the
            // first objective must exist, since First throws on an empty sequence.
            Cplex.SetParam(Model.Objectives.First().Sense == Optimization.ObjectiveSense.Minimize ? ILOG.CPLEX.Cplex.DoubleParam.CutUp : ILOG.CPLEX.Cplex.DoubleParam.CutLo, cutoff);
        }

        /// <summary>
        /// Optional provider of the cutoff; when null no cutoff parameter is set.
        /// </summary>
        Func<double> ICanSetCutOff.SetCutOff { get; set; }

        /// <summary>
        /// Builds the model in a new engine, exports it, presolves it with the native API in a
        /// separate environment and loads the written presolved problem back as a new Model;
        /// returns null for the status handled below.
        /// </summary>
        public Model GetPresolvedModel(Model model)
        {
            System.Console.WriteLine(Path.GetTempPath());
            // Unique temporary names keep concurrent or repeated calls from sharing files.
            var modelFile = Path.GetTempPath() + Guid.NewGuid() + ".mps";
            var inputFile = Path.GetTempPath() + Guid.NewGuid() + ".mps";
            var presolvedFile = Path.GetTempPath() + Guid.NewGuid() + ".pre";

            // Clearing first unregisters a previous model and empties the native engine; it throws
            // if a solve is running.
            if(Model != null)
            {
                ClearLastModel();
            }

            // The model is not registered with this solver here, unlike in Solve.
            Model = model;
            // The previous engine is ended before a new one replaces it.
            if (Cplex != null) Cplex.End();
            Cplex = new ILOG.CPLEX.Cplex();
            Cplex.SetName(model.Name);
            // No starting values are passed, and no callbacks or parameters are set on this
            // engine.
            BuildUpInternalModel();
            // The export file is the input for the separate native environment below.
            Cplex.ExportModel(inputFile);

            {
                // The handles start at zero so the finally block knows what was actually opened.
                int statusP = -1;
                IntPtr env = IntPtr.Zero;
                IntPtr lp = IntPtr.Zero;
                double objOffset = 0.0;
                try
                {

                    // A zero handle means the environment failed to open, with the reason in
                    // statusP.
                    env = CPXopenCPLEX(ref statusP);
                    if (env == System.IntPtr.Zero)
                    {
                        throw new InvalidOperationException("Error code " + statusP + ": Could not open CPLEX environment.");
                    }
                    // Reset before each call so the error message shows the status from that call.
                    statusP = -1;
                    lp = CPXcreateprob(env, ref statusP, Guid.NewGuid().ToString());
                    if (lp == System.IntPtr.Zero)
                        throw new InvalidOperationException("Error code " + statusP + ": Failed to create model.");

                    // The null file type lets the library choose how to read the file.
                    statusP = CPXreadcopyprob(env, lp, inputFile, null);
                    if (statusP != 0)
                        throw new InvalidOperationException("Error code " + statusP + ": Failed to import model.");
                    // Writes the presolved problem and returns the constant offset removed from
                    // the objective, which is added back to the loaded model.
                    statusP = CPXpreslvwrite(env, lp, presolvedFile, ref objOffset);
                    if (statusP != 0)
                    {
                        // The library's error text is written to standard error before the status
                        // is handled.
                        var cplexErrorBuffer = new StringBuilder(1024);
                        CPXgeterrorstring(env, statusP, cplexErrorBuffer);
                        Console.Error.WriteLine(cplexErrorBuffer);
                        // For status 1103 the method returns null; the finally below frees lp and
                        // closes env.
                        if (statusP == 1103)
                        {
                            Console.Error.WriteLine("It is e.g. possible that the model is solved to optimality during the presolve or insufficient memory exists to complete the loading of the presolved problem.");
                            // The finally block still releases the handles, and any temporary
                            // files created stay on disk.
                            return null;
                        }
                        else
                        {
                            throw new InvalidOperationException("Error code " + statusP + ": Failed to write presolved model.");
                        }
                    }

                    // The first environment is closed before a second is opened to read the
                    // presolved file.
                    if (lp != IntPtr.Zero)
                    {
                        statusP = CPXfreeprob(env, ref lp);
                        if (statusP != 0)
                            throw new InvalidOperationException("Error code " + statusP + ": CPXfreeprob failed");
                    }

                    if (env != IntPtr.Zero)
                    {
                        statusP = CPXcloseCPLEX(ref env);
                        if (statusP != 0)
                            throw new InvalidOperationException("Error code " + statusP + ": Could not close CPLEX environment.");
                    }
                    // Zeroed again so the finally block never frees handles from the first
                    // environment.
                    statusP = -1;
                    env = IntPtr.Zero;
                    lp = IntPtr.Zero;

                    env = CPXopenCPLEX(ref statusP);
                    if (env == System.IntPtr.Zero)
                    {
                        throw new InvalidOperationException("Error code " + statusP + ": Could not open CPLEX environment.");
                    }
                    statusP = -1;
                    lp = CPXcreateprob(env, ref statusP, Guid.NewGuid().ToString());
                    if (lp == System.IntPtr.Zero)
                        throw new InvalidOperationException("Error code " + statusP + ": Failed to create model.");

                    // The presolved file is read into a fresh problem so it can be written out
                    // again as the model file.
                    statusP = CPXreadcopyprob(env, lp, presolvedFile, null);
                    if (statusP != 0)
                        throw new InvalidOperationException("Error code " + statusP + ": Failed to import presolved model.");
                    // The new name is the model name followed by presolved, e.g. plant becomes
                    // plantpresolved.
                    statusP = CPXchgprobname(env, lp,new StringBuilder(model.Name).Append("presolved").ToString());
                    if (statusP != 0)
                        throw new InvalidOperationException("Error code " + statusP + ": Failed to change the name of the presolved model.");
                    // Written to the .mps path; the null file type again leaves the format to the
                    // library.
                    statusP = CPXwriteprob(env, lp, modelFile, null);
                    if (statusP != 0)
                        throw new InvalidOperationException("Error code " + statusP + ": Failed to write model to disk.");

                    if (lp != IntPtr.Zero)
                    {
                        statusP = CPXfreeprob(env, ref lp);
                        if (statusP != 0)
                            throw new InvalidOperationException("Error code " + statusP + ": CPXfreeprob failed");
                    }

                    if (env != IntPtr.Zero)
                    {
                        statusP = CPXcloseCPLEX(ref env);
                        if (statusP != 0)
                            throw new InvalidOperationException("Error code " + statusP + ": Could not close CPLEX environment.");
                    }
                }
                finally
                {
                    // The handles of a step that failed are freed here; the frees above zero them.
                    if (lp != IntPtr.Zero) CPXfreeprob(env, ref lp);
                    if (env != IntPtr.Zero) CPXcloseCPLEX(ref env);
                }
                // Empties the engine used for export and unregisters nothing, since Model was
                // never registered here.
                ClearLastModel();
                // The stream is closed when the method returns the loaded model.
                using (var f = new FileStream(modelFile, FileMode.Open))
                {
                    var newModel = new Model();
                    newModel.Load(f, FileType.MPS);
                    // The offset from the presolve is added to the first objective so its values
                    // match those of the original model.
                    var objective = newModel.Objectives.First();
                    objective.Expression = objective.Expression + objOffset;
                    return newModel;
                }
            }
        }

        #region Events
        /// <summary>
        /// Occurs when [branched].
        /// </summary>
        public event EventHandler<CplexBranchingEventArgs> Branched;

        /// <summary>
        /// Called when [branched].
        /// </summary>
        /// <param name="e">The <see cref="CplexBranchingEventArgs">CplexBranchingEventArgs</see> instance containing the event data.</param>
        internal void OnBranched(CplexBranchingEventArgs e)
        {
            // Raises Branched with this solver as sender; does nothing when there are no handlers.
            if (Branched != null)
            {
                Branched.Invoke(this, e);
            }
        }
        /// <summary>
        /// Occurs when a new <see cref="StatusInfo"/> is fired.
        /// </summary>
        public event Action<StatusInfo> Status;
        #endregion

        #region IDisposable

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        /// <param name="freeManagedObjectsAlso">if set to <c>true</c> the method will clean up managed and native objects otherwise it will only cleanup the native objects.</param>
        protected void Dispose(bool freeManagedObjectsAlso)
        {
            // Ends the native engine only when called with true; with false nothing is released.
            if (freeManagedObjectsAlso)
            {
                if(Cplex != null)
                {
                    Cplex.End();
                }
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Frees the engine and prevents any finalizer call for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #endregion
    }
}
