/*
 * Wraps the Gurobi .NET API as a solver for the library's Model type. Solve turns the variables,
 * one objective, two-sided constraints and SOS sets into a GRBModel, copies the configuration into
 * Gurobi parameters, optimises, and converts the outcome into a Solution. The last model and its
 * native copy are kept between calls: solving the same model again, when it asks for change
 * notification, reuses that copy, and the ICanManipulateANativeSolver members edit it in place.
 * Every state-changing operation checks and sets IsBusy, so calls must not overlap, and each
 * native edit ends with Update so Gurobi applies pending changes. Maximisation works by minimising
 * the negated objective and flipping result signs back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using JetBrains.Annotations;
using Optimization.Interfaces;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;

namespace Optimization.Solver.Gurobi550
{
	[Solver(SolverName = "Gurobi", Version = "5.50", SolverConfiguration = typeof (GurobiSolverConfiguration))]
	public partial class GurobiSolver : ISolver, ICanSolve<Model, Solution>, IAbortable, ICanManipulateANativeSolver, IDisposable,
	                            IStatus<StatusInfo>
	{
		/// <summary>
		/// Typed store behind Configuration. GetSolution reads it on every solve, and it is null if
		/// the setter was given null.
		/// </summary>
		private GurobiSolverConfiguration _configuration;
		/// <summary>
		/// The model last built into the native model. Solve compares against it by reference to
		/// decide whether to rebuild, and the solver stays registered with it while it is held.
		/// </summary>
		private Model _model;

		/// <summary>
		///   Creates a GurobiSolver
		/// </summary>
		/// <param name = "configuration"></param>
		public GurobiSolver([CanBeNull] GurobiSolverConfiguration configuration = null)
		{
			// A missing configuration becomes a default one, so the solver always starts with a
			// settings object.
			if (configuration == null)
			{
				configuration = new GurobiSolverConfiguration();
			}
			Configuration = configuration;
			// Runs before any Gurobi object is created, so the library path for Gurobi is set
			// before the environment below is built.
			SetupHelpers.SetPathForSolverLib("Gurobi");
			// The ISV constructor is used only when both the ISV name and the application name are
			// set. If either is missing, a plain environment is created.
			if (configuration.IsvName != null && configuration.ApplicationName != null)
			{
				_gurobiEnvironment = new GRBEnv(null, configuration.IsvName, configuration.ApplicationName, "");
			}
			else
			{
				_gurobiEnvironment = new GRBEnv();
			}
			_configuration = configuration;
			// IsBusy starts false so the first Solve or edit is accepted.
			IsBusy = false;
		}

		/// <summary>
		/// Dispose(false) frees nothing, so the native model and environment are released only by
		/// an explicit Dispose. Exceptions are swallowed because one escaping a finalizer would end
		/// the process.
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
		///   Disposes all managed resources
		/// </summary>
		/// <param name = "freeManagedObjectsAlso">True of all managed resources shall be disposed</param>
		protected void Dispose(bool freeManagedObjectsAlso)
		{
			// Only the explicit Dispose path touches the Gurobi wrappers, since during
			// finalization they may already have been finalized themselves.
			if (freeManagedObjectsAlso)
			{
				// The model is disposed before the environment it was created from.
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

		/// <summary>
		///   Configuration object for solver
		/// </summary>
		public SolverConfiguration Configuration
		{
			get { return _configuration; }
			// Changing settings mid-solve is refused. The cast throws InvalidCastException for any
			// other SolverConfiguration subtype. Null passes the cast, and GetSolution then skips
			// SetSolverConfiguration.
			set
			{
				if (IsBusy)
				{
					throw new InvalidOperationException("solver is busy");
				}
				_configuration = (GurobiSolverConfiguration) value;
			}
		}

		/// <summary>
		///   True if solver is currently solving a model
		/// </summary>
		public bool IsBusy { get; private set; }

		/// <summary>
		///   Clears last model and native solver.
		/// </summary>
		public void ClearLastModel()
		{
			// Clearing during a solve would dispose the native model while Optimize uses it, so it
			// is refused.
			if (IsBusy)
			{
				throw new InvalidOperationException();
			}
			// Undoes the Register done in Solve for the model being dropped.
			if (_model != null) ((ICanRegisterSolvers)_model).Unregister(this);
			_model = null;
			if (_grbModel != null)
			{
				// Reset discards the solution information held by the native model before it is
				// disposed.
				_grbModel.Reset();
				_grbModel.Dispose();
			}
			_grbModel = null;
			// The name map is replaced by an empty one rather than null, so code iterating it,
			// such as SetStartingValues, sees no variables.
			_variablesInGurobi = new Dictionary<string, GRBVar>();
			// Forces a garbage collection right after the native objects have been released.
			GC.Collect();
		}

		/// <summary>
		///   Solves model
		/// </summary>
		/// <param name = "model">Model to be solved</param>
		/// <param name = "variableValues">Initial values for variables</param>
		/// <returns><see cref = "Solution" /></returns>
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
			// The clock starts before any translation, so overallWallTime covers model building,
			// parameter setup, optimisation and result extraction.
			DateTime overallWallTimeStart = DateTime.Now;
			try
			{
				// IsBusy is set inside the try, so the finally clears it even when building or
				// optimising throws.
				IsBusy = true;
				Solution solution;
				// Reuse path: the same model object, by reference, that asks for change
				// notification keeps the native model built earlier. Only new start values are
				// applied, and Update applies them before GetSolution optimises again.
				if (model == _model && model.NotifySolversIfModelChanges)
				{
					SetStartingValues(variableValues);
					_grbModel.Update();
					solution = GetSolution(overallWallTimeStart);
				}
				else
				{
					// When switching models, registration moves from the previous model to the new
					// one, so it follows whichever model is held in _model.
					if (_model != null && _model != null)
					{
						((ICanRegisterSolvers) _model).Unregister(this);
					}
					_model = model;
					if (_model != null)
					{
						((ICanRegisterSolvers) _model).Register(this);
					}
					// The native model of the previous solve is freed before it is replaced.
					if (_grbModel != null) _grbModel.Dispose();
					// A new native model is built on the shared environment. The name map is reset
					// so no GRBVar from the disposed model can be reached.
					_grbModel = new GRBModel(_gurobiEnvironment);
					ConfigureCallbacks();
					_variablesInGurobi = new Dictionary<string, GRBVar>();

					// Variables must exist before the objective, constraints and SOS sets, because
					// all of them look variables up by name in _variablesInGurobi.
					foreach (IVariable variable in model.Variables)
					{
						AddVariable(variable);
					}
					// Gurobi applies additions lazily. This Update makes the new variables usable,
					// so their Start attribute can be set next.
					_grbModel.Update();
					SetStartingValues(variableValues);
					// The visitor gets the name map filled above, so it can turn model expressions
					// into Gurobi expressions over these variables.
					_ev = new GRBExprVisitor(_variablesInGurobi);
					// At most one objective is supported: Single throws if the model holds more
					// than one. With none, every variable keeps objective coefficient 0.
					if (model.ObjectivesCount > 0)
					{
						Objective objective = model.Objectives.Single();
						AddObjective(objective);
					}
					// Each model constraint becomes two native rows; see AddConstraint.
					foreach (Constraint constraint in model.Constraints)
					{
						AddConstraint(constraint);
					}
					_grbModel.Update();
					// SOS1 and SOS2 sets map each variable to its weight. A member that was not
					// among model.Variables makes the lookup throw KeyNotFoundException. Example:
					// {x:1, y:2, z:3} gives arrays [x, y, z] and [1, 2, 3] in the dictionary's
					// enumeration order.
					foreach (Dictionary<Variable, double> set in model.SOS1Sets)
					{
						const int sosType = GRB.SOS_TYPE1;
						var doubles = new double[set.Count];
						var grbVars = new GRBVar[set.Count];
						var j = 0;
						foreach (KeyValuePair<Variable, double> variableDoublePair in set)
						{
							grbVars[j] = _variablesInGurobi[variableDoublePair.Key.Name];
							doubles[j] = variableDoublePair.Value;
							j++;
						}
						_grbModel.AddSOS(grbVars, doubles, sosType);
					}
					foreach (Dictionary<Variable, double> set in model.SOS2Sets)
					{
						const int sosType = GRB.SOS_TYPE2;
						var doubles = new double[set.Count];
						var grbVars = new GRBVar[set.Count];
						var j = 0;
						foreach (KeyValuePair<Variable, double> variableDoublePair in set)
						{
							grbVars[j] = _variablesInGurobi[variableDoublePair.Key.Name];
							doubles[j] = variableDoublePair.Value;
							j++;
						}
						_grbModel.AddSOS(grbVars, doubles, sosType);
					}
					// Gurobi offers only SOS types 1 and 2, so each SOS3 set becomes an equality
					// row that forces its members to sum to 1, named SOS3_Set1, SOS3_Set2 and so
					// on. These names lack the _LB/_UB suffix, so IIS mapping and RemoveConstraint
					// never pick them up, while dual extraction reports them under these names.
					int sos3Number = 1;
					foreach (Dictionary<Variable, double> set in model.SOS3Sets)
					{
						var grbLinExpr = new GRBLinExpr(0);
						foreach (KeyValuePair<Variable, double> variableDoublePair in set)
						{
							grbLinExpr.AddTerm(1, _variablesInGurobi[variableDoublePair.Key.Name]);
						}
						_grbModel.AddConstr(grbLinExpr, GRB.EQUAL, 1, "SOS3_Set" + sos3Number);
						sos3Number++;
					}
					// A final Update applies all rows and SOS sets before parameters are set and
					// Optimize runs.
					_grbModel.Update();
					solution = GetSolution(overallWallTimeStart);
				}
				return solution;
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// The objective is set as a quadratic expression so that SetObjective can take either
		/// shape. A linear result is widened through the GRBLinExpr-to-GRBQuadExpr conversion on
		/// the assignment below.
		/// </summary>
		private void AddObjective(Objective objective)
		{
			GRBExpr expr = _ev.Visit(objective.Expression);
			GRBQuadExpr expr1;
			// Exact type test: any result that is not exactly GRBLinExpr is cast to GRBQuadExpr,
			// and that cast throws for any other expression type.
			if (Equals(expr.GetType(), typeof (GRBLinExpr)))
			{
				expr1 = (GRBLinExpr) expr;
			}
			else
			{
				expr1 = (GRBQuadExpr) expr;
			}
			// The native model keeps Gurobi's default minimisation sense, so a maximised objective
			// is loaded negated, and GetSolution, GetDualValues and BestBound undo the sign.
			// Example: maximising 3x with x ≤ 2 becomes minimising -3x, which gives ObjVal -6,
			// reported as 6.
			if (objective.Sense == ObjectiveSense.Maximize)
			{
				_grbModel.SetObjective(expr1*-1);
			}
			else
			{
				_grbModel.SetObjective(expr1);
			}
			_grbModel.Update();
		}

		private void AddVariable([NotNull] IVariable variable)
		{
			// A name already in the map is skipped, so a duplicate name in model.Variables or a
			// repeated add through the interface creates no second Gurobi variable. The first
			// definition wins.
			if (_variablesInGurobi.ContainsKey(variable.Name))
			{
				return;
			}
			char type;
			// Any non-continuous type is treated as integer. Integer bounds of exactly [0, 1]
			// become BINARY, and others, e.g. [0, 5], become INTEGER.
			if (variable.Type == VariableType.Continuous)
			{
				type = GRB.CONTINUOUS;
			}
			else if (variable.LowerBound == 0 && variable.UpperBound == 1)
			{
				type = GRB.BINARY;
			}
			else
			{
				type = GRB.INTEGER;
			}
			// Objective coefficient 0: costs come only from the objective expression set later.
			GRBVar grbVar = _grbModel.AddVar(variable.LowerBound, variable.UpperBound, 0, type, variable.Name);
			_variablesInGurobi.Add(variable.Name, grbVar);
		}

		private void AddConstraint(Constraint constraint)
		{
			GRBExpr expr = _ev.Visit(constraint.Expression);
			// Only linear constraints are accepted. A quadratic expression fails before any row is
			// added.
			if (expr.GetType() != typeof (GRBLinExpr))
			{
				throw new ArgumentException("Quadratic expressions are not supported in constraints.");
			}
			var expr1 = (GRBLinExpr) expr;
			// Each model constraint becomes two Gurobi rows, Name_LB (expr >= lower) and Name_UB
			// (expr <= upper). Infinite bounds are written as +/-GRB.INFINITY. Bound changes, IIS mapping
			// and removal all find rows through these suffixes.
			if (constraint.LowerBound == Double.NegativeInfinity)
			{
				// A lower bound of -∞ still creates a row, written with -GRB.INFINITY so it never
				// binds. Keeping both rows lets a later bound change make it active.
				_grbModel.AddConstr(expr1, GRB.GREATER_EQUAL, -GRB.INFINITY, constraint.Name + "_LB");
			}
			else
			{
				// A finite lower bound is used as is, and a +∞ lower bound is written as
				// GRB.INFINITY.
				_grbModel.AddConstr(
					expr1,
					GRB.GREATER_EQUAL,
					constraint.LowerBound != Double.PositiveInfinity ? constraint.LowerBound : GRB.INFINITY, constraint.Name + "_LB");
			}
			// The upper row follows the same scheme. Example: constraint c with bounds [2, ∞)
			// yields c_LB: expr ≥ 2 and c_UB: expr ≤ GRB.INFINITY.
			if (constraint.UpperBound == Double.PositiveInfinity)
			{
				_grbModel.AddConstr(expr1, GRB.LESS_EQUAL, GRB.INFINITY, constraint.Name + "_UB");
			}
			else
			{
				_grbModel.AddConstr(
					expr1,
					GRB.LESS_EQUAL,
					constraint.UpperBound != Double.PositiveInfinity ? constraint.UpperBound : GRB.INFINITY, constraint.Name + "_UB");
			}
		}

		/// <summary>
		/// Interface edits share one pattern: refuse without a held model or while busy, mark busy,
		/// edit, and call Update in finally so Gurobi applies whatever changed even if the edit
		/// throws.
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
		///   Get suboptimal solution from model
		/// </summary>
		/// <param name = "n">Number of solution to retrieve</param>
		/// <returns>Suboptimal solution from Gurobi</returns>
		public Dictionary<string, double> GetSubOptimalSolution(int n)
		{
			// n is zero-based. With SolCount 3, the values 0, 1 and 2 are accepted and n = 3
			// throws.
			int numberOfSolutions = _grbModel.Get(GRB.IntAttr.SolCount);
			if (numberOfSolutions <= n)
			{
				throw new ArgumentException("There are only " + numberOfSolutions +
				                            " solutions. Can't query solution with number " + n);
			}
			// SolutionNumber selects which stored solution Xn reads. It is set on the model's
			// environment and stays set afterwards.
			_grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber, n);
			return
				_variablesInGurobi.ToDictionary(pair => pair.Key,
				                                pair => pair.Value.Get(GRB.DoubleAttr.Xn));
		}

		/// <summary>
		///   Converts a model solved by Gurobi to a Pandora solution.
		/// </summary>
		/// <param name="overallWallTimeStart"></param>
		/// <returns></returns>
		private Solution GetSolution(DateTime overallWallTimeStart)
		{
			// Parameters are written on every solve. OutputFile is written before Optimize, so the
			// file holds the model exactly as it is sent to the solver.
			if (_configuration != null)
			{
				SetSolverConfiguration();
				if (_configuration.OutputFile != null)
				{
					_grbModel.Write(_configuration.OutputFile.FullName);
				}
			}
			// The callback receives the Status delegate as it is at this moment. Handlers added to
			// Status after this line are not seen during this solve.
			var internalLogger = new StatusInfoCallback(_variablesInGurobi.Values, Status);
			_grbModel.SetCallback(internalLogger);
			// Optimize returns when Gurobi stops. An Abort from another thread ends it with the
			// Interrupted status.
			_grbModel.Optimize();

			var overallWallTime = DateTime.Now - overallWallTimeStart;
			// The native status code is cast straight to SolverStatus, so that enum's values have
			// to match Gurobi's codes. Codes with no case fall to the default.
			SolverStatus status = (SolverStatus) _grbModel.Get(GRB.IntAttr.Status);
			SolutionStatus solutionStatus;
			ModelStatus modelStatus;
			switch (status)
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
				// Limit and interrupt statuses may or may not come with an incumbent.
				// GetSolutionStatus probes for one and yields Feasible or NoSolutionValues.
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
			Dictionary<string, double> startingValues = null;
			Dictionary<string, double> dualValues = null;
			// Values are read only when a solution exists, since reading X or ObjVal without one
			// raises GRBException.
			if (solutionStatus != SolutionStatus.NoSolutionValues)
			{
				if (_model.ObjectivesCount > 0)
				{
					objectiveValues = new Dictionary<string, double>();
					// The objective value is flipped back for a maximised objective, matching the
					// negation in AddObjective.
					objectiveValues.Add(_model.Objectives.Single().Name,
					                    _model.Objectives.Single().Sense == ObjectiveSense.Maximize
					                    	? _grbModel.Get(GRB.DoubleAttr.ObjVal)*-1
					                    	: _grbModel.Get(GRB.DoubleAttr.ObjVal));
				}
				// Despite its name, this holds the solution's variable values (X), keyed by name,
				// for every variable in the map.
				startingValues =
					_variablesInGurobi.ToDictionary(pair => pair.Key,
					                                pair => pair.Value.Get(GRB.DoubleAttr.X));
				if (_configuration != null && _configuration.CalculateDuals)
				{
					// dualValues is still null when passed in, and it stays null for pure-integer
					// models.
					dualValues = GetDualValues(dualValues);
				}
			}
			ConflictingSet conflictingSet = null;
			// An IIS is computed only when requested and only when Gurobi reported the model
			// infeasible, or infeasible or unbounded.
			if (_configuration != null && _configuration.ComputeIIS)
			{
				if (modelStatus == ModelStatus.InfOrUnbd || modelStatus == ModelStatus.Infeasible)
				{
					conflictingSet = ComputeIIS();
				}
			}
			var solution = new Solution(_model.Name, overallWallTime, modelStatus, solutionStatus,
			                            startingValues, dualValues, objectiveValues, conflictingSet, 0);
			try
			{
				// The best bound is sign-corrected like the objective. When Gurobi has no bound to
				// give, the GRBException is swallowed and BestBound keeps the value the Solution
				// already had.
				solution.BestBound = _grbModel.Get(GRB.DoubleAttr.ObjBound) * (_model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0);
			}
			catch (GRBException)
			{
			}
			return solution;
		}

		/// <summary>
		/// Called only for limit and interrupt statuses. The out modelStatus is set on both paths.
		/// </summary>
		private SolutionStatus GetSolutionStatus(out ModelStatus modelStatus)
		{
			SolutionStatus solutionStatus;
			try
			{
				// Gurobi throws when X is read and no incumbent exists, so reading one variable
				// shows whether the limit was hit with a solution in hand. With no variables at
				// all, First() throws too. That case is also reported as
				// NoSolutionValues/Unknown.
				KeyValuePair<string, GRBVar> firstVariable = _variablesInGurobi.First();
				firstVariable.Value.Get(GRB.DoubleAttr.X);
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
		/// Duals are Pi values of native rows, so each model constraint yields two entries, Name_LB
		/// and Name_UB, and each SOS3 set adds a SOS3_SetN entry.
		/// </summary>
		private Dictionary<string, double> GetDualValues(Dictionary<string, double> dualValues)
		{
			// A maximised objective was loaded negated, so its duals change sign back.
			var sign = _model.Objectives.Any(o => o.Sense == ObjectiveSense.Maximize) ? -1.0 : 1.0;
			// For a continuous model, Pi is read directly from the solved model.
			if (_grbModel.Get(GRB.IntAttr.IsMIP) == 0)
			{
				dualValues = new Dictionary<string, double>();
				foreach (GRBConstr constr in _grbModel.GetConstrs())
				{
					dualValues.Add(constr.Get(GRB.StringAttr.ConstrName), constr.Get(GRB.DoubleAttr.Pi) * sign);
				}
			}
			else if (!_model.AreAllVariablesInteger)
			{
				// A MIP with some continuous variables has no duals of its own. FixedModel fixes
				// the integer variables at the incumbent, which gives a continuous model whose Pi
				// can be read after a fresh solve with presolve off. A model whose variables are
				// all integer skips both branches and gets no duals.
				GRBModel fixedModel = _grbModel.FixedModel();
				fixedModel.GetEnv().Set(GRB.IntParam.Presolve, 0);
				fixedModel.Optimize();
				dualValues = new Dictionary<string, double>();
				foreach (GRBConstr constr in fixedModel.GetConstrs())
				{
					try
					{
						dualValues.Add(constr.Get(GRB.StringAttr.ConstrName), constr.Get(GRB.DoubleAttr.Pi) * sign);
					}
					catch (GRBException)
					{ // GRB sometimes aborts when fetching the value of constraints
					}
				}
				// The fixed copy is a separate native model and is freed once its duals are read.
				fixedModel.Dispose();
			}
			return dualValues;
		}

		/// <summary>
		/// Start values are applied only for names present both in the map and in variableValues.
		/// Unknown keys are ignored, and unlisted variables keep any Start set earlier on the same
		/// native model.
		/// </summary>
		private void SetStartingValues(IDictionary<string,double> variableValues)
		{
			foreach (KeyValuePair<string, GRBVar> keyValuePair in _variablesInGurobi)
			{
				if (variableValues != null && variableValues.ContainsKey(keyValuePair.Key))
				{
					keyValuePair.Value.Set(GRB.DoubleAttr.Start, variableValues[keyValuePair.Key]);
				}
			}
		}

		/// <summary>
		/// Maps Gurobi's irreducible infeasible subsystem back to model objects. Rows marked
		/// IISConstr are traced to their constraint by stripping _LB or _UB, and variables whose
		/// bounds are in the IIS are looked up by name. If Gurobi cannot compute an IIS, the
		/// GRBException is swallowed and null is returned, so the Solution has no conflicting set.
		/// </summary>
		[CanBeNull]
		private ConflictingSet ComputeIIS()
		{
			try
			{
				_grbModel.ComputeIIS();
				List<Constraint> GRBVarsLB =
					_grbModel.GetConstrs().Select(c => new {c, name = c.Get(GRB.StringAttr.ConstrName)}).
						Where(a => a.name.EndsWith("_LB") && a.c.Get(GRB.IntAttr.IISConstr) == 1).
						Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_LB".Length))).ToList();
				List<Constraint> GRBVarsUB =
					_grbModel.GetConstrs().Select(c => new {c, name = c.Get(GRB.StringAttr.ConstrName)}).
						Where(a => a.name.EndsWith("_UB") && a.c.Get(GRB.IntAttr.IISConstr) == 1).
						Select(a => _model.GetConstraint(a.name.Substring(0, a.name.Length - "_UB".Length))).ToList();
				List<IVariable> GRBVarsLowerBound =
					_grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISLB) == 1).Select(
						v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
				List<IVariable> GRBVarsUpperBound =
					_grbModel.GetVars().Where(v => v.Get(GRB.IntAttr.IISUB) == 1).Select(
						v => _model.GetVariable(v.Get(GRB.StringAttr.VarName))).ToList();
				// Argument order: upper-bound variables, lower-bound variables, lower rows, upper
				// rows.
				return new ConflictingSet(GRBVarsUpperBound, GRBVarsLowerBound, GRBVarsLB, GRBVarsUB, null);
			}
			catch (GRBException)
			{
			}
			return null;
		}

		private void ConfigureCallbacks()
		{
		}

		/// <summary>
		///   Aborts solving process
		/// </summary>
		public void Abort()
		{
			// There is no IsBusy check, so this can be called while Solve runs. Terminate makes
			// Optimize return with the Interrupted status, which GetSolution handles.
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
				// Uses the same AddConstraint as Solve, so the _LB/_UB row naming that bound
				// changes and removal rely on stays consistent.
				AddConstraint(constraint);
			}
			finally
			{
				_grbModel.Update();
				IsBusy = false;
			}
		}

		/// <summary>
		/// Rows are matched by their full native names. A name with no rows removes nothing and
		/// raises no error.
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
				// Removes both the _LB and _UB rows of the constraint.
				foreach (
					GRBConstr c in
						_grbModel.GetConstrs().Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}).Where(
							a => (a.internalname == name + "_LB" || a.internalname == name + "_UB")).Select(a => a.c))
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
				// First throws InvalidOperationException when no native variable has this name.
				// The map entry is removed only after the native removal.
				GRBVar removeVar = _grbModel.GetVars().First(x => x.Get(GRB.StringAttr.VarName) == name);
				_grbModel.Remove(removeVar);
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
				// Replaces the native objective, and the maximisation negation applies just as in
				// Solve.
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
				// Removing the objective leaves a constant zero objective, so a later solve only
				// looks for a feasible point.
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
				// An unknown name throws KeyNotFoundException; Update and the busy reset in
				// finally still run.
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
				// Same lookup rule as the lower bound. Only the native bound changes.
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
				char type2;
				// Binary versus integer follows the variable's current native bounds, as in
				// AddVariable: bounds [0, 1] give BINARY.
				if (type == VariableType.Continuous)
				{
					type2 = GRB.CONTINUOUS;
				}
				else if (_variablesInGurobi[name].Get(GRB.DoubleAttr.LB) == 0 && _variablesInGurobi[name].Get(GRB.DoubleAttr.UB) == 1)
				{
					type2 = GRB.BINARY;
				}
				else
				{
					type2 = GRB.INTEGER;
				}
				_variablesInGurobi[name].Set(GRB.CharAttr.VType, type2);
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
				IsBusy = true;
				// Sets the right-hand side of the Name_LB row, which is the lower limit because
				// that row reads expr >= RHS. Single throws when no row, or more than one, has
				// that name.
				_grbModel.GetConstrs().Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}).Where(
					a => a.internalname.Equals(name + "_LB")).Select(a => a.c).Single().Set(GRB.DoubleAttr.RHS, lowerbound);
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
				IsBusy = true;
				// Counterpart for the Name_UB row, which reads expr <= RHS.
				_grbModel.GetConstrs().Select(c => new {c, internalname = c.Get(GRB.StringAttr.ConstrName)}).Where(
					a => a.internalname.Equals(name + "_UB")).Select(a => a.c).Single().Set(GRB.DoubleAttr.RHS, upperbound);
			}
			finally
			{
				_grbModel.Update();
				IsBusy = false;
			}
		}

		public void Dispose()
		{
			// Frees the native objects, then suppresses the finalizer, which would have nothing
			// left to free.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Handed to StatusInfoCallback in GetSolution on each solve.
		/// </summary>
		public event Action<StatusInfo> Status;

		/// <summary>
		/// Copies each configuration value that is set onto the model's own environment, and null
		/// leaves Gurobi's current value. Nullable bools become 1 or 0, e.g. ScaleFlag true sets
		/// ScaleFlag = 1. Since null never resets a parameter, a value set in one solve stays in
		/// force for later solves of the same native model.
		/// </summary>
		private void SetSolverConfiguration()
		{
			if (_configuration.BarIterLimit != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.BarIterLimit, (int) _configuration.BarIterLimit);
			}
			if (_configuration.Cutoff != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.Cutoff, (double) _configuration.Cutoff);
			}
			if (_configuration.IterationLimit != null)
			{
				// IterationLimit and NodeLimit are double parameters in Gurobi, so the values are
				// cast to double.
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
				_grbModel.GetEnv().Set(GRB.IntParam.InfUnbdInfo,
				                       (bool) _configuration.InfUnbdInfo ? 1 : 0);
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
				_grbModel.GetEnv().Set(GRB.DoubleParam.PerturbValue,
				                       (double) _configuration.PerturbValue);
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
				_grbModel.GetEnv().Set(GRB.IntParam.SimplexPricing,
				                       (int) _configuration.SimplexPricing);
			}
			if (_configuration.BarCorrectors != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.BarCorrectors, (int) _configuration.BarCorrectors);
			}
			if (_configuration.BarHomogeneous != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.BarHomogeneous,
				                       (int) _configuration.BarHomogeneous);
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
				_grbModel.GetEnv().Set(GRB.IntParam.CrossoverBasis,
				                       (bool) _configuration.CrossoverBasis ? 1 : 0);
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
				_grbModel.GetEnv().Set(GRB.IntParam.ConcurrentMIP,
				                       (int) _configuration.ConcurrentMIP);
			}
			if (_configuration.Heuristics != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.Heuristics, (double) _configuration.Heuristics);
			}
			if (_configuration.ImproveStartGap != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartGap,
				                       (double) _configuration.ImproveStartGap);
			}
			if (_configuration.ImproveStartTime != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.ImproveStartTime,
				                       (double) _configuration.ImproveStartTime);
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
				// String parameters such as NodefileDir, LogFile and ResultFile are passed through
				// unchanged.
				_grbModel.GetEnv().Set(GRB.StringParam.NodefileDir, _configuration.NodefileDir);
			}
			if (_configuration.NodefileStart != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.NodefileStart,
				                       (double) _configuration.NodefileStart);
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
				// This is the same parameter GetSubOptimalSolution sets to choose which stored
				// solution Xn refers to.
				_grbModel.GetEnv().Set(GRB.IntParam.SolutionNumber,
				                       (int) _configuration.SolutionNumber);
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
				_grbModel.GetEnv().Set(GRB.DoubleParam.TuneTimeLimit,
				                       (double) _configuration.TuneTimeLimit);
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
				_grbModel.GetEnv().Set(GRB.IntParam.CutAggPasses,
				                       (int) _configuration.CutAggPasses);
			}
			if (_configuration.CutPasses != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.CutPasses, (int) _configuration.CutPasses);
			}
			if (_configuration.GomoryPasses != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.GomoryPasses,
				                       (int) _configuration.GomoryPasses);
			}
			if (_configuration.AggFill != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.AggFill, (int) _configuration.AggFill);
			}
			if (_configuration.Aggregate != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Aggregate,
				                       (bool) _configuration.Aggregate ? 1 : 0);
			}
			if (_configuration.DisplayInterval != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.DisplayInterval,
				                       (int) _configuration.DisplayInterval);
			}
			if (_configuration.DualReductions != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.DualReductions,
				                       (bool) _configuration.DualReductions ? 1 : 0);
			}
			if (_configuration.FeasRelaxBigM != null)
			{
				_grbModel.GetEnv().Set(GRB.DoubleParam.FeasRelaxBigM,
				                       (double) _configuration.FeasRelaxBigM);
			}
			if (_configuration.IISMethod != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.IISMethod, (int) _configuration.IISMethod);
			}
			if (_configuration.LazyConstraints != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.LazyConstraints,
				                       (bool) _configuration.LazyConstraints ? 1 : 0);
			}
			if (_configuration.LogFile != null)
			{
				_grbModel.GetEnv().Set(GRB.StringParam.LogFile, _configuration.LogFile);
			}
			if (_configuration.LogToConsole != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.LogToConsole,
				                       (bool) _configuration.LogToConsole ? 1 : 0);
			}
			if (_configuration.Method != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Method, (int) _configuration.Method);
			}
			if (_configuration.NonBlocking != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.NonBlocking,
				                       (bool) _configuration.NonBlocking ? 1 : 0);
			}
			if (_configuration.NumericFocus != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.NumericFocus,
				                       (int) _configuration.NumericFocus);
			}
			if (_configuration.OutputFlag != null)
			{
				// OutputFlag 0 silences Gurobi's log output for this model.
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
				// Applies to the main model. GetDualValues turns presolve off only on its fixed
				// copy.
				_grbModel.GetEnv().Set(GRB.IntParam.Presolve, (int) _configuration.Presolve);
			}
			if (_configuration.PreSparsify != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.PreSparsify, (int) _configuration.PreSparsify);
			}
			if (_configuration.ResultFile != null)
			{
				_grbModel.GetEnv().Set(GRB.StringParam.ResultFile, _configuration.ResultFile);
			}
			if (_configuration.Seed != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Seed, (int) _configuration.Seed);
			}
			if (_configuration.Threads != null)
			{
				_grbModel.GetEnv().Set(GRB.IntParam.Threads, (int) _configuration.Threads);
			}
		}		
	}
}
