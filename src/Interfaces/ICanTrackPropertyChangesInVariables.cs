/*
 * Internal sink for changes to variable bounds and type, addressed by variable name; each call
 * returns a bool.
 */
namespace Optimization.Interfaces
{
    internal interface ICanTrackPropertyChangesInVariables
    {
        bool ChangeVariableLowerBound(string name, double lowerbound);
        bool ChangeVariableUpperBound(string name, double upperbound);
        bool ChangeVariableType(string name, VariableType type);
    }
}
