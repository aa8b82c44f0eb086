/*
 * Runs the same small optimisation problems against each Gurobi-backed solver type returned by
 * Versions. Each solver is built through Create with an optional configuration. Every model has a
 * hand-computed answer, so the checks cover values, bounds, duals, conflict sets, status events,
 * aborts and limits. Some tests keep one solver across several Solve calls: after a solve, edits
 * to that model are expected in the next solve until ClearLastModel is called.
 * AssertTheClearedModelIsLeft holds that shared check. Three facts pin one or two named versions
 * instead of running the theory over the whole list.
 */
using Gurobi;
using Optimization;
using Optimization.Interfaces;
using Optimization.Solver;
using Optimization.Solver.Gurobi;
using Optimization.Solver.Interfaces;
using Xunit;

namespace Optimization.Tests
{
    public class GurobiTests
    {
        /// <summary>
        /// Wraps each type in a one-element argument array, so xUnit runs every
        /// [MemberData(nameof(Versions))] theory once per type. A type added here is picked up by
        /// all of those theories.
        /// </summary>
        public static IEnumerable<object[]> Versions()
        {
            return new[]
            {
                typeof(Optimization.Solver.Gurobi46.GurobiSolver), typeof(Optimization.Solver.Gurobi50.GurobiSolver),
                typeof(Optimization.Solver.Gurobi550.GurobiSolver), typeof(Optimization.Solver.Gurobi560.GurobiSolver),
                typeof(Optimization.Solver.Gurobi562.GurobiSolver), typeof(Optimization.Solver.Gurobi605.GurobiSolver),
                typeof(Optimization.Solver.Gurobi650.GurobiSolver)
            }.Select(type => new object[] { type });
        }

        /// <summary>
        /// The argument is typed as a configuration and not as object[], so it is passed as a
        /// one-element array even when null. Each listed type therefore needs a one-parameter
        /// constructor that accepts a null configuration.
        /// </summary>
        private static ISolver Create(Type version, GurobiSolverConfiguration configuration = null)
        {
            return (ISolver)Activator.CreateInstance(version, configuration);
        }

