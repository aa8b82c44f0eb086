using System.Collections.Generic;
using System.Linq;
using Optimization.Operators.Interfaces;

namespace Optimization
{
    /// <summary>
    ///     Simplifies an expression: nested sums are flattened, the constants of a product are folded into
    ///     its term factors or distributed over its sum, the constants of a sum are merged, and "+ 0" and
    ///     "1 *" are dropped. A product of variables stays a product.
    /// </summary>
    public class ExpressionNormalizer
    {
        public static Expression Visit(Expression expression)
        {
            if (expression is IPlus)
            {
                var summands = (expression as IPlus).Expressions.Select(Visit)
                    .SelectMany(summand => summand is IPlus ? (IEnumerable<Expression>)(summand as IPlus).Expressions : new[] { summand })
                    .ToList();
                var constant = summands.OfType<ConstantExpression>().Sum(summand => summand.Constant);
                summands = summands.Where(summand => !(summand is ConstantExpression)).ToList();
                if (constant != 0)
                    summands.Add(new ConstantExpression(constant));
                if (summands.Count == 0)
                    return new ConstantExpression(0);
                return summands.Count == 1 ? summands[0] : new Plus(summands);
            }
            if (expression is ITimes)
            {
                var factors = (expression as ITimes).Expressions.Select(Visit).ToList();
                var constant = factors.OfType<ConstantExpression>().Aggregate(1.0, (product, factor) => product * factor.Constant);
                factors = factors.Where(factor => !(factor is ConstantExpression)).ToList();
                if (constant == 0 || factors.Count == 0)
                    return new ConstantExpression(constant);
                if (factors.Count == 1)
                    return Scale(factors[0], constant);
                if (constant != 1)
                    factors.Add(new ConstantExpression(constant));
                return new Times(factors);
            }
            return expression;
        }

        /// <summary>
        /// Multiplies a normalized expression by a constant, into the factors of its terms.
        /// </summary>
        private static Expression Scale(Expression expression, double constant)
        {
            if (constant == 1)
                return expression;
            if (expression is ConstantExpression)
                return new ConstantExpression(constant * expression.Constant);
            if (expression is Term)
                return constant * (expression as Term);
            if (expression is IPlus)
                return new Plus((expression as IPlus).Expressions.Select(summand => Scale(summand, constant)));
            return new Times(new[] { expression, new ConstantExpression(constant) });
        }
    }
}
