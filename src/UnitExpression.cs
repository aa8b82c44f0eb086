using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    /// A UnitExpression is a <see cref="Expression"/> that has a <see cref="ComplexUnit"/>.
    /// It enables the so called &quot;Dimensional Check&quot;.
    /// </summary>
    public abstract class UnitExpression : Expression, IHaveUnit 
    { 
        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public ComplexUnit Unit
        {
            // The setter is private to this class, so derived expressions can only read the unit.
            get; private set;
        }
    }  
}
