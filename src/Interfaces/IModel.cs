using System.Collections.Generic;
using System.IO;

namespace Optimization.Interfaces
{
    /// <summary>
    /// Contract for a container of variables, constraints, objectives and SOS sets. Variables,
    /// constraints and objectives are each identified by name, and the add methods require those
    /// names to be unique within their kind. Lookups by name return null when nothing matches. Each
    /// SOS set maps a variable to its weight in that set, and the set lists are kept apart by type.
    /// Load replaces the current contents rather than merging into them. Solvers and change
    /// tracking address entries by name, so a name must not change while its entry belongs to a
    /// model.
    /// </summary>
    internal interface IModel
    {
        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the behavior of the model (Manual/Auto).
        /// </summary>
        ModelBehavior ModelBehavior { get; set; }

        /// <summary>
        /// Gets all variables.
        /// </summary>
        IEnumerable<IVariable> Variables { get; }

        /// <summary>
        /// Gets all constraints of type SOS1.
        /// </summary>
        IEnumerable<IDictionary<IVariable, double>> SOS1Sets { get; }

        /// <summary>
        /// Gets all constraints of type SOS2.
        /// </summary>
        IEnumerable<IDictionary<IVariable, double>> SOS2Sets { get; }

        /// <summary>
        /// Gets all constraints of type SOS3.
        /// </summary>
        IEnumerable<IDictionary<IVariable, double>> SOS3Sets { get; }

        /// <summary>
        /// Gets all constraints.
        /// </summary>
        IEnumerable<Constraint> Constraints { get; }

        /// <summary>
        /// Gets all objectives.
        /// </summary>
        IEnumerable<Objective> Objectives { get; }

        /// <summary>
        /// Gets the number of variables.
        /// </summary>
        int VariablesCount { get; }

        /// <summary>
        /// Gets the number of constraints.
        /// </summary>
        int ConstraintsCount { get; }

        /// <summary>
        /// Returns the number of objectives.
        /// </summary>
        int ObjectivesCount { get; }

        /// <summary>
        /// Gets true if and only if all variables of the model are Binary (Bounds are subsets of [0,1]).
        /// </summary>
        bool AreAllVariablesBinary { get; }

        /// <summary>
        /// Gets true if and only if all variables of the model are integer.
        /// </summary>
        bool AreAllVariablesInteger { get; }

        /// <summary>
        /// Gets true if and only if all variables of the model are continuous.
        /// </summary>
        bool AreAllVariablesContinuous { get; }

        /// <summary>
        /// Gets true if all constraints are linear false otherwise.
        /// </summary>
        bool AreAllConstraintsLinear { get; }

        /// <summary>
        /// Gets true if all objectives are linear false otherwise.
        /// </summary>
        bool AreAllObjectivesLinear { get; }

        /// <summary>
        /// Adds the specified variables to the model.
        /// </summary>
        /// <param name="variable">Variable to add.</param>
        /// <exception cref="System.Exception">Variable identifiers should be unique.</exception>
        void AddVariable(IVariable variable);

        /// <summary>
        /// Adds the specified variable to the model.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <param name="lowerBound">Lower bound of the variable</param>
        /// <param name="upperBound">Upper bound of the variable</param>
        /// <param name="type">The type of the variable.</param>
        /// <exception cref="System.Exception">Variable identifiers should be unique.</exception>
        void AddVariable(string name, double lowerBound, double upperBound, VariableType type);

        /// <summary>
        /// Adds the specified SOS1 constraint to the model.
        /// </summary>
        /// <param name="variables">The variables that are involved in the constraint. [Pairs of variable and its coefficient]</param>
        void AddSOS1(IDictionary<IVariable, double> variables);

        /// <summary>
        /// Adds the specified SOS2 constraint to the model.
        /// </summary>
        /// <param name="variables">The variables that are involved in the constraint. [Pairs of variable and its coefficient]</param>
        void AddSOS2(IDictionary<IVariable, double> variables);

        /// <summary>
        /// Adds the SOS3 constraint to the model.
        /// </summary>
        /// <param name="variables">The variables that are involved in the constraint. [Pairs of variable and its coefficient]</param>
        void AddSOS3(IDictionary<IVariable, double> variables);

        /// <summary>
        /// Adds the SOS constraint to the model.
        /// </summary>
        /// <param name="variables">The variables that are involved in the constraint. [Pairs of variable and its coefficient]</param>
        /// <param name="type">S1, S2, S3 type.</param>
        void AddSOS(IDictionary<IVariable, double> variables, SOSType type);

        /// <summary>
        /// Adds the specified constraint to the model.
        /// </summary>
        /// <param name="constraint">The constraint to add.</param>
        /// <param name="name">The identifier of the constraint.</param>
        /// <exception cref="System.Exception">Constraint identifiers should be unique.</exception>
        void AddConstraint(Constraint constraint, string name = null);

        /// <summary>
        /// Adds the specified constraint to the model.
        /// </summary>
        /// <param name="name">The identifier of the constraint.</param>
        /// <param name="lowerBound">The lower bound of the constraint.</param>
        /// <param name="upperBound">The upper bound of the constraint.</param>
        /// <param name="expression">The expression that defines the constraint.</param>
        /// <exception cref="System.Exception">Constraint identifiers should be unique.</exception>
        void AddConstraint(string name, double lowerBound, double upperBound, Expression expression);

