/*
 * Renders a normalized expression tree as the text of an LP-format objective or constraint row,
 * renaming variables through the supplied map. Visit resets the width counter and dispatches on
 * the root node. VisitPlus, VisitTimes, VisitTerm and VisitConstant then recurse and pass down a
 * negate flag instead of building negated nodes. VisitTerm tracks the line width in shared state,
 * and VisitPlus reads that state to wrap lines and to normalize the sign prefix of each piece.
 */
using Optimization.Exporter;
using Optimization.Interfaces;
using Optimization.Exceptions;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Optimization.Operators.Interfaces;
using System;
using Optimization.Operators;
using System.Globalization;
using System.Text;
using System.Diagnostics.Contracts;

namespace Optimization.Exporter
{
    internal class LPStringExprVisitor : IExpressionVisitor<string>
    {
        /// <summary>
        /// Running width of the current output line, counted only by VisitTerm. It is static, so
        /// every instance shares it, and each Visit call resets it.
        /// </summary>
        static int _count;
        /// <summary>
        /// Set by the most recent VisitTerm call when that term starts a new line. VisitPlus reads
        /// it right after visiting each operand.
        /// </summary>
        bool lineBreak;

        /// <summary>
        /// Maps original variable names to the names to print. Names missing from the map are
        /// printed unchanged.
        /// </summary>
        IDictionary<string, string> changedVariableNames;

        public LPStringExprVisitor(IDictionary<string, string> changedVariableNames)
        {
            this.changedVariableNames = changedVariableNames;
        }

        /// <summary>
        /// Only sums, products, constants and terms are accepted at the root. Any other node type
        /// raises an ArgumentException.
        /// </summary>
        string IExpressionVisitor<string>.Visit(Expression exp)
        {
            Contract.Requires(!object.Equals(exp, null));

            // The counters must be cleared here because _count is static and would otherwise carry
            // over from an earlier expression.
            _count = 0;
            lineBreak = false;

            if (exp is IPlus)
            {
                // Each piece is emitted with a leading "+ " sign, so the first sign of the whole
                // result is dropped, for example "+ 2 x + y " becomes "2 x + y ".
                return this.VisitPlus(exp as IPlus, false).TrimStart(new char[] { '+', ' ' });
            }
            else if (exp is ITimes)
            {
                return this.VisitTimes(exp as ITimes, false).TrimStart(new char[] { '+', ' ' });
            }
            else if (exp is ConstantExpression)
            {
                return this.VisitConstant(exp as ConstantExpression, false).TrimStart(new char[] { '+', ' ' });
            }
            else if (exp is Term)
            {
                return this.VisitTerm(exp as Term, false).TrimStart(new char[] { '+', ' ' });
            }
            else
            {
                throw new ArgumentException("No matching type found: Type of the expression is " + exp.GetType() + ".");
            }
        }

        private string VisitTerm(Term term, bool negate)
        {

            string name = changedVariableNames.ContainsKey(term.Variable.Name) ? changedVariableNames[term.Variable.Name] : term.Variable.Name;
            lineBreak = false;

            // The width estimate is the name, the factor text and two sign characters. For
            // example, with _count 75 and term 3 x1, 75 + 2 + 1 + 2 = 80 exceeds 75, so the term
            // wraps and _count restarts at 2 + 1 + 6 = 9.
            if (_count + name.Length + term.Factor.ToString().Length + 2 > 75)
            {
                lineBreak = true;
                _count = name.Length + term.Factor.ToString().Length + 6;
            }
            else
            {
                _count += name.Length + term.Factor.ToString().Length + 2;
            }

            if ((term.Factor == 1 && !negate) || ((term.Factor == -1) && negate))
            {
                // "\n ".PadRight(4) gives a newline followed by three spaces, which indents the
                // wrapped line.
                return (lineBreak ? "\n ".PadRight(4, ' ') : "") + "+ " + name + " ";
            }
            else if ((term.Factor == -1 && !negate) || ((term.Factor == 1) && negate))
            {
                return (lineBreak ? "\n ".PadRight(4, ' ') : "") + "- " + name + " ";
            }
            else
            {
                var f = (negate ? -1 * term.Factor : term.Factor);
                // A negative f prints as "-2.5 x " with no space after the minus. VisitPlus later
                // rewrites it to "- 2.5 x ".
                return (lineBreak ? "\n ".PadRight(4, ' ') : "") + (f >= 0 ? "+ " : "" )+ f.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + " " + name + " ";
            }
        }

