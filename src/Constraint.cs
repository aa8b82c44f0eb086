#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Optimization.Interfaces;
using Optimization.Operators;

#endregion

namespace Optimization
{
    /// <summary>
    ///     A <see cref="Constraint" /> represents a restriction to be satisfied by the decision variables of
    ///     an optimization <see cref="Model" />.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Constraint : ICanAsAConstraintRegisterAModel
    {
        /// <summary>
        /// Stored separately from the property so serialization can set the bound without notifying
        /// models.
        /// </summary>
        [DataMember]
        private double _lowerBound;

        [DataMember]
        private double _upperBound;

        /// <summary>
        ///     Constructs a new <see cref="Constraint" />.
        /// </summary>
        /// <param name="expression">The <see cref="Expression" /> defining this <see cref="Constraint" />.</param>
        /// <param name="name">The <see cref="Name" /> of the constraint.</param>
        /// <param name="lowerBound">
        ///     The <see cref="LowerBound" /> (if any) restricting the value of this
        ///     <see cref="Constraint" />'s <see cref="Expression" />.
        /// </param>
        /// <param name="upperBound">
        ///     The <see cref="UpperBound" /> (if any) restricting the value of this
        ///     <see cref="Constraint" />'s <see cref="Expression" />.
        /// </param>
        /// <param name="stochasticStage"></param>
        public Constraint(Expression expression, string name = null, double lowerBound = double.NegativeInfinity,
            double upperBound = double.PositiveInfinity, int stochasticStage = 0)
        {
            // A GUID in brackets gives each unnamed constraint a distinct name. Models are
            // notified by name, so two constraints with the same name would be treated as one.
            if (name == null)
                name = "[" + Guid.NewGuid() + "]";
            Name = name;
            // A null expression becomes the constant 0, so Expression is never null after
            // construction.
            if (object.Equals(expression, null))
                expression = new ConstantExpression(0.0);
            Expression = expression;
            // The bounds are set through the properties, but no model is registered yet, so
            // nothing is notified here.
            LowerBound = lowerBound;
            UpperBound = upperBound;
            StochasticStage = stochasticStage;
        }

        /// <summary>
        ///     Gets the <see cref="Expression" /> defining this <see cref="Constraint" />.
        /// </summary>
        [DataMember]
        public Expression Expression { get; set; }

        [DataMember]
        public int StochasticStage { get; set; }

        /// <summary>
        ///     Gets the <see cref="Name" /> of this <see cref="Constraint" />.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        ///     Gets (if any) the <see cref="LowerBound" /> restricting the value of this <see cref="Constraint" />'s
        ///     <see cref="Expression" />.
        /// </summary>
        [DataMember]
        public double LowerBound
        {
            get { return _lowerBound; }
            // Stores the new value first, then passes it to each registered model by Name.
            // Renaming a constraint after registration makes later notifications use the new name.
            set
            {
                _lowerBound = value;
                // Stays null until the first Register call and is not serialized, so a
                // deserialized constraint notifies nobody.
                if (RegisteredModels == null) return;
                foreach (var model in RegisteredModels)
                    model.ChangeConstraintLowerBound(Name, value);
            }
        }

        /// <summary>
        ///     Gets (if any) the <see cref="UpperBound" /> restricting the value of this <see cref="Constraint" />'s
        ///     <see cref="Expression" />.
        /// </summary>
        [DataMember]
        public double UpperBound
        {
            get { return _upperBound; }
            // Mirrors the LowerBound setter: store first, then notify each registered model.
            set
            {
                _upperBound = value;
                if (RegisteredModels == null) return;
                foreach (var model in RegisteredModels)
                    model.ChangeConstraintUpperBound(Name, value);
            }
        }

        /// <summary>
        ///     Constructs a new <see cref="Constraint" /> representing a restiction of type
        ///     "<b>expression1</b> &lt;= <b>expression2</b>" converted canonically to:
       ///     "<b>expression1<b> - <b>expression2</b> &lt;= <b>0</b>".
        /// </summary>
        /// <param name="expression1">The first <see cref="Expression" />.</param>
        /// <param name="expression2">The seconds <see cref="Expression" />.</param>
        /// <returns>
        ///     A <see cref="Constraint" />  <b>expression1</b> &lt;=
        ///     <b>expression2</b> converted to the canonical form: <b>expression1</b> -
        ///     <b>expression2</b> &lt;= 0.
        /// </returns>
        public static Constraint LessThanOrEqual(Expression expression1, Expression expression2)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(!object.Equals(expression2, null));

            Constraint constraint;
            // A constant right side becomes the upper bound so the expression is kept unchanged.
            // For example x <= 5 gives bounds (-infinity, 5) instead of x - 5 <= 0.
            if (expression2 is ConstantExpression)
                constraint = new Constraint(expression1, lowerBound: double.NegativeInfinity,
                    upperBound: expression2.Constant);
            else
                constraint = new Constraint(expression1 - expression2, lowerBound: double.NegativeInfinity, upperBound: 0.0);

            return constraint;
        }

