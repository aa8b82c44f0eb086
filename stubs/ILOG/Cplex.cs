// Stand-in for ILOG.CPLEX.Cplex: the members the CPLEX adapters call. An LP is solved with OR-Tools'
// GLOP; a MIP by this stand-in's own depth-first branch and bound over GLOP relaxations (branching on
// the most fractional integer variable, then on violated SOS sets), so that branch callbacks see each
// node, their prune and abort act on the search, and MIP info callbacks see each incumbent. A model
// with quadratic terms (objective or rows) has its relaxations solved by SCIP through OR-Tools'
// ModelBuilder (stubs/Scip.cs) instead. No OR-Tools object outlives a call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ILOG.Concert;
using OrSolver = Google.OrTools.LinearSolver.Solver;

namespace ILOG.CPLEX
{
    public partial class Cplex
    {
        private readonly List<NumVar> _vars = new List<NumVar>();
        private readonly List<NumRange> _ranges = new List<NumRange>();
        private readonly List<SOS> _sos = new List<SOS>();
        private readonly List<Conversion> _conversions = new List<Conversion>();
        private readonly Dictionary<DoubleParam, double> _params = new Dictionary<DoubleParam, double>();
        private readonly List<Callback> _callbacks = new List<Callback>();
        private Objective _objective;
        private Aborter _aborter;
        private TextWriter _out;
        private string _name;

        private Status _status = Status.Unknown;
        private Dictionary<NumVar, double> _values;
        private Dictionary<NumRange, double> _duals;
        private double _objValue;
        private double? _bestBound;

        public void SetOut(TextWriter writer)
        {
            _out = writer;
        }

        /// <summary>
        /// Without SetOut nothing is logged in this stub, where CPLEX writes its log to standard
        /// output by default.
        /// </summary>
        public TextWriter Output()
        {
            return _out;
        }

        /// <summary>
        /// The writer is ignored, so no warnings are written, where CPLEX sends its warnings to
        /// this writer.
        /// </summary>
        public void SetWarning(TextWriter writer)
        {
        }

        public void SetName(string name)
        {
            _name = name;
        }

        public void ClearModel()
        {
            _vars.Clear();
            _ranges.Clear();
            _sos.Clear();
            _conversions.Clear();
            _objective = null;
            _values = null;
            _duals = null;
        }

        /// <summary>
        /// End only clears the model in this stub, and the object can still be used; CPLEX releases
        /// the object's resources, after which it should not be used.
        /// </summary>
        public void End()
        {
            ClearModel();
        }

        /// <summary>
        /// Only branch and bound reads parameters in this stub: the time limit, the two gap
        /// tolerances and the cutoff that matches the objective's sense. EpOpt and TreLim are
        /// stored but ignored, and an LP solve uses none of them, where CPLEX applies them.
        /// </summary>
        public void SetParam(DoubleParam parameter, double value)
        {
            _params[parameter] = value;
        }

        public void Use(Callback callback)
        {
            callback.Owner = this;
            _callbacks.Add(callback);
        }

        public Aborter Use(Aborter aborter)
        {
            _aborter = aborter;
            return aborter;
        }

        public INumVar NumVar(double lb, double ub, NumVarType type, string name)
        {
            var variable = new NumVar { LB = lb, UB = ub, Type = type, Name = name };
            _vars.Add(variable);
            return variable;
        }

        public ILinearNumExpr LinearNumExpr()
        {
            return new NumExpr();
        }

        public ILinearNumExpr LinearNumExpr(double constant)
        {
            return new NumExpr { Constant = constant };
        }

        public INumExpr Sum(INumExpr expression1, INumExpr expression2)
        {
            var sum = NumExpr.Of(expression1).Scaled(1);
            var second = NumExpr.Of(expression2);
            sum.Constant += second.Constant;
            sum.Linear.AddRange(second.Linear);
            sum.Quadratic.AddRange(second.Quadratic);
            return sum;
        }

        public INumExpr Prod(double factor, INumExpr expression)
        {
            return NumExpr.Of(expression).Scaled(factor);
        }

