using Optimization.Operators;
using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    /// UnitPlus is basically a <see cref="Plus"/> but with a unit. This enables
    /// dimensional checking.
    /// </summary>
    public class UnitPlus : Plus, IHaveUnit
    {
        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public ComplexUnit Unit
        {
            // Only this class can assign the unit; callers read it through IHaveUnit.
            get; private set;
        }
    }
}
