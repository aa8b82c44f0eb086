using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    ///     A variable times a constant factor: <see cref="Factor" /> · <see cref="Variable" />.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Term : Expression
    {
        public Term(IVariable variable, double factor = 1.0)
        {
            Variable = variable;
            Factor = factor;
        }

        [DataMember]
        public double Factor { get; private set; }

        [DataMember]
        public IVariable Variable { get; private set; }

        public override bool isLinear
        {
            get { return true; }
        }

        public override IEnumerable<IVariable> Variables
        {
            get { return new[] { Variable }; }
        }

        public override IEnumerable<Term> Terms
        {
            get { return new[] { this }; }
        }

        internal override double EvaluateRecursive(IDictionary<string, double> variableValues)
        {
            return Factor * variableValues[Variable.Name];
        }

        /// <summary>
        /// Folds the constant into the factor, so a constant times a term stays a term.
        /// </summary>
        public static Term operator *(double constant, Term term)
        {
            return new Term(term.Variable, constant * term.Factor);
        }
    }
}