        /// <summary>
        ///     Constructs a new <see cref="Constraint" /> representing a restiction of type
        ///     "<b>expression1</b> = <b>expression2</b>" converted canonically to:
        ///     "<b>expression1<b> - <b>expression2</b> = <b>0</b>".
        /// </summary>
        /// <param name="expression1">The first <see cref="Expression" />.</param>
        /// <param name="expression2">The seconds <see cref="Expression" />.</param>
        /// <returns>
        ///     A <see cref="Constraint" />  <b>expression1</b> =
        ///     <b>expression2</b> converted to the canonical form: <b>expression1</b> -
        ///     <b>expression2</b> = 0.
        /// </returns>
        public static Constraint Equals(Expression expression1, Expression expression2)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(!object.Equals(expression2, null));

            // Both sides are always subtracted, even when the right side is constant, so x = 5
            // gives x - 5 with bounds (0, 0).
            var constraint = new Constraint(expression1 - expression2, lowerBound: 0.0, upperBound: 0.0);

            //@?Postcondition: constraint != null
            //@?Postcondition: constraint.LowerBound == 0.0
            //@?Postcondition: constraint.UpperBound == 0.0
            Contract.Ensures(constraint != null);
            Contract.Ensures(constraint.LowerBound == 0.0, String.Format("The lower bound of the constraint is 0"));
            Contract.Ensures(constraint.UpperBound == 0.0, String.Format("The upper bound of the constraint is 0"));