        public INumExpr Prod(double factor, INumExpr expression1, INumExpr expression2)
        {
            var left = NumExpr.Of(expression1);
            var right = NumExpr.Of(expression2);
            if (left.Quadratic.Count > 0 || right.Quadratic.Count > 0)
                throw new NotSupportedException("Products of degree above two are not supported.");
            var product = new NumExpr { Constant = factor * left.Constant * right.Constant };
            product.Linear.AddRange(left.Linear.Select(term => new KeyValuePair<NumVar, double>(term.Key, factor * term.Value * right.Constant)));
            product.Linear.AddRange(right.Linear.Select(term => new KeyValuePair<NumVar, double>(term.Key, factor * term.Value * left.Constant)));
            foreach (var l in left.Linear)
                foreach (var r in right.Linear)
                    product.Quadratic.Add(new KeyValuePair<NumVar[], double>(new[] { l.Key, r.Key }, factor * l.Value * r.Value));
            return product;
        }

        public IObjective AddObjective(ObjectiveSense sense, INumExpr expression)
        {
            _objective = new Objective { Sense = sense, Expression = NumExpr.Of(expression) };
            return _objective;
        }

        public IObjective GetObjective()
        {
            return _objective;
        }

        public IRange AddEq(INumExpr expression, double value, string name)
        {
            return AddRange(value, expression, value, name);
        }

        public IRange AddRange(double lb, INumExpr expression, double ub, string name)
        {
            var range = new NumRange { LB = lb, UB = ub, Name = name, Expression = NumExpr.Of(expression) };
            _ranges.Add(range);
            return range;
        }

        public IAddable AddSOS1(INumVar[] variables, double[] weights)
        {
            return AddSOS(variables, weights, 1);
        }

        public IAddable AddSOS2(INumVar[] variables, double[] weights)
        {
            return AddSOS(variables, weights, 2);
        }

        private IAddable AddSOS(INumVar[] variables, double[] weights, int type)
        {
            var sos = new SOS { Members = variables.Zip(weights, (v, w) => new { v, w }).OrderBy(m => m.w).Select(m => (NumVar)m.v).ToArray(), Type = type };
            _sos.Add(sos);
            return sos;
        }

        public IConversion Conversion(INumVar variable, NumVarType type)
        {
            return new Conversion { Variable = (NumVar)variable, Type = type };
        }

        public IAddable Add(IAddable addable)
        {
            var conversion = addable as Conversion;
            if (conversion == null)
                throw new NotSupportedException("Only conversions are added this way here.");
            conversion.Variable.Converted = conversion.Type;
            _conversions.Add(conversion);
            return addable;
        }

        public IAddable Remove(IAddable addable)
        {
            if (addable == _objective)
                _objective = null;
            _ranges.Remove(addable as NumRange);
            _sos.Remove(addable as SOS);
            var conversion = addable as Conversion;
            if (conversion != null && _conversions.Remove(conversion))
                conversion.Variable.Converted = _conversions.Where(c => c.Variable == conversion.Variable).Select(c => c.Type).LastOrDefault();
            return addable;
        }

        /// <summary>
        /// Start values are a hint a real engine may use; this one starts from scratch.
        /// </summary>
        public void SetVectors(double[] x, double[] dj, INumVar[] variables, double[] slack, double[] pi, IRange[] ranges)
        {
        }

        public bool IsMIP()
        {
            return _sos.Count > 0 || _vars.Any(variable => variable.IsInteger);
        }

        public bool IsQC()
        {
            return _ranges.Any(range => range.Expression.Quadratic.Count > 0);
        }

        public Status GetStatus()
        {
            return _status;
        }

        public double GetObjValue()
        {
            if (_values == null)
                throw new InvalidOperationException("No solution exists.");
            return _objValue;
        }

        public double[] GetValues(INumVar[] variables)
        {
            if (_values == null)
                throw new InvalidOperationException("No solution exists.");
            return variables.Select(variable => _values[(NumVar)variable]).ToArray();
        }

        public double GetDual(IRange range)
        {
            if (_duals == null)
                throw new InvalidOperationException("No dual values exist.");
            return _duals[(NumRange)range];
        }

        /// <summary>
        /// Enumerates the ranges; Current is null before the first and after the last.
        /// </summary>
        public IEnumerator GetRangeEnumerator()
        {
            return new RangeEnumerator(_ranges.ToList());
        }

        private class RangeEnumerator : IEnumerator
        {
            private readonly List<NumRange> _ranges;
            private int _position = -1;

            public RangeEnumerator(List<NumRange> ranges)
            {
                _ranges = ranges;
            }

