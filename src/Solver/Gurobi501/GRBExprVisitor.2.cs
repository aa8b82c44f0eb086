using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Operators.Interfaces;
using Optimization.Interfaces;

namespace Optimization.Solver.Gurobi501
{
    internal partial class GRBExprVisitor : IExpressionVisitor<GRBExpr>
    {
        private void Invariants()
        {
        }

        /// <summary>
        /// The map is held by reference, not copied, so later additions are seen. Each Term's
        /// variable name must be a key in it.
        /// </summary>
        public GRBExprVisitor(Dictionary<string, GRBVar> variables)
            : base()
        {
            variablesInGurobi = variables;
        }

        GRBExpr IExpressionVisitor<GRBExpr>.Visit(Expression exp)
        {
            if (exp is IPlus)
                return VisitPlus(exp as IPlus);
            else if (exp is ITimes)
                return VisitTimes(exp as ITimes);
            else if (exp is ConstantExpression)
                return VisitConstant(exp as ConstantExpression);
            else if (exp is Term)
                return VisitTerm(exp as Term);

            // Any node that is not a sum, product, constant or term ends translation here, with
            // its runtime type in the message.
            throw new ArgumentException("No matching type found: Type of the expression is " +
                                        exp.GetType() +
                                        ".");
        }

        private GRBLinExpr VisitTerm(Term term)
        {
            GRBLinExpr gurobiLinearExpression = new GRBLinExpr();

            // A name absent from the map makes the dictionary indexer throw KeyNotFoundException.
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
            // All constants and term coefficients multiply into one factor. For example, Times(2,
            // 3x, y) gives 6 and yields 6·x·y.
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

            // Mixing nested operators with variables is refused. More than one nested operator, or
            // more than two variables, is also refused, so a product never exceeds degree two.
            if (operatorExpressions.Count != 0 && variables.Count != 0)
                throw new ArgumentException("The combination of operands is not supported.");
            if (operatorExpressions.Count > 1 || variables.Count > 2)
                throw new ArgumentException("To many operands.");

            if (operatorExpressions.Count == 1)
            {
                // The folded constants scale the single nested expression, so Times(2, Plus(x, 1))
                // gives 2x + 2.
                return TimesScalar(factor, operatorExpressions.ElementAt(0));
            }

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

                // The sum begins linear and is turned quadratic only once, at the first quadratic
                // item, carrying over everything summed so far. This promotion must precede the
                // add below; otherwise that item would hit the linear branch and throw.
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

            if (returnGurobiExpression.GetType() == typeof(GRBLinExpr))
                return returnGurobiExpression as GRBLinExpr;
            else
                return returnGurobiExpression as GRBQuadExpr;
        }

        /// <summary>
        /// Scalar expression is related to operator times.
        /// If expr is constant only a constant expression is returned, else a linear expression is returned.
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="expr"></param>
        /// <returns></returns>
        private GRBExpr TimesScalar(double factor, Expression expr)
        {
            var linear = new GRBLinExpr();

            if (expr is IPlus)
            {
                var gurobiExpression = VisitPlus(expr as IPlus);

                // MultAdd here is linear, so a nested expression that came back quadratic is
                // rejected instead of scaled.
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
            var quadr = new GRBQuadExpr();

            // With one variable the result is factor·x, and with two it is factor·x·y. Repeating a
            // variable gives factor·x².
            quadr = vars.Length != 2 ? (factor * vars[0]) : (factor * vars[0] * vars[1]);

            return quadr;
        }
    }
}
