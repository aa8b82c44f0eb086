// Stand-in for the Gurobi .NET API: a model that solves through Google.OrTools (SCIP where it has
// integer variables or SOS sets, GLOP for a pure LP so that duals exist). SOS sets become binary
// switches over the members' finite bounds. A quadratic objective is solved by SCIP through
// OR-Tools' ModelBuilder (stubs/Scip.cs), which gives no node count and cannot be interrupted:
// Terminate stops such a solve only before it starts. No OR-Tools object outlives a call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Google.OrTools.LinearSolver;

namespace Gurobi
{
    public class GRBModel : IDisposable
    {
        private readonly GRBEnv _env;
        private readonly List<GRBVar> _vars = new List<GRBVar>();
        private readonly List<GRBConstr> _constrs = new List<GRBConstr>();
        private readonly List<KeyValuePair<GRBVar[], int>> _sos = new List<KeyValuePair<GRBVar[], int>>();
        private GRBExpr _objective = new GRBLinExpr();
        private GRBCallback _callback;
        private volatile Solver _running;
        private volatile bool _terminate;
        private int _status = 1;
        private double? _objVal;
        private double _objBound;

        public GRBModel(GRBEnv env)
        {
            _env = new GRBEnv(env);
        }

        public GRBEnv GetEnv()
        {
            return _env;
        }

        /// <summary>
        /// Does nothing, because every change in this stub takes effect at once; Gurobi holds
        /// added, changed and removed items pending until Update or Optimize.
        /// </summary>
        public void Update()
        {
        }

        public GRBVar AddVar(double lb, double ub, double obj, char vtype, string name)
        {
            var variable = new GRBVar { LB = lb, UB = ub, VType = vtype, Name = name };
            _vars.Add(variable);
            if (obj != 0)
            {
                var objective = Linear(_objective);
                objective.AddTerm(obj, variable);
            }
            return variable;
        }

        public void AddSOS(GRBVar[] vars, double[] weights, int type)
        {
            var ordered = vars.Zip(weights, (variable, weight) => new { variable, weight }).OrderBy(member => member.weight);
            _sos.Add(new KeyValuePair<GRBVar[], int>(ordered.Select(member => member.variable).ToArray(), type));
        }

        public GRBConstr AddConstr(GRBLinExpr lhs, char sense, double rhs, string name)
        {
            return AddConstr(lhs, sense, new GRBLinExpr(rhs), name);
        }

        public GRBConstr AddConstr(GRBLinExpr lhs, char sense, GRBLinExpr rhs, string name)
        {
            var expression = new GRBLinExpr();
            expression.Add(lhs);
            expression.MultAdd(-1, rhs);
            var constraint = new GRBConstr { Name = name, Sense = sense, Rhs = -expression.Constant, Expression = expression };
            expression.Constant = 0;
            _constrs.Add(constraint);
            return constraint;
        }

        public void SetObjective(GRBExpr expression)
        {
            _objective = expression;
        }

        public void SetCallback(GRBCallback callback)
        {
            _callback = callback;
        }

        public GRBVar[] GetVars()
        {
            return _vars.ToArray();
        }

        public GRBConstr[] GetConstrs()
        {
            return _constrs.ToArray();
        }

        public void Remove(GRBConstr constraint)
        {
            _constrs.Remove(constraint);
        }

        public void Remove(GRBVar variable)
        {
            _vars.Remove(variable);
            foreach (var expression in _constrs.Select(constraint => constraint.Expression).Concat(new[] { Linear(_objective) }))
                expression.Terms.RemoveAll(term => term.Key == variable);
            _sos.RemoveAll(set => set.Key.Contains(variable));
        }

        /// <summary>
        /// Forgets the solution; the model stays.
        /// </summary>
        public void Reset()
        {
            _status = 1;
            _objVal = null;
            foreach (var variable in _vars)
                variable.Value = null;
        }

        public void Terminate()
        {
            _terminate = true;
            var running = _running;
            if (running != null)
                running.InterruptSolve();
        }

