/*
 * Translates the solver-independent expression tree into Gurobi expression objects, resolving each
 * variable by name to a GRBVar in the dictionary given to the constructor. Visit dispatches on the
 * node kind. Sums go to VisitPlus. Products go to VisitTimes, which folds constants and term
 * coefficients into one scalar, then hands off to TimesScalar for a nested sum or product, or to
 * TimesQuadratic for up to two variables. Results stay GRBLinExpr until a product of two variables
 * appears, and that promotes the enclosing sum to GRBQuadExpr.
 */
using Gurobi;
using System;
using System.Collections.Generic;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;
using System.Linq;

namespace Optimization.Solver.Gurobi46
{
    internal partial class GRBExprVisitor : IExpressionVisitor<GRBExpr>
    {
        /// <summary>
        /// Marked Conditional("DEBUG"), so calls to it are compiled out of non-DEBUG builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void Invariants() { }

        #region Constructors #################################################
        /// <summary>
        /// Keeps the caller's dictionary itself. Every variable name used by a visited Term must be
        /// a key in it, or the lookup throws KeyNotFoundException.
        /// </summary>
        public GRBExprVisitor(Dictionary<string, GRBVar> variables)
        {
            variablesInGurobi = variables;
        }
        #endregion

        #region Class functionality ##########################################
        /// <summary>
        /// Only these four node kinds are accepted. The checks run in order, so a node implementing
        /// both IPlus and ITimes is handled as a sum.
        /// </summary>
        GRBExpr IExpressionVisitor<GRBExpr>.Visit(Expression exp)
        {
            if (exp is IPlus)
                return VisitPlus(exp as IPlus);

            if (exp is ITimes)
                return VisitTimes(exp as ITimes);

            if (exp is ConstantExpression)
                return VisitConstant(exp as ConstantExpression);

            if (exp is Term)
                return VisitTerm(exp as Term);

            // Any other node kind is reported with its runtime type name.
            throw new ArgumentException("No matching type found: Type of the expression is " +
                exp.GetType() + ".");
        }

        private GRBLinExpr VisitTerm(Term term)
        {
            GRBLinExpr linearExpr = new GRBLinExpr();
            // The Term's coefficient becomes the coefficient of its single GRBVar, e.g. Factor 2.5
            // on x yields 2.5 x.
            linearExpr.AddTerm(term.Factor, variablesInGurobi[term.Variable.Name]);
            return linearExpr;
        }

        /// <summary>
        /// A constant becomes a linear expression with no variables, so VisitPlus can add it to
        /// either a linear or a quadratic accumulator.
        /// </summary>
        private GRBLinExpr VisitConstant(ConstantExpression constantExpression)
        {
            return new GRBLinExpr(constantExpression.Constant);
        }

        private GRBExpr VisitTimes(ITimes times)
        {
            // compute factor
            double factor = 1;
            List<Expression> operands = new List<Expression>();
            List<GRBVar> vars = new List<GRBVar>();
            // Constants and Term coefficients multiply into factor, each Term also contributes its
            // variable, and nested sums or products are kept whole as operands. E.g. [3, 2x, 4y]
            // gives factor 24 and vars [x, y], meaning 24·x·y; [3, (x + y)] gives factor 3 and one
            // operand.
            foreach (Expression exp in times.Expressions)
            {
                if (exp is ConstantExpression)
                {
                    factor *= ((ConstantExpression)exp).Constant;
                }

                if (exp is ITimes || exp is IPlus)
                {
                    operands.Add(exp);
                }

                if (exp is Term)
                {
                    vars.Add(variablesInGurobi[((Term)exp).Variable.Name]);
                    factor *= ((Term)exp).Factor;
                }
            }

            // error checking
            if (operands.Count != 0 && vars.Count != 0)
            {
                // A variable times a nested sum or product, such as x·(y + 1), is rejected rather
                // than expanded.
                throw new ArgumentException("The combination of operands is not supported.");
            }

            // At most one nested operand and two variables are allowed, which keeps every product
            // at most quadratic.
            if (operands.Count > 1 || vars.Count > 2)
            {
                throw new ArgumentException("To many operands.");
            }

            // return expression
            if (operands.Count == 1)
            {
                return TimesScalar(factor, operands.ElementAt(0));
            }
            else
            {
                // Also reached with no operands and no variables, so a product of constants only
                // yields its folded factor.
                return TimesQuadratic(factor, vars.ToArray());
            }
        }

