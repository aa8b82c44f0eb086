/*
 * Converts the library's expression trees into Gurobi expressions over variables already created
 * in Gurobi. Visit dispatches on the node kind, and the Visit methods for sums and products
 * recurse into their children directly. A sum accumulates into a GRBLinExpr and switches to a
 * GRBQuadExpr once any child comes back quadratic. A product folds constants and term coefficients
 * into one factor, then either scales a single nested sum or product or builds a constant, linear
 * or quadratic term from up to two variables. Every Term's variable is looked up by name in the
 * dictionary given at construction, so that dictionary must already hold each variable the tree
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Optimization.Interfaces;
using Gurobi;
using Optimization.Operators.Interfaces;
using Optimization.Operators;

namespace Optimization.Solver.Gurobi560
{ 
    internal partial class GRBExprVisitor :
        IExpressionVisitor<GRBExpr>
    {        
        /// <summary>
        /// Code Contracts invariant: the name-to-GRBVar lookup stays non-null for every visit.
        /// </summary>
        [ContractInvariantMethod]
        private void Invariants()
        {
            Contract.Invariant(variablesInGurobi != null);
        }

        /// <summary>
        /// Keeps a reference to the caller's dictionary rather than a copy, so entries the caller
        /// adds later are visible to later visits.
        /// </summary>
        public GRBExprVisitor(Dictionary<string, GRBVar> variables)
        {
            Contract.Requires(variables != null);

            variablesInGurobi = variables;
        }

        #region IExpressionVisitor<T> Members
        /// <summary>
        /// Explicit interface implementation, so callers must hold the visitor as
        /// IExpressionVisitor&lt;GRBExpr&gt;. The checks run in the order sum, product, constant,
        /// term, and any other node type throws ArgumentException.
        /// </summary>
        GRBExpr IExpressionVisitor<GRBExpr>.Visit(Optimization.Expression exp)
        {
            if (exp is IPlus)
                return VisitPlus(exp as IPlus);
            else if (exp is ITimes)
                return VisitTimes(exp as ITimes);
            else if (exp is ConstantExpression)
                return VisitConstant(exp as ConstantExpression);
            else if (exp is Term)
                return VisitTerm(exp as Term);

            throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
        }
        #endregion

        /// <summary>
        /// Builds factor times variable; an unregistered variable name makes the dictionary indexer
        /// throw KeyNotFoundException.
        /// </summary>
        GRBLinExpr VisitTerm(Term term)
        {
            GRBLinExpr linExpr = new GRBLinExpr();

            linExpr.AddTerm(term.Factor, variablesInGurobi[term.Variable.Name]);

            return linExpr;
        }

        /// <summary>
        /// A constant becomes a GRBLinExpr with no variables, so an enclosing sum can add it as a
        /// linear offset.
        /// </summary>
        GRBLinExpr VisitConstant(ConstantExpression constantExpression)
        {
            GRBLinExpr linExpr = new GRBLinExpr(constantExpression.Constant);

            return linExpr;
        }

        /// <summary>
        /// Collects operands in one pass. Constants and each Term's coefficient multiply into the
        /// factor, each Term's variable is recorded, and nested sums and products are set aside.
        /// For example, 2 * 3x * y gives factor 6 and variables [x, y], which become 6xy.
        /// </summary>
        GRBExpr VisitTimes(ITimes times)
        {
            double factor = 1.0;
            List<Expression> scalarExpressions = new List<Expression>();
            List<GRBVar> pureTerms = new List<GRBVar>();

            foreach (var operand in times.Expressions)
            {
                if (operand is ConstantExpression)
                    factor *= (operand as ConstantExpression).Constant;
                if (operand is ITimes || operand is IPlus)
                    scalarExpressions.Add(operand);
                if (operand is Term)
                {
                    pureTerms.Add(variablesInGurobi[(operand as Term).Variable.Name]);
                    factor *= (operand as Term).Factor;
                }
            }

            // A variable times a nested expression, such as x * (y + 1), is rejected outright.
            if (scalarExpressions.Count != 0 && pureTerms.Count != 0)
                throw new ArgumentException("The combination of operands is not supported.");

            // Limits the product to one nested expression or two variables; x*y*z would not be
            // quadratic.
            if (scalarExpressions.Count > 1 || pureTerms.Count > 2)
                throw new ArgumentException("To many operands.");

            // A single nested sum or product is scaled by the folded factor; for example, 2 * (x +
            // 1) becomes 2x + 2.
            if (scalarExpressions.Count == 1)
                return TimesScalar(factor, scalarExpressions.ElementAt(0));

            // No variables gives a constant, one gives a linear term and two give a quadratic
            // term.
            return TimesQuadratic(factor, pureTerms.ToArray());
        }

        /// <summary>
        /// Sums children left to right, recursing into nested sums and products without going
        /// through Visit.
        /// </summary>
        GRBExpr VisitPlus(IPlus plus)
        {
            GRBExpr expr = null;
            
            // Ensures the upgrade from linear to quadratic happens at most once per sum.
            bool converted = false;
            // The accumulator starts linear and stays linear unless some child comes back
            // quadratic.
            GRBExpr result = new GRBLinExpr();

            foreach (var child in plus.Expressions)
            {
                if (child is IPlus)
                    expr = VisitPlus(child as IPlus);
                else if (child is ITimes)
                    expr = VisitTimes(child as ITimes);
                else if (child is ConstantExpression)
                    expr = VisitConstant(child as ConstantExpression);
                else if (child is Term)
                    expr = VisitTerm(child as Term);

                //Convert to QuadExpr
                if (!converted && expr is GRBQuadExpr)
                {
                    // Copies the linear terms gathered so far into a new GRBQuadExpr so that
                    // earlier children are kept; for x + 2 + x*y, the terms x + 2 move over before
                    // x*y is added.
                    converted = true;
                    GRBLinExpr temp = (GRBLinExpr)result;
                    result = new GRBQuadExpr();
                    ((GRBQuadExpr)result).Add(temp);
                }                
                
                //Add
                if (result is GRBQuadExpr)
                {
                    // Once the accumulator is quadratic, linear children are added as the linear
                    // part of the quadratic expression.
                    if (expr is GRBQuadExpr)
                        (result as GRBQuadExpr).Add(expr as GRBQuadExpr);
                    else
                        (result as GRBQuadExpr).Add(expr as GRBLinExpr);
                }
                else if (result is GRBLinExpr)
                {
                    if (expr is GRBQuadExpr)
                        throw new ArgumentException("Cannot add quadratic expression to linear expression");

                    (result as GRBLinExpr).Add(expr as GRBLinExpr);
                }
            }
            
            // Gives a GRBLinExpr if no child was quadratic, otherwise a GRBQuadExpr; an empty sum
            // gives an empty linear expression.
            return result;
        }

        /// <summary>
        /// Uses MultAdd to scale the nested node into an empty linear expression. A nested result
        /// must be exactly GRBLinExpr, so 2 * (x + y) gives 2x + 2y while 2 * (x*y) throws.
        /// </summary>
        GRBExpr TimesScalar(double factor, Expression expr)
        {
            GRBLinExpr result = new GRBLinExpr();

            if (expr is IPlus)
            {
                GRBExpr expr1 = VisitPlus(expr as IPlus);
                // This is an exact type comparison, so a quadratic sum cannot be scaled here.
                if (expr1.GetType() != typeof(GRBLinExpr))
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                result.MultAdd(factor, (expr1 as GRBLinExpr));
            }
            else if (expr is ITimes)
            {
                GRBExpr expr1 = VisitTimes(expr as ITimes);
                if (expr1.GetType() != typeof(GRBLinExpr))
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                result.MultAdd(factor, (expr1 as GRBLinExpr));
            }
            else if(expr is ConstantExpression)
                result.MultAdd(factor, VisitConstant(expr as ConstantExpression));
            else if(expr is Term)
                result.MultAdd(factor, VisitTerm(expr as Term));            

            return result;
        }

        /// <summary>
        /// One variable comes back linear, e.g. 2 * 3x gives 6x; two make an enclosing sum
        /// quadratic.
        /// </summary>
        GRBExpr TimesQuadratic(double factor, GRBVar[] vars)
        {
            // A product of constants alone is the constant factor.
            if (vars.Length == 0)
                return new GRBLinExpr(factor);
            GRBQuadExpr quad = new GRBQuadExpr();

            // Relies on Gurobi operator overloads: double times GRBVar is linear, and multiplying
            // that by another GRBVar is quadratic.
            if (vars.Length == 2)
                return factor * vars[0] * vars[1];
            else
                return factor * vars[0];
        }
    }
}