        public int Get(GRB.IntAttr attribute)
        {
            switch (attribute)
            {
                case GRB.IntAttr.Status:
                    return _status;
                case GRB.IntAttr.SolCount:
                    // SolCount is 0 or 1 here because only the final solution is kept; Gurobi can
                    // report several stored solutions.
                    return _objVal == null ? 0 : 1;
                case GRB.IntAttr.IsMIP:
                    return IsMip ? 1 : 0;
                case GRB.IntAttr.NumIntVars:
                    return _vars.Count(variable => variable.VType != GRB.CONTINUOUS);
            }
            throw new GRBException("Unknown model attribute " + attribute);
        }

        public double Get(GRB.DoubleAttr attribute)
        {
            // Without a solution every double attribute fails, and only ObjVal and ObjBound are
            // answered at all; Gurobi serves other attributes, such as Runtime, through this call.
            if (_objVal == null)
                throw new GRBException("Unable to retrieve attribute '" + attribute + "': no solution.");
            if (attribute == GRB.DoubleAttr.ObjVal)
                return _objVal.Value;
            if (attribute == GRB.DoubleAttr.ObjBound)
                return _objBound;
            throw new GRBException("Unknown model attribute " + attribute);
        }

        private bool IsMip
        {
            get { return _sos.Count > 0 || _vars.Any(variable => variable.VType != GRB.CONTINUOUS); }
        }

        public void Optimize()
        {
            // Each call solves from scratch; Gurobi reuses information from an earlier solve where
            // it can.
            Reset();
            _terminate = false;
            foreach (var constraint in _constrs)
                constraint.Pi = null;
            // The callback gets one message before the solve and one after it, and at most one
            // MIPSOL event, raised after the solve has ended; Gurobi calls it many times while it
            // runs, with a MIPSOL event for each new incumbent.
            Report(GRB.Callback.MESSAGE, new Dictionary<int, object>
            {
                { GRB.Callback.MSG_STRING, string.Format("Optimize a model with {0} rows, {1} columns\n", _constrs.Count, _vars.Count) },
                { GRB.Callback.RUNTIME, 0.0 }
            });
            if (_terminate)
            {
                _status = 11;
                return;
            }
            using (var solver = Build(_constrs, _vars.ToDictionary(variable => variable, variable => variable.LB), _vars.ToDictionary(variable => variable, variable => variable.UB), true))
            {
                var scip = QuadraticTerms.Count == 0 ? null : Stubs.Scip.Solve(solver, Integer, Quadratic, null, ScipParameters(true), !IsMip);
                _running = solver;
                var result = scip != null ? scip.Status : solver.Solve(Parameters(solver));
                _running = null;
                var time = scip != null ? scip.Time : solver.WallTime() / 1000.0;
                double limit;
                var timeLimit = _env.DoubleParams.TryGetValue(GRB.DoubleParam.TimeLimit, out limit) && time >= limit;
                switch (result)
                {
                    case Solver.ResultStatus.OPTIMAL:
                        _status = 2;
                        break;
                    case Solver.ResultStatus.FEASIBLE:
                        _status = _terminate ? 11 : timeLimit ? 9 : _env.IntParams.ContainsKey(GRB.IntParam.SolutionLimit) ? 10 : 13;
                        break;
                    case Solver.ResultStatus.INFEASIBLE:
                        _status = 3;
                        break;
                    case Solver.ResultStatus.UNBOUNDED:
                        _status = 5;
                        break;
                    case Solver.ResultStatus.ABNORMAL:
                        _status = 12;
                        break;
                    default:
                        _status = _terminate ? 11 : timeLimit ? 9 : 1;
                        break;
                }
                if (result == Solver.ResultStatus.OPTIMAL || result == Solver.ResultStatus.FEASIBLE)
                {
                    for (var i = 0; i < _vars.Count; i++)
                        _vars[i].Value = scip != null ? scip.X[i] : solver.variables()[i].SolutionValue();
                    _objVal = scip != null ? scip.Objective : solver.Objective().Value();
                    _objBound = !IsMip ? _objVal.Value : scip != null ? scip.Bound : solver.Objective().BestBound();
                    // For a quadratic objective the solver holds the LP of its multipliers (see Scip.Solve).
                    if (!IsMip)
                        for (var i = 0; i < _constrs.Count; i++)
                            _constrs[i].Pi = solver.constraints()[i].DualValue();
                    // The reported solution count is always 1, however many solutions SCIP found;
                    // Gurobi reports the number of solutions found so far.
                    if (IsMip)
                        Report(GRB.Callback.MIPSOL, new Dictionary<int, object>
                        {
                            { GRB.Callback.MIPSOL_OBJ, _objVal.Value }, { GRB.Callback.RUNTIME, time },
                            { GRB.Callback.MIPSOL_NODCNT, scip != null ? 0.0 : solver.Nodes() }, { GRB.Callback.MIPSOL_SOLCNT, 1.0 }
                        });
                }
                Report(GRB.Callback.MESSAGE, new Dictionary<int, object>
                {
                    { GRB.Callback.MSG_STRING, string.Format(CultureInfo.InvariantCulture, "Solved in {0:0.000} seconds: {1}, objective {2}\n", time, result, _objVal) },
                    { GRB.Callback.RUNTIME, time }
                });
            }
        }