        /// <summary>
        /// Constants carry no sign prefix and do not update _count.
        /// </summary>
        private string VisitConstant(ConstantExpression constantExpression, bool negate)
        {
            return (negate ? -1 * constantExpression.Constant : constantExpression.Constant).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".") + " ";
        }

        /// <summary>
        /// Folds every constant and term factor into one scalar and collects variables and nested
        /// sums or products. Exactly one kind of operand may remain. For example, 2 * (3 x) * y
        /// gives factor 6 with the variables x and y.
        /// </summary>
        private string VisitTimes(ITimes times, bool negate)
        {
            double factor = negate ? -1 : 1;
            List<Expression> exprList = new List<Expression>();
            List<string> vars = new List<string>();
            foreach (Expression expr in times.Expressions)
            {
                if (expr is ConstantExpression)
                {
                    factor *= ((ConstantExpression)expr).Constant;
                }
                if (expr is ITimes || expr is IPlus)
                {
                    exprList.Add(expr);
                }
                if (expr is Term)
                {
                    vars.Add(((Term)expr).Variable.Name);
                    factor *= ((Term)expr).Factor;
                }
            }

            // Variables cannot be mixed with nested sums or products, and the limits are one
            // nested expression or two variables.
            if (exprList.Count != 0 && vars.Count != 0)
            {
                throw new ArgumentException("The combination of operands is not supported.");
            }
            else if (exprList.Count > 1 || vars.Count > 2)
            {
                throw new ArgumentException("To many operands.");
            }
            else
            {
                // With no nested expression, the variables, one or two of them, form a linear or
                // quadratic term.
                if (exprList.Count == 1)
                {
                    return TimesScalar(factor, exprList[0]);
                }
                else
                {
                    return TimesQuadratic(factor, vars.ToArray());
                }
            }
        }

