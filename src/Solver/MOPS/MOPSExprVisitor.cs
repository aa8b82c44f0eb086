/*
 * Flattens a linear expression into a MOPSTermList: pairs of coefficient and 1-based column index,
 * plus one summed constant. The MOPS solver turns these into sparse matrix entries, objective
 * coefficients and shifted bounds. Visit checks linearity, starts a fresh list and dispatches on
 * node type. VisitPlus recurses, so nested sums land in the same list.
 */
using System;
using System.Collections.Generic;
using Optimization.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Solver.MOPS
{
    /// <summary>
    /// MOPS Expression Visitor
    ///  - Visits all Terms in a Plus, Times or IConstant Expression
    /// </summary>
	internal class MOPSExprVisitor : IExpressionVisitor<MOPSTermList>
	{
		private Dictionary<string, int> _variablesInMOPS;
		private MOPSTermList _mtermList;

        /// <summary>
        /// Creates a new visitor for MOPS
        /// </summary>
		public MOPSExprVisitor(Dictionary<string, int> variablesInMOPS)
		{
			_variablesInMOPS = variablesInMOPS;
		}

        public MOPSTermList Visit(Expression exp)
		{
			if (!exp.isLinear)
				throw new ApplicationException("Model contains non-linear expression. MOPS can only solve linear models.");

			// A new list for each Visit call leaves lists returned by earlier calls untouched; the
			// solver keeps one per constraint.
			_mtermList = new MOPSTermList();

			if (exp is IPlus)
				VisitPlus(exp as IPlus);
			else if (exp is ITimes)
	            VisitTimes(exp as ITimes);
			else if (exp is ConstantExpression)
	            VisitConstant(exp as ConstantExpression);
			else if (exp is Term)
	            VisitTerm(exp as Term);
			else
				throw new ArgumentException("Expression type mismatch: Type of the expression is " + exp.GetType() + ".");

			return _mtermList;
		}

        private void VisitTerm(Term term)
		{
			MOPSTerm mterm = new MOPSTerm();
			mterm.Factor = term.Factor;
            mterm.VariableIndex = _variablesInMOPS[term.Variable.Name];
			
			_mtermList.AddTerm(mterm);
		}

        private void VisitConstant(ConstantExpression constantExpression)
		{
			_mtermList.Constant += constantExpression.Constant;
		}

		private void VisitTimes(ITimes times)
		{
			throw new NotImplementedException("Times expression evaluation not yet ready.");
		}

		private void VisitPlus(IPlus plus)
		{

			// Terms are appended, not merged: (2x + 3) + (4x + 1) gives separate entries 2x and
			// 4x, with Constant 4.
			foreach (var exp in plus.Expressions)
			{
				if (!exp.isLinear)
					throw new ApplicationException("Model contains non-linear expression. MOPS can only solve linear models.");

				if (exp is IPlus)
					VisitPlus(exp as IPlus);
				else if (exp is ITimes)
		            VisitTimes(exp as ITimes);
				else if (exp is ConstantExpression)
		            VisitConstant(exp as ConstantExpression);
				else if (exp is Term)
		            VisitTerm(exp as Term);
			}
		}

	}
}
