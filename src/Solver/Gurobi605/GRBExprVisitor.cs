/*
 * Converts an expression tree of sums, products, constants and terms into a Gurobi GRBExpr,
 * resolving each variable by name through the variablesInGurobi map. Visit picks a handler by node
 * type. VisitPlus accumulates its operands, and VisitTimes folds coefficients and passes products
 * on to TimesScalar or TimesQuadratic. A sum stays GRBLinExpr until one operand is a two-variable
 * product, and then becomes GRBQuadExpr. Scaling a quadratic sub-expression throws, and each
 * variable in the tree must be present in the map beforehand.
 */
using Gurobi;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Optimization.Solver.Gurobi605
{
    internal partial class GRBExprVisitor : IExpressionVisitor<GRBExpr>
    {
        [ContractInvariantMethod]
        private void Invariants()
        {
        }

        public GRBExprVisitor(Dictionary<String, GRBVar> variables)
        {
            variablesInGurobi = variables;
        }

        GRBExpr IExpressionVisitor<GRBExpr>.Visit(Expression exp)
        {
            if (exp is IPlus)
            {
                return VisitPlus(exp as IPlus);
            }
            if (exp is ITimes)
            {
                return VisitTimes(exp as ITimes);
            }
            if (exp is ConstantExpression)
            {
                return VisitConstant(exp as ConstantExpression);
            }
            if (exp is Term)
            {
                return VisitTerm(exp as Term);
            }
            else
            {
                // Covers every other node kind; a null exp gets here too and fails on
                // exp.GetType() with a NullReferenceException.
                throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
            }
        }

        private GRBLinExpr VisitTerm(Term term)
        {
            GRBLinExpr linExpr = new GRBLinExpr();
            // Produces Factor times the mapped variable, e.g. 5y for a term 5y; an unknown
            // variable name makes the dictionary indexer throw KeyNotFoundException.
            linExpr.AddTerm(term.Factor, variablesInGurobi[term.Variable.Name]);
            return linExpr;
        }

        private GRBLinExpr VisitConstant(ConstantExpression constantExpression)
        {
            // Wrapping the constant as a linear expression lets sums and scaling handle it like
            // any other operand.
            GRBLinExpr linExpr = new GRBLinExpr(constantExpression.Constant);
            return linExpr;
        }

        private GRBExpr VisitTimes(ITimes times)
        {
            // Constants and term factors multiply into one factor, while variables and nested sums
            // or products are gathered apart: 2 * 3x * y gives factor 6 and vars [x, y], i.e. 6xy.
            double factor = 1;
            var grbExpressions = new List<Expression>();
            var grbVars = new List<GRBVar>();
            foreach (Expression expr in times.Expressions)
            {
                if (expr is ConstantExpression)
                {
                    factor *= (expr as ConstantExpression).Constant;
                }
                if (expr is ITimes | expr is IPlus)
                {
                    grbExpressions.Add(expr);
                }
                if (expr is Term)
                {
                    grbVars.Add(variablesInGurobi[(expr as Term).Variable.Name]);
                    factor *= (expr as Term).Factor;
                }
            }
            // Mixing a nested expression with a variable, as in (x + 1) * y, is refused rather
            // than expanded.
            if (grbExpressions.Count() > 0 && grbVars.Count() > 0)
            {
                throw new ArgumentException("The combination of operands is not supported.");
            }
            // More than one nested expression or more than two variables would exceed quadratic
            // degree; x * y * z throws here.
            if (grbExpressions.Count() > 1 || grbVars.Count() > 2)
            {
                throw new ArgumentException("To many operands.");
            }
            // A single nested expression is scaled, e.g. 2 * (x + y) becomes 2x + 2y; otherwise
            // zero, one or two variables go to TimesQuadratic.
            if (grbExpressions.Count() == 1)
            {
                return TimesScalar(factor, grbExpressions.ElementAt(0));
            }
            else
            {
                return TimesQuadratic(factor, grbVars.ToArray());
            }
        }

        private GRBExpr VisitPlus(IPlus plus)
        {
            GRBExpr expr = null;
            // Starting linear means a sum with no quadratic operand is returned as GRBLinExpr.
            GRBExpr retVal = new GRBLinExpr();
            bool changedToQuadExpr = false;
            foreach (Expression operand in plus.Expressions)
            {
                if (operand is IPlus)
                {
                    expr = VisitPlus(operand as IPlus);
                }
                else if (operand is ITimes)
                {
                    expr = VisitTimes(operand as ITimes);
                }
                else if (operand is ConstantExpression)
                {
                    expr = VisitConstant(operand as ConstantExpression);
                }
                else if (operand is Term)
                {
                    expr = VisitTerm(operand as Term);
                }
                // The first quadratic operand triggers promotion: the linear terms so far are
                // copied into a fresh GRBQuadExpr, so for x + 2xy + 3, x is summed linearly, the
                // sum is promoted at 2xy, and 3 is added afterwards.
                if (!changedToQuadExpr && expr is GRBQuadExpr)
                {
                    changedToQuadExpr = true;
                    GRBLinExpr temp = (GRBLinExpr)retVal;
                    retVal = new GRBQuadExpr();
                    (retVal as GRBQuadExpr).Add(temp);
                }

                if (retVal is GRBQuadExpr)
                {
                    if (expr is GRBQuadExpr)
                    {
                        (retVal as GRBQuadExpr).Add(expr as GRBQuadExpr);
                    }
                    else
                    {
                        (retVal as GRBQuadExpr).Add(expr as GRBLinExpr);
                    }
                }
                else
                {
                    if (expr is GRBQuadExpr)
                    {
                        throw new ArgumentException("Cannot add quadratic expression to linear expression");
                    }
                    else
                    {
                        (retVal as GRBLinExpr).Add(expr as GRBLinExpr);
                    }
                }
            }

            // TimesScalar compares exact runtime types, so an all-linear sum must come back as
            // GRBLinExpr and any other sum as GRBQuadExpr.
            if (retVal.GetType() == typeof(GRBLinExpr))
            {
                return retVal as GRBLinExpr;
            }
            else
            {
                return retVal as GRBQuadExpr;
            }
        }

        private GRBExpr TimesScalar(double factor, Expression expr)
        {
            // The exact-type checks below allow only linear inner results, so 2 * (x*y + 1)
            // throws.
            GRBLinExpr retVal = new GRBLinExpr();

            if (expr is IPlus)
            {
                GRBExpr expression = VisitPlus(expr as IPlus);
                if (expression.GetType() != typeof(GRBLinExpr))
                {
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                }
                // MultAdd adds factor times the inner expression to the empty result, so 3 * (x +
                // 2) gives 3x + 6.
                retVal.MultAdd(factor, expression as GRBLinExpr);
            }
            else if (expr is ITimes)
            {
                GRBExpr expression = VisitTimes(expr as ITimes);
                if (expression.GetType() != typeof(GRBLinExpr))
                {
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                }
                retVal.MultAdd(factor, expression as GRBLinExpr);
            }
            else if (expr is ConstantExpression)
            {
                retVal.MultAdd(factor, VisitConstant(expr as ConstantExpression));
            }
            else if (expr is Term)
            {
                retVal.MultAdd(factor, VisitTerm(expr as Term));
            }
            return retVal;
        }

        /// <summary>
        /// Two variables give a quadratic expression, so a sum holding that product is built as
        /// quadratic; one variable (factor times x) gives a linear expression.
        /// </summary>
        private GRBExpr TimesQuadratic(double factor, GRBVar[] vars)
        {
            // A product of constants alone is the constant factor; one variable is linear.
            if (vars.Length == 0)
                return new GRBLinExpr(factor);
            if (vars.Length == 1)
                return factor * vars[0];
            // With two variables this is factor * x * y, a GRBQuadExpr; VisitTimes passes at most
            // two.
            GRBQuadExpr retVal = (vars.Length != 2 ? factor * vars[0] : factor * vars[0] * vars[1]);
            return retVal;
        }
    }
}
