/*
 * Builds the abstract expression type for optimization models: operators combine expressions,
 * variables and numbers into new Plus, Times, Term and ConstantExpression nodes, and comparison
 * operators turn pairs of operands into Constraint objects instead of booleans. Most addition and
 * subtraction operators put their two operands in a list and pass it to
 * Sum(IEnumerable<Expression>), which returns a zero constant, the lone item, or a Plus, depending
 * on how many items there are. Evaluate checks that every variable has a value before calling each
 * subclass's EvaluateRecursive, and Constant builds on Evaluate. The lower and upper estimates and
 * BigM derive bounds from the terms' factors and the variables' LowerBound and UpperBound.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Diagnostics.Contracts;
using Optimization.Operators;
using Optimization.Operators.Interfaces;
using System.ServiceModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Optimization.Interfaces;


namespace Optimization
{
    /// <summary>
    ///     The base class for mathematical expressions.
    /// </summary>
    [Serializable, DataContract]
    public abstract class Expression
    {
        /// <summary>
        ///     Expression is Linear if all of its continuing terms are multiplication or plus or subtract
        /// </summary>
        [Pure]
        public abstract bool isLinear { get; }

        /// <summary>
        ///     Variables in the expression
        /// </summary>
        public abstract IEnumerable<IVariable> Variables { get; }

        /// <summary>
        /// Each term exposes a Factor and a Variable. BigM reads both to build its bound.
        /// </summary>
        public abstract IEnumerable<Term> Terms { get; }
               
        /// <summary>
        /// Evaluate reaches this only after confirming that every variable name in Variables is a
        /// key of the dictionary, so overrides can look values up directly when called through
        /// Evaluate.
        /// </summary>
        internal abstract double EvaluateRecursive(IDictionary<string, double> variableValues);

        /// <summary>
        ///     The constant part of the expression with all variables equal to 0 
        /// </summary>
        public virtual double Constant
        {
            // Substitutes zero for every variable, so the result is the expression's value at the
            // origin. For example, 3x + 5 gives 5. Because it goes through Evaluate, the same
            // missing-variable check applies, and it cannot fail here since every name is
            // supplied.
            get
            {
                // ToDictionary throws if two variables share a Name, because the name is used as
                // the key.
                return Evaluate(this.Variables.ToDictionary(x => x.Name, y => (double)0));
            }
        }

        /// <summary>
        ///     Evaluates the expression with the provided variable values
        /// </summary>
        /// <param name="variableValues"></param>
        public double Evaluate(IDictionary<string, double> variableValues)
        {


            // A null Variables skips the check entirely and evaluation proceeds. Keys in the
            // dictionary that match no variable are ignored.
            if (Variables != null)
            {
                // Collects the variables that have no entry. The check is by Name only, so two
                // different variable objects with the same name share one value.
                IEnumerable<IVariable> variables = this.Variables.Where(variable => !variableValues.ContainsKey(variable.Name));
                if (variables.Count() > 0)
                {
                    // Evaluation stops before any recursion if even one variable is missing, so a
                    // partial result is never returned.
                    throw new ArgumentNullException("The provided variables do not contain all the variables in this expression and therefore the expression can not be evaluated");
                }
            }
            return EvaluateRecursive(variableValues);
        }

        /// <summary>
        /// Gives the smallest value the expression can take from its variable bounds, or negative
        /// infinity when no finite value can be derived. Only three shapes are handled: a constant,
        /// a single term, or a Plus whose children are all terms or constants. Any other
        /// expression, such as a Times, returns negative infinity.
        /// </summary>
        internal double ExpressionLowerEstimate
        {
            get
            {
                if (this is ConstantExpression)
                {
                    return (this as ConstantExpression).Constant;
                }
                else if(this is Term)
                {
                    // A positive factor reaches its minimum at the lower bound. For example, 2x
                    // with x in [3, 9] gives 6.
                    if((this as Term).Variable.LowerBound > Double.NegativeInfinity && (this as Term).Factor > 0)
                    {
                        return (this as Term).Factor * (this as Term).Variable.LowerBound;
                    }
                    else if((this as Term).Variable.UpperBound < Double.PositiveInfinity && (this as Term).Factor < 0)
                    {
                        // A negative factor reaches its minimum at the upper bound. For example,
                        // -2x with x in [1, 4] gives -8. A factor of zero matches neither branch
                        // and falls through to negative infinity.
                        return (this as Term).Factor * (this as Term).Variable.UpperBound;
                    }
                    return Double.NegativeInfinity;
                }
                else if(this is IPlus)
                {
                    var estimate = 0.0;
                    // Sums each child's minimum. For example, 2x - 3y + 1 with x in [0, 5] and y
                    // in [1, 2] gives 0 + (-6) + 1 = -5.
                    foreach(Expression expression in (this as IPlus).Expressions)
                    {
                        if(expression is Term)
                        {
                            // Inside a sum, both bounds must be finite even though only one is
                            // used. If either is infinite, the whole estimate collapses to
                            // negative infinity.
                            if((expression as Term).Variable.LowerBound > Double.NegativeInfinity && (expression as Term).Variable.UpperBound < Double.PositiveInfinity)
                            {
                                if((expression as Term).Factor > 0)
                                {
                                    estimate += (expression as Term).Factor * (expression as Term).Variable.LowerBound;
                                }
                                else
                                {
                                    // Reached by negative factors and also by a factor of zero,
                                    // which adds 0 times the finite upper bound.
                                    estimate += (expression as Term).Factor * (expression as Term).Variable.UpperBound;
                                }
                            }
                            else
                            {
                                return Double.NegativeInfinity;
                            }
                        }
                        else if(expression is ConstantExpression)
                        {
                            estimate += (expression as ConstantExpression).Constant;
                        }
                        else
                            return Double.NegativeInfinity;
                    }
                    // An empty Plus yields 0.
                    return estimate;
                }
                return Double.NegativeInfinity;
            }
        }

        /// <summary>
        /// Mirrors ExpressionLowerEstimate to give the largest value, or positive infinity when
        /// none can be derived, and supports the same three shapes.
        /// </summary>
        internal double ExpressionUpperEstimate
        {
            get
            {
                if (this is ConstantExpression)
                {
                    return (this as ConstantExpression).Constant;
                }
                else if (this is Term)
                {
                    // A negative factor reaches its maximum at the lower bound. For example, -2x
                    // with x in [1, 4] gives -2.
                    if ((this as Term).Variable.LowerBound > Double.NegativeInfinity && (this as Term).Factor < 0)
                    {
                        return (this as Term).Factor * (this as Term).Variable.LowerBound;
                    }
                    else if ((this as Term).Variable.UpperBound < Double.PositiveInfinity && (this as Term).Factor > 0)
                    {
                        // A positive factor reaches its maximum at the upper bound. A zero factor
                        // falls through to positive infinity.
                        return (this as Term).Factor * (this as Term).Variable.UpperBound;
                    }
                    return Double.PositiveInfinity;
                }
                else if (this is IPlus)
                {
                    var estimate = 0.0;
                    // For 2x - 3y + 1 with x in [0, 5] and y in [1, 2], this gives 10 + (-3) + 1 =
                    // 8, matching the lower estimate of -5 from the same bounds.
                    foreach (Expression expression in (this as IPlus).Expressions)
                    {
                        if (expression is Term)
                        {
                            // As in the lower estimate, any child term with an infinite bound
                            // makes the whole result positive infinity.
                            if ((expression as Term).Variable.LowerBound > Double.NegativeInfinity && (expression as Term).Variable.UpperBound < Double.PositiveInfinity)
                            {
                                if ((expression as Term).Factor > 0)
                                {
                                    estimate += (expression as Term).Factor * (expression as Term).Variable.UpperBound;
                                }
                                else
                                {
                                    estimate += (expression as Term).Factor * (expression as Term).Variable.LowerBound;
                                }
                            }
                            else
                            {
                                return Double.PositiveInfinity;
                            }
                        }
                        else if (expression is ConstantExpression)
                        {
                            estimate += (expression as ConstantExpression).Constant;
                        }
                        else
                            return Double.PositiveInfinity;
                    }
                    return estimate;
                }
                return Double.PositiveInfinity;
            }
        }


        /// <summary>
        ///   Returns a new Expression that is the sum of the supplied sequence of terms. 
        /// </summary>
        /// <param name="expressions">Terms in the sum</param>
        /// <returns>Summation</returns>
        [Pure]
        public static Expression Sum(IEnumerable<Expression> expressions)
        {
            // Take(2) counts at most two items, so a long or unbounded sequence is not walked just
            // to pick the case. The sequence is read again by First or by Plus, so a lazy source
            // such as the Select in the range overloads runs its selector again.
            Contract.Requires(expressions != null);

            Expression sum;

            int count = expressions.Take(2).Count();

            // An empty sum becomes the constant 0 instead of an empty Plus.
            if (count == 0)
            {
                sum = new ConstantExpression(0);
            }
            else if (count == 1)
            {
                // A single item is returned as is, without being wrapped, so the result can be the
                // same object that was passed in.
                sum = expressions.First();
            }
            else
            {
                sum = new Plus(expressions);
            }

            Contract.Ensures(!object.Equals(sum, null));

            return sum;
        }

        /// <summary>
        /// AKA "Collapse"
        /// </summary>
        /// <param name="values"></param>
        [Pure]
        public static Expression Sum(IEnumerable<double> values)
        {
            Contract.Requires(values != null);

            // Adds the numbers up front and produces a single constant. An empty sequence gives 0,
            // because Enumerable.Sum returns 0 for no items.
            Expression sum = new ConstantExpression(values.Sum());
            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        [Pure]
        public static Expression Sum(IEnumerable<Term> expressions)
        {
            // The cast to Expression is needed for overload resolution. Passing the
            // IEnumerable<Term> directly would select this same overload again instead of the
            // general Expression one.
            return Expression.Sum(expressions.Select(x => (Expression)x));
        }

        [Pure]
        public static Expression Sum(IEnumerable<Variable> variables)
        {
            // Applies the same zero, one or many rule as the Expression overload, but wraps each
            // variable in a Term first.
            Contract.Requires(variables != null);

            Expression sum;
            int count = variables.Take(2).Count();
            if (count == 0)
            {
                sum = new ConstantExpression(0);
            }
            else if (count == 1)
            {
                // A single variable becomes a Term, so unlike the Expression overload, the result
                // is always a new object.
                sum = new Term(variables.First());
            }
            else
            {
                sum = new Plus(variables.Select(variable => new Term(variable)));
            }

            Contract.Ensures(!object.Equals(sum, null));

            return sum;
        }

        /// <summary>
        ///   Returns a expression that is a summation of a sequence created by calling the selector on 
        ///   sequences of integers.
        /// </summary>
        /// <param name="start">The first value to pass to the selector, the last value will be start+count-1</param>
        /// <param name="count">The number of values to pass to the selector to generate the sum</param>
        /// <param name="selector">A transform function to apply to each value in the sequence.</param>
        /// <returns>A new function that is the argument, summed of element of the sequence returned by calling the selector with all values from start to start+count-1</returns>
        [Pure]
        public static Expression Sum(int start, int count, Func<int, Expression> selector)
        {
            // Enumerable.Range yields start through start+count-1. For example, start 2 and count
            // 3 calls the selector with 2, 3 and 4 and sums the three results. Count 0 gives the
            // constant 0, and count 1 returns the selector's only result unwrapped.
            Contract.Requires(selector != null);
            Contract.Requires(count >= 0);
            Contract.Requires(start >= 0);
            Contract.Requires(start+count-1 <= int.MaxValue);

            // The lazy Select is passed to Sum, which reads it more than once, so the selector can
            // run more than once for the same index.
            Expression sum = Expression.Sum(Enumerable.Range(start, count).Select(selector));
            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        /// <summary>
        ///   Returns a expression that is a summation of a sequence created by calling the selector on 
        ///   sequences of integers.
        /// </summary>
        /// <param name="start">The first value to pass to the selector, the last value will be start+count-1</param>
        /// <param name="count">The number of values to pass to the selector to generate the sum</param>
        /// <param name="selector">A transform function to apply to each value in the sequence.</param>
        /// <returns>A new function that is the argument, summed of element of the sequence returned by calling the selector with all values from start to start+count-1</returns>
        [Pure]
        public static Expression Sum(int start, int count, Func<int, Term> selector)
        {
            Contract.Requires(selector != null);
            Contract.Requires(count >= 0);
            Contract.Requires(start >= 0);
            Contract.Requires(start + count - 1 <= int.MaxValue);

            // Here the Select produces terms, so this call goes to the IEnumerable<Term> overload,
            // which then forwards to the Expression overload.
            Expression sum = Expression.Sum(Enumerable.Range(start, count).Select(selector));
            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        /// <summary>
        /// Returns a new Expression the that is the product of the two arguments. 
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="expression2"></param>
        [Pure]
        public static Expression operator *(Expression expression, Expression expression2)
        {
            // Null is checked with object.Equals because == on Expression is overloaded to build a
            // Constraint rather than compare references.
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(expression2, null));

            // Always wraps both operands in a new Times node, with the right operand placed first,
            // and does not attempt any simplification.
            Expression product = new Times(new List<Expression>(new[] { expression2, expression }));
            Contract.Ensures(!object.Equals(product, null));
            return product;
        }

        [Pure]
        public static Expression operator *(double constant, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));

            // Terms and constants are handed to their own multiplication operators. Any other
            // expression is wrapped in a Times with the number converted to a ConstantExpression
            // and placed second.
            Expression product;
            if (expression is Term)
            {
                product = constant * (expression as Term);
            }
            else if (expression is ConstantExpression)
            {
                product = constant * (expression as ConstantExpression);
            }
            else
            {
                product = new Times(new List<Expression>(new[] { expression, ((ConstantExpression)constant) }));
            }
            return product;
        }

        [Pure]
        public static Expression operator *(Expression expression, double constant)
        {
            Contract.Requires(!object.Equals(expression, null));

            // Multiplication by a number is commutative here, so this delegates to the
            // number-first operator and gets the same Term and constant special cases.
            Expression product = constant*expression;
            Contract.Ensures(!object.Equals(product, null));
            return product;
        }

        [Pure]
        public static Expression operator *(Expression expression, Variable variable)
        {
            Contract.Requires(!object.Equals(expression, null));

            // The variable is converted to a Term, and the Expression-by-Expression operator then
            // builds a Times.
            Expression product = expression * (Term)variable;
            Contract.Ensures(!object.Equals(product, null));
            return product;
        }

        /// <summary>
        /// Returns a new Expression the that is the division of the two arguments. 
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="constant"></param>
        [Pure]
        public static Expression operator /(Expression expression, double constant)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(constant != 0);

            // Division becomes multiplication by the reciprocal. For example, x / 4 becomes 0.25 *
            // x. The nonzero requirement keeps 1.0 / constant from becoming infinite.
            Expression quotient = (1.0 / constant) * expression;
            Contract.Ensures(!object.Equals(quotient, null));
            return quotient;
        }

        [Pure]
        public static Constraint operator <=(Expression expression, double constant)
        {
            Contract.Requires(!object.Equals(expression, null));

            // Comparison operators return a Constraint describing the relation and never compare
            // values, so they are used to build a model rather than to test conditions.
            Constraint constraint = Constraint.LessThanOrEqual(expression, constant);
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator >=(Expression expression, double constant)
        {
            Contract.Requires(!object.Equals(expression, null));

            Constraint constraint = Constraint.GreaterThanOrEqual(expression, constant);
            Contract.Ensures(constraint != null);
            return constraint;
        }

        public static Constraint operator <=(Expression expression1, Expression expression2)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(!object.Equals(expression2, null));

            Constraint constraint = Constraint.LessThanOrEqual(expression1, expression2);
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator ==(Expression expression1, Expression expression2)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(!object.Equals(expression2, null));

            // C# requires == and != to be declared in pairs with matching operand types, so each
            // == overload here has a != partner.
            Constraint constraint = Constraint.Equals(expression1, expression2);
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator ==(Variable variable, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            // Both operand orders produce the same Constraint, with the expression first and the
            // variable wrapped as a Term second.
            Constraint constraint = Constraint.Equals(expression, new Term(variable));
            Contract.Ensures(constraint != null);
            return constraint;
        }


        [Pure]
        public static Constraint operator ==(Expression expression, Variable variable)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            Constraint constraint = Constraint.Equals(expression, new Term(variable));
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator !=(Expression expression, Variable variable)
        {
            // Exists only to satisfy the required pairing with == and always throws, directing
            // callers to <= and >=.
            throw new NotImplementedException("Please construct inequalities using <= and >=");
        }

        [Pure]
        public static Constraint operator !=(Variable variable, Expression expression)
        {
            throw new NotImplementedException("Please construct inequalities using <= and >=");
        }

        [Pure]
        public static Constraint operator ==(Expression expression, double value)
        {
            Contract.Requires(!object.Equals(expression, null));

            // A number on either side is wrapped as a ConstantExpression and passed as the second
            // argument, so 5 == e and e == 5 build the same Constraint.
            Constraint constraint = Constraint.Equals(expression, new ConstantExpression(value));
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator ==(double value, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));

            Constraint constraint = Constraint.Equals(expression, new ConstantExpression(value));
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator !=(double value, Expression expression)
        {
            throw new NotImplementedException("Please construct inequalities using <= and >=");
        }

        [Pure]
        public static Constraint operator !=(Expression expression, double value)
        {
            throw new NotImplementedException("Please construct inequalities using <= and >=");
        }


        [Pure]
        public static Constraint operator !=(Expression expression, Expression expression2)
        {
            throw new NotImplementedException("Please construct inequalities using <= and >=");
        }

        [Pure]
        public static Constraint operator >=(Expression expression1, Expression expression2)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(!object.Equals(expression2, null));

            Constraint constraint = Constraint.GreaterThanOrEqual(expression1, expression2);
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator >=(Expression expression, Variable variable)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            Constraint constraint = Constraint.GreaterThanOrEqual(expression, new Term(variable));
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator <=(Expression expression, Variable variable)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            Constraint constraint = Constraint.LessThanOrEqual(expression, new Term(variable));
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator <=(Variable variable, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            // The variable side is wrapped as a Term and kept on the left, preserving the operand
            // order in the resulting constraint.
            Constraint constraint = Constraint.LessThanOrEqual(new Term(variable), expression);
            Contract.Ensures(constraint != null);
            return constraint;
        }


        [Pure]
        public static Constraint operator <=(double constant, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));

            // The number stays on the left as a ConstantExpression, so 3 <= e is passed as
            // LessThanOrEqual(3, e) rather than being flipped.
            Constraint constraint = Constraint.LessThanOrEqual(new ConstantExpression(constant), expression);
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator >=(double constant, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));

            Constraint constraint = Constraint.GreaterThanOrEqual(new ConstantExpression(constant), expression);
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Constraint operator >=(Variable variable, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            // Flips the sides: v >= e is expressed as e <= v, which produces the same relation
            // through the Expression-and-Variable operator.
            Constraint constraint = expression <= variable;
            Contract.Ensures(constraint != null);
            return constraint;
        }

        [Pure]
        public static Expression operator +(Expression expression1, Expression expression2)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(!object.Equals(expression2, null));

            Expression sum;
            // Adding a Term to an existing Plus is handed to Plus's own operator. Every other pair
            // goes through Sum, which wraps the two operands in a new Plus.
            if (expression1 is Plus && expression2 is Term)
            {
                sum = (expression1 as Plus) + (expression2 as Term);
            }
            else
            {
                sum = Sum(new List<Expression>(new[] { expression1, expression2 }));
            }

            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        [Pure]
        public static Expression operator +(Expression expression1, Variable variable)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(variable != null);

            // The variable is converted to a Term so that it can sit in the list alongside the
            // expression.
            Expression sum = Sum(new List<Expression>(new[] { expression1, (Term)variable }));
            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        [Pure]
        public static Expression operator +(Variable variable, Expression expression1)
        {
            Contract.Requires(variable != null);
            Contract.Requires(!object.Equals(expression1, null));

            // Delegates with the operands swapped, so the variable ends up second in the sum.
            Expression sum = expression1 + variable;
            return sum;
        }

        [Pure]
        public static Expression operator +(Expression expression, double constant)
        {
            Contract.Requires(!object.Equals(expression, null));

            // The constant is always placed second, whichever side it was written on. For example,
            // e + 2 and 2 + e both become Plus(e, 2).
            Expression sum = Sum(new List<Expression>(new[] { expression, (ConstantExpression)constant }));
            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        [Pure]
        public static Expression operator +(double constant, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));

            Expression sum = Sum(new List<Expression>(new[] { expression, (ConstantExpression)constant }));
            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        [Pure]
        public static Expression operator -(Expression expression1, Expression expression2)
        {
            Contract.Requires(!expression1.Equals(null));
            Contract.Requires(!expression2.Equals(null));

            // Subtraction is built as addition of the negated right side. For example, a - b
            // becomes Plus(a, -1.0 * b).
            Expression difference = Sum(new List<Expression>(new[] { expression1, (-1.0 * expression2) }));
            Contract.Ensures(!object.Equals(difference, null));
            return difference;
        }

        [Pure]
        public static Expression operator -(Expression expression1, double constant)
        {
            Contract.Requires(!object.Equals(expression1, null));

            // The number is negated before wrapping. For example, x - 3 becomes Plus(x, -3).
            Expression difference = Sum(new List<Expression>(new[] { expression1, (ConstantExpression)(-1.0 * constant) }));
            Contract.Ensures(!object.Equals(difference, null));
            return difference;
        }

        [Pure]
        public static Expression operator -(double constant, Expression expression1)
        {
            Contract.Requires(!object.Equals(expression1, null));

            // The expression is negated and placed first, with the constant second. For example, 5
            // - e becomes Plus(-1.0 * e, 5).
            Expression difference = Sum(new List<Expression>(new[] { -1.0 * expression1, (ConstantExpression)constant }));
            Contract.Ensures(!object.Equals(difference, null));
            return difference;
        }

        [Pure]
        public static Expression operator -(Variable variable, Expression expression)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            // The variable becomes a Term and the expression is negated through the
            // number-times-expression operator.
            Expression difference = Sum(new List<Expression>(new[] { (Term)variable, (-1.0 * expression) }));
            Contract.Ensures(!object.Equals(difference, null));
            return difference;
        }

        [Pure]
        public static Expression operator -(Expression expression, Variable variable)
        {
            Contract.Requires(!object.Equals(expression, null));
            Contract.Requires(!object.Equals(variable, null));

            // The negated variable is placed before the expression, which reverses the written
            // order of the operands.
            Expression sum = Sum(new List<Expression>(new[] { (-1.0 * variable), expression }));
            Contract.Ensures(!object.Equals(sum, null));
            return sum;
        }

        /// <summary>
        ///     Return a version of this model that has been simplified by removing simple things like 1 * or X +0
        /// </summary>
        public Expression Normalize()
        {
            // Delegates all simplification to the ExpressionNormalizer visitor and returns what it
            // produces.
            return ExpressionNormalizer.Visit(this);
        }

        /// <summary>
        ///     A sufficiently large value to represent big-M
        /// </summary>
        [Pure]
        internal double BigM
        {
            get
            {
                // Takes each term at the bound that maximises it, factor times LowerBound for a
                // negative factor and factor times UpperBound otherwise, then adds Constant. For
                // example, 2x - 3y + 1 with x in [0, 10] and y in [-5, 4] gives 20 + 15 + 1 = 36.
                // An infinite bound makes the result infinite, and Constant calls Evaluate, so its
                // variable check applies too.
                return Terms.Select(term => term.Factor < 0 ? term.Factor * term.Variable.LowerBound : term.Factor * term.Variable.UpperBound).Sum() + Constant;
            }
        }
    }
}
