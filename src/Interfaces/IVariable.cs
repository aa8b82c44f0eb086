namespace Optimization.Interfaces
{
    /// <summary>
    /// Models and solvers look variables up by Name, so it must stay unique within a model.
    /// </summary>
    public interface IVariable
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the lower bound.
        /// </summary>
        double LowerBound { get; set; }

        /// <summary>
        /// Gets or sets the upper bound.
        /// </summary>
        double UpperBound { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        VariableType Type { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        double Value { get; set; }
    }
}
