using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    /// UnitTerm adds Unit property to a <see cref="Term">Term</see>
    /// </summary>
    public class UnitTerm : Term, IHaveUnit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTerm"/> class.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="factor">The factor.</param>
        public UnitTerm(IVariable variable, double factor = 1.0)
            : base(variable, factor)
        {
            // The unit is read once here from the variable. A variable that does not implement
            // IHaveUnit leaves Unit null, and the private setter keeps it fixed afterwards.
            var variableWithUnit = variable as IHaveUnit;
            if (variableWithUnit != null)
            {
                Unit = variableWithUnit.Unit;
            }
        }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public ComplexUnit Unit
        {
            get;
            private set;
        }
    }
}
