/*
 * Lets a variable register or unregister a model that tracks its bound and type changes.
 */
namespace Optimization.Interfaces
{
    internal interface ICanAsAVariableRegisterAModel
    {
        void Unregister(ICanTrackPropertyChangesInVariables model);
        void Register(ICanTrackPropertyChangesInVariables model);
    }
}
