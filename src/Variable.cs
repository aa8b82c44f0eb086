/*
 * Keeps a variable's name, value, bounds and type. The bound and type setters write the private
 * field and then call each model in RegisteredModels, which Register and Unregister fill and empty
 * through the interface. Operators wrap the variable in a Term so it can enter expressions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    ///     A decision variable of a <see cref="Model" />. Bound and type changes are passed by
    ///     <see cref="Name" /> to every model that registered itself, as <see cref="Constraint" /> does.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Variable : IVariable, ICanAsAVariableRegisterAModel
    {
        /// <summary>
        /// Bounds and type are serialized as these fields, so deserializing sets them without
        /// running the setters that call registered models.
        /// </summary>
        [DataMember]
        private double _lowerBound;

        [DataMember]
        private double _upperBound;

        [DataMember]
        private VariableType _type;

        public Variable(string name, double lowerBound, double upperBound, VariableType type)
        {
            // An unnamed variable gets a bracketed GUID, like an unnamed constraint.
            if (name == null)
                name = "[" + Guid.NewGuid() + "]";
            // Models are called with the current Name, so after a rename they receive the new name
            // from then on.
            Name = name;
            _lowerBound = lowerBound;
            _upperBound = upperBound;
            _type = type;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public double Value { get; set; }

        public double LowerBound
        {
            get { return _lowerBound; }
            set
            {
                // The field is written before models are called, so a model that reads LowerBound
                // back sees the new value; models are called even when the value has not changed.
                _lowerBound = value;
                foreach (var model in RegisteredModels)
                    model.ChangeVariableLowerBound(Name, value);
            }
        }

        public double UpperBound
        {
            get { return _upperBound; }
            set
            {
                _upperBound = value;
                foreach (var model in RegisteredModels)
                    model.ChangeVariableUpperBound(Name, value);
            }
        }

        public VariableType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                foreach (var model in RegisteredModels)
                    model.ChangeVariableType(Name, value);
            }
        }

        /// <summary>
        /// Created with the variable, so that Model.DeepClone can always clear it.
        /// </summary>
        internal HashSet<ICanTrackPropertyChangesInVariables> RegisteredModels { get; set; } = new HashSet<ICanTrackPropertyChangesInVariables>();

        void ICanAsAVariableRegisterAModel.Unregister(ICanTrackPropertyChangesInVariables model)
        {
            RegisteredModels.Remove(model);
        }

        /// <summary>
        /// The set is a HashSet, so registering a model twice keeps one entry and the model is
        /// called once per change; unregistering an unknown model does nothing.
        /// </summary>
        void ICanAsAVariableRegisterAModel.Register(ICanTrackPropertyChangesInVariables model)
        {
            RegisteredModels.Add(model);
        }

        public static explicit operator Term(Variable variable)
        {
            return new Term(variable);
        }

        public static Expression operator *(double factor, Variable variable)
        {
            return new Term(variable, factor);
        }

        public static Expression operator -(double constant, Variable variable)
        {
            // The cast makes C# pick the operator for a double minus an Expression, so 5 - x gives
            // 5 minus the Term 1·x.
            return constant - (Expression)new Term(variable);
        }

        public static Expression operator +(Variable variable1, Variable variable2)
        {
            // Both variables become Terms with factor 1, which the expression + operator then
            // adds, so x + y gives 1·x + 1·y.
            return new Term(variable1) + new Term(variable2);
        }
    }
}
