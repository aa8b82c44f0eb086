/*
 * Runs the same CPLEX-backed scenarios against four solver versions, checking values, duals,
 * incumbents, branch callbacks, cutoffs, aborts, incremental model edits, file export and
 * presolve. Solvers are built by reflection: each version's namespace holds a
 * CplexSolverConfiguration created without arguments, whose CalculateDuals flag is set before it
 * is passed to the solver constructor. Handlers for Status and Branched and the SetCutOff delegate
 * are set on the solver before Solve. Where a test checks that edits to a registered model carry
 * over, one solver instance is reused across solves.
 */
using Optimization;
using Optimization.Interfaces;
using Optimization.Solver;
using Optimization.Solver.Cplex;
using Optimization.Solver.Interfaces;
using Xunit;

namespace Optimization.Tests
{
    public class CplexTests
    {
        /// <summary>
        /// Each row carries one solver type, so every Theory runs once per version, while the Facts
        /// below pin a single version.
        /// </summary>
        public static IEnumerable<object[]> Versions()
        {
            return new[]
            {
                typeof(Optimization.Solver.Cplex11.CplexSolver), typeof(Optimization.Solver.Cplex124.CplexSolver),
                typeof(Optimization.Solver.Cplex125.CplexSolver), typeof(Optimization.Solver.Cplex126.CplexSolver)
            }.Select(type => new object[] { type });
        }

        private static ISolver Create(Type version, bool duals = false)
        {
            // The configuration type is found by name beside the solver type; if no such type
            // exists, GetType returns null and CreateInstance throws.
            var configuration = (SolverConfiguration)Activator.CreateInstance(version.Assembly.GetType(version.Namespace + ".CplexSolverConfiguration"));
            configuration.CalculateDuals = duals;
            // The solver is constructed with the configuration as its only argument.
            return (ISolver)Activator.CreateInstance(version, configuration);
        }

