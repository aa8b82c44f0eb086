/*
 * Represents the absolute value of one child expression: evaluation takes the child's value and
 * flips its sign when it is negative, and the node reports itself as nonlinear.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Operators
{
    [DataContract]
	public sealed class Abs : OperatorExpression, IAbs
    {
		private double bigM;
		private IVariable representingVariable;

		public double BigM
		{
			get { return bigM; }
			set
			{
				bigM = value;
			}
		}

		public IVariable RepresentingVariable
		{
			get { return representingVariable; }
			set
			{
				representingVariable = value;
			}
		}

		public Abs(Expression expression, double bigM) : base(new[] { expression })
		{
			BigM = bigM;
		}

		public override bool isLinear
		{
			get
			{
				return false;
			}
		}

		internal override double EvaluateRecursive(IDictionary<string, double> variableValues)
		{
			// Only the single child passed to the constructor is read. For example, -3.5 gives 3.5
			// and 2 stays 2. NaN fails the test and comes back as NaN.
			var output = Expressions.First().Evaluate(variableValues);
			if (output >= 0)
			{
				return output;
			}
			return output*-1;
		}

		public override bool PreservesLinearity
		{
			get
			{
				return false;
			}
		}
	}
}
