/*
 * Checks how the operator overloads on Variable, Term and Expression build expressions and
 * constraints, and how Evaluate reads variable values by name. Also covers how Normalize reshapes
 * expression trees, the Sum helpers, and how logical combinations keep their constraint groups.
 * The two shared variables x and y are used throughout, and Values supplies their values by name.
 */
using Optimization;
using Optimization.Operators;
using Optimization.Operators.Interfaces;
using Xunit;

namespace Optimization.Tests
{
    public class ExpressionTests
    {
        private readonly Variable x = new Variable("x", 0, 10, VariableType.Continuous);
        private readonly Variable y = new Variable("y", -5, 5, VariableType.Integer);

        private Dictionary<string, double> Values(double xValue, double yValue)
        {
            return new Dictionary<string, double> { { "x", xValue }, { "y", yValue } };
        }

        [Fact]
        public void ComparisonsBuildConstraintsWithBoundsOrDifferences()
        {
            // An int times a Variable gives a term and + joins the terms; <= and >= keep this same
            // expression object and set only the one bound.
            var e = 2 * x + 3 * y;
            var upper = e <= 5;
            Assert.Same(e, upper.Expression);
            Assert.Equal(double.NegativeInfinity, upper.LowerBound);
            Assert.Equal(5, upper.UpperBound);

            var lower = e >= 2;
            Assert.Equal(2, lower.LowerBound);
            Assert.Equal(double.PositiveInfinity, lower.UpperBound);

            // == moves the right side over: e - 4 within [0, 0].
            var equal = e == 4;
            Assert.Equal(0, equal.LowerBound);
            Assert.Equal(0, equal.UpperBound);
            Assert.Equal(2 + 3 - 4, equal.Expression.Evaluate(Values(1, 1)));

            // Comparing two expressions moves the right side over, giving e - x <= 0; at x = y = 1
            // the kept expression is 2 + 3 - 1 = 4.
            var between = e <= 1 * x;
            Assert.Equal(0, between.UpperBound);
            Assert.Equal(2 + 3 - 1, between.Expression.Evaluate(Values(1, 1)));
        }

        [Fact]
        public void EvaluateNeedsEveryVariableAndConstantSetsThemToZero()
        {
            var e = 2 * x + 3 * y + 1;
            Assert.Equal(2 * 1 + 3 * 2 + 1, e.Evaluate(Values(1, 2)));
            Assert.Equal(1, e.Constant);
            Assert.True(e.isLinear);
            // When y is missing from the dictionary, Evaluate throws ArgumentNullException instead
            // of using a default value.
            Assert.Throws<ArgumentNullException>(() => e.Evaluate(new Dictionary<string, double> { { "x", 1 } }));

            // Term times Term makes a product whose isLinear is false; at x = 2, y = 3 it
            // evaluates to 2 * 3 = 6.
            var product = new Term(x) * new Term(y);
            Assert.False(product.isLinear);
            Assert.Equal(6, product.Evaluate(Values(2, 3)));
        }

        [Fact]
        public void NormalizeFlattensFoldsAndDistributesConstants()
        {
            // 2 * (x + y + 1) normalises to 2x + 2y + 2: three summands, each term with factor 2,
            // and constant 2.
            var distributed = (2 * (x + y + 1)).Normalize();
            var plus = Assert.IsAssignableFrom<IPlus>(distributed);
            Assert.Equal(3, plus.Expressions.Count);
            Assert.All(distributed.Terms, term => Assert.Equal(2, term.Factor));
            Assert.Equal(2, distributed.Constant);

            // Multiplying by 1 and adding 0 both vanish, leaving the bare term 3x.
            var term = Assert.IsType<Term>((1.0 * (new Term(x, 3) + 0)).Normalize());
            Assert.Equal(3, term.Factor);

            // A zero factor collapses the whole product to the constant 0, while a product of two
            // variable terms stays a Times.
            Assert.Equal(0, Assert.IsType<ConstantExpression>((0.0 * (x + y)).Normalize()).Constant);
            Assert.IsType<Times>((new Term(x) * new Term(y)).Normalize());
        }

        [Fact]
        public void PlusOfATermStaysFlat()
        {
            // Adding a term to a sum appends it to the same flat list (x, y, 4x) instead of
            // nesting a second Plus.
            var sum = (x + y) + new Term(x, 4);
            Assert.Equal(3, Assert.IsAssignableFrom<IPlus>(sum).Expressions.Count);
            // Variables are distinct by name; terms are kept as they stand.
            Assert.Equal(2, sum.Variables.Count());
            Assert.Equal(3, sum.Terms.Count());
        }

        [Fact]
        public void SumOverloads()
        {
            // An empty input gives the constant 0, and a single item comes back as the same
            // instance; two or more items build a Plus.
            Assert.Equal(0, Assert.IsType<ConstantExpression>(Expression.Sum(new Expression[0])).Constant);
            var single = new Term(x);
            Assert.Same(single, Expression.Sum(new Expression[] { single }));
            Assert.IsType<Plus>(Expression.Sum(new Expression[] { single, new Term(y) }));
            Assert.Equal(6, Expression.Sum(new[] { 1.0, 2.0, 3.0 }).Constant);
            Assert.IsType<Term>(Expression.Sum(new List<Variable> { x }));
            Assert.Equal(3, Expression.Sum(new List<Variable> { x, y }).Evaluate(Values(1, 2)));
            // The index runs from 1 to 3 inclusive, so at x = 1 the sum is 1 + 2 + 3 = 6.
            var indexed = Expression.Sum(1, 3, i => new Term(x, i));
            Assert.Equal(1 + 2 + 3, indexed.Evaluate(Values(1, 0)));
        }

        [Fact]
        public void LogicalConstraintsKeepTheirGroups()
        {
            var c1 = x + y <= 3;
            var c2 = x + y >= 8;
            // | keeps each operand in its own group, and ! puts its one constraint on the left.
            // c1.Where(c2) puts the condition c2 on the left and c1 on the right.
            var or = c1 | c2;
            Assert.Same(c1, Assert.Single(or.LeftConstraints));
            Assert.Same(c2, Assert.Single(or.RightConstraints));
            Assert.Same(c2, Assert.Single((!c2).LeftConstraints));
            var where = c1.Where(c2);
            Assert.Same(c2, Assert.Single(where.LeftConstraints));
            Assert.Same(c1, Assert.Single(where.RightConstraints));
        }
    }
}
