/*
 * Solves a Model with the ILOG CPLEX engine and returns the result as a Solution. Solve registers
 * this solver with the model, starts a fresh engine, applies the configured parameters and
 * callbacks, and loads variables, objective, constraints and SOS sets. It then solves and reads
 * values, statuses, duals and the best bound back by name. VariablesInCplex and ConstraintsInCplex
 * map names to engine objects and are shared by the build, the starting values, the
 * ICanManipulateANativeSolver methods that edit the loaded engine model in place, and the result
 * extraction. When the same model is passed again and it notifies solvers of changes, Solve only
 * re-solves the engine it already holds. GetPresolvedModel uses the native C library to presolve
 * an exported copy and loads the result back as a new Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.ServiceModel;

using ILOG.Concert;
using ILOG.CPLEX;
using Optimization.Interfaces;
using Optimization.Solver.Cplex;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Cplex126
{
	/// <summary>
	/// WCF hosts one instance for every call, so all fields here are shared across calls and IsBusy
	/// is what rejects an overlapping Solve.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	[SolverAttribute( SolverName = "Cplex", Version="12.6", SolverConfiguration=typeof(CplexSolverConfiguration))]
	public class CplexSolver : ICanManipulateANativeSolver, ICanSetCutOff, ISolver, ICanSolve<Model, Solution>, IAbortable, ICplexBranchedCallback, IStatus<StatusInfo>, IDisposable
	{
		/// <summary>
		/// Library name the DllImport declarations below bind to; GetPresolvedModel is the only
		/// user of those functions.
		/// </summary>
		private const string DllLocation = "Cplex126.dll";

		#region public
		#region functions
		/// <summary>
		/// A null configuration is replaced by a default CplexSolverConfiguration; any other type
		/// than CplexSolverConfiguration fails the cast in the Configuration setter.
		/// </summary>
		public CplexSolver(SolverConfiguration configuration = null)
		{
			if (configuration == null)
			{
				configuration = new CplexSolverConfiguration();
			}
			Configuration = configuration;
			SetupHelpers.SetPathForSolverLib("Cplex");
			IsBusy = false;

		}

		/// <summary>
		/// The typed null selects the configurable constructor, which then supplies the default
		/// configuration.
		/// </summary>
		public CplexSolver() : this((SolverConfiguration)null)
		{
		}

		#endregion

		#region Properties
		private CplexSolverConfiguration _configuration;

		/// <summary>
		/// Setting is refused while a solve runs, so a running Solve reads one consistent set of
		/// parameters.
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
				_configuration = (CplexSolverConfiguration)value;
				
			}
		}

		/// <summary>
		/// True from the start of Solve until its finally block, including when the build or solve
		/// throws.
		/// </summary>
		public bool IsBusy { get; internal set; }

		/// <summary>
		/// Handed to each new engine in Solve; when null, the engine keeps its own output setting.
		/// </summary>
		public TextWriter Output { get; set; }

		/// <summary>
		/// Takes precedence over the configuration's OutputFile; either one makes GetSolution
		/// export the built model before solving.
		/// </summary>
		public FileInfo OutputFile { get; set; }


		#endregion

		#endregion

		#region internal

		#region members

		/// <summary>
		/// Model currently loaded in the engine, with this solver registered on it; null makes the
		/// next Solve rebuild everything.
		/// </summary>
		internal Model Model;
		internal BranchCallback CplexBranchCallback;
		internal ILOG.CPLEX.Cplex Cplex;
		internal ILOG.CPLEX.Cplex.Aborter CplexAborter;
		internal IExpressionVisitor<INumExpr> Ev;
		internal NumExprVisitor NumExprVisitor;
		/// <summary>
		/// Keyed by variable name; AddVariable uses Add, so a repeated name throws
		/// ArgumentException.
		/// </summary>
		internal Dictionary<string, INumVar> VariablesInCplex = new Dictionary<string, INumVar>();
		/// <summary>
		/// At most one type conversion per engine variable, added and replaced by
		/// ChangeVariableType.
		/// </summary>
		internal Dictionary<INumVar, IConversion> ConversionsInCplex = new Dictionary<INumVar, IConversion>();
		/// <summary>
		/// Keyed by constraint name; only constraints added through AddConstraint appear here.
		/// </summary>
		internal Dictionary<string, IRange> ConstraintsInCplex;

		#endregion

		#region libcpx imports

		/// <summary>
		/// The int-returning functions report 0 on success and the handle-returning ones
		/// IntPtr.Zero on failure, which is what GetPresolvedModel checks.
		/// </summary>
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

		/// <summary>
		/// Writes the message for errcode into buffer; the caller supplies a StringBuilder with
		/// capacity 1024.
		/// </summary>
		[DllImport(DllLocation)]
		internal static extern IntPtr CPXgeterrorstring(IntPtr env, int errcode, StringBuilder buffer);

		#endregion

		#endregion

		#region internal and public

		#region Functions

		/// <summary>
		/// CplexAborter exists only after ConfigureCallbacks ran inside Solve, so the call is
		/// skipped while idle; since Solve is synchronous, Abort is useful only from another
		/// thread.
		/// </summary>
		public void Abort()
		{
			if (IsBusy)
			{
				CplexAborter.Abort();
			}
		}

		/// <summary>
		/// Needs an engine from an earlier Solve or GetPresolvedModel, because Cplex is
		/// dereferenced without a null check; throws while a solve runs.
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
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			Solution solution = null;
			// The clock starts before the model is built, so the reported wall time covers build
			// and solve.
			var overallWallTimeStart = DateTime.Now;
			try
			{
				IsBusy = true;
				// A registered model pushes its edits through ICanManipulateANativeSolver, so the
				// engine is already current and only starting values and a re-solve are needed;
				// callbacks from the first build stay in place.
				if (model == Model && model.NotifySolversIfModelChanges)
				{
					SetStartingValues(variableValues);
					solution = SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), overallWallTimeStart);
					return solution;
				}
				// The earlier model is unregistered before the new one is registered, so this
				// solver stays tied to one model at a time.
				if (Model != null)
				{
					if (Model != null)
					{
						(Model as ICanRegisterSolvers).Unregister(this);
					}
				}


				VariablesInCplex = new Dictionary<string, INumVar>();
				ConstraintsInCplex = new Dictionary<string, IRange>();
				Model = model;
				if (Model != null)
				{
					(Model as ICanRegisterSolvers).Register(this);
				}

				// The previous engine is ended before a new one replaces it.
				if (Cplex != null) Cplex.End();
				// Each rebuild uses a new engine, so parameters such as a cutoff or time limit
				// from an earlier run are not carried over.
				Cplex = new ILOG.CPLEX.Cplex();
				if (Output != null) 
				{
					Cplex.SetOut(Output);
				}

				// Time limit, optimality tolerance and tree memory limit are set only when
				// positive, while both gaps accept 0; a negative gap, e.g. MIPGap = -1, leaves the
				// engine default, and MIPGap = 0 demands a proven optimum.
				if (_configuration.TimeLimit > 0)
				{
					Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.TiLim, _configuration.TimeLimit);
				}
				if (_configuration.MIPGap >= 0)
				{
					Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.EpGap, _configuration.MIPGap);
				}
				if (_configuration.MIPGapAbs >= 0)
				{
					Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.EpAGap, _configuration.MIPGapAbs);
				}
				if (_configuration.OptimalityTolerance > 0)
				{
					Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.EpOpt, _configuration.OptimalityTolerance);
				}
				if (_configuration.TreeMemoryLimit > 0)
				{
					Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.TreLim, _configuration.TreeMemoryLimit);
				}

				// Callbacks are attached to the new engine before the model is built and solved.
				ConfigureCallbacks();
				Cplex.SetName(model.Name);
				solution = GetSolution(overallWallTimeStart, variableValues);

			}
			finally
			{
				IsBusy = false;
			}
			return solution;
		}

		#endregion


		#region private
		#region functions

		/// <summary>
		/// Builds the whole model, optionally exports it, then solves; only the full rebuild path
		/// exports.
		/// </summary>
		private Solution GetSolution(DateTime overallWallTimeStart, IDictionary<string, double> variableValues = null)
		{
			BuildUpInternalModel(variableValues);

			var outputFile = OutputFile ?? _configuration.OutputFile;
			if (outputFile != null)
			{
				Cplex.ExportModel(outputFile.FullName);
			}
			return SolveAndPrepairSolution(NumExprVisitor.AddedVariables.Values.ToArray(), overallWallTimeStart);

		}

		/// <summary>
		/// Variables go in first because the starting values, the expression visitor and the SOS
		/// sets all resolve names through VariablesInCplex.
		/// </summary>
		private void BuildUpInternalModel(IDictionary<string, double> variableValues = null)
		{
			VariablesInCplex.Clear();
			ConstraintsInCplex = new Dictionary<string, IRange>();

			foreach (var v in Model.Variables)
			{
				AddVariable(v);
			}
			
			// Starting values are matched by name against VariablesInCplex.
			SetStartingValues(variableValues);

			// The visitor is created after the variables so it receives the filled name map.
			NumExprVisitor = new NumExprVisitor(VariablesInCplex, Cplex);
			Ev = NumExprVisitor;

			if (Model.ObjectivesCount != 0)
			{
				// Single throws InvalidOperationException for more than one objective; with none
				// the engine solves for feasibility only.
				Objective objective = Model.Objectives.Single();
				AddObjective(objective);
			}


			foreach (var c in Model.Constraints)
			{
				AddConstraint(c);
			}

			AddSOSSetsFromModel();
		}

		/// <summary>
		/// The expression comes from the argument, while the sense is read from the model's only
		/// objective.
		/// </summary>
		private void AddObjective(Objective objective)
		{
			var obj = Ev.Visit(objective.Expression);
			Cplex.AddObjective((Model.Objectives.Single().Sense == ObjectiveSense.Minimize) ? ILOG.Concert.ObjectiveSense.Minimize : ILOG.Concert.ObjectiveSense.Maximize, obj);
		}

		/// <summary>
		/// A null dictionary sets nothing; a name missing from VariablesInCplex throws
		/// KeyNotFoundException before the engine is touched.
		/// </summary>
		private void SetStartingValues(IDictionary<string, double> variableValues)
		{
			if (variableValues != null)
			{
				// Each value goes to the Cplex variable its key names, in the dictionary's order,
				// so the value and variable arrays have the same length.
				Cplex.SetVectors(variableValues.Values.ToArray(), new double[variableValues.Values.Count],
					variableValues.Keys.Select(name => VariablesInCplex[name]).ToArray(), new double[variableValues.Values.Count],
					new double[variableValues.Values.Count], new IRange[variableValues.Values.Count]);
			}
		}

		/// <summary>
		/// Each SOS member pairs a variable with its weight; SOS1 and SOS2 sets map to the engine's
		/// native sets.
		/// </summary>
		private void AddSOSSetsFromModel()
		{
			foreach (var sos1Set in Model.SOS1Sets)
			{
				var varSet = new List<INumVar>();
				var weightSet = new List<double>();
				foreach (var member in sos1Set)
				{
					varSet.Add(VariablesInCplex[member.Key.Name]);
					weightSet.Add(member.Value);
				}
				Cplex.AddSOS1(varSet.ToArray<INumVar>(), weightSet.ToArray<double>());
			}
			foreach (var sos2Set in Model.SOS2Sets)
			{
				var varSet = new List<INumVar>();
				var weightSet = new List<double>();
				foreach (var member in sos2Set)
				{
					varSet.Add(VariablesInCplex[member.Key.Name]);
					weightSet.Add(member.Value);
				}
				Cplex.AddSOS2(varSet.ToArray<INumVar>(), weightSet.ToArray<double>());
			}
			// SOS3 sets become equality constraints numbered from 1 in enumeration order, e.g. a
			// first set {a, b, c} gives a + b + c == 1 named "SOS3_Set1"; they are not stored in
			// ConstraintsInCplex, so they cannot be changed by name.
			var nrOfSOS3 = 1;
			foreach (var sos3Set in Model.SOS3Sets)
			{
				var varSet = Cplex.LinearNumExpr(0);
				foreach (var member in sos3Set)
				{
					varSet.AddTerm(1, VariablesInCplex[member.Key.Name]);
				}
				Cplex.AddEq(varSet, 1, "SOS3_Set" + nrOfSOS3);
				nrOfSOS3++;
			}
		}

		/// <summary>
		/// Equal bounds give an equality, e.g. 2 to 2 gives expr == 2; any other pair gives a
		/// range, e.g. -infinity to 5.
		/// </summary>
		private void AddConstraint(Constraint constraint)
		{
			var exp = Ev.Visit(constraint.Expression);
			if (constraint.LowerBound == constraint.UpperBound)
			{
				ConstraintsInCplex.Add(constraint.Name, Cplex.AddEq(exp, constraint.UpperBound, constraint.Name));
			}
			else
			{
				ConstraintsInCplex.Add(constraint.Name, Cplex.AddRange(constraint.LowerBound, exp, constraint.UpperBound, constraint.Name));
			}
		}

		void ICanManipulateANativeSolver.AddVariable(IVariable variable)
		{
			AddVariable(variable);
		}

		/// <summary>
		/// An unknown name throws KeyNotFoundException before the engine is changed.
		/// </summary>
		void ICanManipulateANativeSolver.RemoveConstraint(string name)
		{
			Cplex.Remove(ConstraintsInCplex[name]);
			ConstraintsInCplex.Remove(name);
		}

		/// <summary>
		/// The local bookkeeping is dropped and the model left here; setting Model to null forces
		/// the next Solve to rebuild the whole engine model.
		/// </summary>
		void ICanManipulateANativeSolver.RemoveVariable(string name)
		{
            VariablesInCplex = new Dictionary<string, INumVar>();
            ConstraintsInCplex = new Dictionary<string, IRange>();
            if (Model != null) ((ICanRegisterSolvers)Model).Unregister(this);
            Model = null;
		}

		void ICanManipulateANativeSolver.AddObjective(Objective objective)
		{
			AddObjective(objective);
		}

		/// <summary>
		/// Removes whatever objective the engine currently holds.
		/// </summary>
		void ICanManipulateANativeSolver.RemoveObjective()
		{
			Cplex.Remove(Cplex.GetObjective());
		}
		/// <summary>
		/// Bounds change directly on the engine variable; an unknown name throws
		/// KeyNotFoundException.
		/// </summary>
		void ICanManipulateANativeSolver.ChangeVariableLowerBound(string name, double lowerbound)
		{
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
			// Comparisons use the variable's own Type, which conversions leave unchanged, so a
			// request matching that type adds no conversion; e.g. an Int variable set back to
			// Integer ends with none.
			if (type.Equals(VariableType.Continuous) && !VariablesInCplex[name].Type.Equals(NumVarType.Float))
			{
				Cplex.Add(ConversionsInCplex[VariablesInCplex[name]] = Cplex.Conversion(VariablesInCplex[name], NumVarType.Float));
			}
			else if (type.Equals(VariableType.Integer) && VariablesInCplex[name].Type.Equals(NumVarType.Float))
			{
				// Bounds are read at this call only: a Float variable with bounds [0,1] gets a
				// Bool conversion, one with [0,5] gets Int, and later bound changes do not revisit
				// the choice.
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

		/// <summary>
		/// Equalities are IRange objects with equal bounds, so changing one bound turns such a
		/// constraint into a range.
		/// </summary>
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

		/// <summary>
		/// The engine variable is created before the name is added, and a repeated name then throws
		/// ArgumentException.
		/// </summary>
		private void AddVariable(IVariable variable)
		{
			var cplextype = GetType(variable);

			var x = Cplex.NumVar(variable.LowerBound, variable.UpperBound, cplextype, variable.Name);
			VariablesInCplex.Add(variable.Name, x);

		}

		/// <summary>
		/// Any type other than Continuous counts as integer; integer bounds of exactly [0,1] give
		/// Bool, while [0,2] or [-1,1] give Int.
		/// </summary>
		private static NumVarType GetType(IVariable variable)
		{
			NumVarType cplextype;
			if (variable.Type == VariableType.Continuous)
			{
				cplextype = NumVarType.Float;
			}
			else
			{
				if (variable.LowerBound == 0 && variable.UpperBound == 1)
				{
					cplextype = NumVarType.Bool;

				}
				else
				{
					cplextype = NumVarType.Int;
				}
			}
			return cplextype;
		}

		/// <summary>
		/// The branch callback is installed only if Branched has handlers at this moment; the
		/// status callback receives the current Status delegate, so handlers added later are not
		/// seen until the next rebuild. A new aborter is made per engine.
		/// </summary>
		private void ConfigureCallbacks()
		{
			if (Branched != null)
			{
				CplexBranchCallback = new BranchCallback(this);
				Cplex.Use(CplexBranchCallback);
			}
			Cplex.Use(new StatusCallback(Status, VariablesInCplex));

			CplexAborter = new ILOG.CPLEX.Cplex.Aborter();
			Cplex.Use(CplexAborter);
		}

		/// <summary>
		/// The cutoff function, if set, is invoked before every solve; SetCutOff needs exactly one
		/// objective.
		/// </summary>
		private Solution SolveAndPrepairSolution(INumVar[] numVars, DateTime overallWallTimeStart)
		{
            if (((ICanSetCutOff)this).SetCutOff != null)
            {
                SetCutOff(((ICanSetCutOff)this).SetCutOff.Invoke());
            }
			// A false result means no solution values; Infeasible and Unbounded keep their status
			// and every other status maps to Unknown.
			bool bSolved = Cplex.Solve();
			ILOG.CPLEX.Cplex.Status st = Cplex.GetStatus();
			TimeSpan wallTime = DateTime.Now - overallWallTimeStart;
			var timesPerSolver = new HashSet<TimeSpan>();
            timesPerSolver.Add(wallTime);
            var realTimes = new Dictionary<string, IEnumerable<TimeSpan>>();


            realTimes.Add("CPLEX", timesPerSolver);
			ModelStatus ms;
			Solution sol;
            if (!bSolved)
            {
                if (st == ILOG.CPLEX.Cplex.Status.Infeasible)
                {
                    ms = ModelStatus.Infeasible;
                }
                else if (st == ILOG.CPLEX.Cplex.Status.Unbounded)
                {
                    ms = ModelStatus.Unbounded;
                }
                else
                {
                    ms = ModelStatus.Unknown;
                }
                sol = new Solution(Model.Name, wallTime, ms, SolutionStatus.NoSolutionValues, null, null, null, null, Cplex.Nnodes);
            }
            else
            {
                var varVals = new Dictionary<String, Double>();
                IDictionary<string, double> dualValues = null;
                Dictionary<string, double> objValues = null;
                // The objective value is stored under the name of the model's single objective.
                if (Model.ObjectivesCount != 0)
                {
                    objValues = new Dictionary<string, double>();
                    objValues.Add(Model.Objectives.Single().Name, Cplex.GetObjValue());
                }
                // GetValues returns values in the order of numVars, so index i pairs vals[i] with
                // numVars[i].Name.
                double[] vals = Cplex.GetValues(numVars);
                int i = 0;
                foreach (INumVar var in numVars)
                {
                    varVals.Add(var.Name, vals[i]);
                    i++;
                }
                // Engine variables not among numVars get NaN, so every name in VariablesInCplex
                // has an entry.
                foreach (string key in VariablesInCplex.Keys.Except(varVals.Keys))
                {
                    varVals.Add(key, double.NaN);
                }
                SolutionStatus ss;
                // Any status other than Optimal that still has a solution is reported as Feasible.
                if (st == ILOG.CPLEX.Cplex.Status.Optimal)
                {
                    ss = SolutionStatus.Optimal;
                }
                else
                {
                    ss = SolutionStatus.Feasible;
                }

                if (_configuration.CalculateDuals)
                {
                    dualValues = GetDualValues(dualValues);
                }


                sol = new Solution(Model.Name, wallTime, ModelStatus.Feasible, ss, varVals, dualValues, objValues, null, Cplex.Nnodes);
                // Runs after the Solution is built, since the bound is stored on it.
                SetBestBoundForSolution(sol);
            }
			return sol;
		}

		/// <summary>
		/// Quadratically constrained models return the argument unchanged, which is null from the
		/// caller; a MIP whose variables are all integer also yields null.
		/// </summary>
		private IDictionary<string, double> GetDualValues(IDictionary<string, double> dualValues)
		{
			if (!Cplex.IsQC())
			{
				if (!Cplex.IsMIP())
				{
					dualValues = new Dictionary<string, double>();
					var rangeEnumerator = Cplex.GetRangeEnumerator();
					// The enumerator is advanced first and the loop ends when Current becomes
					// null.
					rangeEnumerator.MoveNext();
					while (rangeEnumerator.Current != null)
					{
						dualValues.Add(((IRange)rangeEnumerator.Current).Name, Cplex.GetDual((IRange)rangeEnumerator.Current));
						rangeEnumerator.MoveNext();
					}
				}
				else
				{
					// In the MILP case we have to try to get a solution for the continuous case. This is done
					// by fixing the integers to the optimal values and resolving the model, so that dual values will be
					// available.
					if (!Model.AreAllVariablesInteger)
					{
						dualValues = new Dictionary<string, double>();
						var currentCplexOut = Cplex.Output();
						// Output is muted so the fixed re-solve's log does not reach Output, then
						// restored.
						Cplex.SetOut(null);
						Cplex.SolveFixed();
						Cplex.SetOut(currentCplexOut);
						var rangeEnumerator = Cplex.GetRangeEnumerator();
						rangeEnumerator.MoveNext();
						while (rangeEnumerator.Current != null)
						{
							dualValues.Add(((IRange)rangeEnumerator.Current).Name, Cplex.GetDual((IRange)rangeEnumerator.Current));
							rangeEnumerator.MoveNext();
						}
					}
				}
			}
			return dualValues;
		}

		/// <summary>
		/// When the engine cannot supply a best bound, the exception is swallowed and BestBound
		/// keeps its value.
		/// </summary>
		private void SetBestBoundForSolution(Solution solution)
		{
			try
			{
				solution.BestBound = (Cplex.BestObjValue);
			}
			catch (Exception)
			{
				//do nothing
			}
		}

		/// <summary>
		/// For minimization the cutoff is an upper limit on the objective, for maximization a lower
		/// limit; e.g. minimizing with cutoff 100 drops solutions worse than 100.
		/// </summary>
		private void SetCutOff(double cutoff)
		{
            if (Model.Objectives.Single().Sense == ObjectiveSense.Minimize)
            {
                Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.CutUp, cutoff);
            }
            else
            {
                Cplex.SetParam(ILOG.CPLEX.Cplex.DoubleParam.CutLo, cutoff);
            }
		}

		/// <summary>
		/// Set by callers; null means no cutoff is applied.
		/// </summary>
		Func<double> ICanSetCutOff.SetCutOff { get; set; }

		/// <summary>
		/// Not guarded by IsBusy; replaces the engine, builds the model, exports it, presolves it
		/// through the C library in two separate environments and reloads the result as a new
		/// Model, or returns null on one presolve status.
		/// </summary>
		public Model GetPresolvedModel(Model model)
		{
			Console.WriteLine(Path.GetTempPath());
			var tempFilename = Path.GetTempPath() + Guid.NewGuid() + ".mps";
			var tempPresolveFilename = Path.GetTempPath() + Guid.NewGuid() + ".mps";
			var tempPreSolveRefiledFilename = Path.GetTempPath() + Guid.NewGuid() + ".pre";

			if (Model != null)
			{
				ClearLastModel();
			}
			Model = model;
			// The previous engine is ended before a new one replaces it.
			if (Cplex != null) Cplex.End();
			Cplex = new ILOG.CPLEX.Cplex();
			Cplex.SetName(model.Name);

			BuildUpInternalModel();

			Cplex.ExportModel(tempPresolveFilename);
			int status = -1;
			IntPtr env = IntPtr.Zero;
			IntPtr lp = IntPtr.Zero;
			double objOffset = 0;
			try
			{

				// On failure the handle is IntPtr.Zero and status holds the error code.
				env = CPXopenCPLEX(ref status);

				if (env == IntPtr.Zero)
				{
					throw new InvalidOperationException("Error code " + status + ": Could not open CPLEX environment.");
				}
				status = -1;
				var p_env = env;
				var probname = Guid.NewGuid().ToString();
				lp = CPXcreateprob(p_env, ref status, probname.ToString());
				if (lp == IntPtr.Zero)
				{
					throw new InvalidOperationException("Error code " + status + ": Failed to create model.");
				}
				status = CPXreadcopyprob(env, lp, tempPresolveFilename, null);
				if (status != 0)
				{
					throw new InvalidOperationException("Error code " + status + ": Failed to import model.");
				}
				// Writes the presolved problem to the .pre file and returns the constant objective
				// offset removed by presolve in objOffset.
				status = CPXpreslvwrite(env, lp, tempPreSolveRefiledFilename, ref objOffset);
				if (status != 0)
				{
					var buffer = new StringBuilder(1024);
					CPXgeterrorstring(env, status, buffer);
					Console.Error.WriteLine(buffer);
					// For this status the method returns null instead of throwing, so callers must
					// handle a null model; the finally block still frees the handles.
					if (status == 1103)
					{
						Console.Error.WriteLine("It is e.g. possible that the model is solved to optimality during the presolve or insufficient memory exists to complete the loading of the presolved problem.");

						return null;
					}
					throw new InvalidOperationException("Error code " + status + ": Failed to write presolved model.");
				}
				if (lp != IntPtr.Zero)
				{
					status = CPXfreeprob(env, ref lp);
					if (status != 0)
					{
						throw new InvalidOperationException("Error code " + status + ": " + "CPXfreeprob failed");
					}
				}
				if (env != IntPtr.Zero)
				{
					status = CPXcloseCPLEX(ref env);
					if (status != 0)
					{
						throw new InvalidOperationException("Error code " + status + ": " + "Could not close CPLEX environment.");
					}
				}

				// The second environment reads the presolved file fresh and writes it out under a
				// new name.
				status = -1;
				env = IntPtr.Zero;
				lp = IntPtr.Zero;

				env = CPXopenCPLEX(ref status);
				if (env == IntPtr.Zero)
				{
					throw new InvalidOperationException("Error code " + status + ": Could not open CPLEX environment.");
				}
				status = -1;
				p_env = env;
				probname = Guid.NewGuid().ToString();
				lp = CPXcreateprob(p_env, ref status, probname.ToString());
				if (lp == IntPtr.Zero)
				{
					throw new InvalidOperationException("Error code " + status + ": Failed to create model.");
				}
				status = CPXreadcopyprob(env, lp, tempPreSolveRefiledFilename, null);
				if (status != 0)
				{
					throw new InvalidOperationException("Error code " + status + ": Failed to import presolved model.");
				}
				//give the presolved model a (fictional) name
				status = CPXchgprobname(env, lp, new StringBuilder(model.Name).Append("presolved").ToString());
				if (status != 0)
				{
					throw new InvalidOperationException("Error code " + status + ": Failed to change the name of the presolved model.");
				}

				// Writes the renamed presolved problem to tempFilename, which is read back below
				// as MPS.
				status = CPXwriteprob(env, lp, tempFilename, null);
				if (status != 0)
				{
					throw new InvalidOperationException("Error code " + status + ": Failed to write model to disk.");
				}
				if (lp != IntPtr.Zero)
				{
					status = CPXfreeprob(env, ref lp);
					if (status != 0)
					{
						throw new InvalidOperationException("Error code " + status + ": " + "CPXfreeprob failed");
					}
				}
				if (env != IntPtr.Zero)
				{
					status = CPXcloseCPLEX(ref env);
					if (status != 0)
					{
						throw new InvalidOperationException("Error code " + status + ": " + "Could not close CPLEX environment.");
					}
				}
			}
			finally
			{
				// The handles of a step that failed are freed here; the frees above zero them.
				if (lp != IntPtr.Zero) CPXfreeprob(env, ref lp);
				if (env != IntPtr.Zero) CPXcloseCPLEX(ref env);
			}
			// The engine is emptied, so the returned model is independent of this solver.
			ClearLastModel();
			using (var fs = new FileStream(tempFilename, FileMode.Open))
			{
				var newModel = new Model();
				newModel.Load(fs,FileType.MPS);
				// The offset is added back as a constant, e.g. fixed variables contributing 7 give
				// objOffset 7, so objective values match the original model.
				newModel.Objectives.Single().Expression += objOffset;
				return newModel;
			}
		}
		#endregion

		#endregion

		#region Events

		/// <summary>
		/// Handlers must be attached before Solve for the branch callback to be installed.
		/// </summary>
		public event EventHandler<CplexBranchingEventArgs> Branched;

        /// <summary>
        /// Raises Branched with this solver as sender; does nothing when no handler is attached.
        /// </summary>
        internal void OnBranched(CplexBranchingEventArgs e)
        {
            if (Branched != null)
            {
                Branched(this, e);
            }
        }

		/// <summary>
		/// Ends the engine and suppresses finalization.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Passed to the status callback when Solve builds a new engine.
		/// </summary>
		public event Action<StatusInfo> Status;

		/// <summary>
		/// Only the managed path ends the engine.
		/// </summary>
		protected void Dispose(bool freeManagedObjectsAlso)
		{
			if (freeManagedObjectsAlso && Cplex!=null)
			{
				Cplex.End();
			}
		}
		#endregion
		#endregion
	}
}
