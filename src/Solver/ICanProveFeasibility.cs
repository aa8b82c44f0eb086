/*
 * Checks whether variable values, keyed by name, satisfy a Model, and returns the result as a
 * bool.
 */
namespace Optimization.Solver
{
    public interface ICanProveFeasibility
    {
        bool Prove(Model model, System.Collections.Generic.IDictionary<string, double> variableValues);
    }
}