        private void Report(int where, Dictionary<int, object> info)
        {
            if (_callback != null)
                _callback.Call(where, info);
        }

        /// <summary>
        /// Of the parameters kept in the environment, only TimeLimit, MIPGap, MIPGapAbs and
        /// SolutionLimit reach OR-Tools; others such as OptimalityTol, Threads, OutputFlag or
        /// LogFile are stored but change nothing here, unlike in Gurobi.
        /// </summary>
        private MPSolverParameters Parameters(Solver solver)
        {
            var parameters = new MPSolverParameters();
            double value;
            if (_env.DoubleParams.TryGetValue(GRB.DoubleParam.TimeLimit, out value))
                solver.SetTimeLimit((long)(value * 1000));
            if (_env.DoubleParams.TryGetValue(GRB.DoubleParam.MIPGap, out value))
                parameters.SetDoubleParam(MPSolverParameters.DoubleParam.RELATIVE_MIP_GAP, value);
            if (IsMip)
                solver.SetSolverSpecificParametersAsString(ScipParameters(false));
            return parameters;
        }

        /// <summary>
        /// The SCIP settings of the parameters; with all, also the time limit and the relative gap,
        /// which the linear solver takes in its own form.
        /// </summary>
        private string ScipParameters(bool all)
        {
            var specific = new List<string>();
            double value;
            int count;
            if (all && _env.DoubleParams.TryGetValue(GRB.DoubleParam.TimeLimit, out value))
                specific.Add("limits/time = " + value.ToString(CultureInfo.InvariantCulture));
            if (all && _env.DoubleParams.TryGetValue(GRB.DoubleParam.MIPGap, out value))
                specific.Add("limits/gap = " + value.ToString(CultureInfo.InvariantCulture));
            if (_env.DoubleParams.TryGetValue(GRB.DoubleParam.MIPGapAbs, out value))
                specific.Add("limits/absgap = " + value.ToString(CultureInfo.InvariantCulture));
            if (_env.IntParams.TryGetValue(GRB.IntParam.SolutionLimit, out count))
                specific.Add("limits/solutions = " + count);
            return string.Join("\n", specific);
        }