            public object Current
            {
                get { return _position >= 0 && _position < _ranges.Count ? _ranges[_position] : null; }
            }

            public bool MoveNext()
            {
                return ++_position < _ranges.Count;
            }

            public void Reset()
            {
                _position = -1;
            }
        }

        public double BestObjValue
        {
            get
            {
                if (_bestBound == null)
                    throw new InvalidOperationException("No bound exists.");
                return _bestBound.Value;
            }
        }

        public int Nnodes { get; private set; }

        public bool Solve()
        {
            _values = null;
            _duals = null;
            _bestBound = null;
            Nnodes = 0;
            Log("Solving " + _name + ": " + _ranges.Count + " rows, " + _vars.Count + " columns.");
            var lower = _vars.Select(v => v.IsInteger && (v.Converted ?? v.Type) == NumVarType.Bool ? Math.Max(v.LB, 0) : v.LB).ToArray();
            var upper = _vars.Select(v => v.IsInteger && (v.Converted ?? v.Type) == NumVarType.Bool ? Math.Min(v.UB, 1) : v.UB).ToArray();
            if (IsMIP())
                BranchAndBound(lower, upper);
            else
            {
                var lp = Relaxation(lower, upper, true);
                _status = lp.Status == OrSolver.ResultStatus.OPTIMAL ? Status.Optimal
                    : lp.Status == OrSolver.ResultStatus.INFEASIBLE ? Status.Infeasible
                    : lp.Status == OrSolver.ResultStatus.UNBOUNDED ? Status.Unbounded : Status.Unknown;
                if (_status == Status.Optimal)
                    Keep(lp);
            }
            Log("Status " + _status + (_values != null ? ", objective " + _objValue : ""));
            return _values != null;
        }

        /// <summary>
        /// Solves the LP with the integer variables fixed at the solution, for its duals.
        /// </summary>
        public bool SolveFixed()
        {
            if (_values == null)
                throw new InvalidOperationException("No solution to fix.");
            var lower = _vars.Select(v => v.IsInteger ? Math.Round(_values[v]) : v.LB).ToArray();
            var upper = _vars.Select(v => v.IsInteger ? Math.Round(_values[v]) : v.UB).ToArray();
            foreach (var member in _sos.SelectMany(set => set.Members).Where(member => Math.Abs(_values[member]) < 1e-9))
                lower[_vars.IndexOf(member)] = upper[_vars.IndexOf(member)] = 0;
            var lp = Relaxation(lower, upper, true);
            if (lp.Status != OrSolver.ResultStatus.OPTIMAL)
                return false;
            // Only the duals change in this stub; the values, objective and status stay those of
            // the MIP solve, where CPLEX makes the fixed LP's solution the current one.
            _duals = lp.Duals;
            return true;
        }

        private void Log(string message)
        {
            if (_out != null)
                _out.WriteLine(message);
        }

        private void Keep(Relaxed lp)
        {
            _values = _vars.Select((v, i) => new { v, x = lp.X[i] }).ToDictionary(p => p.v, p => p.x);
            _duals = lp.Duals;
            _objValue = lp.Objective;
            _bestBound = lp.Objective;
        }

        private class Relaxed
        {
            public OrSolver.ResultStatus Status;
            public double Objective;
            public double[] X;
            public Dictionary<NumRange, double> Duals;
        }

        private bool IsQuadratic
        {
            get { return IsQC() || ObjectiveExpression.Quadratic.Count > 0; }
        }