        /// <summary>
        /// Adds every summand into one accumulator, starting linear; an empty sum yields an empty
        /// linear expression.
        /// </summary>
        private GRBExpr VisitPlus(IPlus plus)
        {
            GRBExpr expr = null;
            bool quadExpr = false;
            GRBExpr gurobiExpr = new GRBLinExpr();
            foreach (Expression exp in plus.Expressions)
            {
                if (exp is IPlus)
                {
                    expr = VisitPlus(exp as IPlus);
                }
                else if (exp is ITimes)
                {
                    expr = VisitTimes(exp as ITimes);
                }
                else if (exp is ConstantExpression)
                {
                    expr = VisitConstant(exp as ConstantExpression);
                }
                else if (exp is Term)
                {
                    expr = VisitTerm(exp as Term);
                }
                // Promotion runs once: the linear terms gathered so far are copied into a fresh
                // GRBQuadExpr so none are lost. E.g. x + 2 + y·z accumulates x and 2 linearly,
                // then y·z triggers promotion.
                if (!quadExpr && expr is GRBQuadExpr)
                {
                    quadExpr = true;
                    GRBLinExpr linExpr = (GRBLinExpr)gurobiExpr;
                    gurobiExpr = new GRBQuadExpr();
                    ((GRBQuadExpr)gurobiExpr).Add(linExpr);
                }
                // Once promoted, every later summand, linear or quadratic, is added to the
                // quadratic accumulator.
                if (gurobiExpr is GRBQuadExpr)
                {
                    if (expr is GRBQuadExpr)
                    {
                        (gurobiExpr as GRBQuadExpr).Add(expr as GRBQuadExpr);
                    }
                    else
                    {
                        // can be linear or constant expression
                        (gurobiExpr as GRBQuadExpr).Add(expr as GRBLinExpr);
                    }
                }
                else
                {
                    if (expr is GRBQuadExpr)
                    {
                        throw new ArgumentException("Cannot add quadratic expression to linear expression");
                    }

                    (gurobiExpr as GRBLinExpr).Add(expr as GRBLinExpr);
                }
            }

            // Returns the accumulator: a GRBLinExpr if no summand was quadratic, otherwise the
            // promoted GRBQuadExpr.
            if (gurobiExpr.GetType() == typeof(GRBLinExpr))
            {
                return (GRBLinExpr)gurobiExpr;
            }
            return (GRBQuadExpr)gurobiExpr;
        }

        /// <summary>
        /// Scales a single nested operand by factor with MultAdd into a fresh linear expression.
        /// E.g. factor 3 with (x + 2) gives 3x + 6.
        /// </summary>
        private GRBExpr TimesScalar(double factor, Expression expr)
        {
            GRBLinExpr linearExpr = new GRBLinExpr();
            if (expr is IPlus)
            {
                GRBExpr plusExpr = VisitPlus(expr as IPlus);
                // An exact type check. A nested sum holding a product of two variables comes back
                // as GRBQuadExpr and is rejected, so 2·(x·y + z) throws ArgumentException.
                if (plusExpr.GetType() != typeof(GRBLinExpr))
                {
                    throw new ArgumentException(
                        "Expression must be of type " + typeof(GRBLinExpr));
                }
                linearExpr.MultAdd(factor, plusExpr as GRBLinExpr);
            }
            else if (expr is ITimes)
            {
                GRBExpr timesExpr = VisitTimes(expr as ITimes);
                if (timesExpr.GetType() != typeof(GRBLinExpr))
                {
                    throw new ArgumentException(
                        "Expression must be of type " + typeof(GRBLinExpr));
                }
                linearExpr.MultAdd(factor, timesExpr as GRBLinExpr);
            }
            else if (expr is ConstantExpression)
            {
                linearExpr.MultAdd(factor, VisitConstant(expr as ConstantExpression));
            }
            else if (expr is Term)
            {
                linearExpr.MultAdd(factor, VisitTerm(expr as Term));
            }
            return linearExpr;
        }

        /// <summary>
        /// Two variables give a GRBQuadExpr, which promotes an enclosing sum to quadratic in
        /// VisitPlus; one variable gives a linear expression.
        /// </summary>
        private GRBExpr TimesQuadratic(double factor, GRBVar[] vars)
        {
            // A product of constants alone is the constant factor; one variable is linear.
            if (vars.Length == 0)
                return new GRBLinExpr(factor);
            // One variable gives a linear result, e.g. factor 6 and x gives 6x.
            if (vars.Length == 1)
                return factor * vars[0];
            // For two variables the factor multiplies the first variable and then the second,
            // giving the single quadratic term factor·x·y.
            GRBQuadExpr quadraticExpr = vars.Length != 2 ? factor * vars[0] : factor * vars[0] * vars[1];
            return quadraticExpr;
        }
        #endregion
    }
}