        /// <summary>
        /// max 3 x + 2 y  s.t.  x + y &lt;= 4.5, x + 3 y &lt;= 6, x integer in [0, 3], y in [0, 10]: x = 3, y = 1.
        /// </summary>
        private static Model Mip(out Variable x, out Variable y)
        {
            x = new Variable("x", 0, 3, VariableType.Integer);
            y = new Variable("y", 0, 10, VariableType.Continuous);
            var model = new Model();
            // With x at its bound 3, c1 allows y up to 1.5 and c2 up to 1, so c2 binds: y = 1 and
            // the objective is 3·3 + 2·1 = 11. The relaxation reaches the same point, which is why
            // the best bound is also 11.
            model.AddConstraint(x + y <= 4.5, "c1");
            model.AddConstraint(1 * x + 3 * y <= 6, "c2");
            model.AddObjective(3 * x + 2 * y, "profit", ObjectiveSense.Maximize);
            return model;
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void SolvesAMaximisingMipAndReportsIncumbents(Type version)
        {
            Variable x, y;
            var model = Mip(out x, out y);
            var solver = Create(version);
            // Collects every status callback raised during Solve, so log lines and incumbents can
            // be checked after it returns.
            var events = new List<StatusInfo>();
            ((IStatus<StatusInfo>)solver).Status += events.Add;
            var solution = solver.Solve(model);
            Assert.Equal(SolutionStatus.Optimal, solution.Status);
            Assert.Equal(ModelStatus.Feasible, solution.ModelStatus);
            Assert.Equal(3, solution.VariableValues["x"], 6);
            Assert.Equal(1, solution.VariableValues["y"], 6);
            Assert.Equal(11, solution.ObjectiveValues.Values.Single(), 6);
            // A best bound equal to the objective means the solver closed the gap instead of
            // stopping early.
            Assert.Equal(11, solution.BestBound.Value, 6);
            Assert.Contains(events, e => e.LogMessage != null);
            // The last event that carries an incumbent must already hold the optimum x = 3, so
            // incumbent values are passed on as found.
            var incumbent = events.Last(e => e.Incumbent != null);
            Assert.Equal(3, incumbent.VariableValues["x"], 6);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void EditsToTheRegisteredModelReachTheNextSolve(Type version)
        {
            Variable x, y;
            var model = Mip(out x, out y);
            var solver = Create(version);
            // Nothing to clear yet.
            solver.ClearLastModel();
            // From here on the solver follows this model, so the second Solve must see the bound
            // change and the new row without rebuilding anything.
            solver.Solve(model);
            x.UpperBound = 2;
            // A new variable reaches the solver before the constraint that uses it.
            model.AddConstraint(y + new Variable("nv", 0, 4, VariableType.Continuous) <= 1, "c3");
            // With x ≤ 2, c2 allows y up to 4/3, but c3 (y + nv ≤ 1) keeps y + nv at 1. The
            // optimum is x = 2, y = 1, nv = 0, with objective 3·2 + 2·1 = 8.
            var solution = solver.Solve(model);
            Assert.Equal(2, solution.VariableValues["x"], 6);
            Assert.Equal(1, solution.VariableValues["y"], 6);
            Assert.Equal(0, solution.VariableValues["nv"], 6);
            // Manual keeps y in the model when c3 goes; removing c3 leaves c30 in place.
            model.ModelBehavior = ModelBehavior.Manual;
            model.AddConstraint(1 * y <= 0.5, "c30");
            model.RemoveConstraint("c3");
            // With c3 gone, c30 caps y at 0.5 while x stays at its new bound of 2.
            Assert.Equal(0.5, solver.Solve(model).VariableValues["y"], 6);
            // Passes this model's x so that a later edit to it can be shown not to reach the
            // solver.
            AssertTheClearedModelIsLeft(solver, x);
        }

        /// <summary>
        /// After ClearLastModel the cleared model's edits (to its x) no longer reach the solver, which
        /// holds another model with an x of its own.
        /// </summary>
        internal static void AssertTheClearedModelIsLeft(ISolver solver, Variable x)
        {
            solver.ClearLastModel();
            var p = new Variable("x", 0, 5, VariableType.Continuous);
            var other = new Model();
            other.AddConstraint(1 * p <= 4, "c");
            other.AddObjective(1 * p, "o", ObjectiveSense.Maximize);
            // Solving other makes the solver follow other instead of the cleared model.
            solver.Solve(other);
            x.UpperBound = 1;
            // p shares the name "x" with the cleared model's variable. If that variable's new
            // bound of 1 still reached the solver, it could cap p; instead p reaches the 4 allowed
            // by c.
            Assert.Equal(4, solver.Solve(other).VariableValues["x"], 6);
        }

        [Fact]
        public void DefaultBigMAlternativesSwitchOff()
        {
            var a = new Variable("a", 0, 10, VariableType.Continuous);
            var model = new Model();
            // No big-M values are passed, so defaults are used. cap rules out a ≥ 8, so only a ≤ 2
            // can hold, and maximising a gives 2 rather than the 7 that cap alone allows.
            model.AddAlternativeConstraints(new[] { 1 * a <= 2, 1 * a >= 8 });
            model.AddConstraint(1 * a <= 7, "cap");
            model.AddObjective(1 * a, "o", ObjectiveSense.Maximize);
            Assert.Equal(2, new Optimization.Solver.Gurobi650.GurobiSolver().Solve(model).VariableValues["a"], 6);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void LPDualsAndConflictsWhenAsked(Type version)
        {
            var a = new Variable("a", 0, 10, VariableType.Continuous);
            var b = new Variable("b", 0, 10, VariableType.Continuous);
            var lp = new Model();
            lp.AddConstraint(a + b <= 4, "cap");
            lp.AddConstraint(1 * a <= 3, "JOB");
            // No sense is given, and the expected −7 comes from minimising: a = 3 from JOB, then b
            // = 1 from cap, giving −2·3 − 1 = −7.
            lp.AddObjective(-2 * a - 1 * b, "cost");
            var solver = Create(version, new GurobiSolverConfiguration { CalculateDuals = true, ComputeIIS = true });
            var solution = solver.Solve(lp);
            Assert.Equal(-7, solution.ObjectiveValues.Values.Single(), 6);
            // Duals are keyed by the row name plus the side, here "_UB". Raising cap by 1 gives b
            // = 2 and an objective of −8; raising JOB by 1 gives a = 4, b = 0 and also −8. So each
            // dual is −1.
            Assert.Equal(-1, solution.DualValues["cap_UB"], 6);
            Assert.Equal(-1, solution.DualValues["JOB_UB"], 6);

            var max = new Model();
            max.AddConstraint(a + b <= 4, "cap");
            // Products with one variable or none are linear: 6 b + 6 <= 24.
            Expression two = new ConstantExpression(2), three = new ConstantExpression(3);
            max.AddConstraint(two * (three * (Term)b) + two * three <= 24, "scaled");
            max.AddObjective(2 * a + 1 * b, "gain", ObjectiveSense.Maximize);
            // scaled reduces to b ≤ 3 and never binds. The optimum is a = 4, b = 0, and each extra
            // unit of cap adds 2 to the gain, hence the dual of 2.
            Assert.Equal(2, Create(version, new GurobiSolverConfiguration { CalculateDuals = true }).Solve(max).DualValues["cap_UB"], 6);

            // a + b ≥ 5 contradicts cap's a + b ≤ 4, so the LP becomes infeasible. JOB plays no
            // part and must not appear in the conflict.
            lp.AddConstraint(a + b >= 5, "SUB");
            solution = solver.Solve(lp);
            Assert.Equal(SolutionStatus.NoSolutionValues, solution.Status);
            // The conflict reports each row under the side that takes part: SUB by its lower
            // bound, cap by its upper bound.
            Assert.Equal(new[] { "SUB" }, solution.ConflictingSet.ConstraintsLB.Select(c => c.Name));
            Assert.Equal(new[] { "cap" }, solution.ConflictingSet.ConstraintsUB.Select(c => c.Name));
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void AbortFromAStatusEventInterruptsTheSolve(Type version)
        {
            Variable x, y;
            var solver = Create(version);
            ((IStatus<StatusInfo>)solver).Status += info => solver.Abort();
            // The handler calls Abort on the first status callback, so the solve stops before it
            // produces any values.
            var solution = solver.Solve(Mip(out x, out y));
            Assert.Equal(SolutionStatus.NoSolutionValues, solution.Status);
            Assert.Null(solution.VariableValues);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void LimitsKeepTheIncumbentAndProveNothingWithoutOne(Type version)
        {
            Variable x, y;
            // A limit of one solution stops at the first feasible point, which need not be the
            // optimum. Only feasibility and the presence of values are checked.
            var solution = Create(version, new GurobiSolverConfiguration { SolutionLimit = 1 }).Solve(Mip(out x, out y));
            Assert.Equal(ModelStatus.Feasible, solution.ModelStatus);
            Assert.NotNull(solution.VariableValues);

            // 1 ms finds no point of a 400-item knapsack whose items must fill it nearly exactly.
            var random = new Random(1);
            var items = Enumerable.Range(0, 400).Select(i => new Variable("v" + i, 0, 1, VariableType.Integer)).ToList();
            var knapsack = new Model();
            // A range row: the weights lie in [10, 99], and the total must land between 6663 and
            // 6666. The fixed seed makes the weights, and so the model, the same on every run.
            knapsack.AddConstraint(new Constraint(Expression.Sum(items.Select(v => random.Next(10, 100) * v)), "fill", 6663, 6666));
            knapsack.AddObjective(Expression.Sum(items.Select(v => random.Next(10, 100) * v)), "value", ObjectiveSense.Maximize);
            solution = Create(version, new GurobiSolverConfiguration { TimeLimit = 0.001 }).Solve(knapsack);
            Assert.Equal(SolutionStatus.NoSolutionValues, solution.Status);
            // With no incumbent and no proof of infeasibility, the model status stays Unknown.
            Assert.Equal(ModelStatus.Unknown, solution.ModelStatus);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void SOSSetsHoldInTheSolution(Type version)
        {
            var a = new Variable("a", 0, 1, VariableType.Continuous);
            var b = new Variable("b", 0, 1, VariableType.Continuous);
            var c = new Variable("c", 0, 1, VariableType.Continuous);
            var d = new Variable("d", 0, 1, VariableType.Continuous);
            var model = new Model();
            model.AddObjective(a + b + c + 2 * d, "sum", ObjectiveSense.Maximize);
            // SOS1 lets at most one of a and b be nonzero, so their sum can reach 1 but not 2.
            model.AddSOS1(new Dictionary<Variable, double> { { a, 1 }, { b, 2 } });
            // An SOS3 set is a row: its members add up to 1.
            model.AddSOS3(new Dictionary<Variable, double> { { c, 1 }, { d, 2 } });
            // c + d = 1 under the SOS3 row, and d's weight of 2 puts it all on d. With a + b = 1,
            // the objective is 1 + 2 = 3.
            var solution = Create(version).Solve(model);
            Assert.Equal(1 + 2, solution.ObjectiveValues.Values.Single(), 6);
            Assert.Equal(1, solution.VariableValues["a"] + solution.VariableValues["b"], 6);
            Assert.Equal(1, solution.VariableValues["d"], 6);
        }

        /// <summary>
        /// (x - 3)² + (y - 1)² over cap: x + y &lt;= 2, x and y in [0, 10]: 2 at x = 2, y = 0, the dual of cap
        /// -2. Integer: x integer, (x - 2.6)² + (y - 1)² over x + y &lt;= 3: 0.36 at x = 2, y = 1 (the root
        /// relaxation has x = 2.3), the dual of cap in the fixed model 0.
        /// </summary>
        internal static Model Quadratic(bool integer)
        {
            var x = new Variable("x", 0, 10, integer ? VariableType.Integer : VariableType.Continuous);
            var y = new Variable("y", 0, 10, VariableType.Continuous);
            var model = new Model();
            model.AddConstraint(x + y <= (integer ? 3 : 2), "cap");
            // The constants complete the squares: 3² + 1² = 10 and 2.6² + 1² = 7.76. The objective
            // therefore equals the squared distance given in the summary.
            model.AddObjective((1.0 * x) * x + (1.0 * y) * y - (integer ? 5.2 : 6) * x - 2 * y + (integer ? 7.76 : 10), "o");
            return model;
        }

        [Fact]
        public void SolvesQuadraticObjectivesWithDuals()
        {
            var solver = Create(typeof(Optimization.Solver.Gurobi650.GurobiSolver), new GurobiSolverConfiguration { CalculateDuals = true });
            var solution = solver.Solve(Quadratic(false));
            Assert.Equal(2, solution.ObjectiveValues.Values.Single(), 6);
            Assert.Equal(2, solution.VariableValues["x"], 6);
            Assert.Equal(0, solution.VariableValues["y"], 6);
            Assert.Equal(-2, solution.DualValues["cap_UB"], 6);

            solution = solver.Solve(Quadratic(true));
            Assert.Equal(0.36, solution.ObjectiveValues.Values.Single(), 6);
            Assert.Equal(2, solution.VariableValues["x"], 6);
            Assert.Equal(1, solution.VariableValues["y"], 6);
            // In the fixed model x is 2, and y = 1 is then the free minimum of (y − 1)². So cap
            // holds with equality but restricts nothing, and its dual is 0.
            Assert.Equal(0, solution.DualValues["cap_UB"], 6);
        }

        [Fact]
        public void TheLicensedVendorEnvironmentIsRefused()
        {
            var configuration = new GurobiSolverConfiguration { IsvName = "vendor", ApplicationName = "app" };
            // Construction itself throws, so this configuration fails before any model is built,
            // for both the newest and the oldest listed versions.
            Assert.Throws<GRBException>(() => new Optimization.Solver.Gurobi650.GurobiSolver(configuration));
            Assert.Throws<GRBException>(() => new Optimization.Solver.Gurobi46.GurobiSolver(configuration));
        }
    }
}
