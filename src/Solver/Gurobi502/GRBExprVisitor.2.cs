using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Operators.Interfaces;
using Optimization.Interfaces;

namespace Optimization.Solver.Gurobi502
{
    /// <summary>
    /// Visitor to traverse Expression and transform them to gurobi expressions
    /// </summary>
    internal partial class GRBExprVisitor : IExpressionVisitor<GRBExpr>
    {
        private void Invariants()
        {
        }

        /// <summary>
        /// The dictionary is kept by reference, so variables registered afterwards are seen. Every
        /// Term's variable name must be present as a key.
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

            // Node kinds other than sum, product, constant and term are not supported. The
            // exception names the offending runtime type.
            throw new ArgumentException("No matching type found: Type of the expression is " +
                                        exp.GetType() +
                                        ".");
        }


        /// <summary>
        /// Visits a Term and creates a linear gurobi expression
        /// </summary>
        /// <param name="term"></param>
        /// <returns></returns>
        private GRBLinExpr VisitTerm(Term term)
        {
            GRBLinExpr gurobiLinearExpression = new GRBLinExpr();

            // The variable is looked up by name, and a missing name throws KeyNotFoundException
            // from the dictionary indexer.
            gurobiLinearExpression.AddTerm(term.Factor, variablesInGurobi[term.Variable.Name]);

            return gurobiLinearExpression;
        }

        /// <summary>
        /// Visits constant expression an returns a constant gurobi expression
        /// </summary>
        /// <param name="constantExpression"></param>
        /// <returns></returns>
        private GRBLinExpr VisitConstant(ConstantExpression constantExpression)
        {
            GRBLinExpr gurobiLinearExpression = new GRBLinExpr(constantExpression.Constant);

            return gurobiLinearExpression;
        }

        /// <summary>
        /// Visits a times-expression
        /// </summary>
        /// <param name="times"></param>
        /// <returns></returns>
        private GRBExpr VisitTimes(ITimes times)
        {
            // Constants and the coefficients of terms accumulate into one factor. For example,
            // Times(2, 3x, y) gives factor 6 and the result 6·x·y.
            var factor = 1d;
            List<Expression> operatorExpressions = new List<Expression>();
            List<GRBVar> variables = new List<GRBVar>();

            //Get all expression and constants from list of expressins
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

            // Nested operators and variables cannot be mixed, and at most one nested operator or
            // two variables are allowed. This bounds the product at degree two.
            if (operatorExpressions.Count != 0 && variables.Count != 0)
                throw new ArgumentException("The combination of operands is not supported.");
            if (operatorExpressions.Count > 1 || variables.Count > 2)
                throw new ArgumentException("To many operands.");
            //If expression exists it requires scalar-expression
            if (operatorExpressions.Count == 1)
            {
                // The accumulated factor scales the nested expression, so Times(2, Plus(x, 1))
                // yields 2x + 2.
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
            // This flag ensures the promotion to quadratic is done at most once per sum.
            bool gurobiExpressionIsOfTypeQuadratic = false;
            //Return gurobi expression. 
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

                //I a quadratic term is found the whole expression changes type if not this has allready been done
                if (!gurobiExpressionIsOfTypeQuadratic && gurobiExpression is GRBQuadExpr)
                {
                    // The promotion has to precede the add below. Otherwise the quadratic item
                    // would fall into the linear branch and throw.
                    gurobiExpressionIsOfTypeQuadratic = true;

                    GRBLinExpr linearExpression = (GRBLinExpr)returnGurobiExpression;
                    returnGurobiExpression = new GRBQuadExpr();
                    //Add old linear expression
                    ((GRBQuadExpr)returnGurobiExpression).Add(linearExpression);
                }

                // Once promoted, linear items are added as the linear part of the quadratic sum.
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
            //Scalar is linear
            var linear = new GRBLinExpr();

            if (expr is IPlus)
            {
                var gurobiExpression = VisitPlus(expr as IPlus);

                // Scaling uses a linear MultAdd, so a nested expression that produced a quadratic
                // result is refused rather than multiplied.
                if (gurobiExpression.GetType() != typeof(GRBLinExpr))
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));

                linear.MultAdd(factor, gurobiExpression as GRBLinExpr);
            }
            else if (expr is ITimes)
            {
                var gurobiExpression = VisitTimes(expr as ITimes);

                // A nested product of two variables is quadratic and therefore fails this check.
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

        /// <summary>
        /// Create a term from one variable or a quadratic term from two variables.
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="vars"></param>
        /// <returns></returns>
        private GRBExpr TimesQuadratic(double factor, GRBVar[] vars)
        {
            var quadr = new GRBQuadExpr();

            // A single variable gives factor·x and two variables give factor·x·y. The same
            // variable twice yields factor·x².
            quadr = vars.Length != 2 ? (factor * vars[0]) : (factor * vars[0] * vars[1]);

            return quadr;
        }
    }
}