        /// <summary>
        /// The LP over the given bounds, solved by GLOP; with quadratic terms, by SCIP, with duals
        /// where the rows are linear.
        /// </summary>
        private Relaxed Relaxation(double[] lower, double[] upper, bool duals)
        {
            duals &= !IsQC();
            using (var solver = OrSolver.CreateSolver("GLOP"))
            {
                var variables = _vars.Select((v, i) => solver.MakeNumVar(lower[i], upper[i], v.Name)).ToArray();
                var index = _vars.Select((v, i) => new { v, i }).ToDictionary(p => p.v, p => p.i);
                var rows = new List<Google.OrTools.LinearSolver.Constraint>();
                foreach (var range in _ranges)
                {
                    var row = solver.MakeConstraint(range.LB - range.Expression.Constant, range.UB - range.Expression.Constant, range.Name);
                    foreach (var term in range.Expression.Linear.GroupBy(t => t.Key))
                        row.SetCoefficient(variables[index[term.Key]], term.Sum(t => t.Value));
                    rows.Add(row);
                }
                if (_objective != null)
                {
                    foreach (var term in _objective.Expression.Linear.GroupBy(t => t.Key))
                        solver.Objective().SetCoefficient(variables[index[term.Key]], term.Sum(t => t.Value));
                    solver.Objective().SetOffset(_objective.Expression.Constant);
                    if (_objective.Sense == ObjectiveSense.Maximize)
                        solver.Objective().SetMaximization();
                }
                Func<NumExpr, List<KeyValuePair<int[], double>>> terms = expression => expression.Quadratic
                    .Select(term => new KeyValuePair<int[], double>(term.Key.Select(v => index[v]).ToArray(), term.Value)).ToList();
                var scip = !IsQuadratic ? null : Stubs.Scip.Solve(solver, i => false, terms(ObjectiveExpression),
                    Enumerable.Range(0, _ranges.Count).Where(i => _ranges[i].Expression.Quadratic.Count > 0).ToDictionary(i => i, i => terms(_ranges[i].Expression)),
                    "", duals);
                var result = new Relaxed { Status = scip != null ? scip.Status : solver.Solve() };
                if (result.Status == OrSolver.ResultStatus.OPTIMAL)
                {
                    // For a quadratic model the solver holds the LP of its multipliers (see Scip.Solve).
                    result.Objective = scip != null ? scip.Objective : solver.Objective().Value();
                    result.X = scip != null ? scip.X : variables.Select(v => v.SolutionValue()).ToArray();
                    if (duals)
                        result.Duals = _ranges.Select((r, i) => new { r, d = rows[i].DualValue() }).ToDictionary(p => p.r, p => p.d);
                }
                return result;
            }
        }

        private double Sense
        {
            get { return _objective != null && _objective.Sense == ObjectiveSense.Maximize ? -1 : 1; }
        }

        private class Node
        {
            public double[] Lower;
            public double[] Upper;
            public double Bound;
        }

        /// <summary>
        /// The two children of a node: for each the variables, their new bounds and the directions.
        /// </summary>
        private class Child
        {
            public int[] Variables;
            public double[] Bounds;
            public BranchDirection[] Directions;
            public bool Zero;
        }

        private Node _node;
        private List<Child> _children;
        private double _nodeObjective;
        private Stack<Node> _open;
        private double[] _incumbent;
        private double _incumbentObjective;
        private bool _prune;
        private bool _abort;

