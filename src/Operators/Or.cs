/*
 * Builds a disjunction between two groups of constraints. The convenience constructors wrap single
 * constraints into one-element lists, and all of them end in the two-group base constructor.
 */
using System.Collections.Generic;
using Optimization.Operators.Interfaces;

namespace Optimization.Operators
{
	public sealed class Or : OperatorConstraint, IOr
	{
		public Or(IEnumerable<Constraint> leftConstraints, IEnumerable<Constraint> rightConstraints)
			: base(leftConstraints, rightConstraints)
		{
		}

		public Or(Constraint constraint1, Constraint constraint2)
			: this(new List<Constraint> { constraint1 }, new List<Constraint> { constraint2 })
		{
		}

		public Or(IEnumerable<Constraint> constraintGroup, Constraint constraint)
			: this(constraintGroup, new List<Constraint> { constraint })
		{
		}

		/// <summary>
		/// The arguments are swapped so that the group always becomes the left side and the single
		/// constraint the right side.
		/// </summary>
		public Or(Constraint constraint, IEnumerable<Constraint> constraintGroup)
			: this(constraintGroup, constraint)
		{
		}
	}
}
