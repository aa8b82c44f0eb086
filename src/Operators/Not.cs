using System.Collections.Generic;

namespace Optimization.Operators
{
    /// <summary>
    /// The negation of a constraint, which stands as the left group.
    /// </summary>
    public sealed class Not : OperatorConstraint
    {
        public Not(Constraint constraint)
            : base(new List<Constraint> { constraint }, new List<Constraint>())
        {
        }
    }
}
