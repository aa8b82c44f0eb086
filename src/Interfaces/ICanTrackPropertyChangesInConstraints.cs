/*
 * Internal sink for changes to constraint lower and upper bounds, addressed by constraint name;
 * each call returns a bool.
 */
namespace Optimization.Interfaces
{
    internal interface ICanTrackPropertyChangesInConstraints
    {
        bool ChangeConstraintLowerBound(string name, double lowerbound);
        bool ChangeConstraintUpperBound(string name, double upperbound);
    }
}
