/*
 * Represents the maximum over a sequence of child expressions. It stores a caller-supplied BigM
 * value and a settable representing variable, and always reports itself as nonlinear.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Operators
{
    [DataContract]
	public sealed class Max : OperatorExpression, IMax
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

		public Max(IEnumerable<Expression> expressions, double bigM) : base(expressions)
		{
			// The non-null precondition is checked after the base constructor has already received
			// the sequence.
			Contract.Requires(expressions != null);
			// BigM is stored exactly as given, with no sign or range check.
			BigM = bigM;
		}

		public override bool isLinear
		{
			get
			{
				return false;
			}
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
