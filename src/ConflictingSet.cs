/*
 * Bundles up to five optional collections: variables and constraints in upper- and lower-bound
 * lists, plus SOS maps from variable to double. The constructor sets them once, and they are
 * read-only afterwards.
 */
using System.Collections.Generic;
using Optimization.Interfaces;

namespace Optimization
{
    public class ConflictingSet
    {
        /// <summary>
        /// Every argument defaults to null and is stored as given, with no validation, so anyone
        /// reading these properties must handle null.
        /// </summary>
        public ConflictingSet(IEnumerable<IVariable> variablesUb = null,IEnumerable<IVariable> variablesLb = null, IEnumerable<Constraint> constraintslb = null, IEnumerable<Constraint> constraintsub = null,IEnumerable<IDictionary<IVariable,double>> sos = null )
        {
            VariablesUB = variablesUb;
            VariablesLB = variablesLb;
            ConstraintsLB = constraintslb;
            ConstraintsUB = constraintsub;
            // Each SOS element maps variables to a double.
            SOS = sos;
        }

        public IEnumerable<IVariable> VariablesUB { get; private set; }
        public IEnumerable<IVariable> VariablesLB { get; private set; }
        public IEnumerable<Constraint> ConstraintsLB { get; private set; }
        public IEnumerable<Constraint> ConstraintsUB { get; private set; }
        public IEnumerable<IDictionary<IVariable, double>> SOS { get; private set; }
    }
}
