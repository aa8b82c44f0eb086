using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Optimization.Operators;
using Optimization.Operators.Interfaces;

namespace Optimization
{
    /// <summary>
    ///     The product of its operand expressions.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Times : OperatorExpression, ITimes
    {
        public Times(IEnumerable<Expression> expressions) : base(expressions)
        {
        }

        /// <summary>
        /// Linear while at most one operand holds variables and every operand is linear.
        /// </summary>
        public override bool isLinear
        {
            get
            {
                return Expressions.All(expression => expression.isLinear)
                       && Expressions.Count(expression => expression.Variables != null && expression.Variables.Any()) <= 1;
            }
        }

        public override bool PreservesLinearity
        {
            get { return false; }
        }

        internal override double EvaluateRecursive(IDictionary<string, double> variableValues)
        {
            return Expressions.Aggregate(1.0, (product, expression) => product * expression.EvaluateRecursive(variableValues));
        }
    }
}
