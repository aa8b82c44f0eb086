using System.Collections.Generic;
using System.Collections.ObjectModel;
using Optimization.Interfaces;

namespace Optimization.Operators.Interfaces
{
    /// <summary>
    /// Operands of an operator node, read-only through this collection.
    /// </summary>
    public interface IOperatorExpression
    {
        ReadOnlyCollection<Expression> Expressions
        {
            get;
        }
    }

    /// <summary>
    /// PreservesLinearity tells whether linear operands give a linear result.
    /// </summary>
    public interface IOperator
    {
        bool PreservesLinearity { get; }
        /// <summary>
        /// variableValues is keyed by variable name.
        /// </summary>
        double Evaluate(IEnumerable<Expression> expressions, IDictionary<string, double> variableValues);
    }

    /// <summary>
    /// Max, Min and Abs are linearized with an auxiliary variable and a big-M constant. BigM must
    /// cover the operands' range, and larger values cost precision.
    /// </summary>
    public interface IMax : IOperatorExpression
    {
        /// <summary>
        /// Auxiliary bigM variable required for formulation.
        /// </summary>
        IVariable RepresentingVariable { get; set; }

        /// <summary>
        ///  Big M value increases/decreases precision.
        /// </summary>
        double BigM { get; set; }
    }

    public interface IMin : IOperatorExpression
    {
        /// <summary>
        /// Auxiliary bigM variable required for formulation.
        /// </summary>
        IVariable RepresentingVariable { get; set; }

        /// <summary>
        ///  Big M value increases/decreases precision.
        /// </summary>
        double BigM { get; set; }
    }

    public interface IAbs : IOperatorExpression
    {
        /// <summary>
        /// Auxiliary bigM variable required for formulation.
        /// </summary>
        IVariable RepresentingVariable { get; set; }

        /// <summary>
        /// Big M value increases/decreases precision.
        /// </summary>
        double BigM { get; set; }
    }

    /// <summary>
    /// Floor and Ceil need only the representing variable, with no big-M.
    /// </summary>
    public interface IFloor : IOperatorExpression
    {
        /// <summary>
        /// Auxiliary bigM variable required for formulation.
        /// </summary>
        IVariable RepresentingVariable { get; set; }
    }

    public interface ICeil : IOperatorExpression
    {
        /// <summary>
        /// Auxiliary bigM variable required for formulation.
        /// </summary>
        IVariable RepresentingVariable { get; set; }
    }

    /// <summary>
    /// A sum; its operands are the summands.
    /// </summary>
    public interface IPlus : IOperatorExpression
    {
    }

    /// <summary>
    /// A product; its operands are the factors.
    /// </summary>
    public interface ITimes : IOperatorExpression
    {
    }

    /// <summary>
    /// A disjunction of two groups of constraints.
    /// </summary>
    public interface IOr
    {
    }

    /// <summary>
    /// A constraint that holds where its condition holds.
    /// </summary>
    public interface IWhere
    {
    }
}
