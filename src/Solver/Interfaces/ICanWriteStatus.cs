/*
 * Exposes the solver's StatusInfo through the read-only StatusInformation property.
 */
namespace Optimization.Solver.Interfaces
{
    public interface ICanWriteStatus
    {
        StatusInfo StatusInformation { get; }
    }
}
