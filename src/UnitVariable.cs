namespace Optimization
{
    /// <summary>
    /// UnitVariable adds a Unit to a <see cref="Variable"/>.
    /// </summary>
    public class UnitVariable : Variable, IHaveUnit
    {
        public UnitVariable(string name, double lowerBound, double upperBound, VariableType type, ComplexUnit unit)
            : base(name, lowerBound, upperBound, type)
        {
            Unit = unit;
        }

        public ComplexUnit Unit { get; private set; }
    }
}
