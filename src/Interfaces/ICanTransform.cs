namespace Optimization.Interfaces
{
    /// <summary>
    /// Transformation interface.
    /// M1, M2 must be a subclass of IModel (such as Model).
    /// </summary>
    /// <typeparam name="M1">input-model.</typeparam>
    /// <typeparam name="M2">output-model.</typeparam>
    public interface ICanTransform<M1, M2>
    {
        /// <summary>
        /// Perform a transformation from input-modell to output-model.
        /// </summary>
        /// <param name="model">Input-model.</param>
        /// <returns>Output-model.</returns>
        M2 Transform(M1 model);
    }
}
