#region

using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Type = System.Type;

#endregion

namespace Optimization.Solver.Gurobi650
{
    internal partial class GRBExprVisitor : Optimization.Interfaces.IExpressionVisitor<GRBExpr>
    {
        #region Methods

        /// <summary>
        /// Intentionally empty; it checks nothing.
        /// </summary>
        private void Invariants() {}

        /// <summary>
        ///     Initializes a new instance of the <see cref="GRBExprVisitor" /> class.
        /// </summary>
        /// <param name="variables">The variables.</param>
        public GRBExprVisitor(Dictionary<string, GRBVar> variables)
        {
            // The dictionary is kept by reference, and every variable lookup below indexes it by
            // variable name, so a name missing from it throws KeyNotFoundException.
            variablesInGurobi = variables;
        }

        /// <summary>
        ///     Visits all terms in an expression and generates a GRBExpr from the visited terms
        /// </summary>
        /// <param name="exp">The expression to visit</param>
        /// <returns>A GRBExpr representing the expression</returns>
        GRBExpr Optimization.Interfaces.IExpressionVisitor<GRBExpr>.Visit(Expression exp)
        {
            // Order matters only if a type implements more than one of these interfaces; the first
            // match wins.
            if (exp is Operators.Interfaces.IPlus)
                return VisitPlus(exp as Operators.Interfaces.IPlus);
            if (exp is Operators.Interfaces.ITimes)
                return VisitTimes(exp as Operators.Interfaces.ITimes);
            if (exp is ConstantExpression)
                return VisitConstant(exp as ConstantExpression);
            if (exp is Term)
                return VisitTerm(exp as Term);
            throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
        }

        /// <summary>
        ///     Visits a term and generates a GRBExpr representing the term
        /// </summary>
        /// <param name="term">The term to visit</param>
        /// <returns>A GRBExpr representing the term</returns>
        private GRBLinExpr VisitTerm(Optimization.Term term)
        {
            GRBLinExpr gExp = new GRBLinExpr();
            // Each term becomes a single Factor * variable entry, so for example 3*x gives the
            // linear expression 3x.
            gExp.AddTerm(term.Factor, variablesInGurobi[term.Variable.Name]);
            return gExp;
        }
        /// <summary>
        ///     Visits a constant expression
        /// </summary>
        /// <param name="constantExpression">The constant expression to visit</param>
        /// <returns>A GRBExpr representing the constant expression</returns>
        private GRBLinExpr VisitConstant(ConstantExpression constantExpression)
        {
            GRBLinExpr gExp = new GRBLinExpr(constantExpression.Constant);
            return gExp;
        }
        /// <summary>
        ///     Visits a times expression, the mathematical contex in which the times operator is written is important for what
        ///     operand types can be used, see remarks for more information.
        /// </summary>
        /// <param name="times">The times expression to visit</param>
        /// <returns>A GRBExpr that represents the mathematical meaning of the combination of operands</returns>
        /// <remarks>
        ///     Multiplication of variables: The mathematical meaning of the combination of operands is as follows
        ///     <list type="">
        ///         <term>Term * Term -> Quadratic term</term>
        ///         <term>Term * Const*Term -> Quadratic term</term>
        ///         <term>Term * (scalar expression) -> Linear expression</term>
        ///         <term>Term * Const -> Linear expression</term>
        ///         <term>(scalar expression) * ... -> Linear expression</term>
        ///         <term>Const * ... -> Linear expression</term>
        ///     </list>
        ///     
        ///     If there are variables involved in the operation it is scalar with respect to the variables, hence in this
        ///     context, scalar does not mean constant, but scalar with respect to the variables in the times operation.
        /// 
        /// </remarks>
        private GRBExpr VisitTimes(Operators.Interfaces.ITimes times)
        {
            // All constants and term factors fold into one product; for example 2 * (3*x) * (4*y)
            // gives factor 24 and the quadratic 24xy.
            double factor = 1;
            List<Expression> scalarExpressions = new List<Expression>();
            List<GRBVar> variables = new List<GRBVar>();
            foreach (Expression expr in times.Expressions)
            {
                if (expr is ConstantExpression)
                    factor *= ((ConstantExpression)expr).Constant;
                // Nested sums and products are treated as scalar operands; they are multiplied by
                // the factor, not expanded against variables.
                if (expr is Operators.Interfaces.ITimes || expr is Operators.Interfaces.IPlus
                    )
                    scalarExpressions.Add(expr);
                if (expr is Term)
                {
                    variables.Add(variablesInGurobi[((Term)expr).Variable.Name]);
                    factor *= ((Term)expr).Factor;
                }
            }

            // Mixing a nested expression with variables would need distributing a product over a
            // sum, which is rejected. At most two variables are allowed, so a product stays at
            // most quadratic.
            if (scalarExpressions.Count != 0 && variables.Count != 0)
                throw new ArgumentException("The combination of operands is not supported.");
            else if (scalarExpressions.Count > 1 || variables.Count > 2)
                throw new ArgumentException("To many operands.");
            else if (scalarExpressions.Count == 1)
                return TimesScalar(factor, scalarExpressions.ElementAt(0));

            else return TimesQuadratic(factor, variables.ToArray());
        }
        /// <summary>
        ///     Visits a plus expression
        /// </summary>
        /// <param name="plus">The plus expression to visit</param>
        /// <returns>A GRBExpr representing the plus expression</returns>
        private GRBExpr VisitPlus(Operators.Interfaces.IPlus plus)
        {
            // subExpr is not reset per operand, so an operand of an unrecognised type reuses the
            // previous operand's result.
            GRBExpr subExpr = null;
            bool isQuad = false;
            GRBExpr gExp = new GRBLinExpr();
            foreach (var expr in plus.Expressions)
            {
                //Visit the expr
                if (expr is Operators.Interfaces.IPlus)
                    subExpr = VisitPlus(expr as Operators.Interfaces.IPlus);
                else if (expr is Operators.Interfaces.ITimes)
                    subExpr = VisitTimes(expr as Operators.Interfaces.ITimes);
                else if (expr is ConstantExpression)
                    subExpr = VisitConstant(expr as ConstantExpression);
                else if (expr is Term)
                    subExpr = VisitTerm(expr as Term);
                //we have visited the expression
                if (!isQuad && subExpr is GRBQuadExpr)
                {
                    // The sum starts out linear and is promoted once, at the first quadratic
                    // operand; the terms gathered so far are carried into the new quadratic
                    // expression.
                    isQuad = true;
                    GRBLinExpr temp = (GRBLinExpr)gExp;
                    gExp = new GRBQuadExpr();
                    ((GRBQuadExpr)gExp).Add(temp); //add previous expressions to quad
                }
                if (gExp is GRBQuadExpr)
                {
                    if (subExpr is GRBQuadExpr)
                        (gExp as GRBQuadExpr).Add(subExpr as GRBQuadExpr);
                    else
                        (gExp as GRBQuadExpr).Add(subExpr as GRBLinExpr);
                }
                else //gExp is linear
                {
                    // This branch is unreachable in practice, because a quadratic operand always
                    // triggers the promotion above first.
                    if (subExpr is GRBQuadExpr)
                        throw new ArgumentException(
                            "Cannot add quadratic expression to linear expression");
                    (gExp as GRBLinExpr).Add(subExpr as GRBLinExpr);
                }
            }
            // The result stays a GRBLinExpr unless some operand was quadratic, so callers can test
            // the exact type to decide whether the sum is linear.
            if (gExp.GetType() == typeof(GRBLinExpr))
                return gExp as GRBLinExpr;
            return gExp as GRBQuadExpr;
        }

