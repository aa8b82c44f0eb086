/*
 * Exercises unit handling: ComplexUnit combines and prints numerator and denominator SimpleUnits,
 * and UnitTerm takes its unit from a UnitVariable. UnitVariableCollection hands out named, bounded
 * variables per index tuple, with optional index validation and with generators for names and
 * bounds.
 */
using System.Text;
using Optimization;
using Xunit;

namespace Optimization.Tests
{
    public class UnitTests
    {
        [Fact]
        public void ComplexUnitsSimplifyAndPrint()
        {
            // The m exponents add to 3. s^-1 in the numerator moves down and joins the
            // denominator's s, giving s^2. Denominator units are joined with " + ".
            var unit = new ComplexUnit(
                new[] { new SimpleUnit("m"), new SimpleUnit("m", 2), new SimpleUnit("s", -1) },
                new[] { new SimpleUnit("s"), new SimpleUnit("kg") });
            Assert.Equal("m^3 / s^2 + kg", unit.ToString());
            // An empty numerator prints as nothing before the " / ".
            Assert.Equal(" / s", new ComplexUnit(new SimpleUnit[0], new[] { new SimpleUnit("s") }).ToString());

            var metre = new SimpleUnit("m");
            // Adding same-named units returns the left operand itself; different names throw.
            Assert.Same(metre, metre + new SimpleUnit("m"));
            Assert.Throws<InvalidOperationException>(() => metre + new SimpleUnit("s"));
        }

        [Fact]
        public void UnitTermsTakeTheUnitOfTheirVariable()
        {
            var unit = new ComplexUnit(new SimpleUnit("kg"), new SimpleUnit("s"));
            var term = new UnitTerm(new UnitVariable("flow", 0, 1, VariableType.Continuous, unit), 2);
            Assert.Same(unit, term.Unit);
            Assert.Null(new UnitTerm(new Variable("plain", 0, 1, VariableType.Continuous)).Unit);
        }

        [Fact]
        public void CollectionIndexesValidatesAndNamesVariables()
        {
            var unit = new ComplexUnit(new SimpleUnit("kg"), new SimpleUnit("s"));
            var order = new UnitVariableCollection("Order", 0, 10, VariableType.Integer, unit,
                new[] { "t0", "t1" }, new[] { "A", "B" });

            var first = order["t1", "B"];
            // Names follow creation order, not the index: the first variable requested gets the
            // suffix 0.
            Assert.Equal("Order0", first.Name);
            Assert.Same(first, order["t1", "B"]);
            Assert.Equal(10, first.UpperBound);
            Assert.Same(unit, first.Unit);
            // A wrong number of indices throws ArgumentOutOfRangeException. An index outside the
            // declared set throws ArgumentException.
            Assert.Throws<ArgumentOutOfRangeException>(() => order["t0"]);
            Assert.Throws<ArgumentException>(() => order["t2", "A"]);
            order.IndexValidation = false;
            // With validation off, the undeclared t2 and a single index are accepted, and the next
            // name is Order1.
            Assert.Equal("Order1", order["t2"].Name);

            var all = order.CreateAllVariables().ToList();
            // 2 × 2 declared combinations give 4 variables, and the already created one is reused.
            Assert.Equal(4, all.Count);
            Assert.Contains(first, all);

            // Values are matched by variable name; the extra entry for the t2 variable is accepted
            // as well.
            order.SetVariableValues(all.Concat(new[] { order["t2"] }).ToDictionary(v => v.Name, v => 7.0));
            Assert.Equal(7, first.Value);
        }

        [Fact]
        public void CollectionGeneratesNamesAndBounds()
        {
            var collection = new UnitVariableCollection(
                (UnitVariableCollection.UniqueNameGenerator)(index => new StringBuilder("x_" + string.Join("_", index))),
                (UnitVariableCollection.BoundGenerator)(index => (int)index[0]),
                (UnitVariableCollection.BoundGenerator)(index => 2 * (int)index[0]),
                VariableType.Continuous, null, new[] { 1, 2, 3 });
            var variable = collection[3];
            Assert.Equal("x_3", variable.Name);
            Assert.Equal(3, variable.LowerBound);
            Assert.Equal(6, variable.UpperBound);

            // Without a name generator the bounds are still generated; an unset bound is [0, inf).
            var lower = new UnitVariableCollection(null, (UnitVariableCollection.BoundGenerator)(index => (int)index[0]), null,
                VariableType.Continuous, null, new[] { 1, 2, 3 })[2];
            Assert.Equal(2, lower.LowerBound);
            Assert.Equal(double.PositiveInfinity, lower.UpperBound);
            // An empty index set yields no variables.
            Assert.Empty(new UnitVariableCollection("e", 0, 1, VariableType.Continuous, null, new[] { 1 }, new int[0]).CreateAllVariables());
        }
    }
}
