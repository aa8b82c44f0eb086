/*
 * Translates the library's expression tree into CPLEX Concert number expressions. The explicit
 * Visit entry dispatches on the node's runtime type. Sums go to VisitPlus, which recurses into
 * each operand and adds the results with Cplex.Sum. Products go to VisitTimes, which folds
 * constants and term factors into one scalar and then calls TimesScalar or TimesQuadratic. Each
 * variable a term uses is looked up by name in the supplied CPLEX variable map and recorded in
 * AddedVariables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.CPLEX;
using ILOG.Concert;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Solver.Cplex126
{
    using Cplex = ILOG.CPLEX.Cplex;

    internal class NumExprVisitor : IExpressionVisitor<INumExpr>
    {
        private readonly Dictionary<string, INumVar> _variablesInCplex;
        private readonly Cplex _cplex;

        /// <summary>
        /// Collects each CPLEX variable met by VisitTerm or VisitTimes, by name and without
        /// duplicates; only the constructor resets it, so it accumulates across every expression
        /// visited with this instance.
        /// </summary>
        public Dictionary<string, INumVar> AddedVariables { get;  set; }

        public NumExprVisitor(Dictionary<string, INumVar> variables, Cplex cplex)
        {
            _variablesInCplex = variables;
            AddedVariables = new Dictionary<string, INumVar>();
            _cplex = cplex;
        }

        #region IExpressionVisitor<INumExpr> Members

        /// <summary>
        /// Type tests run in the order sum, product, constant, term; any other node type raises
        /// ArgumentException naming that type.
        /// </summary>
        INumExpr IExpressionVisitor<INumExpr>.Visit(Expression exp)
        {
            if ((exp as IPlus) != null)
            {
                return VisitPlus(exp as IPlus);
            }
            else if ((exp as ITimes) != null)
            {
                return VisitTimes(exp as ITimes);
            }
            else if (!object.Equals(exp as ConstantExpression, null))
            {
                return VisitConstant(exp as ConstantExpression);
            }
            else if (!object.Equals(exp as Term, null))
            {
                return VisitTerm(exp as Term);
            }
            else
            {
                throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
            }
        }

        private INumExpr VisitTerm(Term Term)
        {
            #region Iterate Over Cplex Term
            var linearExpr = _cplex.LinearNumExpr(0.0);
            // The variable must already be in the map given to the constructor; an unknown name
            // makes the dictionary indexer throw KeyNotFoundException.
            linearExpr.AddTerm(Term.Factor, _variablesInCplex[Term.Variable.Name]);

            if (!AddedVariables.ContainsKey(Term.Variable.Name))
                AddedVariables.Add(Term.Variable.Name, _variablesInCplex[Term.Variable.Name]);
            #endregion
            return linearExpr;
        }

        private INumExpr VisitConstant(ConstantExpression ConstantExpression)
        {
            return _cplex.LinearNumExpr(ConstantExpression.Constant);
        }

        /// <summary>
        /// Constants and term factors multiply into factor, term variables go to varList, and
        /// nested sums or products go to plusExpression. For 3 * 2x * y, factor becomes 6 and
        /// varList holds x and y, giving Prod(6, x, y).
        /// </summary>
        private INumExpr VisitTimes(ITimes times)
        {
            var factor = 1.0;
            var plusExpression = new List<Expression>();
            var varList = new List<INumVar>();

            foreach (var exp in times.Expressions)
            {
                if (exp is ConstantExpression)
                {
                    factor *= ((ConstantExpression)exp).Constant;
                }
                if (exp is ITimes || exp is IPlus)
                {
                    plusExpression.Add(exp);
                }
                if (exp is Term)
                {
                    varList.Add(_variablesInCplex[((Term)exp).Variable.Name]);
                    if (!AddedVariables.ContainsKey(((Term)exp).Variable.Name))
                        AddedVariables.Add(((Term)exp).Variable.Name, _variablesInCplex[((Term)exp).Variable.Name]);
                    factor *= ((Term)exp).Factor;
                }
            }

            // A nested sum or product mixed with variables in one product, such as x * (y + 1), is
            // rejected here.
            if (plusExpression.Count != 0 && varList.Count != 0)
                throw new ArgumentException("The combination of operands is not supported.");

            // At most one nested expression and two variables are accepted, so the result stays at
            // most quadratic.
            if (plusExpression.Count > 1 || varList.Count > 2)
                throw new ArgumentException("To many operands.");

            if (plusExpression.Count == 1)
                return TimesScalar(factor, plusExpression.ElementAt(0));
            else
                return TimesQuadratic(factor, varList.ToArray());
        }

        /// <summary>
        /// Operands are chained into a running sum, so a + b + c becomes Sum(Sum(a, b), c); a sum
        /// with no operands returns null.
        /// </summary>
        private INumExpr VisitPlus(IPlus plus)
        {
            #region Iterate Over Cplex Expression
            INumExpr ret = null;
            INumExpr expr = _cplex.LinearNumExpr();
            foreach (var exp in plus.Expressions)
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

                if (ret == null)
                    ret = expr;
                else
                    ret = _cplex.Sum(ret, expr);
            }
            #endregion
            return ret;
        }

        private INumExpr TimesScalar(double factor, Expression expr)
        {
            if (expr is IPlus)
            {
                return _cplex.Prod(factor, VisitPlus(expr as IPlus));
            }
            else if (expr is ITimes)
            {
                return _cplex.Prod(factor, VisitTimes(expr as ITimes));
            }
            else if (expr is ConstantExpression)
            {
                return _cplex.Prod(factor, VisitConstant(expr as ConstantExpression));
            }
            else if (expr is Term)
            {
                return _cplex.Prod(factor, VisitTerm(expr as Term));
            }
            else
            {
                throw new ArgumentException("No matching type found: Type of the expression is " + expr.GetType() + ".");
            }
        }

        private INumExpr TimesQuadratic(double factor, INumVar[] vars)
        {
            // A product of constants alone is the constant factor.
            if (vars.Length == 0)
                return _cplex.LinearNumExpr(factor);
            // With one variable the result is factor times that variable; with two it is the
            // quadratic product factor * v0 * v1.
            if (vars.Length != 2)
                return _cplex.Prod(factor, vars[0]);
            return _cplex.Prod(factor, vars[0], vars[1]);
        }

        #endregion
    }
}