        /// <summary>
        /// The OR-Tools model of the given rows and bounds, with the objective or (for a feasibility
        /// check) without it.
        /// </summary>
        private Solver Build(IList<GRBConstr> constraints, Dictionary<GRBVar, double> lower, Dictionary<GRBVar, double> upper, bool objective)
        {
            var solver = Solver.CreateSolver(IsMip ? "SCIP" : "GLOP");
            var variables = new Dictionary<GRBVar, Variable>();
            foreach (var variable in _vars)
            {
                var lb = Bound(lower[variable]);
                var ub = Bound(upper[variable]);
                if (variable.VType == GRB.BINARY)
                {
                    lb = Math.Max(lb, 0);
                    ub = Math.Min(ub, 1);
                }
                variables.Add(variable, variable.VType == GRB.CONTINUOUS ? solver.MakeNumVar(lb, ub, variable.Name) : solver.MakeIntVar(lb, ub, variable.Name));
            }
            foreach (var constraint in constraints)
            {
                var rhs = Bound(constraint.Rhs);
                var row = solver.MakeConstraint(constraint.Sense == GRB.LESS_EQUAL ? double.NegativeInfinity : rhs,
                    constraint.Sense == GRB.GREATER_EQUAL ? double.PositiveInfinity : rhs, constraint.Name);
                foreach (var term in constraint.Expression.Terms.GroupBy(term => term.Key))
                    row.SetCoefficient(variables[term.Key], term.Sum(t => t.Value));
            }
            foreach (var set in _sos)
            {
                var switches = set.Key.Select(member => solver.MakeBoolVar("sos_" + member.Name)).ToArray();
                for (var i = 0; i < set.Key.Length; i++)
                {
                    var lb = Bound(lower[set.Key[i]]);
                    var ub = Bound(upper[set.Key[i]]);
                    if (double.IsInfinity(lb) || double.IsInfinity(ub))
                        throw new GRBException("The members of an SOS set need finite bounds here.");
                    var up = solver.MakeConstraint(double.NegativeInfinity, 0);
                    up.SetCoefficient(variables[set.Key[i]], 1);
                    up.SetCoefficient(switches[i], -ub);
                    var down = solver.MakeConstraint(0, double.PositiveInfinity);
                    down.SetCoefficient(variables[set.Key[i]], 1);
                    down.SetCoefficient(switches[i], -lb);
                    for (var j = i + set.Value; j < set.Key.Length; j++)
                    {
                        var apart = solver.MakeConstraint(double.NegativeInfinity, 1);
                        apart.SetCoefficient(switches[i], 1);
                        apart.SetCoefficient(switches[j], 1);
                    }
                }
            }
            if (objective)
            {
                var linear = Linear(_objective);
                foreach (var term in linear.Terms.GroupBy(term => term.Key))
                    solver.Objective().SetCoefficient(variables[term.Key], term.Sum(t => t.Value));
                solver.Objective().SetOffset(linear.Constant);
                // The objective is always minimized; Gurobi follows the model's ModelSense
                // attribute, which can make it maximize.
                solver.Objective().SetMinimization();
            }
            return solver;
        }

        private static double Bound(double value)
        {
            return value >= 1e30 ? double.PositiveInfinity : value <= -1e30 ? double.NegativeInfinity : value;
        }

        private static GRBLinExpr Linear(GRBExpr expression)
        {
            return expression is GRBQuadExpr ? ((GRBQuadExpr)expression).Linear : (GRBLinExpr)expression;
        }

        private List<KeyValuePair<GRBVar[], double>> QuadraticTerms
        {
            get { return _objective is GRBQuadExpr ? ((GRBQuadExpr)_objective).Quadratic : new List<KeyValuePair<GRBVar[], double>>(); }
        }

        /// <summary>
        /// The quadratic terms of the objective by the indices of their variables.
        /// </summary>
        private IList<KeyValuePair<int[], double>> Quadratic
        {
            get { return QuadraticTerms.Select(term => new KeyValuePair<int[], double>(term.Key.Select(variable => _vars.IndexOf(variable)).ToArray(), term.Value)).ToList(); }
        }

        /// <summary>
        /// Whether the variable of that index in the built model is integer: the SOS switches follow the variables.
        /// </summary>
        private bool Integer(int index)
        {
            return index >= _vars.Count || _vars[index].VType != GRB.CONTINUOUS;
        }

