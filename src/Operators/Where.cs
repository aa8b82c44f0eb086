/*
 * Pairs a group of condition constraints with a group of constraints through the base class.
 */
using System.Collections.Generic;
using Optimization.Operators.Interfaces;

namespace Optimization.Operators
{
	public sealed class Where : OperatorConstraint, IWhere
	{
		public Where(IEnumerable<Constraint> notCondition, IEnumerable<Constraint> constraint)
			: base(notCondition, constraint)
		{
		}

		/// <summary>
		/// The Not's LeftConstraints become the condition group, and the single constraint is
		/// wrapped in a one-element list.
		/// </summary>
		public Where(Not notCondition, Constraint constraint)
			: this(notCondition.LeftConstraints, new List<Constraint> { constraint })
		{
		}
	}
}
