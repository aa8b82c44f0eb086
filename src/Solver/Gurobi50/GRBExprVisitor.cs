/*
 * Translates the library's expression trees (sums, products, constants and variable terms) into
 * Gurobi linear or quadratic expressions, resolving each variable by name in the dictionary passed
 * to the constructor. The explicit interface Visit dispatches on the node type. VisitPlus and
 * VisitTimes recurse into child nodes. Products are split into a scalar factor times one nested
 * operator (TimesScalar) or times at most two variables (TimesQuadratic). A sum starts linear and
 * switches to a quadratic accumulator the first time a child yields a GRBQuadExpr. Unsupported
 * shapes raise ArgumentException rather than producing a partial expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Operators.Interfaces;
using Optimization.Interfaces;

namespace Optimization.Solver.Gurobi50
{
    internal partial class GRBExprVisitor : IExpressionVisitor<GRBExpr>
    {
        private void Invariants()
        {
        }

        /// <summary>
        /// The dictionary maps model variable names to Gurobi variables. It is shared for the
        /// visitor's lifetime, and every term lookup indexes it by name, so a name missing from it
        /// throws KeyNotFoundException.
        /// </summary>
        public GRBExprVisitor(Dictionary<string, GRBVar> variables)
            : base()
        {
            variablesInGurobi = variables;
        }

        GRBExpr IExpressionVisitor<GRBExpr>.Visit(Expression exp)
        {
            // The checks run in a fixed order and the first match wins. Any other node type falls
            // through to the exception.
            if (exp is IPlus)
                return VisitPlus(exp as IPlus);
            else if (exp is ITimes)
                return VisitTimes(exp as ITimes);
            else if (exp is ConstantExpression)
                return VisitConstant(exp as ConstantExpression);
            else if (exp is Term)
                return VisitTerm(exp as Term);

            throw new ArgumentException("No matching type found: Type of the expression is " +
                                        exp.GetType() +
                                        ".");
        }

        private GRBLinExpr VisitTerm(Term term)
        {
            GRBLinExpr gurobiLinearExpression = new GRBLinExpr();

            // Produces a single-term linear expression, factor times variable. For example, a term
            // 3x gives 3·x.
            gurobiLinearExpression.AddTerm(term.Factor, variablesInGurobi[term.Variable.Name]);

            return gurobiLinearExpression;
        }

        private GRBLinExpr VisitConstant(ConstantExpression constantExpression)
        {
            GRBLinExpr gurobiLinearExpression = new GRBLinExpr(constantExpression.Constant);

            return gurobiLinearExpression;
        }

        private GRBExpr VisitTimes(ITimes times)
        {
            // Constants and term coefficients are multiplied into one scalar, while variables and
            // nested operators are collected separately. For example, Times(3, 2x, y) yields
            // factor 6 with variables [x, y]. Items of any other type are skipped.
            var factor = 1d;
            List<Expression> operatorExpressions = new List<Expression>();
            List<GRBVar> variables = new List<GRBVar>();

            foreach (var item in times.Expressions)
            {
                if (item is ConstantExpression)
                    factor *= (item as ConstantExpression).Constant;
                if (item is ITimes || item is IPlus)
                    operatorExpressions.Add(item);
                if (item is Term)
                {
                    variables.Add(variablesInGurobi[(item as Term).Variable.Name]);
                    factor *= (item as Term).Factor;
                }
            }

            // A nested sum or product cannot be mixed with variables, and at most one nested
            // operator or two variables are accepted, so the result stays at most quadratic.
            if (operatorExpressions.Count != 0 && variables.Count != 0)
                throw new ArgumentException("The combination of operands is not supported.");
            if (operatorExpressions.Count > 1 || variables.Count > 2)
                throw new ArgumentException("To many operands.");

            if (operatorExpressions.Count == 1)
            {
                // Any constants in the product become the scalar applied to the single nested
                // operator. For example, Times(2, Plus(x, 3)) becomes 2x + 6.
                return TimesScalar(factor, operatorExpressions.ElementAt(0));
            }

            // Reached with no nested operator, so the result depends only on the collected
            // variables: none gives a constant, one gives a linear term, and two give a quadratic
            // term.
            return TimesQuadratic(factor, variables.ToArray());
        }

        /// <summary>
        /// Visitor of a plus expression. 
        /// Plus expression is visited and a gurobi expression returned
        /// </summary>
        /// <param name="plus"></param>
        /// <returns></returns>
        private GRBExpr VisitPlus(IPlus plus)
        {
            GRBExpr gurobiExpression = null;
            // The accumulator starts linear, and this flag records that it has been promoted so
            // the promotion happens at most once.
            bool gurobiExpressionIsOfTypeQuadratic = false;
            GRBExpr returnGurobiExpression = new GRBLinExpr();

            foreach (var item in plus.Expressions)
            {
                if (item is IPlus)
                    gurobiExpression = VisitPlus(item as IPlus);
                else if (item is ITimes)
                    gurobiExpression = VisitTimes(item as ITimes);
                else if (item is ConstantExpression)
                    gurobiExpression = VisitConstant(item as ConstantExpression);
                else if (item is Term)
                    gurobiExpression = VisitTerm(item as Term);

                // On the first quadratic child, the linear sum built so far is copied into a fresh
                // GRBQuadExpr. This keeps earlier terms when later children are quadratic. For
                // example, in x + y·z, the linear part x is carried over before y·z is added.
                if (!gurobiExpressionIsOfTypeQuadratic && gurobiExpression is GRBQuadExpr)
                {
                    gurobiExpressionIsOfTypeQuadratic = true;

                    GRBLinExpr linearExpression = (GRBLinExpr)returnGurobiExpression;
                    returnGurobiExpression = new GRBQuadExpr();
                    ((GRBQuadExpr)returnGurobiExpression).Add(linearExpression);
                }

                if (returnGurobiExpression is GRBQuadExpr)
                {
                    if (gurobiExpression is GRBQuadExpr)
                        (returnGurobiExpression as GRBQuadExpr).Add(gurobiExpression as GRBQuadExpr);
                    else
                        (returnGurobiExpression as GRBQuadExpr).Add(gurobiExpression as GRBLinExpr);
                }
                else
                {
                    if (gurobiExpression is GRBQuadExpr)
                        throw new ArgumentException("Cannot add quadratic expression to linear expression");

                    (returnGurobiExpression as GRBLinExpr).Add(gurobiExpression as GRBLinExpr);
                }
            }

            // The runtime type is kept: purely linear sums stay GRBLinExpr, which TimesScalar
            // relies on when it checks that a nested sum is linear.
            if (returnGurobiExpression.GetType() == typeof(GRBLinExpr))
                return returnGurobiExpression as GRBLinExpr;
            else
                return returnGurobiExpression as GRBQuadExpr;
        }

        private GRBExpr TimesScalar(double factor, Expression expr)
        {
            var linear = new GRBLinExpr();

            if (expr is IPlus)
            {
                var gurobiExpression = VisitPlus(expr as IPlus);

                // Scaling is done with GRBLinExpr.MultAdd, so a nested operator must be linear. A
                // scalar times a quadratic sum or product is rejected.
                if (gurobiExpression.GetType() != typeof(GRBLinExpr))
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));

                linear.MultAdd(factor, gurobiExpression as GRBLinExpr);
            }
            else if (expr is ITimes)
            {
                var gurobiExpression = VisitTimes(expr as ITimes);

                if (gurobiExpression.GetType() != typeof(GRBLinExpr))
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));

                linear.MultAdd(factor, gurobiExpression as GRBLinExpr);
            }
            else if (expr is ConstantExpression)
                linear.MultAdd(factor, VisitConstant(expr as ConstantExpression));
            else if (expr is Term)
                linear.MultAdd(factor, VisitTerm(expr as Term));

            return linear;
        }

        private GRBExpr TimesQuadratic(double factor, GRBVar[] vars)
        {
            // A product of constants alone is the constant factor; one variable is linear.
            if (vars.Length == 0)
                return new GRBLinExpr(factor);
            if (vars.Length == 1)
                return factor * vars[0];
            // A product of two variables becomes factor·v0·v1, for example 6·x·y.
            GRBQuadExpr quadr = vars.Length != 2 ? (factor * vars[0]) : (factor * vars[0] * vars[1]);

            return quadr;
        }
    }
}
