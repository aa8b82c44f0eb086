/*
 * Solves the library's Model objects with the CPLEX Concert engine and turns the engine's results
 * into Solution objects. Solve takes one of two paths. When the same model is passed again and
 * that model notifies its solvers of changes, the existing engine is reused: only the start values
 * are set before solving again. Otherwise a new engine is built with configuration parameters,
 * callbacks, variables, objective, constraints and SOS sets, then optionally exported and solved.
 * Name-keyed dictionaries mirror the engine's variables and constraints so the
 * ICanManipulateANativeSolver members can edit it in place. GetPresolvedModel runs CPLEX presolve
 * through the native C library and loads the result back as a new Model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Optimization.Interfaces;
using Optimization.Solver.Interfaces;
using ILOG.Concert;
using ILOG.CPLEX;
using Optimization.Solver.Cplex;

namespace Optimization.Solver.Cplex11
{
    using Cplex = ILOG.CPLEX.Cplex;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    [Solver(SolverName = "Cplex", Version = "11", SolverConfiguration = typeof(CplexSolverConfiguration))]
    public class CplexSolver : ICanManipulateANativeSolver, ICanSetCutOff, ISolver, ICanSolve<Model, Solution>,
        IAbortable, ICplexBranchedCallback, IStatus<StatusInfo>, IDisposable
    {
        /// <summary>
        /// The last model built into the engine. Solve compares it by reference to decide whether
        /// the incremental path applies, and it is registered with that model until replaced or
        /// cleared.
        /// </summary>
        internal Model Model;
        internal BranchCallback CplexBranchCallback;
        /// <summary>
        /// The Concert engine. Each fresh Solve or GetPresolvedModel ends the previous one and
        /// creates a new one, so parameters and callbacks set on it last only until then.
        /// </summary>
        internal Cplex Cplex;
        /// <summary>
        /// Created anew in ConfigureCallbacks on every fresh Solve; Abort signals whichever aborter
        /// is current.
        /// </summary>
        internal Cplex.Aborter CplexAborter;
        /// <summary>
        /// The same object as NumExprVisitor, seen through the interface used to translate
        /// objective and constraint expressions.
        /// </summary>
        internal IExpressionVisitor<INumExpr> Ev;
        internal NumExprVisitor NumExprVisitor;
        /// <summary>
        /// Maps model variable names to engine variables. Expression translation, start values, SOS
        /// sets and the bound and type edits all look variables up here by name, so a missing name
        /// throws KeyNotFoundException.
        /// </summary>
        internal Dictionary<string, INumVar> VariablesInCplex = new Dictionary<string, INumVar>();
        /// <summary>
        /// Holds at most one active type conversion per engine variable, so ChangeVariableType can
        /// remove it before applying another.
        /// </summary>
        internal Dictionary<INumVar, IConversion> ConversionsInCplex = new Dictionary<INumVar, IConversion>();
        /// <summary>
        /// Constraints added through AddConstraint, keyed by name. SOS3 equalities are not entered
        /// here, so RemoveConstraint cannot reach them.
        /// </summary>
        internal Dictionary<string, IRange> ConstraintsInCplex;
        #region NativeMethods
        private const string DllLocation = "Cplex11.dll";

        /// <summary>
        /// Native C entry points used only by GetPresolvedModel. The create and open calls report
        /// their status through the ref argument; the int-returning calls are treated as failed
        /// whenever they return nonzero.
        /// </summary>
        [DllImport(DllLocation, EntryPoint = "CPXopenCPLEX")]
        static internal extern IntPtr CPXopenCPLEX(ref int statusP);

        [DllImport(DllLocation, EntryPoint = "CPXcreateprob")]
        static internal extern IntPtr CPXcreateprob(IntPtr env, ref int status, string name);

        [DllImport(DllLocation, EntryPoint = "CPXfreeprob")]
        static internal extern int CPXfreeprob(IntPtr env, ref IntPtr lp);

        [DllImport(DllLocation, EntryPoint = "CPXcloseCPLEX")]
        static internal extern int CPXcloseCPLEX(ref IntPtr env);

        [DllImport(DllLocation, EntryPoint = "CPXreadcopyprob")]
        static internal extern int CPXreadcopyprob(IntPtr env, IntPtr lp, string filenameStr, string filetypeStr);

        [DllImport(DllLocation, EntryPoint = "CPXpreslvwrite")]
        static internal extern int CPXpreslvwrite(IntPtr env, IntPtr lp, string filenameStr, ref double objoffP);

        [DllImport(DllLocation, EntryPoint = "CPXwriteprob")]
        static internal extern int CPXwriteprob(IntPtr env, IntPtr lp, string filename, string filetype);

        [DllImport(DllLocation, EntryPoint = "CPXchgprobname")]
        static internal extern int CPXchgprobname(IntPtr env, IntPtr lp, string probname);

        [DllImportAttribute(DllLocation, EntryPoint = "CPXgeterrorstring")]
        static internal extern IntPtr CPXgeterrorstring(IntPtr env, int errcode, System.Text.StringBuilder buffer);
        #endregion

        
        /// <summary>
        /// When set, each fresh Solve routes the engine log here through SetOut; the incremental
        /// path keeps whatever writer the engine already has.
        /// </summary>
        public TextWriter Output
        {
            get;
            set;
        }

        /// <summary>
        /// If set, an extended MPS file will be written of the computed model. Even a model containing SOS constraints is output.
        /// This is also the case when the model is developed within OptimizedLibrary but outputted by CPLEX. 
        /// In the case of non-integer SOS sets, the approximation of the original model is exported.
        /// </summary>
        public FileInfo OutputFile
        {
            get;
            set;
        }

        public CplexSolver(SolverConfiguration configuration = null)
        {
            // A null argument falls back to a default CplexSolverConfiguration, so _configuration
            // is never null after construction.
            if (configuration == null) configuration = new CplexSolverConfiguration();
            Configuration = configuration;

            //Adding unmanaged assemblies
            SetupHelpers.SetPathForSolverLib("Cplex");

            IsBusy = false;
        }

        public CplexSolver() : this(null)
        {
        }

        public SolverConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                if (IsBusy) throw new InvalidOperationException("solver is busy");
                // The cast means any SolverConfiguration that is not a CplexSolverConfiguration
                // throws InvalidCastException, both here and in the constructor.
                _configuration = (CplexSolverConfiguration)value;
            }
        }

        /// <summary>
        /// True only while Solve runs, including the incremental path, because the finally in Solve
        /// resets it on every exit.
        /// </summary>
        public bool IsBusy { get; internal set; }

        #region ICanAbort implementation
        public void Abort()
        {
            // When idle, CplexAborter may be null or belong to a finished solve, so the call is
            // made only while a solve is running.
            if (IsBusy)
            {
                CplexAborter.Abort();
            }
        }

        /// <summary>
        /// Detaches the solver from its model and empties the engine's model while keeping the
        /// engine itself. Because Model becomes null, the next Solve always builds from scratch.
        /// </summary>
        public void ClearLastModel()
        {
            if (!IsBusy)
            {
                if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
                Model = null;
                Cplex.SetName("");
                Cplex.SetWarning(null);
                Cplex.ClearModel();
                VariablesInCplex = new Dictionary<string, INumVar>();
                ConstraintsInCplex = new Dictionary<string, IRange>();
            }
            else
                throw new InvalidOperationException();
        }
        #endregion

        private CplexSolverConfiguration _configuration;

        #region ICanSolve<Model,Solution> implementation
        public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (IsBusy) throw new InvalidOperationException("solver is busy");

            Solution returnSolution = null;
            // Taken before any build work, so the reported solve time covers engine setup, model
            // build-up and export as well as the solve itself.
            DateTime overallWallTimeStart = DateTime.Now;
            try
            {
                IsBusy = true;

                // Incremental path: the engine already holds this model, and the model's change
                // notifications are expected to have kept it current. Only start values and the
                // cutoff are reapplied; callbacks and parameters stay as set by the last fresh
                // Solve.
                if ((model == Model) && (model.NotifySolversIfModelChanges))
                {
                    SetStartingValues(variableValues);
                    return SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), overallWallTimeStart);

                }
                if (Model != null)
                {
                    // The old model must be unregistered before the reference is overwritten;
                    // otherwise it would keep this solver registered.
                    if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
                }
                VariablesInCplex = new Dictionary<string, INumVar>();
                ConstraintsInCplex = new Dictionary<string, IRange>();

                Model = model;

                // Registration, together with NotifySolversIfModelChanges, is what lets a later
                // Solve with this same model take the incremental path.
                if (Model != null) ((ICanRegisterSolvers)Model).Register(this);
                //Here we only support models with one objective, see docs
                // The previous engine is ended before a new one replaces it.
                if (Cplex != null) Cplex.End();
                Cplex = new Cplex();

                if (Output != null)
                    Cplex.SetOut(Output);

                // Time and memory limits are applied only when positive. The gap settings are
                // applied when zero or above, so a negative value keeps the engine default while 0
                // demands an exact gap. For example, a MIPGap of -1 leaves EpGap unchanged, and a
                // MIPGap of 0 sets it to 0.
                if (_configuration.TimeLimit > 0)
                    Cplex.SetParam(Cplex.DoubleParam.TiLim, _configuration.TimeLimit);

                if (_configuration.MIPGap >= 0)
                    Cplex.SetParam(Cplex.DoubleParam.EpGap, _configuration.MIPGap);

                if (_configuration.MIPGapAbs >= 0)
                    Cplex.SetParam(Cplex.DoubleParam.EpAGap, _configuration.MIPGapAbs);

                if (_configuration.OptimalityTolerance > 0)
                    Cplex.SetParam(Cplex.DoubleParam.EpOpt, _configuration.OptimalityTolerance);

                if (_configuration.TreeMemoryLimit > 0)
                    Cplex.SetParam(Cplex.DoubleParam.TreLim, _configuration.TreeMemoryLimit);

                // Callbacks must be attached before solving; the status callback is given the
                // dictionary that BuildUpInternalModel then fills.
                ConfigureCallbacks();

                Cplex.SetName(model.Name);

                returnSolution = GetSolution(overallWallTimeStart, variableValues);
            }
            finally
            {
                IsBusy = false;
            }
            return returnSolution;
        }

        /// <summary>
        /// Builds the model into the current engine, exports it if a file is configured, and solves
        /// it. The solver's own OutputFile takes precedence over the one in the configuration.
        /// </summary>
        private Solution GetSolution(DateTime overallWallTimeStart, IDictionary<string, double> variableValues = null)
        {
            //Building up the model
            BuildUpInternalModel(variableValues);

            //Outputting the solver specific model
            var outputFile = OutputFile ?? _configuration.OutputFile;
            if (outputFile != null) Cplex.ExportModel(outputFile.FullName);

            //Solve the model, retrive and prepair the solution
            return SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), overallWallTimeStart);
        }

        /// <summary>
        /// Order matters. Variables must exist before start values and expression translation can
        /// look them up, and SOS sets are added last because they also resolve variables by name.
        /// </summary>
        private void BuildUpInternalModel(IDictionary<string, double> variableValues = null)
        {
            // The dictionary is cleared in place rather than replaced, because ConfigureCallbacks
            // has already handed this instance to the status callback; a new instance would leave
            // the callback watching an empty map.
            VariablesInCplex.Clear();
            ConstraintsInCplex = new Dictionary<string, IRange>();

            //Variables
            foreach (var v in Model.Variables)
                AddVariable(v);

            //starting values
            SetStartingValues(variableValues);

            NumExprVisitor = new NumExprVisitor(VariablesInCplex, Cplex);
            Ev = NumExprVisitor;

            //Set objective

            //if model dont ha an objective, it will be passed as a feacibility problem

            if (Model.ObjectivesCount != 0)
            {
                // Single() throws InvalidOperationException if the model has more than one
                // objective. With none, the problem is solved for feasibility only.
                var objective = Model.Objectives.Single();
                AddObjective(objective);
            }
   
            foreach (var c in Model.Constraints)
                AddConstraint(c);

            //SOS 1,2,3
            AddSOSSetsFromModel();
        }

        private void AddObjective(Objective objective)
        {
            var objectiveExpr = Ev.Visit(objective.Expression);
            // The sense is read from the model's single objective, not from the argument. A sense
            // byte of 0 minimizes and any other value maximizes, even when the objective arrives
            // through ICanManipulateANativeSolver.AddObjective.
            Cplex.AddObjective((byte)Model.Objectives.Single().Sense == 0? ILOG.Concert.ObjectiveSense.Minimize : ILOG.Concert.ObjectiveSense.Maximize, objectiveExpr);
        }

        private void SetStartingValues(IDictionary<string, double> variableValues)
        {
            if (variableValues != null)
            {
                // Each value goes to the Cplex variable of its name, so the dictionary may name
                // some variables in any order; the zero-filled arrays supply empty reduced costs,
                // slacks and duals of the same length.
                var variables = variableValues.Keys.Select(name => VariablesInCplex[name]).ToArray();
                var values = variableValues.Values.ToArray();
                Cplex.SetVectors(values, new double[variableValues.Values.Count], variables, new double[variableValues.Values.Count], new double[variableValues.Values.Count], new IRange[variableValues.Values.Count]);
            }
        }

        /// <summary>
        /// SOS1 and SOS2 sets are passed with each member's value as its weight, in the set's
        /// enumeration order. Each SOS3 set becomes an equality forcing its members to sum to 1,
        /// named by a running counter. For example, the second SOS3 set {a, b} becomes a + b == 1
        /// named "SOS3_Set2".
        /// </summary>
        private void AddSOSSetsFromModel()
        {
            foreach (var set in Model.SOS1Sets)
            {
                INumVar[] variables = new INumVar[set.Count];
                double[] weights = new double[set.Count];
                int count = 0;
                foreach (var item in set)
                {
                    variables[count] = VariablesInCplex[item.Key.Name];
                    weights[count] = item.Value;
                    count++;
                }
                Cplex.AddSOS1(variables, weights);
            }

            foreach (var set in Model.SOS2Sets)
            {
                INumVar[] variables = new INumVar[set.Count];
                double[] weights = new double[set.Count];
                int count = 0;
                foreach (var item in set)
                {
                    variables[count] = VariablesInCplex[item.Key.Name];
                    weights[count] = item.Value;
                    count++;
                }
                Cplex.AddSOS2(variables, weights);
            }

            int sos3Number = 1;
            foreach (var set in Model.SOS3Sets)
            {
                ILinearNumExpr expr = Cplex.LinearNumExpr(0);
                foreach (var item in set)
                {
                    expr.AddTerm(1, VariablesInCplex[item.Key.Name]);
                }
                Cplex.AddEq(expr, 1, "SOS3_Set" + sos3Number);
                sos3Number++;
            }
        }

        private void AddConstraint(Constraint constraint)
        {
            var expr = Ev.Visit(constraint.Expression);
            // Equal bounds produce an equality at that value; otherwise a two-sided range is used.
            // For example, bounds 5 and 5 give expr == 5, while 0 and 10 give 0 <= expr <= 10. A
            // repeated constraint name throws from Dictionary.Add after the engine has already
            // received the constraint.
            if (constraint.LowerBound == constraint.UpperBound)
            {
                ConstraintsInCplex.Add(constraint.Name, Cplex.AddEq(expr, constraint.UpperBound, constraint.Name));
            }
            else
                ConstraintsInCplex.Add(constraint.Name, Cplex.AddRange(constraint.LowerBound, expr, constraint.UpperBound, constraint.Name));
        }

        #endregion
        #region ICanManipulateANativeSolver implementation

        void ICanManipulateANativeSolver.AddVariable(IVariable variable)
        {
            AddVariable(variable);
        }

        void ICanManipulateANativeSolver.RemoveConstraint(string name)
        {
            // The engine object is removed first, then the name mapping; an unknown name throws
            // KeyNotFoundException before either step happens.
            Cplex.Remove(ConstraintsInCplex[name]);
            ConstraintsInCplex.Remove(name);
        }

        void ICanManipulateANativeSolver.RemoveVariable(string name)
        {
            // Removing a variable drops the whole mirrored state and leaves the model, so the
            // next Solve rebuilds from scratch instead of taking the incremental path.
            VariablesInCplex = new Dictionary<string, INumVar>();
            ConstraintsInCplex = new Dictionary<string, IRange>();
            if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
            Model = null;
        }

        void ICanManipulateANativeSolver.AddObjective(Objective objective)
        {
            AddObjective(objective);
        }

        void ICanManipulateANativeSolver.RemoveObjective()
        {
            // Removes whatever objective the engine currently holds, so a later AddObjective does
            // not stack a second one.
            Cplex.Remove(Cplex.GetObjective());
        }

        void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
        {
            // Bound edits go straight to the engine variable and take effect on the next solve
            // without a rebuild.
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
            // Example: an Int variable that was converted to Float and is now asked to be Integer
            // first loses the Float conversion. Its own Type is Int, so no new conversion is added
            // and it is integer again. A Float variable with bounds 0 and 1 asked to be Integer
            // gets a Bool conversion; with bounds 0 and 5 it gets an Int conversion.
            if (ConversionsInCplex.TryGetValue(VariablesInCplex[name], out conversion) && ConversionsInCplex.Remove(VariablesInCplex[name]))
                Cplex.Remove(conversion);
            if (type.Equals(VariableType.Continuous) && !(VariablesInCplex[name].Type).Equals(NumVarType.Float))
                Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Float));
            else if (type.Equals(VariableType.Integer) && (VariablesInCplex[name].Type).Equals(NumVarType.Float))
                    if (VariablesInCplex[name].LB == 0 && VariablesInCplex[name].UB == 1)
                        Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Bool));
                    else
                        Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Int));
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

        
        #endregion
        #region Helper methods
        private void AddVariable(IVariable variable)
        {
            var type = GetType(variable);

            // The engine variable carries the model name, and SolveAndPrepairSolution later uses
            // that name as the key for its value. A duplicate name throws from Dictionary.Add.
            var cplexVar = Cplex.NumVar(variable.LowerBound, variable.UpperBound, type, variable.Name);

            VariablesInCplex.Add(variable.Name, cplexVar);
        }

        /// <summary>
        /// Any type other than Continuous becomes integral, and a 0 to 1 range is treated as
        /// binary. For example, bounds 0 and 1 give Bool, while bounds 0 and 3 or -1 and 1 give
        /// Int.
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
            // The branch callback is installed only if Branched has handlers when a fresh Solve
            // runs. Handlers attached later take effect only after the next fresh Solve.
            if (Branched != null)
            {
                //Setup branched callback
                CplexBranchCallback = new BranchCallback(this);
                Cplex.Use(CplexBranchCallback);
            }
            //configure statuscallback
            Cplex.Use(new StatusCallback(Status, VariablesInCplex));

            //Aborter
            CplexAborter = new Cplex.Aborter();
            Cplex.Use(CplexAborter);
        }

        /// <summary>
        /// The cutoff function, if any, is evaluated before every solve, including incremental
        /// ones. Only variables in numVars receive solver values. Every other mapped variable is
        /// reported as NaN; for example, with x, y and z mapped but only x and y added by the
        /// visitor, z is NaN.
        /// </summary>
        private Solution SolveAndPrepairSolution(INumVar[] numVars, DateTime overallWallTimeStart)
        {
            //Setting cutoff of the solution
            if (((ICanSetCutOff)this).SetCutOff != null) SetCutOff(((ICanSetCutOff)this).SetCutOff());

            //Solve the model
            var feasible = Cplex.Solve();

            //Retrive status and walltime for solving
            var cplexstatus = Cplex.GetStatus();
            var totalSolveTime = DateTime.Now - overallWallTimeStart;
            var solveTimes = new HashSet<TimeSpan>(); solveTimes.Add(totalSolveTime);
            var wallTimes = new Dictionary<string, IEnumerable<TimeSpan>>(); wallTimes.Add("CPLEX", solveTimes);

            Solution solution;
            // Without a feasible solution only the status is mapped: Infeasible and Unbounded
            // carry over and anything else is Unknown. No values are returned, but the node count
            // is still reported.
            if (!feasible)
            {
                ModelStatus status;

                if (cplexstatus == Cplex.Status.Infeasible)
                    status = ModelStatus.Infeasible;
                else if (cplexstatus == Cplex.Status.Unbounded)
                    status = ModelStatus.Unbounded;
                else
                    status = ModelStatus.Unknown;

                solution = new Solution(Model.Name, totalSolveTime, status, SolutionStatus.NoSolutionValues, null, null, null,null, Cplex.Nnodes);
            }
            else
            {
                var variableValues = new Dictionary<string, double>();
                Dictionary<string, double> objectiveValues = null;
                IDictionary<string, double> dualValues = null;

                if (Model.ObjectivesCount != 0)
                {
                    objectiveValues = new Dictionary<string, double>();
                    // The objective value is keyed by the objective's name and is present only
                    // when the model has an objective.
                    objectiveValues.Add(Model.Objectives.Single().Name, Cplex.GetObjValue());
                }


                double[] solutionArray = Cplex.GetValues(numVars);
                int count = 0;
                foreach (INumVar var in numVars)
                {
                    variableValues.Add(var.Name, solutionArray[count]);
                    count++;
                }
                var missings = VariablesInCplex.Keys.Except(variableValues.Keys);
                foreach (var missing in missings)
                    variableValues.Add(missing, double.NaN);

                SolutionStatus sStatus;

                // Any feasible result other than a proven optimum, such as a time-limit stop with
                // an incumbent, is reported as Feasible.
                if (cplexstatus == Cplex.Status.Optimal)
                    sStatus = SolutionStatus.Optimal;
                else
                    sStatus = SolutionStatus.Feasible;

                if(_configuration.CalculateDuals)dualValues = GetDualValues(dualValues);
                
                solution = new Solution(Model.Name,
                                                totalSolveTime,
                                                ModelStatus.Feasible,
                                                sStatus,
                                                variableValues,
                                                dualValues,
                                                objectiveValues,
                                                null,
                                                Cplex.Nnodes);

                SetBestBoundForSolution(solution);

            }
            
            return solution;
        }

        /// <summary>
        /// Quadratically constrained problems return the argument unchanged, which is null as
        /// called. Continuous LPs read the dual of every range directly. MIPs with some continuous
        /// variables first solve the fixed LP around the incumbent, with output muted, and then
        /// read duals. Pure integer models also return null.
        /// </summary>
        private IDictionary<string,double>
            GetDualValues(IDictionary<string, double> dualValues)
        {

            if (!Cplex.IsQC())
                if (!Cplex.IsMIP())
                {
                    dualValues = new Dictionary<string, double>();
                    IEnumerator enumerator = Cplex.GetRangeEnumerator();
                    enumerator.MoveNext();
                    // Each range is read after MoveNext, and the loop stops when Current becomes
                    // null, so every range the engine holds is visited, including SOS3 equalities.
                    while (enumerator.Current != null)
                    {
                        dualValues.Add(((IRange)enumerator.Current).Name, Cplex.GetDual(((IRange)enumerator.Current)));
                        enumerator.MoveNext();
                    }
                }
                else if (!Model.AreAllVariablesInteger)
                {
                    dualValues = new Dictionary<string, double>();
                    var tw = Cplex.Output();
                    // The log writer is saved and restored so the fixed LP solve adds nothing to
                    // the configured output.
                    Cplex.SetOut(null);
                    Cplex.SolveFixed();
                    Cplex.SetOut(tw);
                    IEnumerator enumerator = Cplex.GetRangeEnumerator();
                    enumerator.MoveNext();
                    while (enumerator.Current != null)
                    {
                        dualValues.Add(((IRange)enumerator.Current).Name, Cplex.GetDual(((IRange)enumerator.Current)));
                        enumerator.MoveNext();
                    }
                }
            return dualValues;
        }

        private void SetBestBoundForSolution(Solution solution)
        {
            //best Objective Value
            try
            {
                // If the engine cannot supply a best bound, the exception is discarded and
                // BestBound keeps its default.
                solution.BestBound = Cplex.BestObjValue;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region ICanSetCutOff implementation

        /// <summary>
        /// Sets the cut off of the solution.
        /// </summary>
        /// <value>The cut off.</value>
        Func<double> ICanSetCutOff.SetCutOff { get; set; }

        private void SetCutOff(double cutoff)
        {
            // When minimizing, the cutoff is an upper limit on the objective; when maximizing, it
            // is a lower limit. Single() throws if the model has no objective or more than one.
            Cplex.SetParam((byte)Model.Objectives.Single().Sense == 0 ? Cplex.DoubleParam.CutUp : Cplex.DoubleParam.CutLo, cutoff);
        }

        #endregion

        /// <summary>
        /// Builds the model in a fresh engine, exports it to a temporary MPS file, and presolves it
        /// in one native environment. The presolved file is then reformatted as MPS in a second
        /// environment, loaded into a new Model, and the presolve objective offset is added back. A
        /// model that presolve reports as infeasible yields null. The engine is cleared afterwards,
        /// and IsBusy is never set here.
        /// </summary>
        public Model GetPresolvedModel(Model model)
        {  
            Console.WriteLine(Path.GetTempPath());
            var modelFile = Path.GetTempPath()+Guid.NewGuid()+".mps";
            var inputFile = Path.GetTempPath()+Guid.NewGuid() +".mps";
            var presolvedFile = Path.GetTempPath()+Guid.NewGuid() +".pre";

            if (Model != null)
            {
                // ClearLastModel throws if a Solve is running, which stops this method from
                // replacing the engine mid-solve.
                ClearLastModel();
            }   

            Model = model;  
                
            // The previous engine is ended before a new one replaces it.
            if (Cplex != null) Cplex.End();
            Cplex = new Cplex();
            Cplex.SetName(model.Name);

            //Building up the model
            BuildUpInternalModel();

            // The export is the only input for the native library, which has no access to the
            // Concert objects.
            Cplex.ExportModel(inputFile);

            //Create a model using Cplex Native methods
            #region NativeSolver

            int returnValue = -1;
            IntPtr _cpxEnv = IntPtr.Zero;
            IntPtr _cpxMdl = IntPtr.Zero;
            double obj = 0.0;
            try
            {

                _cpxEnv = CPXopenCPLEX(ref returnValue);
                if (_cpxEnv == IntPtr.Zero)
                    throw new InvalidOperationException("Error code " + returnValue + ": Could not open CPLEX environment.");

                // The status is reset before each native call so a stale value is never reported
                // in an error message.
                returnValue = -1;
                _cpxMdl = CPXcreateprob(_cpxEnv, ref (returnValue),
                                       Guid.NewGuid().ToString());
                if (_cpxMdl == IntPtr.Zero)
                    throw new InvalidOperationException("Error code " + returnValue + ": Failed to create model.");

                returnValue = CPXreadcopyprob(_cpxEnv, _cpxMdl, inputFile, null);
                if (returnValue != 0)
                    throw new InvalidOperationException("Error code " + returnValue + ": Failed to import model.");

                // obj receives the constant objective offset that presolve removes; it is added
                // back to the loaded objective at the end.
                returnValue = CPXpreslvwrite(_cpxEnv, _cpxMdl, presolvedFile, ref obj);
                if (returnValue != 0)
                {
                    var builder = new System.Text.StringBuilder(1024);
                    CPXgeterrorstring(_cpxEnv, returnValue, builder);
                    Console.Error.WriteLine(builder);
                    // Only this one failure code yields null instead of an exception; the environment
                    // and problem opened above are freed by the finally below.
                    if (returnValue == 1103) // CPXERR_PRESLV_INFEAS
                    {
                        Console.Error.WriteLine("It is e.g. possible that the model is solved to optimality during the presolve or insufficient memory exists to complete the loading of the presolved problem.");
                        return null;
                    } 
                    else
                        throw new InvalidOperationException("Error code " + returnValue + ": Failed to write presolved model.");
                }

                // The first environment is closed before the presolved file is read, so the second
                // read starts in a fresh environment.
                if (_cpxMdl != IntPtr.Zero)
                {
                    returnValue = CPXfreeprob(_cpxEnv, ref (_cpxMdl));
                    if (returnValue != 0)
                        throw new InvalidOperationException("Error code " + returnValue + ": CPXfreeprob failed");
                }
                if (_cpxEnv != IntPtr.Zero)
                {
                    returnValue = CPXcloseCPLEX(ref (_cpxEnv));
                    if (returnValue != 0)
                        throw new InvalidOperationException("Error code " + returnValue + ": Could not close CPLEX environment.");
                }
          
                        returnValue = -1;
            _cpxEnv = IntPtr.Zero;
            _cpxMdl = IntPtr.Zero;

            _cpxEnv = CPXopenCPLEX(ref returnValue);
            if (_cpxEnv == IntPtr.Zero)
                throw new InvalidOperationException("Error code " + returnValue + ": Could not open CPLEX environment.");

            returnValue = -1;
            _cpxMdl = CPXcreateprob(_cpxEnv, ref returnValue,
                                   Guid.NewGuid().ToString());
            if (_cpxMdl == IntPtr.Zero)
                throw new InvalidOperationException("Error code " + returnValue + ": Failed to create model.");

            // A null file type lets CPLEX choose the format from the file extension, here ".pre"
            // for reading and ".mps" for writing.
            returnValue = CPXreadcopyprob(_cpxEnv, _cpxMdl, presolvedFile, null);
            if (returnValue != 0)
                throw new InvalidOperationException("Error code " + returnValue + ": Failed to import presolved model.");

            // The presolved model takes the original name with "presolved" appended, for example
            // "diet" becomes "dietpresolved".
            returnValue = CPXchgprobname(_cpxEnv, _cpxMdl, new System.Text.StringBuilder(model.Name).Append("presolved").ToString());
            if (returnValue != 0)
                throw new InvalidOperationException("Error code " + returnValue + ": Failed to change the name of the presolved model.");

            returnValue = CPXwriteprob(_cpxEnv, _cpxMdl, modelFile, null);

            if (returnValue != 0)
                throw new InvalidOperationException("Error code " + returnValue + ": Failed to write model to disk.");

            if (_cpxMdl != IntPtr.Zero)
            {
                returnValue = CPXfreeprob(_cpxEnv, ref (_cpxMdl));
                if (returnValue != 0)
                    throw new InvalidOperationException("Error code " + returnValue + ": CPXfreeprob failed");
            }
            if (_cpxEnv != IntPtr.Zero)
            {
                returnValue = CPXcloseCPLEX(ref (_cpxEnv));
                if (returnValue != 0)
                    throw new InvalidOperationException("Error code " + returnValue + ": Could not close CPLEX environment.");
            }
            }
            finally
            {
                // The handles of a step that failed are freed here; the frees above zero them.
                if (_cpxMdl != IntPtr.Zero) CPXfreeprob(_cpxEnv, ref _cpxMdl);
                if (_cpxEnv != IntPtr.Zero) CPXcloseCPLEX(ref _cpxEnv);
            }


            #endregion

        // The Concert model was needed only for the export. Clearing it leaves Model null, so the
        // next Solve builds from scratch.
        ClearLastModel();
        using (var stream = new FileStream(modelFile, FileMode.Open))
        {
            var returnModel = new Model();
            returnModel.Load(stream, FileType.MPS);
            // Single() requires the loaded file to hold exactly one objective. The offset returned
            // by presolve is added to its expression, restoring the original objective values.
            returnModel.Objectives.Single().Expression += obj;

            return returnModel;
        }
        }

        #region Event ICplexBranchedCallback implementations
        public event EventHandler<CplexBranchingEventArgs> Branched;

        internal void OnBranched(CplexBranchingEventArgs e)
        {
            // The handler is copied to a local first, so a concurrent unsubscribe between the null
            // check and the call cannot cause a NullReferenceException.
            var handler = Branched;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region IStatus implementation
        public event Action<StatusInfo> Status;
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Releases unmanaged and maybe also managed resources
        /// </summary>
        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        /// <param name="freeManagedObjectsAlso"></param>
        protected void Dispose(bool freeManagedObjectsAlso)
        {
            // Only the Concert engine is ended. Dispose(false) does nothing, and no native handles
            // outlive GetPresolvedModel.
            if (freeManagedObjectsAlso && Cplex != null)
            {
                Cplex.End(); 
            }
        }
        #endregion
    }
}