        private void BranchAndBound(double[] lower, double[] upper)
        {
            var watch = Stopwatch.StartNew();
            double limit, cutoff, relativeGap, absoluteGap;
            var timeLimit = _params.TryGetValue(DoubleParam.TiLim, out limit);
            var hasCutoff = _params.TryGetValue(Sense > 0 ? DoubleParam.CutUp : DoubleParam.CutLo, out cutoff);
            if (!_params.TryGetValue(DoubleParam.EpGap, out relativeGap))
                relativeGap = 1e-4;
            if (!_params.TryGetValue(DoubleParam.EpAGap, out absoluteGap))
                absoluteGap = 1e-6;
            _incumbent = null;
            _abort = false;
            var unbounded = false;
            _open = new Stack<Node>();
            _open.Push(new Node { Lower = lower, Upper = upper, Bound = Sense * double.NegativeInfinity });
            Func<double, bool> pruned = value => (_incumbent != null && Sense * value >= Sense * _incumbentObjective - Math.Max(absoluteGap, relativeGap * Math.Abs(_incumbentObjective)))
                                                 || (hasCutoff && Sense * value > Sense * cutoff);
            while (_open.Count > 0 && !_abort)
            {
                // The time limit and the aborter are checked only between nodes, so a long
                // relaxation runs to its end, where CPLEX also checks them during a solve.
                if ((_aborter != null && _aborter.Aborted) || (timeLimit && watch.Elapsed.TotalSeconds > limit))
                    break;
                _node = _open.Pop();
                if (pruned(_node.Bound))
                    continue;
                var lp = Relaxation(_node.Lower, _node.Upper, false);
                Nnodes++;
                if (lp.Status == OrSolver.ResultStatus.UNBOUNDED)
                {
                    unbounded = true;
                    break;
                }
                if (lp.Status != OrSolver.ResultStatus.OPTIMAL || pruned(lp.Objective))
                    continue;
                _nodeObjective = lp.Objective;
                _children = Branches(lp.X);
                if (_children == null)
                {
                    // CPLEX also calls its info callbacks regularly during the search, not only
                    // when a new incumbent is found.
                    _incumbent = lp.X;
                    _incumbentObjective = lp.Objective;
                    // At an incumbent only the info callbacks run; control callbacks (branch) run
                    // where the search branches.
                    foreach (var callback in _callbacks.OfType<MIPInfoCallback>().Where(c => !(c is ControlCallback)))
                        callback.Main();
                    continue;
                }
                _prune = false;
                foreach (var callback in _callbacks.OfType<BranchCallback>())
                    callback.Main();
                if (_prune || _abort)
                    continue;
                foreach (var child in Enumerable.Reverse(_children))
                {
                    var node = new Node { Lower = (double[])_node.Lower.Clone(), Upper = (double[])_node.Upper.Clone(), Bound = lp.Objective };
                    for (var j = 0; j < child.Variables.Length; j++)
                    {
                        var k = child.Variables[j];
                        if (child.Directions[j] == BranchDirection.Up)
                            node.Lower[k] = Math.Max(node.Lower[k], child.Bounds[j]);
                        else
                            node.Upper[k] = Math.Min(node.Upper[k], child.Bounds[j]);
                        if (child.Zero)
                            node.Lower[k] = Math.Max(node.Lower[k], 0);
                    }
                    _open.Push(node);
                }
            }
            var complete = _open.Count == 0 && !_abort && !unbounded;
            if (unbounded)
                _status = Status.Unbounded;
            else if (_incumbent != null)
                _status = complete ? Status.Optimal : Status.Feasible;
            else
                _status = complete ? Status.Infeasible : Status.Unknown;
            if (_incumbent != null)
            {
                _values = _vars.Select((v, i) => new { v, x = _incumbent[i] }).ToDictionary(p => p.v, p => p.x);
                _objValue = _incumbentObjective;
                _bestBound = complete ? _incumbentObjective
                    : _open.Select(node => node.Bound).Concat(new[] { _incumbentObjective }).OrderBy(bound => Sense * bound).First();
            }
        }

        /// <summary>
        /// Null where the solution is integral and meets every SOS set; else the two children.
        /// </summary>
        private List<Child> Branches(double[] x)
        {
            var fractional = Enumerable.Range(0, _vars.Count).Where(i => _vars[i].IsInteger)
                .Select(i => new { i, f = Math.Abs(x[i] - Math.Round(x[i])) }).Where(p => p.f > 1e-6)
                .OrderByDescending(p => p.f).FirstOrDefault();
            if (fractional != null)
            {
                var i = fractional.i;
                return new List<Child>
                {
                    new Child { Variables = new[] { i }, Bounds = new[] { Math.Ceiling(x[i]) }, Directions = new[] { BranchDirection.Up } },
                    new Child { Variables = new[] { i }, Bounds = new[] { Math.Floor(x[i]) }, Directions = new[] { BranchDirection.Down } }
                };
            }
            foreach (var set in _sos)
            {
                var members = set.Members.Select(member => _vars.IndexOf(member)).ToArray();
                var nonzero = Enumerable.Range(0, members.Length).Where(p => Math.Abs(x[members[p]]) > 1e-9).ToList();
                if (nonzero.Count == 0 || nonzero.Last() - nonzero.First() < set.Type)
                    continue;
                // The first child keeps the members up to the first nonzero one (and its neighbour for
                // SOS2), the second sets those to zero.
                var cut = nonzero.First() + set.Type - 1;
                Func<IEnumerable<int>, Child> zero = positions => new Child
                {
                    Variables = positions.Select(p => members[p]).ToArray(),
                    Bounds = positions.Select(p => 0.0).ToArray(),
                    Directions = positions.Select(p => BranchDirection.Down).ToArray(),
                    Zero = true
                };
                return new List<Child>
                {
                    zero(Enumerable.Range(cut + 1, members.Length - cut - 1)),
                    zero(Enumerable.Range(0, nonzero.First() + 1))
                };
            }
            return null;
        }
    }
}