        /// <summary>
        /// Adds the specified objective to the model.
        /// </summary>
        /// <param name="objective">The objective to add.</param>
        /// <exception cref="System.Exception">Objective identifiers should be unique.</exception>
        void AddObjective(Objective objective);

        /// <summary>
        /// Adds an objective to the model.
        /// </summary>
        /// <param name="expression">The expression that describes the objective.</param>
        /// <param name="name">The name of the objective.</param>
        /// <param name="sense">The objective sense.</param>
        /// <exception cref="System.Exception">Objective identifiers should be unique.</exception>
        void AddObjective(Expression expression, string name = null, ObjectiveSense sense = ObjectiveSense.Minimize);

        /// <summary>
        /// Adds the specified variables to the model.
        /// </summary>
        /// <param name="variables">The set of variables to be added.</param>
        /// <exception cref="System.Exception">Variable identifiers should be unique.</exception>
        void AddVariables(IEnumerable<IVariable> variables);

        /// <summary>
        /// Adds an IEnumerable of constraints to the model.
        /// </summary>
        /// <param name="constraints">The set of constraints to be added.</param>
        /// <exception cref="System.Exception">Constraint identifiers should be unique.</exception>
        void AddConstraints(IEnumerable<Constraint> constraints);

        /// <summary>
        /// Adds a disjunction between two groups of constraints, formulated with a big-M constant.
        /// bigM has to exceed the largest violation the relaxed group can reach. If it is too
        /// small, feasible points are cut off. If it is too large, the solver loses numerical
        /// precision.
        /// </summary>
        void AddAlternativeConstraintGroups(IEnumerable<Constraint> group1, IEnumerable<Constraint> group2, double bigM);

        /// <summary>
        /// Same big-M rule as the two-group overload, applied to alternatives among single
        /// constraints. Choose bigM as the smallest value that still covers the worst violation, so
        /// precision is not given up for nothing.
        /// </summary>
        void AddAlternativeConstraints(IEnumerable<Constraint> constraints, double bigM);

        /// <summary>
        /// Adds the specified objectives to the model.
        /// </summary>
        /// <param name="objectives">The set of objectives.</param>
        /// <exception cref="System.Exception">Objective identifiers should be unique.</exception>
        void AddObjectives(IEnumerable<Objective> objectives);

        /// <summary>
        /// Clears the model.
        /// </summary>
        void Clear();

        /// <summary>
        /// Determines whether the model contains the specified name (with respect to variables).
        /// </summary>
        /// <param name="name">The name to be checked.</param>
        /// <returns>Returns true if and only if variable with given name belongs to the model.</returns>
        bool ContainsVariable(string name);

        /// <summary>
        /// Determines whether the model contains the specified name (with respect to constraints).
        /// </summary>
        /// <param name="name">The name to be checked.</param>
        /// <returns>Returns true if and only if constraint with given name belongs to the model.</returns>
        bool ContainsConstraint(string name);

        /// <summary>
        /// Determines whether the model contains the specified name (with respect to objectives).
        /// </summary>
        /// <param name="name">The name to be checked.</param>
        /// <returns>Returns true if and only if objective with given name belongs to the model.</returns>
        bool ContainsObjective(string name);

        /// <summary>
        /// Gets the variable for the given name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>Returns the variable for the given name if existing, null otherwise.</returns>
        IVariable GetVariable(string name);

        /// <summary>
        /// Gets the constraint for the given name.
        /// </summary>
        /// <param name="name">The name of the constraint.</param>
        /// <returns>Returns the constraint for the given name if existing, null otherwise.</returns>
        Constraint GetConstraint(string name);

        /// <summary>
        /// Gets the objective for the given name.
        /// </summary>
        /// <param name="name">The name of the objective.</param>
        /// <returns>Returns the objective for the given name if existing, null otherwise.</returns>
        Objective GetObjective(string name);

        /// <summary>
        /// Removes the variable with the specified name.
        /// </summary>
        /// <param name="name">The name of the variable to remove.</param>
        void RemoveVariable(string name);

        /// <summary>
        /// Removes the constraint with the specified name.
        /// </summary>
        /// <param name="name">The name of the constraint to remove.</param>
        void RemoveConstraint(string name);

        /// <summary>
        /// Removes the objective with the specified name.
        /// </summary>
        /// <param name="name">The name of the variable to remove.</param>
        void RemoveObjective(string name);

        /// <summary>
        /// Removes variables with the specified names from the model.
        /// </summary>
        /// <param name="names">The set of variable names to remove.</param>
        void RemoveVariables(IEnumerable<string> names);

        /// <summary>
        /// Removes constraints with the specified names from the model.
        /// </summary>
        /// <param name="names">The set of constraint names to remove.</param>
        void RemoveConstraints(IEnumerable<string> names);

        /// <summary>
        /// Removes objectives with the specified names from the model.
        /// </summary>
        /// <param name="names">The set of objective names to remove.</param>
        void RemoveObjectives(IEnumerable<string> names);

        /// <summary>
        /// Clears the model and loads new data.
        /// </summary>
        /// <param name="filestream">Serialized model.</param>
        void Load(Stream filestream);

        /// <summary>
        /// Writes out the model in either MPS, OSiL or LP file format.
        /// </summary>
        /// <param name="filestream">The filestream to which the model is written to.</param>
        /// <param name="fileType">The file type.</param>
        void Write(Stream filestream, FileType fileType);
    }
}
