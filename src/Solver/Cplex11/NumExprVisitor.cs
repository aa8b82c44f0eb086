/*
 * Translates an expression tree into a CPLEX Concert numeric expression by recursive descent. The
 * explicit Visit entry dispatches on node type. Sums fold their children pairwise with Sum.
 * Products fold constants and term factors into one coefficient, then build either a scaled nested
 * expression or a linear or quadratic term. Variables are looked up by name in the dictionary
 * passed in, and each one met is recorded in AddedVariables, which is never cleared, so reusing an
 * instance accumulates names across visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.CPLEX;
using ILOG.Concert;
using Optimization.Operators.Interfaces;
using Optimization.Interfaces;

namespace Optimization.Solver.Cplex11
{
    internal class NumExprVisitor : Optimization.Interfaces.IExpressionVisitor<ILOG.Concert.INumExpr>
    {
        /// <summary>
        /// Name-to-CPLEX-variable map supplied by the caller; its indexer throws
        /// KeyNotFoundException for any term whose variable name is absent.
        /// </summary>
        private readonly Dictionary<string, INumVar> _variablesInCplex;
        private readonly ILOG.CPLEX.Cplex _cplex;
        /// <summary>
        /// Grows as terms are visited, holding each referenced variable once by name, so a caller
        /// can read afterwards which model variables the expression uses.
        /// </summary>
        public Dictionary<string, INumVar> AddedVariables { get; set; }

        public NumExprVisitor(Dictionary<string, INumVar> variables, ILOG.CPLEX.Cplex cplex)
        {
            _variablesInCplex = variables;
            AddedVariables = new Dictionary<string, INumVar>();
            _cplex = cplex;
        }

        /// <summary>
        /// Only sums, products, constants and terms are handled; any other node kind ends in
        /// ArgumentException.
        /// </summary>
        INumExpr IExpressionVisitor<INumExpr>.Visit(Expression exp)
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

            throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
        }

        private INumExpr VisitTerm(Term Term)
        {
            var expr = _cplex.LinearNumExpr(0d);
            // The term becomes factor times variable inside a fresh linear expression with
            // constant 0, e.g. factor 3 on x gives 3x.
            expr.AddTerm(Term.Factor, _variablesInCplex[Term.Variable.Name]);

            if (!AddedVariables.ContainsKey(Term.Variable.Name))
            {
                AddedVariables.Add(Term.Variable.Name, _variablesInCplex[Term.Variable.Name]);
            }

            return expr;
        }

        private INumExpr VisitConstant(ConstantExpression ConstantExpression)
        {
            return _cplex.LinearNumExpr(ConstantExpression.Constant);
        }

        /// <summary>
        /// Example: operands 2, 3x and y give factor 6 and vars [x, y], hence 6xy; operands 2 and
        /// (x + 1) give one nested sum, hence 2(x + 1); constants alone give a constant.
        /// </summary>
        private INumExpr VisitTimes(ITimes times)
        {
            var factor = 1d;
            var next = new List<Expression>();
            var lastVars = new List<INumVar>();

            foreach (var expr in times.Expressions)
            {
                if (expr is ConstantExpression)
                {
                    factor *= (expr as ConstantExpression).Constant;
                }

                if (expr is ITimes || expr is IPlus)
                {
                    next.Add(expr);
                }

                // Term factors multiply into the shared coefficient so only the bare variables
                // reach TimesQuadratic; the variable is recorded before the operand checks below,
                // so it stays in AddedVariables even when they throw.
                if (expr is Term)
                {
                    lastVars.Add(_variablesInCplex[(expr as Term).Variable.Name]);
                    if (!AddedVariables.ContainsKey((expr as Term).Variable.Name))
                    {
                        AddedVariables.Add((expr as Term).Variable.Name, _variablesInCplex[(expr as Term).Variable.Name]);
                    }
                    factor *= (expr as Term).Factor;
                }
            }

            // Terms cannot sit beside a nested sum or product, because the result is either one
            // scaled subexpression or a product of up to two variables.
            if (next.Count != 0 && lastVars.Count != 0)
            {
                throw new ArgumentException("The combination of operands is not supported.");
            }

            if (next.Count > 1 || lastVars.Count > 2)
            {
                throw new ArgumentException("To many operands.");
            }

            if (next.Count == 1)
            {
                return TimesScalar(factor, next.ElementAt(0));
            }

            return TimesQuadratic(factor, lastVars.ToArray());
        }

        private INumExpr VisitPlus(IPlus plus)
        {
            INumExpr expr = _cplex.LinearNumExpr();
            INumExpr numExpr = null;

            foreach (var val in plus.Expressions)
            {
                if (val is IPlus)
                {
                    expr = VisitPlus(val as IPlus);
                }
                else if (val is ITimes)
                {
                    expr = VisitTimes(val as ITimes);
                }
                else if (val is ConstantExpression)
                {
                    expr = VisitConstant(val as ConstantExpression);
                }
                else if (val is Term)
                {
                    expr = VisitTerm(val as Term);
                }

                // The first child is taken as is and later ones are added on, so (a + b + c)
                // becomes Sum(Sum(a, b), c).
                if (numExpr == null)
                {
                    numExpr = expr;
                }
                else
                {
                    numExpr = _cplex.Sum(numExpr, expr);
                }
            }

            return numExpr;
        }

        /// <summary>
        /// Rescales the single nested operand by the folded constant, e.g. factor 2 and (x + 1)
        /// give Prod(2, x + 1).
        /// </summary>
        private INumExpr TimesScalar(double factor, Expression expr)
        {
            if (expr is IPlus)
            {
                return _cplex.Prod(factor, VisitPlus(expr as IPlus));
            }

            if (expr is ITimes)
            {
                return _cplex.Prod(factor, VisitTimes(expr as ITimes));
            }

            if (expr is ConstantExpression)
            {
                return _cplex.Prod(factor, VisitConstant(expr as ConstantExpression));
            }

            if (expr is Term)
            {
                return _cplex.Prod(factor, VisitTerm(expr as Term));
            }

            throw new ArgumentException("No matching type found: Type of the expression is " + expr.GetType() + ".");
        }

        private INumExpr TimesQuadratic(double factor, INumVar[] vars)
        {
            // A product of constants alone is the constant factor.
            if (vars.Length == 0)
                return _cplex.LinearNumExpr(factor);
            // Any other length but two is treated as one variable, giving factor*x; two give the
            // quadratic factor*x*y.
            if (vars.Length != 2)
            {
                return _cplex.Prod(factor, vars[0]);
            }

            return _cplex.Prod(factor, vars[0], vars[1]);
        }
    }
}
