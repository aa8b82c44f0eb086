/*
 * Adapts the framework's Model to the Gurobi .NET API, solves it, and turns the result into a
 * Solution. Solve either reuses the native GRBModel built for the same registered Model or builds
 * a new one from its variables, objective, constraints and SOS sets, then hands it to GetSolution.
 * GetSolution applies the configuration as Gurobi parameters, optimizes, and maps the status,
 * values, duals and IIS back to framework types. A maximized objective is stored negated, so every
 * objective value, bound and dual read back changes sign again. Each range constraint becomes
 * separate "_LB" and "_UB" rows, and the ICanManipulateANativeSolver members edit the live
 * GRBModel in place between solves, guarded by IsBusy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Linq;
using Gurobi;
using Optimization.Interfaces;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi562
{
	/// <summary>
	/// This class provides a solver for Mathematical Programming Problems (MPPs) using Gurobi as the underlying LP/MIP solver.
	/// </summary>
	[Solver(SolverConfiguration = typeof(GurobiSolverConfiguration), SolverName = "Gurobi", Version = "5.62")]
	public partial class GurobiSolver : ISolver, ICanSolve<Model, Solution>, IAbortable, ICanManipulateANativeSolver, IDisposable, IStatus<StatusInfo>
	{
		///	<summary>
		///	THe config.
		///	</summary>
		private GurobiSolverConfiguration _configuration;

		///	<summary>
		///	THe model.
		///	</summary>
		private Model _model;

		///	<summary>
		///	Initializes a new instance of the <see cref = "GurobiSolver" /> class.
		///	</summary>
		///	<param name = "configuration">The config.</param>
		public GurobiSolver(GurobiSolverConfiguration configuration = null)
		{
			// A missing configuration becomes a default one, so _configuration is never null after
			// construction.
			if (configuration == null)
			{
				configuration = new GurobiSolverConfiguration();
			}
			// The property setter checks IsBusy, which is still false here, and casts to
			// GurobiSolverConfiguration. The field is assigned again below.
			Configuration = configuration;
			// Runs before any GRBEnv is created, so the native Gurobi library is located first.
			SetupHelpers.SetPathForSolverLib("Gurobi");
			// The environment is created with the ISV and application names only when both are
			// set; if either is null, the default constructor is used.
			if (configuration.IsvName != null && configuration.ApplicationName != null)
			{
				_gurobiEnvironment = new GRBEnv(null, configuration.IsvName, configuration.ApplicationName, 0, "");
			}
			else
			{
				_gurobiEnvironment = new GRBEnv();
			}
			_configuration = configuration;
			IsBusy = false;
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~GurobiSolver()
		{
			// Runs on the finalizer thread. Any exception from Dispose(false) is swallowed there.
			try
			{
				Dispose(false);
			}
			catch (Exception)
			{
				// forget about it
			}
		}

		/// <summary>
		/// Native Gurobi objects are released only when called with true, which is the path taken
		/// by the public Dispose. The finalizer passes false, so it releases nothing.
		/// </summary>
		protected void Dispose(bool freeManagedObjectsAlso)
		{
			if (freeManagedObjectsAlso)
			{
				if (_grbModel != null)
				{
					// The model is disposed before the environment it was created on.
					_grbModel.Dispose();
				}
				if (_gurobiEnvironment != null)
				{
					_gurobiEnvironment.Dispose();
				}
			}
		}

		 /// <summary>
        /// The configuration for the solver. All properties set that are supported by Gurobi. See the Gurobi documentation for further information.
        /// </summary>
        public SolverConfiguration Configuration
        {
            // The getter returns the field typed as the base SolverConfiguration.
            get { return _configuration; }
            // Changing the configuration while Solve or a native edit is running throws. A value
            // that is not a GurobiSolverConfiguration fails the cast with InvalidCastException.
            set
            {
                //Check if solver is busy
                if (IsBusy)
                {
                    throw new InvalidOperationException("solver is busy");
                }
                _configuration = (GurobiSolverConfiguration) value;
            }
        }

		/// <summary>
		/// A plain flag, not a lock. Solve and every ICanManipulateANativeSolver member set it for
		/// their duration and reject a second call made while it is true.
		/// </summary>
		public bool IsBusy { get; private set; }

		/// <see cref="Optimization.Solver.Interfaces.ICanSolve{T,R}.ClearLastModel"/>
		public void ClearLastModel()
		{
			// Clearing is refused while a solve or edit is running, because the native model would
			// be freed under it.
			if (IsBusy == false)
			{
				// Unregistering stops the old Model from forwarding its change notifications to
				// this solver.
				if (_model != null) ((ICanRegisterSolvers)_model).Unregister(this);
				_model = null;
				if (_grbModel != null)
				{
					// Reset discards the solution state before the native model is disposed.
					_grbModel.Reset();
					_grbModel.Dispose();
				}
				_grbModel = null;
				// A fresh, empty map means any later lookup by variable name fails until a new
				// Solve rebuilds it.
				_variablesInGurobi = new Dictionary<string, GRBVar>();
				// Forces a collection so freed Gurobi wrappers release their native memory
				// promptly.
				GC.Collect();
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		/// <see cref="Optimization.Solver.Interfaces.ICanSolve{T,R}.Solve"/>
		public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
		{
			// check arguments
			if (model == null)
			{
				// Both checks happen before IsBusy is set, so a rejected call leaves the flag
				// untouched.
				throw new ArgumentNullException("model");
			}
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			// Taken before the model is built, so the reported wall time includes model
			// construction as well as optimization.
			var overallWallTimeStart = DateTime.Now;
			Solution solution;
			try
			{
				IsBusy = true;
				// Fast path for re-solving the same Model object when it notifies solvers of
				// changes. The existing GRBModel is reused as it stands, so changes reach it only
				// through the ICanManipulateANativeSolver members. Only the start values are
				// refreshed here.
				if (ReferenceEquals(model, _model) && (model.NotifySolversIfModelChanges))
				{
					// update variable start values
					SetStartingValues(variableValues);
					// Applies the new start values before optimizing. The return inside try still
					// passes through finally, which clears IsBusy.
					_grbModel.Update();
					solution = GetSolution(overallWallTimeStart);
					return solution;
				}
				// first remove solver in case
				if (_model != null && _model != null)
				{
					((ICanRegisterSolvers)_model).Unregister(this);
				}
				// The new Model is registered so its later changes are forwarded to this solver
				// and the fast path above can apply to it.
				_model = model;
				if (_model != null)
				{
					((ICanRegisterSolvers)_model).Register(this);
				}
				// The native model of the previous solve is freed before it is replaced.
				if (_grbModel != null) _grbModel.Dispose();
				// Every rebuilt model shares the one environment created in the constructor.
				_grbModel = new GRBModel(_gurobiEnvironment);
				// setup callbacks
				ConfigureCallbacks();
				// adding variables to the model
				_variablesInGurobi = new Dictionary<string, GRBVar>();
				// Variables must exist before the objective and constraints, because the
				// expression visitor resolves names through _variablesInGurobi.
				foreach (var variable in model.Variables)
				{
					// Duplicate names are skipped inside AddVariable, so the first variable with a
					// given name wins.
					AddVariable(variable);
				}
				// Gurobi queues model changes, and the new variables must be applied before their
				// Start attribute can be set.
				_grbModel.Update();
				// update variable starting values
				SetStartingValues(variableValues);
				// create expression visitor with a dictionary of all variables
				_ev = new GRBExprVisitor(_variablesInGurobi);
				// adding the objective function
				if (model.ObjectivesCount > 0)
				{
					// Single() throws InvalidOperationException when the model has more than one
					// objective, so only single-objective models can be solved.
					var obj = model.Objectives.Single();
					AddObjective(obj);
				}
                // adding constraints
                foreach (var constraint in model.Constraints)
                {
                	// Each constraint yields up to two rows, one for each finite side.
                	AddConstraint(constraint);
                }
                _grbModel.Update();
                // adding SOS1 constraints
                foreach (Dictionary<Variable, double> set in model.SOS1Sets)
                {
                    // For an SOS1 set, at most one member may be nonzero. The dictionary values
                    // become Gurobi's ordering weights.
                    int type = GRB.SOS_TYPE1;
                    double[] weight = new double[set.Count];
                    GRBVar[] vars = new GRBVar[set.Count];

                    int i = 0;

                    foreach (KeyValuePair<Variable, double> pair in set)
                    {
                        // The lookup throws KeyNotFoundException if a set member was not among the
                        // model's variables.
                        vars[i] = this._variablesInGurobi[pair.Key.Name];
                        weight[i] = pair.Value;
                        i++;
                    }

                    // Array order follows the dictionary's enumeration order, which Gurobi orders
                    // again by weight.
                    _grbModel.AddSOS(vars, weight, type);
                }

                // adding SOS2 constraints
                foreach (Dictionary<Variable, double> set in model.SOS2Sets)
                {
                    // For an SOS2 set, at most two members may be nonzero, and they must be
                    // adjacent in weight order.
                    int type = GRB.SOS_TYPE2;
                    double[] weight = new double[set.Count];
                    GRBVar[] vars = new GRBVar[set.Count];

                    int i = 0;

                    foreach (KeyValuePair<Variable, double> pair in set)
                    {
                        vars[i] = this._variablesInGurobi[pair.Key.Name];
                        weight[i] = pair.Value;
                        i++;
                    }

                    _grbModel.AddSOS(vars, weight, type);
                }

                // Counter for row names: the first SOS3 set becomes row "SOS3_Set1", the second
                // "SOS3_Set2", and so on.
                int j = 1;
				// adding SOS3 constraints (simulated)
                foreach (var set in model.SOS3Sets)
                {
                    // Each SOS3 set is written as one linear row in which the members sum to
                    // exactly 1. The weights in the set are not used.
                    GRBLinExpr sum = 0;
                    var weightedDictionary = set;
                    foreach (var pair in weightedDictionary)
                    {
                        // Every member enters with coefficient 1. For a set {a, b, c}, the row is
                        // a + b + c = 1.
                        sum.AddTerm(1, _variablesInGurobi[pair.Key.Name]);
                    }
                    _grbModel.AddConstr(sum, GRB.EQUAL, 1, "SOS3_Set" + j);
                    j += 1;
                }

                // Applies all queued constraints and SOS rows before GetSolution writes or
                // optimizes the model.
                _grbModel.Update();

                solution = GetSolution(overallWallTimeStart);
			}
			finally
			{
				// Clears the flag whether building or solving succeeds or throws.
				IsBusy = false;
			}
			return solution;
		}

		private void AddObjective(Objective objective)
		{
			// The visitor maps the framework expression onto the Gurobi variables. It returns
			// either a linear or a quadratic Gurobi expression.
			var expr = _ev.Visit(objective.Expression);
			GRBQuadExpr quadExpr;
			// An exact type check. A linear result is widened to a quadratic expression so both
			// kinds go through one SetObjective call.
			if (Equals((expr).GetType(), typeof(GRBLinExpr)))
			{
				quadExpr = ((GRBLinExpr) expr);
			}
			else
			{
				quadExpr = ((GRBQuadExpr) expr);
			}
			// The model is always minimized. A maximized objective is negated here, and
			// GetSolution and GetDualValues change the sign back. For example, maximizing x with
			// optimum 5 is solved as minimizing -x at -5 and reported as 5.
			if (objective.Sense == ObjectiveSense.Maximize)
			{
				_grbModel.SetObjective(quadExpr*-1.0);
			}
			else
			{
				_grbModel.SetObjective(quadExpr);
			}
			// Applies the objective right away, which the native AddObjective member depends on.
			_grbModel.Update();
		}

		private void AddVariable(IVariable variable)
		{
			// Re-adding a name already in the map does nothing, so Solve and the native
			// AddVariable member can both call this.
			if (_variablesInGurobi.ContainsKey(variable.Name))
			{
				return;
			}
			char type;
			// Any non-continuous variable whose bounds are exactly 0 and 1 becomes BINARY. Every
			// other non-continuous variable is INTEGER, even with bounds such as 0 and 2.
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
			// The objective coefficient is 0; the objective is set later as a whole expression.
			var grbvariable = _grbModel.AddVar(variable.LowerBound, variable.UpperBound, 0, type, variable.Name);
			// The map from framework name to GRBVar is what the visitor, start values, result
			// reading and native edits all rely on.
			_variablesInGurobi.Add(variable.Name, grbvariable);
		}

		///	<summary>
		///	Creates the constraint.
		///	</summary>
		///	<param name = "constraint">The constraint.</param>
		///	<exception cref = "System.ArgumentException"></exception>
		private void AddConstraint(Constraint constraint)
		{
			// Constraints accept only linear expressions; a quadratic result is rejected below
			// with ArgumentException.
			var expr = _ev.Visit(constraint.Expression);
			if (expr.GetType() != typeof(GRBLinExpr))
			{
				throw new ArgumentException("Quadratic expressions are not supported in constraints.");
			}
			var linExpr = (GRBLinExpr) expr;
			if (constraint.LowerBound != double.NegativeInfinity)
			{
				// Only the finite sides reach AddConstr. A lower bound of +infinity is passed as
				// GRB.INFINITY.
				_grbModel.AddConstr(linExpr, GRB.GREATER_EQUAL, constraint.LowerBound != double.PositiveInfinity ? constraint.LowerBound : GRB.INFINITY, constraint.Name + "_LB");
			}
			// Each finite side becomes its own row. For 2 <= x + y <= 5 named "c", this creates
			// "c_LB" (x + y >= 2) and "c_UB" (x + y <= 5). An equality with both bounds 3 also
			// gives two rows. A side at infinity creates no row.
			if (constraint.UpperBound != double.PositiveInfinity)
			{
				_grbModel.AddConstr(linExpr, GRB.LESS_EQUAL, constraint.UpperBound != double.PositiveInfinity
				              			                             ? constraint.UpperBound
				              			                             : GRB.INFINITY, constraint.Name + "_UB");
			}
		}

		/// <summary>
		/// Requires an earlier Solve, because _model and _grbModel come from it. Only the native
		/// model and the name map change here, not the framework Model.
		/// </summary>
		void ICanManipulateANativeSolver.AddVariable(IVariable variable)
		{
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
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
				// Update runs in finally, so queued changes are applied even when adding throws.
				_grbModel.Update();
				IsBusy = false;
			}
		}

		/// <summary>
		/// Returns the values of the n-th solution in the solution pool. If there are not more than n solutions, this method throws an exception.
		/// </summary>
		/// <param name="n"></param>
		/// <returns></returns>
		public Dictionary<string, double> GetSubOptimalSolution(int n)
		{
			// Pool indices start at zero. With SolCount 3, n may be 0, 1 or 2, and n = 3 throws.
			int poolSolutions = _grbModel.Get(GRB.IntAttr.SolCount);
			if (poolSolutions <= n)
			{
				throw new ArgumentException("There are only " + poolSolutions + " solutions. Can't query solution with number " + n);
			}
			// The chosen index is set on the model's environment and stays there after this call.
			// Xn then reads the values of that pool entry.
			_grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, n);

			return _variablesInGurobi.ToDictionary(pair => pair.Key, pair => pair.Value.Get(GRB.DoubleAttr.Xn));
		}

		private Solution GetSolution(DateTime overallWallTimeStart)
		{
			if (_configuration != null)
			{
				// Parameters are applied on every solve, including the fast path, so configuration
				// changes made between solves take effect.
				SetSolverConfiguration();
				if (_configuration.OutputFile != null)
				{
					// The model is written out after the parameters are set and before it is
					// optimized.
					_grbModel.Write(_configuration.OutputFile.FullName);
				}
			}
			// Passing the event hands the callback the handlers subscribed at this moment;
			// handlers added later are not seen during this solve.
			var callback = new StatusInfoCallback(_variablesInGurobi.Values, Status);
			_grbModel.SetCallback(callback);
			// Blocks until Gurobi finishes or Abort calls Terminate.
			_grbModel.Optimize();
			var timeSpan = DateTime.Now - overallWallTimeStart;
			var wallTimes = new HashSet<TimeSpan> {timeSpan};
			var solverTimes = new Dictionary<string, IEnumerable<TimeSpan>>
				{{"Gurobi", wallTimes}};
			// A direct numeric cast, so the mapping relies on SolverStatus sharing Gurobi's status
			// codes.
			var solverStatus = (SolverStatus) _grbModel.Get(GRB.IntAttr.Status);
			SolutionStatus solutionStatus;
			ModelStatus modelStatus;
			// Proven outcomes map directly. A solve stopped by a solution, time, node or iteration
			// limit, or by an interrupt, is reported as Feasible only if an incumbent exists. Any
			// other status becomes Unknown with no values.
			switch (solverStatus)
			{
				case SolverStatus.InfOrUnbd:
					solutionStatus = SolutionStatus.NoSolutionValues;
					modelStatus = ModelStatus.InfOrUnbd;
					break;
				case SolverStatus.Infeasible:
					solutionStatus = SolutionStatus.NoSolutionValues;
					modelStatus = ModelStatus.Infeasible;
					break;
				case SolverStatus.Unbounded:
					solutionStatus = SolutionStatus.NoSolutionValues;
					modelStatus = ModelStatus.Unbounded;
					break;
				case SolverStatus.Optimal:
					solutionStatus = SolutionStatus.Optimal;
					modelStatus = ModelStatus.Feasible;
					break;
				case SolverStatus.SolutionLimit:
				case SolverStatus.Interrupted:
				case SolverStatus.TimeLimit:
					solutionStatus = GetSolutionStatus(out modelStatus);
					break;
				case SolverStatus.NodeLimit:
					solutionStatus = GetSolutionStatus(out modelStatus);
					break;
				case SolverStatus.IterationLimit:
					solutionStatus = GetSolutionStatus(out modelStatus);
					break;
				default:
					solutionStatus = SolutionStatus.NoSolutionValues;
					modelStatus = ModelStatus.Unknown;
					break;
			}
			Dictionary<string, double> objectiveValues = null;
			Dictionary<string, double> variableValues = null;
			Dictionary<string, double> dualValues = null;
			// Values are read only when a solution is known to exist, since reading X without one
			// throws.
			if (solutionStatus != SolutionStatus.NoSolutionValues)
			{
				if (_model.ObjectivesCount > 0)
				{
						// The objective is stored under its own name, with the sign restored for a
						// maximized objective.
						objectiveValues = new Dictionary<string, double>
						{
							{
								_model.Objectives.Single().Name,
								_model.Objectives.Single().Sense == ObjectiveSense.Maximize
									? _grbModel.Get(GRB.DoubleAttr.ObjVal)*-1
									: _grbModel.Get(GRB.DoubleAttr.ObjVal)
							}
						};
				}
				variableValues =
					_variablesInGurobi.ToDictionary(pair => pair.Key, pair => (pair.Value.Get(GRB.DoubleAttr.X)));
				if (_configuration != null && _configuration.CalculateDuals)
				{
					// The null argument is returned unchanged when the model is a pure integer
					// program, so dualValues stays null then.
					dualValues = GetDualValues(dualValues);
				}
			}
			ConflictingSet conflictingSet = null;
			if (_configuration != null && _configuration.ComputeIIS)
			{
				// An IIS is computed only when the model is infeasible or infeasible-or-unbounded,
				// and only if ComputeIIS is enabled.
				if (modelStatus == ModelStatus.InfOrUnbd || modelStatus == ModelStatus.Infeasible)
				{
					conflictingSet = ComputeIIS();
				}
			}
			var solution = new Solution(_model.Name, timeSpan, modelStatus, solutionStatus, variableValues, dualValues,
			                            objectiveValues, conflictingSet, 0);
			try
			{
				// The factor is -1 when any objective maximizes, matching the negation in
				// AddObjective. If Gurobi has no bound to report, the exception is ignored and
				// BestBound keeps its prior value.
				solution.BestBound = _grbModel.Get(GRB.DoubleAttr.ObjBound) * (_model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0);
			}
			catch (GRBException)
			{
			}
			return solution;
		}

		/// <summary>
		/// Under a time, node or iteration limit, Gurobi may or may not hold an incumbent. Reading
		/// X throws when no incumbent exists, and that is used as the test. First() also throws
		/// when the model has no variables, so an empty model is reported as Unknown here.
		/// </summary>
		private SolutionStatus GetSolutionStatus(out ModelStatus modelStatus)
		{
			SolutionStatus solutionStatus;
			try
			{
				// An empty map makes First() throw, which lands in the catch below.
				var first = _variablesInGurobi.First();
				first.Value.Get(GRB.DoubleAttr.X);
				// Reached only if reading X succeeded, which means an incumbent exists.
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

		private Dictionary<string, double> GetDualValues(Dictionary<string, double> dualValues)
		{
			// A maximised objective was loaded negated, so its duals change sign back.
			var sign = _model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0;
			// For a pure LP, duals come straight from the solved model. Keys are the row names, so
			// a range constraint "c" yields separate entries "c_LB" and "c_UB".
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
				// For a MIP with some continuous variables, FixedModel copies the model with the
				// integer variables fixed at their solution values. This leaves an LP whose duals
				// can be read.
				var fixedModel = _grbModel.FixedModel();
				// Presolve is switched off for the fixed model before it is optimized.
				fixedModel.GetEnv().Set(GRB.IntParam.Presolve, 0);
				fixedModel.Optimize();
				dualValues = new Dictionary<string, double>();
				foreach (var constraint in fixedModel.GetConstrs())
				{
					try
					{
						// Rows whose Pi cannot be read are skipped, so the map may lack some
						// constraints.
						dualValues.Add(constraint.Get(GRB.StringAttr.ConstrName), constraint.Get(GRB.DoubleAttr.Pi) * sign);
					}
					catch (GRBException)
					{
					}
				}
				// The fixed copy is a separate native model and is freed here once its duals are
				// read.
				fixedModel.Dispose();
			}
			return dualValues;
		}

		private void SetStartingValues(IDictionary<string, double> variableValues)
		{
			// Variables absent from the given map keep whatever Start they already had. A null map
			// changes nothing.
			foreach (var grbVar in this._variablesInGurobi)
			{
				if ((variableValues != null) && (variableValues.ContainsKey(grbVar.Key)))
				{
					grbVar.Value.Set(GRB.DoubleAttr.Start, variableValues[grbVar.Key]);
				}
			}
		}

		private ConflictingSet ComputeIIS()
		{
			try
			{
				// Gurobi marks the rows and bounds that form an irreducible infeasible subsystem.
				// A GRBException here, or while reading the marks, makes this method return null.
				_grbModel.ComputeIIS();
				// Row names are mapped back to framework constraints by stripping the suffix: IIS
				// row "cap_LB" becomes constraint "cap". The same constraint may appear in both
				// lists if both of its rows are in the IIS.
				var lbs =
					_grbModel.GetConstrs().Select(c => new { c, name = c.Get(GRB.StringAttr.ConstrName) })
						.Where(a => a.name.EndsWith("_LB") && a.c.Get(GRB.IntAttr.IISConstr) == 1).Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_LB".Length))).ToList();

				var ubs =
					_grbModel.GetConstrs().Select(c => new { c, name = c.Get(GRB.StringAttr.ConstrName) })
						.Where(a => a.name.EndsWith("_UB") && a.c.Get(GRB.IntAttr.IISConstr) == 1).Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_UB".Length))).ToList();

				// Variables whose lower bound is part of the IIS.
				var ivars =
					_grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISLB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();

				// Variables whose upper bound is part of the IIS.
				var variables =
					_grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISUB) == 1).Select(v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();

				// The upper-bound list is passed first and the lower-bound list second.
				return new ConflictingSet(variables, ivars, lbs, ubs, null);
			}
			catch (GRBException)
			{
			}
			return null;
		}

		private void ConfigureCallbacks()
		{
		}

		#region Implementation of IAbortable

		/// <summary>
		/// Stops the solving process.
		/// </summary>
		public void Abort()
		{
			// Asks a running Optimize to stop. That solve then ends with status Interrupted, which
			// GetSolution maps through GetSolutionStatus.
			_grbModel.Terminate();
		}

		#endregion

		void ICanManipulateANativeSolver.AddConstraint(Constraint constraint)
		{
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			try
			{
				IsBusy = true;
				// Adds the same "_LB" and "_UB" rows that Solve would create; a quadratic
				// constraint throws before anything is added.
				AddConstraint(constraint);
			}
			finally
			{
				_grbModel.Update();
				IsBusy = false;
			}
		}

		/// <summary>
		/// Removes every row named name + "_LB" or name + "_UB". An unknown name removes nothing
		/// and does not throw.
		/// </summary>
		void ICanManipulateANativeSolver.RemoveConstraint(string name)
		{
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			try
			{
				IsBusy = true;
				// Both the "_LB" and "_UB" rows of the constraint are removed.
				foreach	 (
					var grbconstr in
						_grbModel.GetConstrs().Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}).Where(a => (a.internalname == name + "_LB" || a.internalname == name + "_UB")))
				{
					// GetConstrs returns an array, so removing while iterating does not disturb
					// the loop. The removal takes effect at the Update in finally.
					_grbModel.Remove(grbconstr.c);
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
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			try
			{
				IsBusy = true;
				// First() throws InvalidOperationException when no variable has that name, leaving
				// the map unchanged.
				var grbvariable = _grbModel.GetVars().First(x => x.Get(GRB.StringAttr.VarName) == name);
				_grbModel.Remove(grbvariable);
				// Dropping the name keeps later result reading and start values from touching the
				// removed variable.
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
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			try
			{
				IsBusy = true;
				// Goes through the same negation for maximized objectives as Solve.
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
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			try
			{
				IsBusy = true;
				// A zero objective leaves a pure feasibility problem in the native model.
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
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			try
			{
				IsBusy = true;
				// The indexer throws KeyNotFoundException for a name that is not in the map.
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
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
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
			// Check if model is null
			if (_model == null)
			{
				throw new InvalidOperationException("The model is null");
			}
			// Check if solver is busy
			if (IsBusy)
			{
				throw new InvalidOperationException("solver is busy");
			}
			try
			{
				IsBusy = true;
				char t;
				// Uses the same rule as AddVariable, but checks the bounds currently stored in
				// Gurobi rather than in the framework variable.
				if (type == VariableType.Continuous)
				{
					t = GRB.CONTINUOUS;
				}
				else if (_variablesInGurobi[name].Get(GRB.DoubleAttr.LB) == 0.0 && _variablesInGurobi[name].Get(GRB.DoubleAttr.UB) == 1.0)
				{
					t = GRB.BINARY;
				}
				else
				{
					t = GRB.INTEGER;
				}
				// Setting the type of an unknown name throws KeyNotFoundException.
				_variablesInGurobi[name].Set(GRB.CharAttr.VType,t);
			}
			finally
			{
				_grbModel.Update();
				IsBusy = false;
			}
		}

        /// <summary>
        /// Changes the lower bound of a constraint.
        /// </summary>
        /// <param name="name">The name of the constraint.</param>
        /// <param name="lowerbound">The lower bound.</param>
        public void ChangeConstraintLowerBound(string name, double lowerbound)
        {
            // Check if model is null
            if (_model == null)
            {
                // Updates the right-hand side of the "_LB" row. Single() throws if that row does
                // not exist, for example when the constraint was created with a lower bound of
                // negative infinity.
                throw new InvalidOperationException("The model is null");
            }
            // Check if solver is busy
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                (
                    from c in _grbModel.GetConstrs() select new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}
                )
                    .Where(a => a.internalname.Equals(name + "_LB"))
                    .Select(a => a.c).Single().Set(GRB.DoubleAttr.RHS, lowerbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Changes the upper Bound of a constraint.
        /// </summary>
        /// <param name="name">The name of the constraint.</param>
        /// <param name="upperbound">The upper bound.</param>
        public void ChangeConstraintUpperBound(string name, double upperbound)
        {
            // Check if model is null
            if (_model == null)
            {
                // Updates the right-hand side of the "_UB" row. Single() throws if the constraint
                // had no finite upper bound when it was added.
                throw new InvalidOperationException("The model is null");
            }
            // Check if solver is busy
            if (IsBusy)
            {
                throw new InvalidOperationException("solver is busy");
            }
            try
            {
                IsBusy = true;
                (
                    from c in _grbModel.GetConstrs() select new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}
                )
                    .Where(a => a.internalname.Equals(name + "_UB"))
                    .Select(a => a.c).Single().Set(GRB.DoubleAttr.RHS, upperbound);
            }
            finally
            {
                _grbModel.Update();
                IsBusy = false;
            }
        }

		public void Dispose()
		{
			// Frees the native model and environment. Suppressing finalization afterwards means
			// the finalizer never runs for this instance.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region Implementation of IStatus<out StatusInfo>

		/// <summary>
		/// Occurs when [status].
		/// </summary>
		public event Action<StatusInfo> Status;

		#endregion

		/// <summary>
		/// Only options that are not null are pushed to the model's environment. An option set on
		/// an earlier solve and later reset to null therefore keeps its old value. Boolean options
		/// are written as 1 or 0.
		/// </summary>
		private void SetSolverConfiguration()
		{
			if (_configuration.BarIterLimit != null)
			{
				// Each option is cast to the type of its Gurobi parameter; the nullable has
				// already been checked, so the cast cannot fail on null.
				_grbModel.GetEnv().Set(GRB.IntParam.BarIterLimit, (int) _configuration.BarIterLimit);
			}
			if (_configuration.Cutoff != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.Cutoff, (double) _configuration.Cutoff);
			}
			if (_configuration.IterationLimit != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.IterationLimit, (double) _configuration.IterationLimit);
			}
			if (_configuration.NodeLimit != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.NodeLimit, (double) _configuration.NodeLimit);
			}
			if (_configuration.SolutionLimit != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.SolutionLimit, (int) _configuration.SolutionLimit);
			}
			if (_configuration.TimeLimit != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.TimeLimit, (double) _configuration.TimeLimit);
			}
			if (_configuration.BarConvTol != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.BarConvTol, (double) _configuration.BarConvTol);
			}
			if (_configuration.BarQCPConvTol != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.BarQCPConvTol, (double) _configuration.BarQCPConvTol);
			}
			if (_configuration.FeasibilityTol != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.FeasibilityTol, (double) _configuration.FeasibilityTol);
			}
			if (_configuration.IntFeasTol != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.IntFeasTol, (double) _configuration.IntFeasTol);
			}
			if (_configuration.MarkowitzTol != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.MarkowitzTol, (double) _configuration.MarkowitzTol);
			}
			if (_configuration.MIPGap != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.MIPGap, (double) _configuration.MIPGap);
			}
			if (_configuration.MIPGapAbs != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.MIPGapAbs, (double) _configuration.MIPGapAbs);
			}
			if (_configuration.OptimalityTol != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.OptimalityTol, (double) _configuration.OptimalityTol);
			}
			if (_configuration.PSDTol != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.PSDTol, (double) _configuration.PSDTol);
			}
			if (_configuration.InfUnbdInfo != null)
			{
				// Booleans become Gurobi's 0/1 integer parameters: true is written as 1, false as
				// 0.
				_grbModel.GetEnv().Set(GRB.IntParam.InfUnbdInfo, (bool) _configuration.InfUnbdInfo ? 1 : 0);
			}
			if (_configuration.NormAdjust != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.NormAdjust, (int) _configuration.NormAdjust);
			}
			if (_configuration.ObjScale != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.ObjScale, (double) _configuration.ObjScale);
			}
			if (_configuration.PerturbValue != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.PerturbValue, (double) _configuration.PerturbValue);
			}
			if (_configuration.Quad != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Quad, (int) _configuration.Quad);
			}
			if (_configuration.ScaleFlag != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.ScaleFlag, (bool) _configuration.ScaleFlag ? 1 : 0);
			}
			if (_configuration.Sifting != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Sifting, (int) _configuration.Sifting);
			}
			if (_configuration.SiftMethod != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.SiftMethod, (int) _configuration.SiftMethod);
			}
			if (_configuration.SimplexPricing != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.SimplexPricing, (int) _configuration.SimplexPricing);
			}
			if (_configuration.BarCorrectors != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.BarCorrectors, (int) _configuration.BarCorrectors);
			}
			if (_configuration.BarHomogeneous != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.BarHomogeneous, (int) _configuration.BarHomogeneous);
			}
			if (_configuration.BarOrder != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.BarOrder, (int) _configuration.BarOrder);
			}
			if (_configuration.Crossover != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Crossover, (int) _configuration.Crossover);
			}
			if (_configuration.CrossoverBasis != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.CrossoverBasis, (bool) _configuration.CrossoverBasis ? 1 : 0);
			}
			if (_configuration.QCPDual != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.QCPDual, (bool) _configuration.QCPDual ? 1 : 0);
			}
			if (_configuration.BranchDir != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.BranchDir, (int) _configuration.BranchDir);
			}
			if (_configuration.ConcurrentMIP != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.ConcurrentMIP, (int) _configuration.ConcurrentMIP);
			}
			if (_configuration.ConcurrentMIPJobs != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.ConcurrentMIPJobs, (int) _configuration.ConcurrentMIPJobs);
			}
			if (_configuration.Disconnected != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Disconnected, (int) _configuration.Disconnected);
			}
			if (_configuration.Heuristics != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.Heuristics, (double) _configuration.Heuristics);
			}
			if (_configuration.ImproveStartGap != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartGap, (double) _configuration.ImproveStartGap);
			}
			if (_configuration.ImproveStartTime != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartTime, (double) _configuration.ImproveStartTime);
			}
			if (_configuration.MinRelNodes != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.MinRelNodes, (int) _configuration.MinRelNodes);
			}
			if (_configuration.MIPFocus != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.MIPFocus, (int) _configuration.MIPFocus);
			}
			if (_configuration.MIQCPMethod != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.MIQCPMethod, (int) _configuration.MIQCPMethod);
			}
			if (_configuration.NodefileDir != null)
			{
				// String parameters are passed through unchanged.
				_grbModel.GetEnv().Set(GRB.StringParam.NodefileDir, (string) _configuration.NodefileDir);
			}
			if (_configuration.NodefileStart != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.NodefileStart, (double) _configuration.NodefileStart);
			}
			if (_configuration.NodeMethod != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.NodeMethod, (int) _configuration.NodeMethod);
			}
			if (_configuration.PumpPasses != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PumpPasses, (int) _configuration.PumpPasses);
			}
			if (_configuration.RINS != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.RINS, (int) _configuration.RINS);
			}
			if (_configuration.SolutionNumber != null)
			{
				// The same parameter that GetSubOptimalSolution sets; the value from the
				// configuration is reapplied on each solve.
				_grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, (int) _configuration.SolutionNumber);
			}
			if (_configuration.SubMIPNodes != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.SubMIPNodes, (int) _configuration.SubMIPNodes);
			}
			if (_configuration.Symmetry != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Symmetry, (int) _configuration.Symmetry);
			}
			if (_configuration.VarBranch != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.VarBranch, (int) _configuration.VarBranch);
			}
			if (_configuration.ZeroObjNodes != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.ZeroObjNodes, (int) _configuration.ZeroObjNodes);
			}
			if (_configuration.TuneJobs != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.TuneJobs, (int) _configuration.TuneJobs);
			}
			if (_configuration.TuneOutput != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.TuneOutput, (int) _configuration.TuneOutput);
			}
			if (_configuration.TuneResults != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.TuneResults, (int) _configuration.TuneResults);
			}
			if (_configuration.TuneTimeLimit != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.TuneTimeLimit, (double) _configuration.TuneTimeLimit);
			}
			if (_configuration.TuneTrials != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.TuneTrials, (int) _configuration.TuneTrials);
			}
			if (_configuration.Cuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Cuts, (int) _configuration.Cuts);
			}
			if (_configuration.CliqueCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.CliqueCuts, (int) _configuration.CliqueCuts);
			}
			if (_configuration.CoverCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.CoverCuts, (int) _configuration.CoverCuts);
			}
			if (_configuration.FlowCoverCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.FlowCoverCuts, (int) _configuration.FlowCoverCuts);
			}
			if (_configuration.FlowPathCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.FlowPathCuts, (int) _configuration.FlowPathCuts);
			}
			if (_configuration.GUBCoverCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.GUBCoverCuts, (int) _configuration.GUBCoverCuts);
			}
			if (_configuration.ImpliedCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.ImpliedCuts, (int) _configuration.ImpliedCuts);
			}
			if (_configuration.MIPSepCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.MIPSepCuts, (int) _configuration.MIPSepCuts);
			}
			if (_configuration.MIRCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.MIRCuts, (int) _configuration.MIRCuts);
			}
			if (_configuration.ModKCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.ModKCuts, (int) _configuration.ModKCuts);
			}
			if (_configuration.NetworkCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.NetworkCuts, (int) _configuration.NetworkCuts);
			}
			if (_configuration.SubMIPCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.SubMIPCuts, (int) _configuration.SubMIPCuts);
			}
			if (_configuration.ZeroHalfCuts != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.ZeroHalfCuts, (int) _configuration.ZeroHalfCuts);
			}
			if (_configuration.CutAggPasses != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.CutAggPasses, (int) _configuration.CutAggPasses);
			}
			if (_configuration.CutPasses != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.CutPasses, (int) _configuration.CutPasses);
			}
			if (_configuration.GomoryPasses != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.GomoryPasses, (int) _configuration.GomoryPasses);
			}
			if (_configuration.ServerPassword != null)
			{
				_grbModel.GetEnv().Set(GRB.StringParam.ServerPassword, (string) _configuration.ServerPassword);
			}
			if (_configuration.ServerPool != null)
			{
				_grbModel.GetEnv().Set(GRB.StringParam.ServerPool, (string) _configuration.ServerPool);
			}
			if (_configuration.AggFill != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.AggFill, (int) _configuration.AggFill);
			}
			if (_configuration.Aggregate != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Aggregate, (bool) _configuration.Aggregate ? 1 : 0);
			}
			if (_configuration.DisplayInterval != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.DisplayInterval, (int) _configuration.DisplayInterval);
			}
			if (_configuration.DualReductions != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.DualReductions, (bool) _configuration.DualReductions ? 1 : 0);
			}
			if (_configuration.FeasRelaxBigM != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.FeasRelaxBigM, (double) _configuration.FeasRelaxBigM);
			}
			if (_configuration.IISMethod != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.IISMethod, (int) _configuration.IISMethod);
			}
			if (_configuration.LazyConstraints != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.LazyConstraints, (bool) _configuration.LazyConstraints ? 1 : 0);
			}
			if (_configuration.LogFile != null)
			{
				// Set just before Optimize, so the log settings apply to the current run.
				_grbModel.GetEnv().Set(GRB.StringParam.LogFile, (string) _configuration.LogFile);
			}
			if (_configuration.LogToConsole != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.LogToConsole, (bool) _configuration.LogToConsole ? 1 : 0);
			}
			if (_configuration.Method != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Method, (int) _configuration.Method);
			}
			if (_configuration.NonBlocking != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.NonBlocking, (bool) _configuration.NonBlocking ? 1 : 0);
			}
			if (_configuration.NumericFocus != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.NumericFocus, (int) _configuration.NumericFocus);
			}
			if (_configuration.OutputFlag != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.OutputFlag, (bool) _configuration.OutputFlag ? 1 : 0);
			}
			if (_configuration.PreCrush != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PreCrush, (bool) _configuration.PreCrush ? 1 : 0);
			}
			if (_configuration.PreDepRow != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PreDepRow, (int) _configuration.PreDepRow);
			}
			if (_configuration.PreDual != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PreDual, (int) _configuration.PreDual);
			}
			if (_configuration.PrePasses != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PrePasses, (int) _configuration.PrePasses);
			}
			if (_configuration.PreQLinearize != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PreQLinearize, (int) _configuration.PreQLinearize);
			}
			if (_configuration.Presolve != null)
			{
				// Applies to the main model's environment. The fixed model built in GetDualValues
				// has presolve switched off separately.
				_grbModel.GetEnv().Set(GRB.IntParam.Presolve, (int) _configuration.Presolve);
			}
			if (_configuration.PreSOS1BigM != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.PreSOS1BigM, (double) _configuration.PreSOS1BigM);
			}
			if (_configuration.PreSOS2BigM != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.PreSOS2BigM, (double) _configuration.PreSOS2BigM);
			}
			if (_configuration.PreSparsify != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PreSparsify, (int) _configuration.PreSparsify);
			}
			if (_configuration.ResultFile != null)
			{
				_grbModel.GetEnv().Set(GRB.StringParam.ResultFile, (string) _configuration.ResultFile);
			}
			if (_configuration.Seed != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Seed, (int) _configuration.Seed);
			}
			if (_configuration.Threads != null)
			{
				// The last parameter applied before GetSolution writes or optimizes the model.
				_grbModel.GetEnv().Set(GRB.IntParam.Threads, (int) _configuration.Threads);
			}
		}
	}
}
