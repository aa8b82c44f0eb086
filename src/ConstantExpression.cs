using System;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using Optimization.Interfaces;
using System.Runtime.Serialization;


namespace Optimization
{
    /// <summary>
    /// An expression with no variables whose value is one fixed double. It is immutable; every
    /// operator returns a new instance.
    /// </summary>
    [DataContract]
    public class ConstantExpression : Expression
    {
        /// <summary>
        /// Readonly and serialized directly, so a deserialized instance keeps its value without
        /// passing through the constructor.
        /// </summary>
        [DataMember]
        private readonly double _value;

        /// <summary>
        /// Constructs a <see cref="ConstantExpression"/> based on the given constant <paramref name="value"/>.
        /// </summary>
        /// <param name="value"></param>
        public ConstantExpression(double value)
        {
            _value = value;
        }

        /// <summary>
        /// The <see cref="ConstantExpression"/>'s constant value.
        /// </summary>
        public override double Constant
        {
            get { return _value; }
        }

        /// <summary>
        /// A constant has degree zero, so it always counts as linear.
        /// </summary>
        public override bool isLinear
        {
            get { return true; }
        }

        /// <summary>
        /// Null rather than an empty sequence, so callers must check for null before enumerating.
        /// </summary>
        public override IEnumerable<IVariable> Variables
        {
            get { return null; }
        }

        /// <summary>
        /// Null rather than an empty sequence, like Variables.
        /// </summary>
        public override IEnumerable<Term> Terms
        {
            get { return null; }
        }

        /// <summary>
        /// The variable values are ignored; the result is the constant even for an empty or null
        /// dictionary.
        /// </summary>
        internal override double EvaluateRecursive(IDictionary<string, double> variableValues)
        {
            return this.Constant;
        }

        /// <summary>
        /// Implicitly converts the given <see cref="double"/> to a <see cref="ConstantExpression"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static implicit operator ConstantExpression(double value)
        {
            return new ConstantExpression(value);
        }

        /// <summary>
        /// Multiplies the given <paramref name="expression"/> of type <see cref="ConstantExpression"/> with
        /// the constant <paramref name="factor"/>.
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="expression"></param>
        /// <returns>The new <see cref="ConstantExpression"/> resulting from the multiplication.</returns>
        public static ConstantExpression operator *(double factor, ConstantExpression expression)
        {
            //@?Precondition: expression != null
            Contract.Requires(!Object.Equals(expression, null));

            var newExpression = new ConstantExpression(factor * expression.Constant);

            //@?Postcondition: newExpression != null
            Contract.Ensures(!object.Equals(newExpression, null));

            return newExpression;
        }

        /// <summary>
        /// Multiplies the given <paramref name="expression"/> of type <see cref="ConstantExpression"/> with
        /// the constant <paramref name="factor"/>.
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="factor"></param>
        /// <returns>The new <see cref="ConstantExpression"/> resulting from the multiplication.</returns>
        public static ConstantExpression operator *(ConstantExpression expression, double factor)
        {
            //@?Precondition: expression != null
            Contract.Requires(!Object.Equals(expression, null));

            // Forwards to the double-first overload, so both argument orders give the same
            // product; for example 3.0 times a constant 2 gives a constant 6.
            var newExpression = factor * expression;

            //@?Postcondition: newExpression != null
            Contract.Ensures(!object.Equals(newExpression, null));

            return newExpression;
        }

        /// <summary>
        /// Adds the given <paramref name="expression"/> of type <see cref="ConstantExpression"/> to
        /// the constant <paramref name="constant"/>.
        /// </summary>
        /// <param name="constant"></param>
        /// <param name="expression"></param>
        /// <returns>The new <see cref="ConstantExpression"/> resulting from the addition.</returns>
        public static ConstantExpression operator +(double constant, ConstantExpression expression)
        {
            //@?Precondition: expression != null
            Contract.Requires(!Object.Equals(expression, null));

            var newExpression = new ConstantExpression(constant + expression.Constant);

            //@?Postcondition: newExpression != null
            Contract.Ensures(!object.Equals(newExpression, null));

            return newExpression;
        }

        /// <summary>
        /// Adds the given <paramref name="expression"/> of type <see cref="ConstantExpression"/> to
        /// the constant <paramref name="constant"/>.
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="constant"></param>
        /// <returns>The new <see cref="ConstantExpression"/> resulting from the addition.</returns>
        public static ConstantExpression operator +(ConstantExpression expression, double constant)
        {
            //@?Precondition: expression != null
            Contract.Requires(!Object.Equals(expression, null));

            // Addition is commutative, so this builds the same result as the double-first
            // overload.
            var newExpression = new ConstantExpression(constant + expression.Constant);

            //@?Postcondition: newExpression != null
            Contract.Ensures(!object.Equals(newExpression, null));

            return newExpression;
        }

        /// <summary>
        /// Subtracts the constant <paramref name="constant"/> from the given <paramref name="expression"/> of
        /// type <see cref="ConstantExpression"/>.
        /// </summary>        
        /// <param name="expression"></param>
        /// <param name="constant"></param>
        /// <returns>The new <see cref="ConstantExpression"/> resulting from the subtraction.</returns>
        public static ConstantExpression operator -(ConstantExpression expression, double constant)
        {
            //@?Precondition: expression != null
            Contract.Requires(!Object.Equals(expression, null));

            // Order matters here: a constant 5 minus 2 gives 3.
            var newExpression = new ConstantExpression(expression.Constant - constant);
            
            //@?Postcondition: newExpression != null
            Contract.Ensures(!object.Equals(newExpression, null));

            return newExpression;
        }

        /// <summary>
        /// Subtracts the given <paramref name="expression"/> of type <see cref="ConstantExpression"/> from
        /// the constant <paramref name="constant"/>.
        /// </summary>
        /// <param name="constant"></param>
        /// <param name="expression"></param>
        /// <returns>The new <see cref="ConstantExpression"/> resulting from the subtraction.</returns>
        public static ConstantExpression operator -(double constant, ConstantExpression expression)
        {
            //@?Precondition: expression != null
            Contract.Requires(!Object.Equals(expression, null));

            // The reverse order: 2 minus a constant 5 gives -3.
            var newExpression = new ConstantExpression(constant - expression.Constant);

            //@?Postcondition: newExpression != null
            Contract.Ensures(!object.Equals(newExpression, null));

            return newExpression;
        }

        /// <summary>
        /// Implicitly converts the given <see cref="int"/> to a <see cref="ConstantExpression"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static implicit operator ConstantExpression(int value)
        {
            // The int is widened to double, so large ints keep their exact value.
            return new ConstantExpression(value);
        }

        /// <summary>
        /// Returns a <see cref="string"/> representing the <see cref="ConstantExpression"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the current culture's number format, so the decimal separator can differ
            // between machines.
            string result = this.Constant.ToString();

            //@?Postcondition: result != null
            Contract.Ensures(result != null);

            return result;
        }
    }
}
