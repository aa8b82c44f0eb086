using System.Collections.Generic;
using System.Linq;

namespace Optimization.Operators
{
    /// <summary>
    /// A logical relation between a left and a right group of constraints.
    /// </summary>
    public abstract class OperatorConstraint
    {
        protected OperatorConstraint(IEnumerable<Constraint> leftConstraints, IEnumerable<Constraint> rightConstraints)
        {
            LeftConstraints = leftConstraints.ToList();
            RightConstraints = rightConstraints.ToList();
        }

        public IEnumerable<Constraint> LeftConstraints { get; private set; }

        public IEnumerable<Constraint> RightConstraints { get; private set; }
    }
}