        /// <summary>
        /// max 3 x + 2 y  s.t.  x + y &lt;= 4.5, x + 3 y &lt;= 6, x integer in [0, 10], y in [0, 10]:
        /// the relaxation has x = 4.5; the optimum is x = 4, y = 0.5, objective 13.
        /// </summary>
        private static Model Mip(out Variable x, out Variable y)
        {
            x = new Variable("x", 0, 10, VariableType.Integer);
            y = new Variable("y", 0, 10, VariableType.Continuous);
            var model = new Model { Name = "mip" };
            model.AddConstraint(x + y <= 4.5, "c1");
            model.AddConstraint(1 * x + 3 * y <= 6, "c2");
            model.AddObjective(3 * x + 2 * y, "profit", ObjectiveSense.Maximize);
            return model;
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void SolvesAMipReportingIncumbentsAndDualsOfTheFixedLP(Type version)
        {
            Variable x, y;
            // Duals are requested, and for this MIP the asserted ones belong to the LP with x
            // fixed at 4. c1 is tight (4 + 0.5 = 4.5), and its dual is y's profit 2. c2 is slack
            // (4 + 1.5 = 5.5 < 6), so its dual is 0.
            var solver = Create(version, true);
            var events = new List<StatusInfo>();
            ((IStatus<StatusInfo>)solver).Status += events.Add;
            var solution = solver.Solve(Mip(out x, out y));
            Assert.Equal(SolutionStatus.Optimal, solution.Status);
            Assert.Equal(4, solution.VariableValues["x"], 6);
            Assert.Equal(0.5, solution.VariableValues["y"], 6);
            Assert.Equal(13, solution.ObjectiveValues["profit"], 6);
            // BestBound equals the objective because the search closed the gap at 13.
            Assert.Equal(13, solution.BestBound.Value, 6);
            Assert.Equal(2, solution.DualValues["c1"], 6);
            Assert.Equal(0, solution.DualValues["c2"], 6);
            // The last status event that carries an incumbent holds the final integer solution, 3
            // * 4 + 2 * 0.5 = 13.
            var incumbent = events.Last(e => e.Incumbent != null);
            Assert.Equal(13, incumbent.Incumbent.Value, 6);
            Assert.Equal(4, incumbent.VariableValues["x"], 6);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void BranchedSubscribersSeeTheBranchesAndCanPrune(Type version)
        {
            Variable x, y;
            var solver = Create(version);
            var seen = new List<CplexBranches>();
            ((ICplexBranchedCallback)solver).Branched += (sender, e) =>
            {
                seen.Add(e.Branches);
                // Pruning at the first branch discards the root node, so the search stops there
                // and seen ends up with exactly one entry.
                e.Prune();
            };
            var solution = solver.Solve(Mip(out x, out y));
            var root = Assert.Single(seen);
            // The root relaxation has x = 4.5, so the split on x is x >= 5 against x <= 4; the
            // asserts take LeftBranch as the up branch.
            Assert.Equal("x", root.LeftBranch.VariableName);
            Assert.Equal(5, root.LeftBranch.LowerBound);
            Assert.Equal(4, root.RightBranch.UpperBound);
            Assert.Empty(root.PreviousBranches);
            // The root was pruned, so nothing was found.
            Assert.Equal(SolutionStatus.NoSolutionValues, solution.Status);

            // A subscriber that neither prunes nor aborts sees the search run through its incumbents.
            var xi = new Variable("x", 0, 10, VariableType.Integer);
            var yi = new Variable("y", 0, 10, VariableType.Integer);
            var z = new Variable("z", 0, 10, VariableType.Continuous);
            var model = new Model();
            // The objective is 21 + 2x + y once z = 7 - x - y. The range 2x + 3y <= 12.5 stops x
            // at 6, so x = 6, y = 0, z = 1 gives 30 + 3 = 33.
            model.AddConstraint(xi + yi + z == 7, "sum");
            model.AddConstraint(new Constraint(2 * xi + 3 * yi, "span", 3, 12.5));
            model.AddObjective(5 * xi + 4 * yi + 3 * z, "value", ObjectiveSense.Maximize);
            var all = new List<CplexBranches>();
            var watching = Create(version);
            ((ICplexBranchedCallback)watching).Branched += (sender, e) => all.Add(e.Branches);
            solution = watching.Solve(model);
            Assert.Equal(33, solution.ObjectiveValues["value"], 6);
            Assert.Equal(6, solution.VariableValues["x"], 6);
            // Read after the search, the root's previous branches are still the root's.
            Assert.True(all.Count > 1);
            // all[0] is read only after Solve returns, so this checks that branch events raised
            // later did not change the root's PreviousBranches.
            Assert.Empty(all[0].PreviousBranches);
        }

        [Fact]
        public void SOSSetsHoldInTheSolution()
        {
            var a = new Variable("a", 0, 1, VariableType.Continuous);
            var b = new Variable("b", 0, 1, VariableType.Continuous);
            var c = new Variable("c", 0, 1, VariableType.Continuous);
            var model = new Model();
            model.AddObjective(a + b + 2 * c, "sum", ObjectiveSense.Maximize);
            model.AddConstraint(a + b + c <= 2.5, "cap");
            // The weights 1, 2 and 3 order a, b and c, and at most two neighbours may be nonzero.
            // b = c = 1 satisfies cap (2 <= 2.5) and gives 1 + 2 = 3, which beats a + b at 2.
            model.AddSOS2(new Dictionary<Variable, double> { { a, 1 }, { b, 2 }, { c, 3 } });
            var solution = Create(typeof(Optimization.Solver.Cplex11.CplexSolver)).Solve(model);
            // Only neighbours may be nonzero: b and c.
            Assert.Equal(3, solution.ObjectiveValues["sum"], 6);
            Assert.Equal(0, solution.VariableValues["a"], 6);
        }

        [Fact]
        public void AnLPGivesDualsAndAnInfeasibleModelNoValues()
        {
            var a = new Variable("a", 0, 10, VariableType.Continuous);
            var b = new Variable("b", 0, 10, VariableType.Continuous);
            var lp = new Model();
            lp.AddConstraint(a + b <= 4, "cap");
            lp.AddConstraint(1 * a <= 3, "job");
            // With no sense given the objective is minimised, and a = 3, b = 1 give -6 - 1 = -7. A
            // unit more of cap lets b grow, changing the cost by -1. A unit more of job moves a
            // unit from b to a, changing it by -2 + 1 = -1.
            lp.AddObjective(-2 * a - 1 * b, "cost");
            var solver = Create(typeof(Optimization.Solver.Cplex125.CplexSolver), true);
            var solution = solver.Solve(lp);
            Assert.Equal(-7, solution.ObjectiveValues["cost"], 6);
            Assert.Equal(-1, solution.DualValues["cap"], 6);
            Assert.Equal(-1, solution.DualValues["job"], 6);

            // a + b >= 5 contradicts a + b <= 4, so no point is feasible; a fresh solver without
            // duals checks the infeasible status.
            lp.AddConstraint(a + b >= 5, "more");
            solution = Create(typeof(Optimization.Solver.Cplex125.CplexSolver)).Solve(lp);
            Assert.Equal(SolutionStatus.NoSolutionValues, solution.Status);
            Assert.Equal(ModelStatus.Infeasible, solution.ModelStatus);
        }

        [Fact]
        public void SolvesQuadraticModelsWithDualsAndExportsThem()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lp");
            var solver = Create(typeof(Optimization.Solver.Cplex126.CplexSolver), true);
            ((dynamic)solver).OutputFile = new FileInfo(path);
            var solution = solver.Solve(GurobiTests.Quadratic(false));
            Assert.Equal(2, solution.ObjectiveValues["o"], 6);
            Assert.Equal(2, solution.VariableValues["x"], 6);
            Assert.Equal(0, solution.VariableValues["y"], 6);
            Assert.Equal(-2, solution.DualValues["cap"], 6);
            var exported = new Model();
            using (var stream = File.OpenRead(path))
                exported.Load(stream, FileType.LP);
            File.Delete(path);
            // Single reads the one objective without depending on the name it was exported under.
            Assert.Equal(2, Create(typeof(Optimization.Solver.Cplex126.CplexSolver)).Solve(exported).ObjectiveValues.Values.Single(), 6);

            solution = Create(typeof(Optimization.Solver.Cplex126.CplexSolver), true).Solve(GurobiTests.Quadratic(true));
            Assert.Equal(0.36, solution.ObjectiveValues["o"], 6);
            Assert.Equal(2, solution.VariableValues["x"], 6);
            Assert.Equal(1, solution.VariableValues["y"], 6);
            Assert.Equal(0, solution.DualValues["cap"], 6);

            // A quadratic row: max x + 2 y over x² + y² <= 4 is 2√5 at (0.894427, 1.788854), to SCIP's tolerance.
            var x = new Variable("x", 0, 10, VariableType.Continuous);
            var y = new Variable("y", 0, 10, VariableType.Continuous);
            var circle = new Model();
            // Multiplying a term by a variable builds a product, which makes the circle row
            // quadratic.
            circle.AddConstraint((1.0 * x) * x + (1.0 * y) * y <= 4, "circle");
            circle.AddObjective(x + 2 * y, "o", ObjectiveSense.Maximize);
            solution = Create(typeof(Optimization.Solver.Cplex126.CplexSolver), true).Solve(circle);
            // At the optimum the gradient (1, 2) is parallel to (x, y), so (x, y) = 2(1, 2)/√5,
            // giving 10/√5 = 2√5 ≈ 4.472.
            Assert.Equal(2 * Math.Sqrt(5), solution.ObjectiveValues["o"], 6);
            Assert.Equal(0.894427, solution.VariableValues["x"], 0.001);
            Assert.Equal(1.788854, solution.VariableValues["y"], 0.001);
        }

        [Fact]
        public void CutoffAndAbortStopTheSearch()
        {
            Variable x, y;
            var solver = Create(typeof(Optimization.Solver.Cplex126.CplexSolver));
            ((ICanSetCutOff)solver).SetCutOff = () => 13.2;
            Assert.Equal(SolutionStatus.NoSolutionValues, solver.Solve(Mip(out x, out y)).Status);
            ((ICanSetCutOff)solver).SetCutOff = () => 12;
            Assert.Equal(13, solver.Solve(Mip(out x, out y)).ObjectiveValues["profit"], 6);

            var aborting = Create(typeof(Optimization.Solver.Cplex124.CplexSolver));
            ((ICplexBranchedCallback)aborting).Branched += (sender, e) => aborting.Abort();
            var solution = aborting.Solve(Mip(out x, out y));
            Assert.Equal(SolutionStatus.NoSolutionValues, solution.Status);
            Assert.Equal(ModelStatus.Unknown, solution.ModelStatus);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void EditsToTheRegisteredModelReachTheNextSolve(Type version)
        {
            Variable x, y;
            var model = Mip(out x, out y);
            var solver = Create(version);
            // The first solve registers the model with this solver; later changes to bounds,
            // types, variables and constraints must reach the following solves without a new
            // model.
            solver.Solve(model);
            // With x <= 3, c3 keeps y <= 0.5, and both old rows still fit: 3 + 0.5 <= 4.5 and 3 +
            // 1.5 <= 6.
            x.UpperBound = 3;
            // A new variable reaches the solver before the constraint that uses it.
            model.AddConstraint(y + new Variable("nv", 0, 4, VariableType.Continuous) <= 0.5, "c3");
            var solution = solver.Solve(model);
            Assert.Equal(3, solution.VariableValues["x"], 6);
            Assert.Equal(0.5, solution.VariableValues["y"], 6);
            // Integer to continuous and back.
            x.UpperBound = 3.5;
            x.Type = VariableType.Continuous;
            Assert.Equal(3.5, solver.Solve(model).VariableValues["x"], 6);
            x.Type = VariableType.Integer;
            Assert.Equal(3, solver.Solve(model).VariableValues["x"], 6);
            // Removing c3 removes nv; later edits and a product of constants still reach the solve.
            model.RemoveConstraint("c3");
            y.UpperBound = 0.25;
            // The constant product 2 * 3 = 6 leaves y <= 6.2 - 6 = 0.2, which is tighter than y's
            // new upper bound 0.25.
            model.AddConstraint(1 * y + (Expression)new ConstantExpression(2) * new ConstantExpression(3) <= 6.2, "c4");
            Assert.Equal(0.2, solver.Solve(model).VariableValues["y"], 6);
            GurobiTests.AssertTheClearedModelIsLeft(solver, x);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void ExportsTheModelAndGivesThePresolvedModel(Type version)
        {
            Variable x, y;
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lp");
            var solver = Create(version);
            // The solver has no OutputFile of its own, so the configuration's is written.
            solver.Configuration.GetType().GetProperty("OutputFile").SetValue(solver.Configuration, new FileInfo(path));
            solver.Solve(Mip(out x, out y));
            var exported = new Model();
            using (var stream = File.OpenRead(path))
                exported.Load(stream, FileType.LP);
            File.Delete(path);
            Assert.Equal(13, Create(version).Solve(exported).ObjectiveValues.Values.Single(), 6);

            // GetPresolvedModel is called through dynamic; the presolved model is named after the
            // original plus "presolved" and keeps both rows and x's integer type.
            Model presolved = ((dynamic)solver).GetPresolvedModel(Mip(out x, out y));
            Assert.Equal("mippresolved", presolved.Name);
            Assert.Equal(2, presolved.ConstraintsCount);
            Assert.Equal(VariableType.Integer, presolved.GetVariable("x").Type);
            // MPS minimises, so the maximisation comes back as the minimisation of its negation.
            Assert.Equal(-13, Create(typeof(Optimization.Solver.Cplex11.CplexSolver)).Solve(presolved).ObjectiveValues.Values.Single(), 6);
        }
    }
}
