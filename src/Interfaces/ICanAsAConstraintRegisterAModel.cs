/*
 * Lets a constraint register or unregister a model that tracks its bound changes.
 */
namespace Optimization.Interfaces
{
    internal interface ICanAsAConstraintRegisterAModel
    {
        void Unregister(ICanTrackPropertyChangesInConstraints model);
        void Register(ICanTrackPropertyChangesInConstraints model);
    }
}
