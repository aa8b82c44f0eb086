/*
 * Wraps the CPLEX Concert engine behind the solver interfaces. Solve turns a Model into a fresh
 * Cplex engine (variables, objective, constraints, SOS sets), applies configuration parameters and
 * callbacks, runs it, and maps the outcome into a Solution. The last model, the engine, the
 * name-keyed maps VariablesInCplex and ConstraintsInCplex and the expression visitor persist
 * between calls. A later Solve on the same registered model can therefore re-solve the live
 * engine, which the ICanManipulateANativeSolver members edit in between. IsBusy guards
 * Configuration changes, ClearLastModel and re-entrant Solve. GetPresolvedModel round-trips the
 * built model through the native callable library to obtain a presolved Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.IO;
using System.Text;
using ILOG.CPLEX;
using ILOG.Concert;
using Optimization.Interfaces;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Cplex125
{
    using Cplex = ILOG.CPLEX.Cplex;

    #region CplexSolver

    /// <summary>
    /// A WCF service contract implementing CPLEX 12.5.
    /// </summary>
    /// <remarks>[ServiceBehavior(InstanceContextMode=InstanceContextMode.Single)] makes the class a singelton.
    /// If you do not want a singelton the InstanceContextMode=InstanceContextMode.Single can be removed
    /// or you can use whatever other desired InstanceContextMode as found in the MSDN documentation:
    /// http://msdn.microsoft.com/en-us/library/system.servicemodel.servicebehaviorattribute.instancecontextmode.aspx
    /// </remarks>
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single)]
    [SolverAttribute(
       SolverName = "Cplex",
       Version = "12.5",
       SolverConfiguration = typeof(CplexSolverConfiguration)
       )]
    public class CplexSolver : ICanManipulateANativeSolver, ICanSetCutOff, ISolver, ICanSolve<Model, Solution>, IAbortable,
        Optimization.Solver.Cplex.ICplexBranchedCallback, IStatus<StatusInfo>, IDisposable
    {
        #region Delegating DLL imports

        /// <summary>
        /// All the native imports below bind to this library name, which the runtime resolves
        /// through its usual native library search the first time one of them is called.
        /// </summary>
        private const string DllLocation = "cplex125.dll";

        /// <summary>
        /// Returns a zero pointer when no environment could be opened; the error code is then
        /// written into statusP, which the callers below put into their exception text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXopenCPLEX")]
        internal static extern IntPtr
               CPXopenCPLEX(ref Int32 statusP);

        /// <summary>
        /// Creates an empty problem object inside env; a zero pointer signals failure, with the
        /// reason in status.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXcreateprob")]
        internal static extern IntPtr
                CPXcreateprob(IntPtr env, ref Int32 status, string name);

        /// <summary>
        /// Takes the problem handle by ref, so a successful free zeroes the caller's variable; the
        /// finally block in GetPresolvedModel relies on that to skip handles already freed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXfreeprob")]
        internal static extern Int32
                CPXfreeprob(IntPtr env, ref IntPtr lp);

        /// <summary>
        /// Also takes the handle by ref and zeroes it; the environment is closed only after its
        /// problem has been freed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXcloseCPLEX")]
        internal static extern Int32
                CPXcloseCPLEX(ref IntPtr env);

        /// <summary>
        /// Reads a problem file into lp; the callers pass a null file type, so the format is taken
        /// from the file name's extension.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXreadcopyprob")]
        internal static extern Int32
                CPXreadcopyprob(IntPtr env, IntPtr lp, string filenameStr, string filetypeStr);

        /// <summary>
        /// Presolves lp and writes the reduced problem to a file; objoffP receives the constant
        /// objective term presolve removed, which is added back to the loaded model at the end of
        /// GetPresolvedModel.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXpreslvwrite")]
        internal static extern Int32
                CPXpreslvwrite(IntPtr env, IntPtr lp, string filenameStr, ref double objoffP);

        /// <summary>
        /// Writes lp to disk; with a null file type the format again follows the extension, here
        /// ".mps".
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXwriteprob")]
        internal static extern Int32
                CPXwriteprob(IntPtr env, IntPtr lp, string filename, string filetype);

        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXchgprobname")]
        internal static extern Int32
                CPXchgprobname(IntPtr env, IntPtr lp, string probname);

        /// <summary>
        /// Fills the caller's buffer with the message text for errcode; GetPresolvedModel supplies
        /// a 1024-character StringBuilder.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllLocation, EntryPoint = "CPXgeterrorstring")]
        internal static extern IntPtr
                            CPXgeterrorstring(IntPtr env, int errcode, StringBuilder buffer);

        #endregion

        /// <summary>
        /// Sets or gets the output from the solver.
        /// </summary>
        public TextWriter Output { get; set; }

        /// <summary>
        /// A FileInfo can be supplied to make CPLEX export the created model to the supplied filename.
        /// Useful for determining the details of CPLEX's native actions.
        /// </summary>
        public FileInfo OutputFile { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes the CPLEX solver, with the supplied configuration.
        /// </summary>
        /// <param name="configuration"></param>
        public CplexSolver(SolverConfiguration configuration = null)
        {
            // A missing configuration is replaced by the CPLEX defaults, so Solve has an object to
            // read its parameters from.
            if (configuration == null)
            {
                configuration = new CplexSolverConfiguration();
            }
            // Goes through the setter, so a SolverConfiguration that is not a
            // CplexSolverConfiguration fails with InvalidCastException here; IsBusy is still
            // false, so the busy check cannot throw.
            Configuration = configuration;

            // Runs once per solver instance, before any Cplex engine is created by Solve or
            // GetPresolvedModel.
            SetupHelpers.SetPathForSolverLib("Cplex");

            IsBusy = false;
        }

        /// <summary>
        /// Initializes the CPLEX solver with the default configuration.
        /// </summary>
        public CplexSolver(): this(null){ }

        #endregion

        #region ICanManipulateTheSolver members


        /// <summary>
        /// Typed as the CPLEX subclass so Solve and GetSolution can read its own fields, such as
        /// TreeMemoryLimit and OutputFile, without casting.
        /// </summary>
        private CplexSolverConfiguration _configuration;
        /// <summary>
        /// A CplexSolverConfiguration containing Id, MaximumThreads, RunLengthMeasurement, MaximumRunLength, MaximumSolutions,
        /// Optimalitytolerance, PenaltyMethod, RandomNumberGenerator, RandomNumberGeneratorSeed, TimeLimit
        /// and a FileInfo specifying where the model should be outputted.
        /// </summary>
        public SolverConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                // Parameters are only read when Solve builds a new engine, and a run in progress
                // must not see them change, so replacing the configuration is refused while busy.
                if (IsBusy)
                {
                    throw new InvalidOperationException("solver is busy");
                }
                // The cast throws InvalidCastException for any other configuration type; null
                // passes the cast unchanged.
                _configuration = (CplexSolverConfiguration)value;
            }
        }

        /// <summary>
        /// Describes whether the solver is currently running or not.
        /// </summary>
        public bool IsBusy { get; internal set; }

        /// <summary>
        /// Aborts the solver and sets the IsBusy property to false.
        /// </summary>
        public void Abort()
        {
            // CplexAborter belongs to the engine of the current run, created in
            // ConfigureCallbacks. Abort only signals it and does not touch IsBusy itself; Solve's
            // finally clears IsBusy once Cplex.Solve returns.
            if (IsBusy)
            {
                CplexAborter.Abort();
            }
        }

        #endregion

        #region Calculation (and related) methods

        /// <summary>
        /// Removes all internally storred information about the model last solved.
        /// This should be performed if you would like to cut down on the memory consumption,
        /// and are intending to dispose the solver after the last calculation was preformed.
        /// </summary>
        public void ClearLastModel()
        {
            // Clearing is only allowed while idle, because the engine and maps are in use during a
            // solve.
            if (!IsBusy)
            {
                // Unregistering stops the old model from pushing its later changes into this
                // solver.
                if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
                Model = null;

                //Clear Cplex model
                Cplex.SetName(string.Empty);
                // Detaches the warning stream from the engine along with its name and model.
                Cplex.SetWarning(null);
                // ClearModel empties the engine but keeps it alive, so the same Cplex object is
                // reused by later calls.
                Cplex.ClearModel();
                // Fresh maps replace the old ones so that no lookup by name can return a modeling
                // object the engine no longer holds.
                VariablesInCplex = new Dictionary<string, INumVar>();
                ConstraintsInCplex = new Dictionary<string, IRange>();
            }
            else
            {
                // Raised without a message when a solve is running.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Solves the optimization model.
        /// </summary>
        /// <param name="model">The model to solve.</param>
        /// <param name="variableValues">Starting values for the variables in the model. Null gives randomly selected initial values.</param>
        /// <returns></returns>
        public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }

            Solution solution = null;
            // Taken before the model is built, so the reported wall time covers building, any
            // export and the solve itself.
            DateTime startTime = DateTime.Now;
            try
            {
                // Set before any engine work; the finally below resets it even when building or
                // solving throws.
                IsBusy = true;
                //Resolve if model was only expanded
                if (model == Model && model.NotifySolversIfModelChanges)
                {
                    // Incremental path: the same model is still registered, so its changes already
                    // reached the live engine through the ICanManipulateANativeSolver members and
                    // only new start values and a re-solve are needed.
                    SetStartingValues(variableValues);
                    solution = SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), startTime);
                    return solution;
                }
                else
                {
                    // Detaching from the previous model keeps its later change notifications from
                    // being pushed into the engine built for the new one.
                    if (Model != null && Model != null)
                    {
                        ((ICanRegisterSolvers)Model).Unregister(this);
                    }
                    // New maps for the new model; BuildUpInternalModel fills them.
                    VariablesInCplex = new Dictionary<string, INumVar>();
                    ConstraintsInCplex = new Dictionary<string, IRange>();
                    // The new model is registered so its later edits reach this solver and a
                    // following Solve can take the incremental path.
                    Model = model;
                    ((ICanRegisterSolvers)Model)?.Register(this);

                    // The previous engine is ended before a new one replaces it.
                    if (Cplex != null) Cplex.End();
                    // A brand-new engine carries none of the previous run's parameters, callbacks
                    // or objects; everything below is applied to it afresh.
                    Cplex = new Cplex();

                    if (Output != null)
                    {
                        Cplex.SetOut(Output);
                    }

                    // Only a positive limit is applied; zero or negative keeps the engine's
                    // default.
                    if (_configuration.TimeLimit > 0)
                    {
                        Cplex.SetParam(Cplex.DoubleParam.TiLim, _configuration.TimeLimit);
                    }

                    // Zero is a valid gap here (it is applied); only a negative value leaves the
                    // engine default in place.
                    if (_configuration.MIPGap >= 0)
                    {
                        Cplex.SetParam(Cplex.DoubleParam.EpGap, _configuration.MIPGap);
                    }

                    if (_configuration.MIPGapAbs >= 0)
                    {
                        Cplex.SetParam(Cplex.DoubleParam.EpAGap, _configuration.MIPGapAbs);
                    }

                    // As with the time limit, only a positive tolerance overrides the default.
                    if (_configuration.OptimalityTolerance > 0)
                    {
                        Cplex.SetParam(Cplex.DoubleParam.EpOpt, _configuration.OptimalityTolerance);
                    }

                    // Only a positive value is set as the engine's tree memory limit.
                    if (_configuration.TreeMemoryLimit > 0)
                    {
                        Cplex.SetParam(Cplex.DoubleParam.TreLim, _configuration.TreeMemoryLimit);
                    }

                    // Callbacks are attached before the model is built and solved so they are
                    // active for the whole run.
                    ConfigureCallbacks();

                    Cplex.SetName(model.Name);

                    //Build the model and solve
                    solution = GetSolution(startTime, variableValues);
                }
            }
            finally
            {
                // Also runs after the early return of the incremental path.
                IsBusy = false;
            }
            return solution;
        }

        /// <summary>
        /// Builds the model in the engine, optionally exports it, then solves; the export happens
        /// after building so the file holds the full model.
        /// </summary>
        private Solution GetSolution(DateTime overallWallTimeStart, IDictionary<string, double> variableValues = null)
        {
            BuildUpInternalModel(variableValues);

            // The solver's own OutputFile takes precedence over the one in the configuration.
            var outputFile = OutputFile ?? _configuration.OutputFile;
            if (outputFile != null)
            {
                // Concert chooses the export format from the file name's extension.
                Cplex.ExportModel(outputFile.FullName);
            }
            // The values reported are those of the variables collected by the expression visitor
            // built in BuildUpInternalModel.
            return SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), overallWallTimeStart);
        }

        /// <summary>
        /// Order matters here: variables must exist first, because start values, the expression
        /// visitor and the SOS sets all look them up by name in VariablesInCplex.
        /// </summary>
        private void BuildUpInternalModel(IDictionary<string, double> variableValues = null)
        {
            // The existing map is emptied in place; the visitor created below is handed this same
            // map.
            VariablesInCplex.Clear();
            ConstraintsInCplex = new Dictionary<string, IRange>();
            // Each model variable becomes an engine variable; Dictionary.Add throws
            // ArgumentException if two variables share a name.
            foreach (IVariable v in Model.Variables)
            {
                AddVariable(v);
            }

            SetStartingValues(variableValues);

            // A new visitor per build, holding the variable map and the current engine, translates
            // model expressions into Concert expressions.
            NumExprVisitor = new NumExprVisitor(VariablesInCplex, Cplex);

            // Ev and NumExprVisitor refer to the same object; Ev is used for translation,
            // NumExprVisitor for its AddedVariables.
            Ev = NumExprVisitor;

            // Single() throws when a model has more than one objective; with none, the engine
            // solves without an objective.
            if (Model.ObjectivesCount != 0)
            {
                Objective objective = Model.Objectives.Single();
                AddObjective(objective);
            }

            foreach (Constraint c in Model.Constraints)
            {
                AddConstraint(c);
            }
            // SOS sets are added last because they reference variables already in the map.
            AddSOSSetsFromModel();
        }

        private void AddObjective(Objective objective)
        {
            INumExpr expr = Ev.Visit(objective.Expression);
            // The objective sense is read from the model's single objective, not from the
            // argument: an underlying Sense value of 0 gives Minimize, any other value gives
            // Maximize.
            Cplex.AddObjective((byte)Model.Objectives.Single().Sense == 0 ? ILOG.Concert.ObjectiveSense.Minimize : ILOG.Concert.ObjectiveSense.Maximize, expr);
        }

        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            // Null leaves the engine's start values unchanged. Otherwise the reduced-cost, slack
            // and dual arrays passed with them are zero-filled and the range array holds nulls, so
            // only primal values are supplied. A key not in VariablesInCplex throws
            // KeyNotFoundException.
            if (variableValues != null)
            {
                // Start values are matched to variables by name: each value goes to the Cplex
                // variable its key names, in the dictionary's order.
                Cplex.SetVectors(variableValues.Values.ToArray(),
                                 new double[variableValues.Values.Count],
                                 variableValues.Keys.Select(name => VariablesInCplex[name]).ToArray(),
                                 new double[variableValues.Values.Count],
                                 new double[variableValues.Values.Count],
                                 new IRange[variableValues.Values.Count]);
            }
        }

        private void AddSOSSetsFromModel()
        {
            // Each SOS1 set becomes one native SOS1 constraint whose variables and weights are
            // paired by position.
            foreach (Dictionary<Variable, double> sos1 in Model.SOS1Sets)
            {
                // Both arrays follow the dictionary's enumeration order, and index t keeps each
                // variable aligned with its weight.
                INumVar[] reducedVars = new INumVar[sos1.Count];
                double[] reducedWeights = new double[sos1.Count];

                int t = 0;
                foreach (KeyValuePair<Variable, double> vw in sos1)
                {
                    // Lookup is by variable name, so a set naming a variable that was never added
                    // throws KeyNotFoundException.
                    reducedVars[t] = VariablesInCplex[vw.Key.Name];
                    reducedWeights[t] = vw.Value;
                    t++;
                }
                Cplex.AddSOS1(reducedVars, reducedWeights);
            }

            // SOS2 sets are converted exactly like SOS1 sets, only passed to AddSOS2.
            foreach (Dictionary<Variable, double> sos2 in Model.SOS2Sets)
            {
                INumVar[] reducedVars = new INumVar[sos2.Count];
                double[] reducedWeights = new double[sos2.Count];

                int t = 0;
                foreach (KeyValuePair<Variable, double> vw in sos2)
                {
                    reducedVars[t] = VariablesInCplex[vw.Key.Name];
                    reducedWeights[t] = vw.Value;
                    t++;
                }
                Cplex.AddSOS2(reducedVars, reducedWeights);
            }

            // Counts SOS3 sets from 1 for their constraint names: the first set becomes
            // "SOS3_Set1", the second "SOS3_Set2".
            int i = 1;
            foreach (Dictionary<Variable, double> sos3 in Model.SOS3Sets)
            {
                // An SOS3 set is not a native SOS; it becomes the equality that its members sum to
                // 1, and the weights are ignored. Members x, y, z give x + y + z == 1.
                ILinearNumExpr zSetConstraint = Cplex.LinearNumExpr(0);
                foreach (KeyValuePair<Variable, double> vw in sos3)
                {
                    zSetConstraint.AddTerm(1, VariablesInCplex[vw.Key.Name]);
                }
                // These equalities are not stored in ConstraintsInCplex, so RemoveConstraint and
                // the bound changers cannot reach them by name.
                Cplex.AddEq(zSetConstraint, 1, "SOS3_Set" + i);
                i++;
            }
        }

        private void AddConstraint(Constraint constraint)
        {
            INumExpr numExpr = Ev.Visit(constraint.Expression);
            // Equal bounds give an equality and anything else a range. LowerBound = UpperBound = 5
            // gives expr == 5; bounds 2 and 7 give 2 <= expr <= 7.
            if (constraint.LowerBound == constraint.UpperBound)
            {
                // The range is stored under the constraint's name so later bound changes and
                // removals can find it.
                ConstraintsInCplex.Add(constraint.Name, Cplex.AddEq(numExpr, constraint.UpperBound, constraint.Name));
            }
            else
            {
                ConstraintsInCplex.Add(constraint.Name, Cplex.AddRange(constraint.LowerBound, numExpr, constraint.UpperBound, constraint.Name));
            }
        }

        #endregion

        #region ICanManipulateANativeSolver members

        /// <summary>
        /// Adds the variable straight to the live engine and its name to the map, so an incremental
        /// Solve sees it.
        /// </summary>
        void ICanManipulateANativeSolver.AddVariable(IVariable variable)
        {
            AddVariable(variable);
        }

        /// <summary>
        /// Looks the range up first; an unknown name throws KeyNotFoundException before anything is
        /// removed.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveConstraint(string name)
        {
            Cplex.Remove(ConstraintsInCplex[name]);
            ConstraintsInCplex.Remove(name);
        }

        /// <summary>
        /// The engine is left untouched: the maps are dropped and the model is detached, so the
        /// next Solve of that model differs from Model and takes the full rebuild path.
        /// </summary>
        void ICanManipulateANativeSolver.RemoveVariable(string name)
        {
            VariablesInCplex = new Dictionary<string, INumVar>();
            ConstraintsInCplex = new Dictionary<string, IRange>();
            if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
            Model = null;
        }

        /// <summary>
        /// Adds the objective to the live engine with the sense of the model's single objective.
        /// </summary>
        void ICanManipulateANativeSolver.AddObjective(Objective objective)
        {
            AddObjective(objective);
        }

        void ICanManipulateANativeSolver.RemoveObjective()
        {
            // Removes whatever objective the engine currently holds.
            Cplex.Remove(Cplex.GetObjective());
        }

        void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
        {
            // The bound is changed on the Concert variable in place, so it takes effect at the
            // next solve without rebuilding.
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
            if (ConversionsInCplex.TryGetValue(VariablesInCplex[name], out conversion) && ConversionsInCplex.Remove(VariablesInCplex[name]))
                Cplex.Remove(conversion);
            // A continuous type is requested for a variable created as integer or boolean, so a
            // Float conversion is added.
            if (type.Equals(VariableType.Continuous) && !VariablesInCplex[name].Type.Equals(NumVarType.Float))
            {
                // The conversion is stored under its variable so the next type change can find and
                // remove it.
                Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Float));
            }
            else if (type.Equals(VariableType.Integer) && VariablesInCplex[name].Type.Equals(NumVarType.Float))
            {
                // A variable created as Float is made integer. Bounds exactly 0 and 1 give Bool;
                // bounds 0 and 10 give Int. Requesting the variable's own type adds nothing, which
                // leaves it at its created type.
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

        void ICanManipulateANativeSolver.ChangeConstraintLowerBound(string name, double lowerbound)
        {
            // Changes the stored range in place; only constraints added through AddConstraint are
            // reachable by name.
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

        #endregion

        #region Helpers

        /// <summary>
        /// The engine variable takes the model variable's bounds, name and the type chosen by
        /// GetType; a duplicate name throws in Dictionary.Add after the variable was created.
        /// </summary>
        private void AddVariable(IVariable variable)
        {
            var t = GetType(variable);
            INumVar v = Cplex.NumVar(variable.LowerBound, variable.UpperBound, t, variable.Name);
            VariablesInCplex.Add(variable.Name, v);
        }

        /// <summary>
        /// Continuous always maps to Float, whatever the bounds. A non-continuous variable with
        /// bounds 0 and 1 maps to Bool, and with bounds 0 and 5 to Int.
        /// </summary>
        private static NumVarType GetType(IVariable variable)
        {
            NumVarType t;
            if (variable.Type == VariableType.Continuous)
            {
                t = NumVarType.Float;
            }
            else if (variable.LowerBound == 0 && variable.UpperBound == 1)
            {
                t = NumVarType.Bool;
            }
            else
            {
                t = NumVarType.Int;
            }
            return t;
        }

        #endregion

        #region Callback methods
        /// <summary>
        /// Called for each new engine, so every full Solve gets its own callback objects.
        /// </summary>
        private void ConfigureCallbacks()
        {
            //Register callbacks
            if (Branched != null)//Log the branching operations (if requested)
            {
                // The branch callback is only attached when Branched has subscribers at this
                // moment; handlers added later get no branch events for this engine.
                CplexBranchCallback = new BranchCallback(this);
                Cplex.Use(CplexBranchCallback);
            }
            // Delegates are immutable, so the status callback receives the Status subscribers
            // present now; a null Status is passed as null.
            Cplex.Use(new StatusCallback(Status, VariablesInCplex));

            // A fresh aborter per engine lets Abort reach the run that is actually in progress.
            CplexAborter = new Cplex.Aborter();
            Cplex.Use(CplexAborter);
        }

        #endregion

        #region Private

        /// <summary>
        /// The model whose contents were last built into the engine; null after ClearLastModel or
        /// RemoveVariable.
        /// </summary>
        internal Model Model;
        internal BranchCallback CplexBranchCallback; 
        /// <summary>
        /// The current engine; ended before it is replaced and in Dispose.
        /// </summary>
        internal Cplex Cplex;
        internal Cplex.Aborter CplexAborter;
        /// <summary>
        /// Refers to the same visitor as NumExprVisitor, used through its interface for
        /// translation.
        /// </summary>
        internal IExpressionVisitor<INumExpr> Ev;

        internal NumExprVisitor NumExprVisitor;
        /// <summary>
        /// Maps each model variable name to its engine variable; shared by building, start values,
        /// SOS sets, type changes and result mapping.
        /// </summary>
        internal Dictionary<string, INumVar> VariablesInCplex = new Dictionary<string, INumVar>();
        /// <summary>
        /// Keyed by engine variable, holding at most one active type conversion for each.
        /// </summary>
        internal Dictionary<INumVar, IConversion> ConversionsInCplex = new Dictionary<INumVar, IConversion>();
        /// <summary>
        /// Maps constraint names to the ranges created by AddConstraint; set up by Solve and
        /// ClearLastModel before use.
        /// </summary>
        internal Dictionary<string, IRange> ConstraintsInCplex;

        private Solution SolveAndPrepairSolution(INumVar[] numVars, DateTime overallWallTimeStart)
        {
            // The cutoff delegate is called right before each solve, so it can supply a bound
            // known only at that time; null means no cutoff is set.
            if (((ICanSetCutOff)this).SetCutOff != null)
            {
                this.SetCutOff(((ICanSetCutOff)this).SetCutOff());
            }

            // Concert returns true when a feasible solution is available, even if optimality was
            // not proven.
            bool hasSolvedOptimizationModel = Cplex.Solve();
            var status = Cplex.GetStatus();

            // Measured from the start time passed in, which Solve captured before building.
            TimeSpan overallWallTimeElapsed = DateTime.Now - overallWallTimeStart;

            // The timing holds a single entry under the key "CPLEX".
            HashSet<TimeSpan> solveTimes = new HashSet<TimeSpan>();
            solveTimes.Add(overallWallTimeElapsed);
            Dictionary<string, IEnumerable<TimeSpan>> wallTimes = new Dictionary<string, IEnumerable<TimeSpan>>();
            wallTimes.Add("CPLEX", solveTimes);

            Solution solution;

            if (!hasSolvedOptimizationModel)
            {
                ModelStatus modelStatus;
                // Without a solution, only Infeasible and Unbounded are reported as such; any
                // other status, such as InfeasibleOrUnbounded or a limit reached without an
                // incumbent, becomes Unknown.
                if (status == Cplex.Status.Infeasible)
                {
                    modelStatus = ModelStatus.Infeasible;
                }
                else if (status == Cplex.Status.Unbounded)
                {
                    modelStatus = ModelStatus.Unbounded;
                }
                else
                {
                    modelStatus = ModelStatus.Unknown;
                }
                // No values, duals or objective are returned, but the node count still is.
                solution = new Solution(Model.Name, overallWallTimeElapsed, modelStatus, SolutionStatus.NoSolutionValues,
                    null, null, null, null, Cplex.Nnodes);
            }
            else
            {
                Dictionary<string, double> values = new Dictionary<string, double>();
                IDictionary<string, double> dualValues = null;
                Dictionary<string, double> objValues = null;

                // The objective value is keyed by the name of the model's single objective.
                if (Model.ObjectivesCount != 0)
                {
                    objValues = new Dictionary<string, double>();
                    objValues.Add(Model.Objectives.Single().Name, Cplex.GetObjValue());
                }

                // Values are fetched in one call and paired with numVars by index.
                double[] values1 = Cplex.GetValues(numVars);
                int j = 0;
                foreach (INumVar var in numVars)
                {
                    values.Add(var.Name, values1[j]);
                    j++;
                }
                // Names in the variable map that received no value are filled with NaN so each one
                // has an entry: a map with x and y and numVars with only x gives y = NaN.
                foreach (string key in VariablesInCplex.Keys.Except(values.Keys))
                {
                    values.Add(key, double.NaN);
                }

                SolutionStatus m;
                // Only a proven Optimal status is reported as optimal; any other status that still
                // produced a solution becomes Feasible.
                if (status == Cplex.Status.Optimal)
                {
                    m = SolutionStatus.Optimal;
                }
                else
                {
                    m = SolutionStatus.Feasible;
                }
                // Duals are computed after the primal values were read, because the fixed re-solve
                // inside GetDualValues replaces the engine's current solution.
                if (_configuration.CalculateDuals)
                {
                    dualValues = GetDualValues(dualValues);
                }

                solution = new Solution(Model.Name, overallWallTimeElapsed, ModelStatus.Feasible, m, values,
                    dualValues, objValues, null, Cplex.Nnodes);
                // Set last; failures to obtain the bound are ignored there.
                SetBestBoundForSolution(solution);
            }
            return solution;
        }

        /// <summary>
        /// A quadratically constrained model returns the argument unchanged (null from the caller).
        /// A continuous model yields the dual of every range. A MIP with at least one continuous
        /// variable is re-solved with its integers fixed first, and an all-integer MIP returns the
        /// argument unchanged.
        /// </summary>
        private IDictionary<string, double> GetDualValues(IDictionary<string, double> dualValues)
        {
            if (!Cplex.IsQC())
            {
                if (!Cplex.IsMIP())
                {
                    dualValues = new Dictionary<string, double>();
                    // The walk over the engine's ranges ends when Current is null.
                    System.Collections.IEnumerator enumerator = Cplex.GetRangeEnumerator();
                    enumerator.MoveNext();
                    while (enumerator.Current != null)
                    {
                        dualValues.Add(((IRange)enumerator.Current).Name, Cplex.GetDual((IRange)enumerator.Current));
                        enumerator.MoveNext();
                    }                
                }
                else if (!Model.AreAllVariablesInteger)
                {
                    dualValues = new Dictionary<string, double>();
                    // we must temporarily fix the values of the integer variables at their optimal values
                    // and then call cplex.solve() so that we can get the dual variable values.
                    TextWriter tw = Cplex.Output();
                    // The engine's output is silenced during the fixed re-solve and the previous
                    // writer restored afterwards.
                    Cplex.SetOut(null);
                    // SolveFixed re-solves with the integer variables fixed at their incumbent
                    // values, giving a continuous problem whose duals can be read.
                    Cplex.SolveFixed();
                    Cplex.SetOut(tw);
                    System.Collections.IEnumerator enumerator = Cplex.GetRangeEnumerator();
                    enumerator.MoveNext();
                    while (enumerator.Current != null)
                    {
                        dualValues.Add(((IRange)enumerator.Current).Name, Cplex.GetDual((IRange)enumerator.Current));
                        enumerator.MoveNext();
                    }
                }
            }
            return dualValues;
        }

        private void SetBestBoundForSolution(Solution solution)
        {
            try
            {
                // Reading BestObjValue can throw, for instance when no bound is available; any
                // exception leaves BestBound as it was.
                solution.BestBound = Cplex.BestObjValue;
            }
            catch (Exception)
            {
            }
        }

        private void SetCutOff(double cutoff)
        {
            // Minimizing (Sense value 0) sets the upper cutoff, maximizing the lower one.
            // Minimizing with cutoff 100 lets the engine discard nodes whose bound is worse than
            // 100.
            Cplex.SetParam((byte)Model.Objectives.Single().Sense == 0 ? Cplex.DoubleParam.CutUp : Cplex.DoubleParam.CutLo, cutoff);
        }

        /// <summary>
        /// Explicit interface property; leaving it null turns cutoffs off.
        /// </summary>
        Func<double> ICanSetCutOff.SetCutOff { get; set; }

        #endregion

        #region Presolve Code

        /// <summary>
        /// BETA - Calculates a new model without the redundant constraints and variables
        /// that Cplex identifies prior to solving the model at the root node, IE, the presolved model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public Model GetPresolvedModel(Model model)
        {
            // Prints the temporary directory to the console before any file is made there.
            Console.WriteLine(Path.GetTempPath());
            // Three unique temporary files: the built model as MPS, the presolved problem in the
            // engine's .pre format, and the presolved problem rewritten as MPS for loading.
            string modelFile = Path.GetTempPath() + Guid.NewGuid() + ".mps";
            string inputFile = Path.GetTempPath() + Guid.NewGuid() + ".mps";
            string presolvedFile = Path.GetTempPath() + Guid.NewGuid() + ".pre";

            // Clears the previous model; ClearLastModel throws if a solve is running.
            if (Model != null)
            {
                this.ClearLastModel();
            }
            // The model is set without being registered, so its later changes are not pushed to
            // this solver.
            this.Model = model;
            // The previous engine is ended before a new one replaces it.
            if (this.Cplex != null) this.Cplex.End();
            // The new engine gets no configuration parameters and no callbacks, unlike in Solve.
            this.Cplex = new Cplex();

            Cplex.SetName(model.Name);

            // Built without start values; only the model's structure is exported.
            this.BuildUpInternalModel();

            // The .mps extension makes Concert write MPS, which the native library then reads.
            Cplex.ExportModel(inputFile);

            Int32 status = -1;
            IntPtr env = IntPtr.Zero;
            IntPtr lp = IntPtr.Zero;
            double objoff = 0.0;
            try
            {

                // A separate native environment, independent of the Concert engine, does the
                // presolve.
                env = CPXopenCPLEX(ref status);
                if (env == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Error code " + status + ": Could not open CPLEX environment.");
                }

                status = -1;
                lp = CPXcreateprob(env, ref status, Guid.NewGuid().ToString());
                if (lp == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Error code " + status + ": Failed to create model.");
                }

                status = CPXreadcopyprob(env, lp, inputFile, null);
                if (status != 0)
                {
                    throw new InvalidOperationException("Error code " + status + ": Failed to import model.");
                }

                // objoff receives the constant removed by presolve; it is added back to the loaded
                // model below.
                status = CPXpreslvwrite(env, lp, presolvedFile, ref objoff);
                if (status != 0)
                {
                    StringBuilder errbuf = new StringBuilder(1024);
                    CPXgeterrorstring(env, status, errbuf);
                    Console.Error.WriteLine(errbuf);
                    if (status == 1103) // presolve failed to complete
                    {
                        Console.Error.WriteLine("It is e.g. possible that the model is solved to " +
                            "optimality during the presolve or insufficient memory exists to complete " +
                            "the loading of the presolved problem.");
                        // Returning null still runs the finally block, so the native handles are
                        // freed; ClearLastModel is skipped, leaving the built model in the engine.
                        return null;
                    }
                    throw new InvalidOperationException("Error code " + status + ": Failed to write presolved model.");
                }

                // The first round's handles are freed explicitly so errors from freeing surface as
                // exceptions instead of being ignored in finally.
                if (lp != IntPtr.Zero)
                {
                    status = CPXfreeprob(env, ref lp);
                    if (status != 0)
                    {
                        throw new InvalidOperationException("Error code " + status + ": CPXfreeprob failed");
                    }
                }

                if (env != IntPtr.Zero)
                {
                    status = CPXcloseCPLEX(ref env);
                    if (status != 0)
                    {
                        throw new InvalidOperationException("Error code " + status + ": Could not close CPLEX environment.");
                    }
                }

                // Resets the handles and status before the second round, which reads the .pre file
                // back and rewrites it as MPS.
                status = -1;
                env = IntPtr.Zero;
                lp = IntPtr.Zero;

                env = CPXopenCPLEX(ref status);
                if (env == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Error code " + status + ": Could not open CPLEX environment.");
                }

                status = -1;
                lp = CPXcreateprob(env, ref status, Guid.NewGuid().ToString());
                if (lp == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Error code " + status + ": Failed to create model.");
                }

                status = CPXreadcopyprob(env, lp, presolvedFile, null);
                if (status != 0)
                {
                    throw new InvalidOperationException("Error code " + status + ": Failed to import presolved model.");
                }

                // The presolved problem is named after the model with "presolved" appended:
                // "blend" becomes "blendpresolved".
                status = CPXchgprobname(env, lp, new StringBuilder(model.Name).Append("presolved").ToString());
                if (status != 0)
                {
                    throw new InvalidOperationException("Error code " + status + ": Failed to change the name of the presolved model.");
                }

                status = CPXwriteprob(env, lp, modelFile, null);
                if (status != 0)
                {
                    throw new InvalidOperationException("Error code " + status + ": Failed to write model to disk.");
                }

                if (lp != IntPtr.Zero)
                {
                    status = CPXfreeprob(env, ref lp);
                    if (status != 0)
                    {
                        throw new InvalidOperationException("Error code " + status + ": CPXfreeprob failed");
                    }
                }

                if (env != IntPtr.Zero)
                {
                    status = CPXcloseCPLEX(ref env);
                    if (status != 0)
                    {
                        throw new InvalidOperationException("Error code " + status + ": Could not close CPLEX environment.");
                    }
                }
            }
            finally
            {
                // The handles of a step that failed are freed here; the frees above zero them.
                if (lp != IntPtr.Zero) CPXfreeprob(env, ref lp);
                if (env != IntPtr.Zero) CPXcloseCPLEX(ref env);
            }

            // The engine's model is cleared once the native work succeeded; the temporary files
            // stay on disk.
            this.ClearLastModel();

            using (System.IO.FileStream fs = new System.IO.FileStream(modelFile, FileMode.Open))
            {
                Model presolvedModel = new Model();

                presolvedModel.Load(fs, FileType.MPS);
                // Adding objoff restores the constant presolve removed: with objoff 3.5, a
                // presolved objective x + y becomes x + y + 3.5.
                presolvedModel.Objectives.Single().Expression += objoff;

                return presolvedModel;
            }
        }

        #endregion

        #region ICplexBranchedCallback

        /// <summary>
        /// ICplexBranchedCallback - event if this class/model (optimization) contains branching.
        /// </summary>
        public event EventHandler<Optimization.Solver.Cplex.CplexBranchingEventArgs> Branched;
        /// <summary>
        /// Internal, so only code in this assembly raises Branched; with no subscribers nothing
        /// happens.
        /// </summary>
        internal void OnBranched(Optimization.Solver.Cplex.CplexBranchingEventArgs e)
        {
            if (Branched != null)
            {
                Branched(this, e);
            }
        }
        #endregion

        #region IStatus

        /// <summary>
        /// Subscribers present when a solve configures its callbacks are the ones passed to the
        /// status callback for that run.
        /// </summary>
        public event Action<StatusInfo> Status;

        #endregion

        #region IDisposable

        /// <summary>
        /// Ends the current engine and skips finalization; the native handles of GetPresolvedModel
        /// are freed there, not here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With false nothing is released; only the true path ends the engine.
        /// </summary>
        protected void Dispose(bool freeManagedObjectsAlso)
        {
            if (freeManagedObjectsAlso && Cplex != null)
            {
                Cplex.End();
            }
        }
        #endregion
    }
    #endregion

    #region CplexSolverConfiguration

    /// <summary>
    /// Sets the configurable values for the 12.5 version of IBM ILOG's Cplex solver.
    /// </summary>
    public class CplexSolverConfiguration : SolverConfiguration
    {
        /// <summary>
        /// A FileInfo can be supplied to make CPLEX export the created model to the supplied filename.
        /// Useful for determining the details of CPLEX's native actions.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public FileInfo OutputFile { get; set; }

        /// <summary>
        /// Sets the amount of RAM(in mebibytes) that this solver should use.
        /// </summary>
        public double TreeMemoryLimit { get; set; }
    }
    #endregion
}
