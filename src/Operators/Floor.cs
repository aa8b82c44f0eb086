/*
 * Declares a floor node over exactly one child expression, marked as neither linear nor
 * linearity-preserving. It holds a settable representing variable but defines no evaluation here.
 */
using System.Runtime.Serialization;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Operators
{
    [DataContract]
	public sealed class Floor : OperatorExpression, IFloor
    {
		private IVariable representingVariable;

		public IVariable RepresentingVariable
		{
			get { return representingVariable; }
			set
			{
				representingVariable = value;
			}
		}

		/// <summary>
		/// The single argument is wrapped in a one-element array for the base constructor.
		/// </summary>
		public Floor(Expression expression) : base(new[] { expression })
		{
		}

		public override bool isLinear
		{
			get
			{
				return false;
			}
		}

		public override bool PreservesLinearity
		{
			get
			{
				return false;
			}
		}
	}
}