            return constraint;
        }

        /// <summary>
        ///     Constructs a new <see cref="Constraint" /> representing a restiction of type
        ///     "<b>expression1</b> &gt;= <b>expression2</b>" converted canonically to:
        ///     "<b>expression1</b> - <b>expression2</b> &gt;= <b>0</b>".
        /// </summary>
        /// <param name="expression1">The first <see cref="Expression" />.</param>
        /// <param name="expression2">The seconds <see cref="Expression" />.</param>
        /// <returns>
        ///     A <see cref="Constraint" />  <b>expression1</b> &gt;=
        ///     <b>expression2</b> converted to the canonical form: <b>expression1</b> -
        ///     <b>expression2</b> &gt;= 0.
        /// </returns>
        public static Constraint GreaterThanOrEqual(Expression expression1, Expression expression2)
        {
            Contract.Requires(!object.Equals(expression1, null));
            Contract.Requires(!object.Equals(expression2, null));

            Constraint constraint;
            // As in LessThanOrEqual, a constant right side becomes the lower bound. For example x
            // >= 2 gives bounds (2, +infinity).
            if (expression2 is ConstantExpression)
                constraint = new Constraint(expression1,
                    lowerBound: expression2.Constant, upperBound: double.PositiveInfinity);
            else
                constraint = new Constraint(expression1 - expression2, lowerBound: 0.0, upperBound: double.PositiveInfinity);

            //@?Postcondition: constraint != null
            Contract.Ensures(constraint != null);

            return constraint;
        }

        /// <summary>
        ///     Constructs a new <see cref="Constraint" /> representing a restiction of type
        ///     "<b>expression1</b> &lt;= <b>constant</b>".
        /// </summary>
        /// <param name="expression1">The first <see cref="Expression" />.</param>
        /// <param name="constant">The constant <see cref="double" />.</param>
        /// <returns>
        ///     A <see cref="Constraint" />  <b>expression1</b> &lt;=
        ///     <b>constant</b>.
        /// </returns>
        public static Constraint LessThanOrEqual(Expression expression1, double constant)
        {
            Contract.Requires(!object.Equals(expression1, null));

            var constraint = new Constraint(expression1, lowerBound: double.NegativeInfinity, upperBound: constant);

            //@?Postcondition: constraint != null
            Contract.Ensures(constraint != null);

            return constraint;
        }

        /// <summary>
        ///     Constructs a new <see cref="Constraint" /> representing a restiction of type
        ///     "<b>expression1</b> = <b>constant</b>".
        /// </summary>
        /// <param name="expression1">The first <see cref="Expression" />.</param>
        /// <param name="constant">The constant <see cref="double" />.</param>
        /// <returns>
        ///     A <see cref="Constraint" />  <b>expression1</b> =
        ///     <b>constant</b>.
        /// </returns>
        public static Constraint Equals(Expression expression1, double constant)
        {
            Contract.Requires(!object.Equals(expression1, null));

            // Lower and upper bounds are equal, so the expression is fixed at exactly that
            // constant.
            var constraint = new Constraint(expression1, lowerBound: constant, upperBound: constant);

            //@?Postcondition: constraint != null
            Contract.Ensures(constraint != null);

            return constraint;
        }

        /// <summary>
        ///     Constructs a new <see cref="Constraint" /> representing a restiction of type
        ///     "<b>expression1</b> &gt;= <b>constant</b>"
        /// </summary>
        /// <param name="expression1">The first <see cref="Expression" />.</param>
        /// <param name="constant">The constant <see cref="double" />.</param>
        /// <returns>
        ///     A <see cref="Constraint" />  <b>expression1</b> &gt;=
        ///     <b>constant</b>
        /// </returns>
        public static Constraint GreaterThanOrEqual(Expression expression1, double constant)
        {
            Contract.Requires(!object.Equals(expression1, null));

            var constraint = new Constraint(expression1, lowerBound: constant, upperBound: double.PositiveInfinity);

            //@?Postcondition: constraint != null
            Contract.Ensures(constraint != null);

            return constraint;
        }

        /// <summary>
        ///     Returns a <see cref="string" /> representing this <see cref="Constraint" />.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Infinite bounds print as the culture's infinity symbols, for example -∞ <= x <= 5.
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(LowerBound);
            stringBuilder.Append(" <= ");
            stringBuilder.Append(Expression);
            stringBuilder.Append(" <= ");
            stringBuilder.Append(UpperBound);
            var result = stringBuilder.ToString();

            //@?Postcondition: result != null
            Contract.Ensures(result != null);

            return result;
        }

        /// <summary>
        ///     Returns a <see cref="Or" /> between two <see cref="Constraint" /> objects that represents two
        ///     conflicted constraints.
        /// </summary>
        /// <param name="constraint1">The first <see cref="Constraint" />.</param>
        /// <param name="constraint2">The second <see cref="Constraint" />.</param>
        /// <returns>
        ///     The <see cref="Or" /> between the two <see cref="Constraint" />s representing a conflicted
        ///     restiction.
        /// </returns>
        public static Or operator |(Constraint constraint1, Constraint constraint2)
        {
            return new Or(constraint1, constraint2);
        }

        /// <summary>
        ///     Returns a <see cref="Or" /> between a list of <see cref="Constraint" />s and another 
        ///     <see cref="Constraint" /> that represents two
        ///     conflicted constraints.
        /// </summary>
        /// <param name="constraintGroup">The first <see cref="Constraint" />.</param>
        /// <param name="constraint2">The second <see cref="Constraint" />.</param>
        /// <returns>
        ///     The <see cref="Or" /> between the two <see cref="Constraint" />s representing a conflicted
        ///     restiction.
        /// </returns>
        public static Or operator |(List<Constraint> constraintGroup, Constraint constraint2)
        {
            // Takes a list as the left operand so chains such as a | b | c can extend a group when
            // the left side is a List; the Or type handles the grouping.
            return new Or(constraintGroup, constraint2);
        }

        /// <summary>
        ///     Returns a <see cref="Not" /> representing the negation of the input <see cref="Constraint" />.
        /// </summary>
        /// <param name="constraint">The input <see cref="Constraint" />.</param>
        /// <returns></returns>
        public static Not operator !(Constraint constraint)
        {
            return new Not(constraint);
        }

        /// <summary>
        /// Defines a conditional constraint.
        /// </summary>
        /// <param name="condition">The condition of the conditional constraint.</param>
        /// <returns>The Where Constraint.</returns>
        public Where Where(Constraint condition)
        {
            // Passes the negated condition to Where, so the constraint is enforced when the
            // condition holds and relaxed otherwise.
            return new Where(!condition, this);
        }

        /// <summary>
        /// The HashSet ignores duplicate registrations, so each model is notified once per bound
        /// change.
        /// </summary>
        internal HashSet<ICanTrackPropertyChangesInConstraints> RegisteredModels { get; set; }

        void ICanAsAConstraintRegisterAModel.Unregister(ICanTrackPropertyChangesInConstraints model)
        {
            // Throws NullReferenceException if no model was ever registered, because the set is
            // created only by Register.
            RegisteredModels.Remove(model);
        }

        /// <summary>
        ///     Registers a model that tracks this constraint.
        /// </summary>
        /// <param name="model"></param>
        void ICanAsAConstraintRegisterAModel.Register(ICanTrackPropertyChangesInConstraints model)
        {
            // The set is created lazily, so constraints that are never added to a model never
            // allocate one.
            if (RegisteredModels == null)
                RegisteredModels = new HashSet<ICanTrackPropertyChangesInConstraints>();
            RegisteredModels.Add(model);
        }
    }
}
