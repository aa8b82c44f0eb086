using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    /// A UnitParameter is a constant value with
    /// <see cref="ComplexUnit">ComplexUnit</see>. It enables
    /// the so called dimensional check.
    /// </summary>
    public class UnitParameter : IHaveUnit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitParameter"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        public UnitParameter(double value, ComplexUnit  unit)
        {
            // No checks are made, so any value and a null unit are stored as given.
            Value = value;
            Unit = unit;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            // Value stays settable after construction while Unit is fixed, so the number can
            // change but never its dimension.
            get;
            set;
        }
        #region IHaveUnit Members

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public ComplexUnit Unit
        {
            get;
            private set;
        }

        #endregion
    }
}