        /// <summary>
        /// The model with its integer variables fixed at the solution, and without SOS sets: an LP.
        /// </summary>
        public GRBModel FixedModel()
        {
            if (_objVal == null)
                throw new GRBException("The model has no solution to fix.");
            var fixedModel = new GRBModel(_env);
            var copies = new Dictionary<GRBVar, GRBVar>();
            foreach (var variable in _vars)
            {
                var integer = variable.VType != GRB.CONTINUOUS;
                var value = Math.Round(variable.Value.Value);
                copies.Add(variable, fixedModel.AddVar(integer ? value : variable.LB, integer ? value : variable.UB, 0, GRB.CONTINUOUS, variable.Name));
            }
            foreach (var constraint in _constrs)
                fixedModel.AddConstr(Copy(constraint.Expression, copies), constraint.Sense, constraint.Rhs, constraint.Name);
            var objective = (GRBQuadExpr)Copy(Linear(_objective), copies);
            objective.Quadratic.AddRange(QuadraticTerms.Select(term => new KeyValuePair<GRBVar[], double>(term.Key.Select(variable => copies[variable]).ToArray(), term.Value)));
            fixedModel.SetObjective(objective);
            return fixedModel;
        }

        private static GRBLinExpr Copy(GRBLinExpr expression, Dictionary<GRBVar, GRBVar> copies)
        {
            var copy = new GRBLinExpr(expression.Constant);
            foreach (var term in expression.Terms)
                copy.AddTerm(term.Value, copies[term.Key]);
            return copy;
        }

        /// <summary>
        /// An irreducible infeasible set by a deletion filter: each row and finite bound in turn is
        /// dropped for good where the rest stays infeasible without it.
        /// </summary>
        public void ComputeIIS()
        {
            var rows = _constrs.ToList();
            var lower = _vars.ToDictionary(variable => variable, variable => variable.LB);
            var upper = _vars.ToDictionary(variable => variable, variable => variable.UB);
            if (!Infeasible(rows, lower, upper))
                throw new GRBException("Cannot compute an IIS on a feasible model.");
            foreach (var constraint in _constrs)
            {
                rows.Remove(constraint);
                if (!Infeasible(rows, lower, upper))
                    rows.Add(constraint);
            }
            foreach (var variable in _vars)
            {
                var bound = lower[variable];
                lower[variable] = double.NegativeInfinity;
                if (!double.IsInfinity(Bound(bound)) && !Infeasible(rows, lower, upper))
                    lower[variable] = bound;
                bound = upper[variable];
                upper[variable] = double.PositiveInfinity;
                if (!double.IsInfinity(Bound(bound)) && !Infeasible(rows, lower, upper))
                    upper[variable] = bound;
            }
            foreach (var constraint in _constrs)
                constraint.IIS = rows.Contains(constraint) ? 1 : 0;
            foreach (var variable in _vars)
            {
                variable.IISLB = double.IsInfinity(Bound(lower[variable])) ? 0 : 1;
                variable.IISUB = double.IsInfinity(Bound(upper[variable])) ? 0 : 1;
            }
        }

        private bool Infeasible(IList<GRBConstr> rows, Dictionary<GRBVar, double> lower, Dictionary<GRBVar, double> upper)
        {
            using (var solver = Build(rows, lower, upper, false))
                return solver.Solve() == Solver.ResultStatus.INFEASIBLE;
        }

        /// <summary>
        /// Writes the model as LP or, for a name ending in .mps, as MPS; a quadratic objective as LP only.
        /// </summary>
        public void Write(string path)
        {
            // Any name that does not end in .mps gets LP text, even .sol or .prm, which Gurobi
            // would write as a solution or parameter file.
            var mps = path.EndsWith(".mps", StringComparison.OrdinalIgnoreCase);
            if (mps && QuadraticTerms.Count > 0)
                throw new GRBException("This stand-in writes a quadratic objective as LP only.");
            using (var solver = Build(_constrs, _vars.ToDictionary(variable => variable, variable => variable.LB), _vars.ToDictionary(variable => variable, variable => variable.UB), true))
            {
                if (QuadraticTerms.Count > 0)
                    using (var model = Stubs.Scip.Model(solver, Integer, Quadratic))
                        File.WriteAllText(path, model.ExportToLpString(false));
                else
                    File.WriteAllText(path, mps ? solver.ExportModelAsMpsFormat(false, false) : solver.ExportModelAsLpFormat(false));
            }
        }

        /// <summary>
        /// Does nothing here; Gurobi's Dispose frees the native model.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
