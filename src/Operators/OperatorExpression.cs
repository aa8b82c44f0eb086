using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Operators
{
    /// <summary>
    /// Base of the expressions that apply an operator to a list of operand expressions.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class OperatorExpression : Expression, IOperatorExpression
    {
        protected OperatorExpression(IEnumerable<Expression> expressions)
        {
            // The sequence is materialised, since it may be lazy and is read more than once.
            Expressions = new ReadOnlyCollection<Expression>(expressions.ToList());
        }

        [DataMember]
        public ReadOnlyCollection<Expression> Expressions { get; private set; }

        /// <summary>
        /// Whether linear operands give a linear result.
        /// </summary>
        public abstract bool PreservesLinearity { get; }

        /// <summary>
        /// The variables of all operands, each name once; constants have none.
        /// </summary>
        public override IEnumerable<IVariable> Variables
        {
            get
            {
                return Expressions.Where(expression => expression.Variables != null)
                    .SelectMany(expression => expression.Variables)
                    .GroupBy(variable => variable.Name).Select(group => group.First());
            }
        }

        /// <summary>
        /// The terms of all operands as they stand, neither merged nor scaled.
        /// </summary>
        public override IEnumerable<Term> Terms
        {
            get { return Expressions.Where(expression => expression.Terms != null).SelectMany(expression => expression.Terms); }
        }

        /// <summary>
        /// Ceil and Floor of the first operand, Max and Min over all operands.
        /// </summary>
        internal override double EvaluateRecursive(IDictionary<string, double> variableValues)
        {
            var values = Expressions.Select(expression => expression.EvaluateRecursive(variableValues));
            if (this is Ceil)
                return Math.Ceiling(values.First());
            if (this is Floor)
                return Math.Floor(values.First());
            if (this is Max)
                return values.Max();
            if (this is Min)
                return values.Min();
            throw new NotSupportedException(GetType().Name + " cannot be evaluated");
        }
    }
}
