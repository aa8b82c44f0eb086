/*
 * Translates an expression tree of sums, products, constants and weighted variable terms into
 * CPLEX Concert expressions built on the given Cplex model. The interface Visit method dispatches
 * on the node type. Sums are folded left to right with Cplex.Sum. Products are reduced to one
 * scalar factor times either one nested expression, up to two variables, or nothing. Variables are
 * looked up by name in the caller's dictionary, and each variable that a converted expression uses
 * is recorded once in AddedVariables, which keeps growing over all calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;
using ILOG.CPLEX;
using ILOG.Concert;


namespace Optimization.Solver.Cplex124
{
    class NumExprVisitor : IExpressionVisitor<INumExpr>
    {
        /// <summary>
        /// Holds the caller's dictionary itself, not a copy, mapping each variable name to the
        /// CPLEX variable that expressions must use; a name missing here makes the indexer throw
        /// KeyNotFoundException during conversion.
        /// </summary>
        private readonly Dictionary<string, INumVar> _variablesInCplex;
        private readonly ILOG.CPLEX.Cplex _cplex;
        /// <summary>
        /// Filled as terms are visited; nothing in this class ever removes entries, so it covers
        /// every expression converted by this instance.
        /// </summary>
        public Dictionary<string, INumVar> AddedVariables { get; set; }


        public NumExprVisitor(Dictionary<string, INumVar> variables, ILOG.CPLEX.Cplex cplex)
        {
            this._variablesInCplex = variables;
            this.AddedVariables = new Dictionary<string, INumVar>();
            this._cplex = cplex;
        }


        INumExpr IExpressionVisitor<INumExpr>.Visit(Expression exp)
        {
            Contract.Requires((object)exp != null);
            if (exp as IPlus != null)
            {
                return (this.VisitPlus(exp as IPlus));
            }
            else if (exp as ITimes != null)
            {
                return (this.VisitTimes(exp as ITimes));
            }
            else if (!object.Equals(exp as ConstantExpression, null))
            {
                return (this.VisitConstant(exp as ConstantExpression));
            }
            else if (!object.Equals(exp as Term, null))
            {
                return (this.VisitTerm(exp as Term));
            }
            else
            {
                // Any node that is not a sum, product, constant or term ends here.
                throw new ArgumentException(
                    "No matching type found: Type of the expression is " + exp.GetType() + ".");
            }
        }


        private INumExpr VisitTerm(Term Term)
        {
            // Builds factor times variable as a linear expression whose constant is zero, so a
            // term 3x becomes 0 + 3x.
            ILinearNumExpr linear = this._cplex.LinearNumExpr(0);
            linear.AddTerm(Term.Factor, this._variablesInCplex[Term.Variable.Name]);

            // The check keeps AddedVariables free of duplicates when the same variable appears in
            // several terms or expressions.
            if (!AddedVariables.ContainsKey(Term.Variable.Name))
            {
                AddedVariables.Add(Term.Variable.Name, this._variablesInCplex[Term.Variable.Name]);
            }

            return linear;
        }


        private INumExpr VisitConstant(ConstantExpression ConstantExpression)
        {
            return this._cplex.LinearNumExpr(ConstantExpression.Constant);
        }


        private INumExpr VisitTimes(ITimes times)
        {
            // Constants and the factors of terms are multiplied into one scalar starting from 1;
            // for example Times(2, 3x, y) gives factor 6 with variables x and y.
            double factor = 1;
            List<Expression> expressionOperands = new List<Expression>();
            List<INumVar> variableOperands = new List<INumVar>();
            foreach (Expression exp in times.Expressions)
            {
                if (exp is ConstantExpression)
                {
                    factor *= (exp as ConstantExpression).Constant;
                }
                if (exp is ITimes || exp is IPlus)
                {
                    expressionOperands.Add(exp);
                }
                if (exp is Term)
                {
                    variableOperands.Add(this._variablesInCplex[(exp as Term).Variable.Name]);

                    if (!AddedVariables.ContainsKey((exp as Term).Variable.Name))
                    {
                        AddedVariables.Add((exp as Term).Variable.Name, this._variablesInCplex[(exp as Term).Variable.Name]);
                    }
                    factor *= (exp as Term).Factor;
                }
            }
            // Mixing a nested sum or product with variables is refused first, then more than one
            // nested operand or more than two variables; Times(2, Plus(...)) goes to TimesScalar
            // with factor 2, while Times(x, y, z) throws.
            if (expressionOperands.Count != 0 && variableOperands.Count != 0)
            {
                throw new ArgumentException("The combination of operands is not supported.");
            }
            else if (expressionOperands.Count > 1 || variableOperands.Count > 2)
            {
                throw new ArgumentException("To many operands.");
            }
            else if (expressionOperands.Count == 1)
            {
                return TimesScalar(factor, expressionOperands.ElementAt(0));
            }
            else
            {
                // Reached with zero, one or two variables; with none, as in Times(2, 3), the
                // result is the constant 6.
                return TimesQuadratic(factor, variableOperands.ToArray());
            }
        }


        private INumExpr VisitPlus(IPlus plus)
        {

            INumExpr lastAdded = this._cplex.LinearNumExpr();
            // Stays null until the first operand is converted, so a sum with no operands returns
            // null.
            INumExpr totalsum = null;
            foreach (Expression exp in plus.Expressions)
            {
                if (exp as IPlus != null)
                {
                    lastAdded = (this.VisitPlus(exp as IPlus));
                }
                else if (exp as ITimes != null)
                {
                    lastAdded = (this.VisitTimes(exp as ITimes));
                }
                else if (!object.Equals(exp as ConstantExpression, null))
                {
                    lastAdded = (this.VisitConstant(exp as ConstantExpression));
                }
                else if (!object.Equals(exp as Term, null))
                {
                    lastAdded = (this.VisitTerm(exp as Term));
                }

                if (totalsum == null)
                {
                    totalsum = (lastAdded);
                }
                else
                {
                    // Each operand is added to the running total in order, so Plus(a, b, c)
                    // becomes Sum(Sum(a, b), c).
                    totalsum = this._cplex.Sum(totalsum, lastAdded);
                }
            }
            return totalsum;
        }


        private INumExpr TimesScalar(double factor, Expression expr)
        {
            if (expr as IPlus != null)
            {
                // The nested operand is converted recursively and then scaled by the factor
                // collected in VisitTimes.
                return this._cplex.Prod(factor, VisitPlus(expr as IPlus));
            }
            else if (expr as ITimes != null)
            {
                return this._cplex.Prod(factor, VisitTimes(expr as ITimes));
            }
            else if (!object.Equals(expr as ConstantExpression, null))
            {
                return this._cplex.Prod(factor, VisitConstant(expr as ConstantExpression));
            }
            else if (!object.Equals(expr as Term, null))
            {
                return this._cplex.Prod(factor, VisitTerm(expr as Term));
            }
            else
            {
                throw new ArgumentException(
                    "No matching type found: Type of the expression is " + expr.GetType() + ".");
            }
        }


        private INumExpr TimesQuadratic(double factor, INumVar[] vars)
        {
            // A product of constants alone is the constant factor.
            if (vars.Length == 0)
                return this._cplex.LinearNumExpr(factor);
            // Two variables give the quadratic term factor * x * y; one variable gives factor * x.
            if (vars.Length == 2)
            {
                return this._cplex.Prod(factor, vars[0], vars[1]);
            }
            else
            {
                return this._cplex.Prod(factor, vars[0]);
            }
        }
    }
}
