/*
 * Checks Model's bookkeeping without a real solver. It covers Auto versus Manual handling of
 * variables, the rows and switch variables generated for alternative constraints, operator helpers
 * evaluated at fixed points, and the calls forwarded to a registered solver. RecordingSolver
 * implements the native-solver interface by logging each call as a string, so the order of
 * forwarded edits can be compared as a list. Holds checks a constraint against a name-to-value
 * map. The assembly attribute turns off test parallelization for the whole test assembly, so these
 * tests and the solver tests run one at a time.
 */
using Optimization;
using Optimization.Interfaces;
using Optimization.Solver.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Optimization.Tests
{
    public class ModelTests
    {
        private static bool Holds(Constraint constraint, IDictionary<string, double> values)
        {
            // Evaluate looks up each variable by name in the map. Each variable the constraint
            // uses must have an entry.
            var value = constraint.Expression.Evaluate(values);
            // The 1e-9 slack absorbs floating-point error at the bounds. An infinite bound makes
            // its side hold for any finite value.
            return constraint.LowerBound - 1e-9 <= value && value <= constraint.UpperBound + 1e-9;
        }

        [Fact]
        public void AutoAddsTheVariablesOfConstraintsAndObjectivesManualDoesNot()
        {
            var x = new Variable("x", 0, 1, VariableType.Binary);
            var y = new Variable("y", 0, 4, VariableType.Integer);
            var model = new Model();
            Assert.Equal(ModelBehavior.Auto, model.ModelBehavior);
            model.AddConstraint(x + y <= 3, "c1");
            model.AddObjective(2 * x, "cost");
            // y appears only in c1 and x in both, yet Auto registered each exactly once.
            Assert.Equal(2, model.VariablesCount);
            Assert.Same(y, model.GetVariable("y"));
            Assert.True(model.ContainsConstraint("c1") && model.ContainsObjective("cost"));
            Assert.Null(model.GetConstraint("none"));
            // A binary variable counts as integer, so x and y together are all integer but not all
            // binary or all continuous.
            Assert.True(model.AreAllVariablesInteger && model.AreAllConstraintsLinear && model.AreAllObjectivesLinear);
            Assert.False(model.AreAllVariablesBinary || model.AreAllVariablesContinuous);
            // Names must be unique: a second constraint or variable with a taken name throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => model.AddConstraint(1 * x <= 1, "c1"));
            Assert.Throws<ArgumentException>(() => model.AddVariable("x", 0, 1, VariableType.Continuous));

            // Removing a constraint in Auto takes along the variables nothing else uses.
            model.RemoveConstraint("c1");
            Assert.Equal(0, model.ConstraintsCount);
            // x survives because the objective cost still uses it; y was used only by c1.
            Assert.Same(x, model.Variables.Single());
            // An objective with a null expression can be added and removed; the count returns to
            // the single cost objective.
            model.AddObjective(new Objective(null, "empty"));
            model.RemoveObjective("empty");
            Assert.Equal(1, model.ObjectivesCount);

            var manual = new Model { ModelBehavior = ModelBehavior.Manual };
            manual.AddConstraint(x + y <= 3, "c1");
            manual.AddObjective(new Objective(2 * x, "cost", ObjectiveSense.Maximize));
            // In Manual mode neither the constraint nor the objective adds variables; they must be
            // added explicitly.
            Assert.Equal(0, manual.VariablesCount);
            Assert.Equal(1, manual.ObjectivesCount);
            manual.RemoveObjective("cost");
            Assert.Equal(0, manual.ObjectivesCount);
        }

        [Fact]
        public void AlternativeConstraintsAddSwitchedRowsThatRelaxWhenTheSwitchIsOff()
        {
            var x = new Variable("x", -10, 0, VariableType.Continuous);
            var y = new Variable("y", -10, 0, VariableType.Continuous);
            var model = new Model();
            model.AddAlternativeConstraints(new[] { x + y >= -5, x + y <= -15 });
            // One row per finite side, one switch per constraint, and the row that sums the switches.
            Assert.Equal(3, model.ConstraintsCount);
            // x and y plus one switch per alternative give the four variables.
            Assert.Equal(4, model.VariablesCount);
            // Switch variables are told apart by the leading bracket in their generated names.
            var switches = model.Variables.Where(v => v.Name.StartsWith("[")).Select(v => v.Name).ToList();
            // The switch-sum row is the only one with lower bound 1, which forces at least one
            // alternative on.
            var sum = model.Constraints.Single(c => c.LowerBound == 1);
            // Two opposite corners of the box and an interior point, so relaxation is checked
            // across the whole domain.
            foreach (var point in new[] { (-10.0, -10.0), (0.0, 0.0), (-3.0, -1.0) })
            {
                // With both switches off every switched row holds at every point of the box.
                var values = new Dictionary<string, double> { { "x", point.Item1 }, { "y", point.Item2 }, { switches[0], 0 }, { switches[1], 0 } };
                Assert.All(model.Constraints.Where(c => c != sum), c => Assert.True(Holds(c, values)));
            }
            // Switched on, the first alternative is enforced again.
            var on = new Dictionary<string, double> { { "x", -10 }, { "y", -10 }, { switches[0], 1 }, { switches[1], 0 } };
            // At (−10, −10) the sum −20 breaks x + y ≥ −5 once its switch is 1.
            Assert.Contains(model.Constraints, c => !Holds(c, on));

            var withBigM = new Model();
            withBigM.AddAlternativeConstraints(new Dictionary<Constraint, double> { { x + y >= -5, 100 }, { x + y == -15, 100 } });
            // The equality has two finite sides and so two rows. With the one row for ≥ −5 and the
            // sum row, that makes 4.
            Assert.Equal(4, withBigM.ConstraintsCount);

            var groups = new Model();
            groups.AddAlternativeConstraintGroups(new[] { x + y >= -5 }, new[] { x + y <= -15, 1 * x >= -8 }, 100);
            Assert.Equal(7, groups.ConstraintsCount);

            groups.AddOrConstraints(new[] { new[] { x + y >= -5 }, new[] { x + y <= -15 } });
            groups.AddConstraint((x + y >= -5).Where(1 * x <= -1));
            // The or-constraint and the Where-conditioned constraint each land as one entry in
            // their own collections.
            Assert.Single(groups.OrConstraints);
            Assert.Single(groups.OperatorConstraints);
        }

        [Fact]
        public void OperatorsBuildAndEvaluate()
        {
            var x = new Variable("x", 0, 10, VariableType.Continuous);
            var y = new Variable("y", -5, 5, VariableType.Continuous);
            var values = new Dictionary<string, double> { { "x", 2.5 }, { "y", -4 } };
            // |2.5 − 10| = 7.5; below, |−4| = 4, ⌈2.5⌉ = 3, ⌊2.5⌋ = 2, max(2.5, −4) = 2.5 and min
            // = −4.
            Assert.Equal(7.5, Model.Abs(1 * x - 10).Evaluate(values));
            Assert.Equal(4, Model.Abs(new Term(y), 10).Evaluate(values));
            Assert.Equal(3, Model.Ceil(1 * x).Evaluate(values));
            Assert.Equal(2, Model.Floor(1 * x).Evaluate(values));
            Assert.Equal(2.5, Model.Max(new[] { 1 * x, 1 * y }, 100).Evaluate(values));
            Assert.Equal(-4, Model.Min(new[] { 1 * x, 1 * y }, 100).Evaluate(values));
        }

        [Fact]
        public void EditsReachRegisteredSolversAndACloneFollowsNothing()
        {
            var x = new Variable("x", 0, 10, VariableType.Continuous);
            var model = new Model();
            var solver = new RecordingSolver();
            ((ICanRegisterSolvers)model).Register(solver);
            model.AddConstraint(2 * x <= 8, "c1");
            x.UpperBound = 5;
            x.Type = VariableType.Integer;
            model.GetConstraint("c1").LowerBound = 1;
            model.AddVariable("y", 0, 1, VariableType.Continuous);
            model.RemoveVariable("y");
            model.RemoveConstraint("c1");
            // In Auto, adding c1 first forwards its new variable x, and removing c1 last also
            // removes x, which nothing else uses. Doubles print through their default string form,
            // so 5 appears as "5".
            Assert.Equal(new[] { "AddVariable x", "AddConstraint c1", "ChangeVariableUpperBound x 5", "ChangeVariableType x Integer",
                "ChangeConstraintLowerBound c1 1", "AddVariable y", "RemoveVariable y", "RemoveConstraint c1", "RemoveVariable x" }, solver.Calls);

            model.AddConstraint(2 * x <= 8, "c2");
            // The clone owns separate variables: edits to the original still reach the solver,
            // while edits to the copy reach neither the solver nor the original.
            var copy = model.DeepClone();
            solver.Calls.Clear();
            x.LowerBound = 2;
            Assert.Equal(0, copy.GetVariable("x").LowerBound);
            copy.GetVariable("x").UpperBound = 3;
            copy.AddVariable("z", 0, 1, VariableType.Continuous);
            Assert.Equal(new[] { "ChangeVariableLowerBound x 2" }, solver.Calls);
            Assert.Equal(5, x.UpperBound);
            Assert.False(model.ContainsVariable("z"));

            // With notification off, neither the bound change nor the new variable is forwarded,
            // so the one earlier call remains.
            model.NotifySolversIfModelChanges = false;
            x.LowerBound = 1;
            model.AddVariable("w", 0, 1, VariableType.Continuous);
            Assert.Single(solver.Calls);
        }

        /// <summary>
        /// Each method appends its name and arguments as one string, so a sequence of forwarded
        /// edits can be compared with an expected list.
        /// </summary>
        private class RecordingSolver : ICanManipulateANativeSolver
        {
            public readonly List<string> Calls = new List<string>();
            public void AddConstraint(Constraint constraint) { Calls.Add("AddConstraint " + constraint.Name); }
            public void AddVariable(IVariable variable) { Calls.Add("AddVariable " + variable.Name); }
            public void RemoveConstraint(string name) { Calls.Add("RemoveConstraint " + name); }
            public void RemoveVariable(string name) { Calls.Add("RemoveVariable " + name); }
            public void AddObjective(Objective objective) { Calls.Add("AddObjective " + objective.Name); }
            public void RemoveObjective() { Calls.Add("RemoveObjective"); }
            public void ChangeVariableLowerBound(string name, double bound) { Calls.Add("ChangeVariableLowerBound " + name + " " + bound); }
            public void ChangeVariableUpperBound(string name, double bound) { Calls.Add("ChangeVariableUpperBound " + name + " " + bound); }
            public void ChangeVariableType(string name, VariableType type) { Calls.Add("ChangeVariableType " + name + " " + type); }
            public void ChangeConstraintLowerBound(string name, double bound) { Calls.Add("ChangeConstraintLowerBound " + name + " " + bound); }
            public void ChangeConstraintUpperBound(string name, double bound) { Calls.Add("ChangeConstraintUpperBound " + name + " " + bound); }
        }
    }
}