        /// <summary>
        /// Concatenates the rendered operands and normalizes each piece to a spaced sign, "+ " or
        /// "- ", with the wrap indentation kept in front of the sign.
        /// </summary>
        private string VisitPlus(IPlus plus, bool negate)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < plus.Expressions.Count; i++)
            {
                Expression expr = plus.Expressions.ElementAt(i);
                string s = string.Empty;
                if (expr is IPlus)
                {
                    s = this.VisitPlus(expr as IPlus, negate);
                }
                else if (expr is ITimes)
                {
                    s = this.VisitTimes(expr as ITimes, negate);
                }
                else if (expr is ConstantExpression)
                {
                    // the constant is the b-value in LP - do not add twice! Normalized, it is last.
                    if (i != 0 && i != plus.Expressions.Count - 1)
                    {
                        s = this.VisitConstant(expr as ConstantExpression, negate);
                    }
                }
                else if (expr is Term)
                {
                    s = this.VisitTerm(expr as Term, negate);
                }

                // When the operand just visited wrapped, the trailing space before the newline is
                // removed from the text built so far.
                if (lineBreak && sb.Length > 2)
                {
                    sb.Replace(" ", string.Empty, sb.Length - 1, 1);
                }

                // This check must come before the wrapped-line checks, because it catches an
                // unwrapped negative coefficient such as "-2.5 x ".
                if ((s.StartsWith("-")) && !s.StartsWith("- "))
                {
                    sb.Append("- ").Append(s.TrimStart(new char[] { '-' }));
                }
                else if (s.Contains("\n   -"))
                {
                    sb.Append("\n   - ").Append(s.Substring(1).TrimStart(new char[] { ' ' }).Substring(1).TrimStart(new char[] { ' ' }));
                }
                else if (s.StartsWith("+") && !s.StartsWith("+ "))
                {
                    sb.Append("+ ").Append(s.TrimStart(new char[] { '+' }));
                }
                else if (s.Contains("\n   +"))
                {
                    sb.Append("\n   + ").Append(s.Substring(1).TrimStart(new char[] { ' ' }).Substring(1).TrimStart(new char[] { ' ' }));
                }
                else if (s.Contains("\n "))
                {
                    // A wrapped piece with no sign after its indentation gets an explicit "+ ".
                    sb.Append("\n   + ").Append(s.Substring(1).TrimStart(new char[] { ' ' }));
                }
                else
                {
                    sb.Append(s);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A factor of exactly -1 is applied by visiting the inner node with negate set. Any other
        /// factor is written before the inner text inside brackets, except for products, which
        /// absorb the factor.
        /// </summary>
        private string TimesScalar(double factor, Expression expr)
        {
            StringBuilder sb = new StringBuilder();
            if (expr is IPlus)
            {
                if (factor == -1)
                {
                    return sb.Append(this.VisitPlus(expr as IPlus, true)).ToString();
                }
                else
                {
                    return sb.Append(factor).Append("[ ").Append(this.VisitPlus(expr as IPlus, false)).Append(" ] ").ToString();
                }
            }
            else if (expr is ITimes)
            {
                if (factor == -1)
                {
                    return sb.Append(this.VisitTimes(expr as ITimes, true)).ToString();
                }
                else
                {
                    // The factor joins the nested product, as in "[ 3 x * y ]", which a reader takes.
                    return this.VisitTimes(new Times(new Expression[] { new ConstantExpression(factor) }.Concat(((ITimes)expr).Expressions)), false);
                }
            }
            else if (expr is ConstantExpression)
            {
                if (factor == -1)
                {
                    return sb.Append(this.VisitConstant(expr as ConstantExpression, true)).ToString();
                }
                else
                {
                    return sb.Append(factor).Append("[ ").Append(this.VisitConstant(expr as ConstantExpression, false)).Append(" ] ").ToString();
                }
            }
            else if (expr is Term)
            {
                if (factor == -1)
                {
                    return sb.Append(this.VisitTerm(expr as Term, true)).ToString();
                }
                else
                {
                    return sb.Append(factor).Append("[ ").Append(this.VisitTerm(expr as Term, false)).Append(" ] ").ToString();
                }
            }
            else
            {
                throw new ArgumentException("No matching type found: Type of the expression is " + expr.GetType() + ".");
            }
        }

        /// <summary>
        /// Expects one or two names. Two names produce a bracketed quadratic product, and one name
        /// produces a plain linear term.
        /// </summary>
        private string TimesQuadratic(double factor, string[] vars)
        {
            StringBuilder sb = new StringBuilder();
            string var1 = changedVariableNames.ContainsKey(vars[0]) ? changedVariableNames[vars[0]] : vars[0];
            if (vars.Length == 2)
            {
                string var2 = changedVariableNames.ContainsKey(vars[1]) ? changedVariableNames[vars[1]] : vars[1];
                // Two variables form a quadratic term, written as "+ [ 3 x * y ]" under their new
                // names.
                sb.Append("+ [ ").Append(factor.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".")).Append(" ").Append(var1).Append(" * ").Append(var2).Append(" ] ");
            }
            else
            {
                // The single-variable form mirrors the general case of VisitTerm, but it does not
                // update _count or lineBreak.
                sb.Append(factor >= 0 ? "+ " : "").Append(factor.ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".")).Append(" ").Append(var1).Append(" ");
            }

            return sb.ToString();
        }
    }
}
