/*
 * Converts an expression tree of sums, products, constants and variable terms into CPLEX numeric
 * expressions, looking up each variable by name in a shared name-to-variable map. The interface
 * Visit dispatches on the node type. Sums fold their operands into one CPLEX sum. Products gather
 * constants and term factors into one coefficient, applied either to one nested sum or product or
 * to up to two variables. Each variable a term touches is recorded once in AddedVariables, which
 * accumulates across visits on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.Concert;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;
using ILOG.CPLEX;

namespace Optimization.Solver.Cplex125
{
    using Cplex = ILOG.CPLEX.Cplex;

    internal class NumExprVisitor : IExpressionVisitor<INumExpr>
    {
        /// <summary>
        /// Maps names to variables already created in the CPLEX model; a term whose variable name
        /// is not in it makes the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, INumVar> _variablesInCplex;
        private readonly Cplex _cplex;
        /// <summary>
        /// Filled as terms are visited and never cleared here, so it collects the variables of
        /// every expression visited with this instance.
        /// </summary>
        public Dictionary<string, INumVar> AddedVariables { get; set; }
        public NumExprVisitor(Dictionary<string, INumVar> variables, Cplex cplex)
        {
            _variablesInCplex = variables;
            AddedVariables = new Dictionary<string, INumVar>();
            _cplex = cplex;
        }

        INumExpr IExpressionVisitor<INumExpr>.Visit(Expression exp)
        {
            if(exp is IPlus)
                return VisitPlus(exp as IPlus);
            if (exp is ITimes)
                return VisitTimes(exp as ITimes);
            if (exp is ConstantExpression)
                return VisitConstant(exp as ConstantExpression);
            if (exp is Term)
                return VisitTerm(exp as Term);
            throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
        }

        private INumExpr VisitTerm(Term Term)
        {

            // Starts from a zero constant so the result is exactly Factor times the variable, e.g.
            // factor 3 on x gives 3x.
            var linNum = _cplex.LinearNumExpr(0);
            linNum.AddTerm(Term.Factor, _variablesInCplex[Term.Variable.Name]);
            // The check keeps Dictionary.Add from throwing when the same variable appears in
            // several terms.
            if (!AddedVariables.ContainsKey(Term.Variable.Name))
            {
                AddedVariables.Add(Term.Variable.Name, _variablesInCplex[Term.Variable.Name]);
            }
            return linNum;
        }

        private INumExpr VisitConstant(ConstantExpression ConstantExpression)
        {
            return _cplex.LinearNumExpr(ConstantExpression.Constant);
        }

        private INumExpr VisitTimes(ITimes times)
        {
            // Accumulates the coefficient: constants and term factors multiply in, so 2 * 3x * y
            // yields factor 6 with x and y as the variable pair.
            var factor = 1.0;
            var expr = new List<Expression>();
            var quadTerms = new List<INumVar>();
            foreach (var expression in times.Expressions)
            {
                if(expression is ConstantExpression)
                {
                    factor *= (expression as ConstantExpression).Constant;
                }
                // Nested sums and products are kept whole and scaled later by TimesScalar.
                if (expression is ITimes || expression is IPlus)
                {
                    expr.Add(expression);
                }
                if (expression is Term)
                {
                    quadTerms.Add(_variablesInCplex[(expression as Term).Variable.Name]);
                    if (!AddedVariables.ContainsKey((expression as Term).Variable.Name))
                    {
                        AddedVariables.Add((expression as Term).Variable.Name, _variablesInCplex[(expression as Term).Variable.Name]);
                    }
                    factor *= (expression as Term).Factor;
                }
            }

            // Only two shapes are built: a scalar times one nested expression, or a scalar times
            // up to two variables; mixing them, more than one nested expression or more than two
            // variables throws.
            if(expr.Count!=0 && quadTerms.Count!=0)
                throw new ArgumentException("The combination of operands is not supported.");
            if (expr.Count>1 || quadTerms.Count>2)
                throw new ArgumentException("To many operands.");

            if(expr.Count==1)
            {
                // For 2 * (x + y) the factor is 2; the nested sum is converted first and then
                // multiplied by 2.
                return TimesScalar(factor, expr.ElementAt(0));
            }
            return TimesQuadratic(factor, quadTerms.ToArray());
        }

        private INumExpr VisitPlus(IPlus plus)
        {

            INumExpr expr = _cplex.LinearNumExpr();
            INumExpr temp = null;
            foreach (var expression in plus.Expressions)
            {
                if (expression is IPlus)
                    expr = VisitPlus(expression as IPlus);
                else if (expression is ITimes)
                    expr = VisitTimes(expression as ITimes);
                else if (expression is ConstantExpression)
                    expr = VisitConstant(expression as ConstantExpression);
                else if (expression is Term)
                    expr = VisitTerm(expression as Term);
                // The first operand seeds the running sum and later ones are added with Sum, so
                // (x, 2, 3y) becomes (x + 2) + 3y; with no operands temp stays null and null is
                // returned.
                if (temp == null)
                    temp = expr;
                else
                    temp = _cplex.Sum(temp, expr);

            }
            return temp;
        }
        private INumExpr TimesScalar(double factor, Expression expr)
        {
            if (expr is IPlus)
                return _cplex.Prod(factor, VisitPlus(expr as IPlus));
            if (expr is ITimes)
                return _cplex.Prod(factor, VisitTimes(expr as ITimes));
            if (expr is ConstantExpression)
                return _cplex.Prod(factor, VisitConstant(expr as ConstantExpression));
            if (expr is Term)
                return _cplex.Prod(factor, VisitTerm(expr as Term));
            throw new ArgumentException("No matching type found: Type of the expression is " + expr.GetType() + ".");
        }

        private INumExpr TimesQuadratic(double factor, INumVar[] vars)
        {
            // A product of constants alone is the constant factor.
            if (vars.Length == 0)
                return _cplex.LinearNumExpr(factor);
            // VisitTimes rejects more than two variables, so here there is exactly one and the
            // result is factor times that variable.
            if (vars.Length != 2)
                return _cplex.Prod(factor, vars[0]);
            return _cplex.Prod(factor, vars[0], vars[1]);
        }
    }
}
