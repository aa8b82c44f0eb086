/*
 * Internal contract for attaching ICanManipulateANativeSolver instances to an owner and detaching
 * them.
 */
using Optimization.Solver.Interfaces;

namespace Optimization.Interfaces
{
    internal interface ICanRegisterSolvers
    {
        void Unregister(ICanManipulateANativeSolver solver);
        void Register(ICanManipulateANativeSolver solver);
    }
}
