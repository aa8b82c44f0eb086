/*
 * Translates a tree of sums, products, constants and variable terms into a Gurobi expression: a
 * GRBLinExpr, or a GRBQuadExpr once some product multiplies two variables. Visit dispatches on
 * node type, VisitPlus and VisitTimes recurse into children, and variables are resolved by name
 * through the map given to the constructor. VisitTimes folds constants and term factors into one
 * coefficient, then either scales a single nested sum or product in TimesScalar or multiplies the
 * collected variables in TimesQuadratic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gurobi;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Solver.Gurobi562 {
    internal partial class GRBExprVisitor : IExpressionVisitor<GRBExpr> {

        #region Constructors

        /// <summary>
        /// Every variable name used in an expression must be a key in this map, or the lookups in
        /// VisitTerm and VisitTimes throw.
        /// </summary>
        public GRBExprVisitor(Dictionary<String, GRBVar> variables) {
            variablesInGurobi = variables;
        }

        #endregion

        #region IExpressionVisitor<GRBExpr> Members

        /// <summary>
        /// Types are tested in the order plus, times, constant, term; anything else ends in the
        /// ArgumentException below.
        /// </summary>
        GRBExpr IExpressionVisitor<GRBExpr>.Visit(Expression exp) {
            if (exp is IPlus) {
                return VisitPlus(exp as IPlus);
            }

            if (exp is ITimes) {
                return VisitTimes(exp as ITimes);
            }

            if (exp is ConstantExpression) {
                return VisitConstant(exp as ConstantExpression);
            }

            if (exp is Term) {
                return VisitTerm(exp as Term);
            }

            throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
        }

        #endregion

        #region Private Methods

        private GRBLinExpr VisitTerm(Term term) {
            GRBLinExpr linExpr = new GRBLinExpr();
            // A name missing from the map makes the dictionary indexer throw KeyNotFoundException;
            // Factor 3 on x gives 3x.
            linExpr.AddTerm(term.Factor, variablesInGurobi[term.Variable.Name]);

            return linExpr;
        }

        private GRBLinExpr VisitConstant(ConstantExpression constantExpression) {
            return new GRBLinExpr(constantExpression.Constant);
        }

        /// <summary>
        /// Example: operands 2, a term 3x and a term y give factor 6 and vars [x, y], so the result
        /// is 6·x·y; operands 2 and 5 alone give the constant 10. Operands of other types are
        /// skipped.
        /// </summary>
        private GRBExpr VisitTimes(ITimes times) {
            Double factor = 1.0;
            List<Expression> list = new List<Expression>();
            List<GRBVar> vars = new List<GRBVar>();

            // clean times expression and divide into different types.
            foreach (Expression expr in times.Expressions) {
                if (expr is ConstantExpression) {
                    factor *= ((ConstantExpression)expr).Constant;
                }

                if (expr is ITimes || expr is IPlus) {
                    list.Add(expr);
                }

                if (expr is Term) {
                    vars.Add(variablesInGurobi[((Term)expr).Variable.Name]);
                    factor *= ((Term)expr).Factor;
                }
            }

            // Variables and a nested sum or product cannot be mixed, so 2·x·(y+1) is rejected.
            if ((list.Count != 0) && (vars.Count != 0)) {
                throw new ArgumentException("The combination of operands is not supported.");
            }
            // At most one nested expression and two variables are allowed; x·y·z fails here.
            if (list.Count > 1 || vars.Count > 2) {
                throw new ArgumentException("To many operands.");
            }

            if (list.Count == 1) // only 1 expression
            {
                return TimesScalar(factor, list.ElementAt(0));
            }

            return TimesQuadratic(factor, vars.ToArray());
        }

        /// <summary>
        /// The sum starts linear and is promoted to a GRBQuadExpr the first time a child comes back
        /// quadratic; an empty sum yields an empty linear expression.
        /// </summary>
        private GRBExpr VisitPlus(IPlus plus) {
            GRBExpr recievedValues = null;
            Boolean isQuadratic = false;

            GRBExpr expr = new GRBLinExpr(); // default

            // Add all values
            foreach (Expression e in plus.Expressions) {
                if (e is IPlus) {
                    recievedValues = VisitPlus(e as IPlus);
                } else if (e is ITimes) {
                    recievedValues = VisitTimes(e as ITimes);
                } else if (e is ConstantExpression) {
                    recievedValues = VisitConstant(e as ConstantExpression);
                } else if (e is Term) {
                    recievedValues = VisitTerm(e as Term);
                }

                // Promotion copies the linear sum built so far into the new quadratic expression
                // so earlier children are kept, and it happens at most once.
                if (!isQuadratic && recievedValues is GRBQuadExpr) {
                    isQuadratic = true;
                    GRBLinExpr lexpr = (GRBLinExpr)expr;
                    expr = new GRBQuadExpr();
                    ((GRBQuadExpr)expr).Add(lexpr);
                }

                if (expr is GRBQuadExpr) {
                    if (recievedValues is GRBQuadExpr) {
                        (expr as GRBQuadExpr).Add(recievedValues as GRBQuadExpr);
                    } else {
                        (expr as GRBQuadExpr).Add(recievedValues as GRBLinExpr);
                    }
                } else {
                    if (recievedValues is GRBQuadExpr) {
                        throw new ArgumentException("Cannot add quadratic expression to linear expression");
                    } else {
                        (expr as GRBLinExpr).Add(recievedValues as GRBLinExpr);
                    } 
                }
                
            }

            if (expr.GetType() == typeof(GRBLinExpr)) {
                return expr as GRBLinExpr;
            } else {
                return expr as GRBQuadExpr;
            }
        }

        /// <summary>
        /// The nested result is scaled into a fresh linear expression, so the outcome is always
        /// linear, e.g. factor 2 with x+1 gives 2x+2.
        /// </summary>
        private GRBExpr TimesScalar(Double factor, Expression expr) {
            GRBLinExpr linExpr = new GRBLinExpr();

            // check if inner expressions exists and if then clean
            if (expr is IPlus) {
                GRBExpr result = VisitPlus(expr as IPlus);
                // The exact type is compared, so a nested sum holding a quadratic child, as in
                // 2·(x·y + 1), throws.
                if (result.GetType() != typeof(GRBLinExpr)) {
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                }
                linExpr.MultAdd(factor, result as GRBLinExpr);
            } else if (expr is ITimes) {
                GRBExpr result = VisitTimes(expr as ITimes);
                // Likewise 2·(x·y) throws, since the nested product returns a GRBQuadExpr.
                if (result.GetType() != typeof(GRBLinExpr)) {
                    throw new ArgumentException("Expression must be of type " + typeof(GRBLinExpr));
                }
                linExpr.MultAdd(factor, result as GRBLinExpr);
            } else if (expr is ConstantExpression) {
                linExpr.MultAdd(factor, VisitConstant(expr as ConstantExpression));
            } else if (expr is Term) {
                linExpr.MultAdd(factor, VisitTerm(expr as Term));
            }

            return linExpr;
        }

        private GRBExpr TimesQuadratic(Double factor, GRBVar[] vars) {
            // A product of constants alone is the constant factor.
            if (vars.Length == 0)
                return new GRBLinExpr(factor);

            if (vars.Length == 2) { // Quadratic expression exists
                // The coefficient times the first variable is linear, and multiplying that by the
                // second gives the quadratic term, e.g. 6·x·y.
                return factor * vars[0] * vars[1];
            } else { // only Linear expression
                // A one-variable product comes back linear, so a sum containing it stays
                // linear.
                return factor * vars[0];
            }
        }

        private void Invariants() {
        }
        #endregion
    }
}
