using System.Collections.Generic;

namespace Optimization.Solver.MOPS
{	
	/// <summary>
	/// One coefficient of a linear expression. VariableIndex is the 1-based MOPS column number.
	/// </summary>
	internal  struct MOPSTerm
	{
		public int VariableIndex;
		public double Factor;
		
		public MOPSTerm(int variableIndex, double factor)
		{
			VariableIndex = variableIndex;
			Factor = factor;
		}
	}

	/// <summary>
	/// This class is the equivalent to an expression of the form Coefficient*Variable + Coefficient*Variable + ...
	/// </summary>
	internal class MOPSTermList
	{
		public List<MOPSTerm> TermList = new List<MOPSTerm>();
		/// <summary>
		/// Sum of the constant parts. The solver subtracts it from constraint bounds and adds it to
		/// the reported objective value.
		/// </summary>
		public double Constant = 0;

		public void AddTerm(int variableIndex, double factor)
		{
			MOPSTerm term = new MOPSTerm(variableIndex, factor);
			TermList.Add(term);
		}
		
		public void AddTerm(MOPSTerm mterm)
		{
			TermList.Add(mterm);
		}
	}
}
