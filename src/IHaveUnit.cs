/*
 * Contract for any object that exposes a read-only ComplexUnit through Unit.
 */
namespace Optimization
{
    public interface IHaveUnit
    {
        ComplexUnit Unit { get; }
    }
}