        /// <summary>
        ///     Multiplies a scalar expression by a factor
        /// </summary>
        /// <param name="factor">The factor to multiply with</param>
        /// <param name="expr">The scalar expression to visit</param>
        /// <returns>A GRBExpr representing the scaled expression</returns>
        private GRBExpr TimesScalar(double factor, Expression expr)
        {
            // The result is always linear. A nested quadratic result is rejected, because scaling
            // it here would change its type.
            GRBLinExpr gExp = new GRBLinExpr();
            //Visit the expr
            if (expr is Operators.Interfaces.IPlus)
            {
                GRBExpr subExpr = VisitPlus(expr as Operators.Interfaces.IPlus);
                // An exact type check, so a GRBQuadExpr is refused even if it holds only linear
                // terms.
                if (subExpr.GetType() != typeof(GRBLinExpr))
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                gExp.MultAdd(factor, subExpr as GRBLinExpr);
            }
            else if (expr is Operators.Interfaces.ITimes)
            {
                GRBExpr subExpr = VisitTimes(expr as Operators.Interfaces.ITimes);
                if (subExpr.GetType() != typeof(GRBLinExpr))
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                gExp.MultAdd(factor, subExpr as GRBLinExpr);
            }
            else if (expr is ConstantExpression)
                gExp.MultAdd(factor, VisitConstant(expr as ConstantExpression));
            else if (expr is Term)
                gExp.MultAdd(factor, VisitTerm(expr as Term));
            return gExp;
        }

        /// <summary>
        /// Expects at most two variables. Two gives factor*x*y, one gives the linear factor*x and
        /// none the constant factor.
        /// </summary>
        private GRBExpr TimesQuadratic(double factor, GRBVar[] vars)
        {
            // A product of constants alone is the constant factor.
            if (vars.Length == 0)
                return new GRBLinExpr(factor);
            if (vars.Length == 2)
                return factor*vars[0]*vars[1];
            else return factor * vars[0];
        }

        #endregion
    }
}
