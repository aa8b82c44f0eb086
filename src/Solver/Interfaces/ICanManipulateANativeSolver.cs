/*
 * Operations for editing a solver's native copy of a model step by step: adding and removing
 * variables, constraints and the single objective, and changing variable bounds and type or
 * constraint bounds by name.
 */
using Optimization.Interfaces;

namespace Optimization.Solver.Interfaces
{
    public interface ICanManipulateANativeSolver
    {
        void AddConstraint(Constraint constraint);

        void AddVariable(IVariable variable);

        void RemoveConstraint(string name);

        void RemoveVariable(string name);

        void AddObjective(Objective objective);

        void RemoveObjective();

        void ChangeVariableLowerBound(string name, double lowerbound);
        void ChangeVariableUpperBound(string name, double upperbound);
        void ChangeVariableType(string name, VariableType type);
        void ChangeConstraintLowerBound(string name, double lowerbound);
        void ChangeConstraintUpperBound(string name, double upperbound);
    }
}
