using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Optimization.Operators;
using Optimization.Operators.Interfaces;

namespace Optimization
{
    /// <summary>
    ///     The sum of its operand expressions.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Plus : OperatorExpression, IPlus
    {
        public Plus(IEnumerable<Expression> expressions) : base(expressions)
        {
        }

        protected Plus() : base(Enumerable.Empty<Expression>())
        {
        }

        public override bool isLinear
        {
            get { return Expressions.All(expression => expression.isLinear); }
        }

        public override bool PreservesLinearity
        {
            get { return true; }
        }

        internal override double EvaluateRecursive(IDictionary<string, double> variableValues)
        {
            return Expressions.Sum(expression => expression.EvaluateRecursive(variableValues));
        }

        /// <summary>
        /// Appends the term to the operands, so that a + b + c stays one flat sum.
        /// </summary>
        public static Plus operator +(Plus plus, Term term)
        {
            return new Plus(plus.Expressions.Concat(new Expression[] { term }));
        }
    }
}
