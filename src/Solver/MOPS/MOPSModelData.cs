/*
 * Holds one model in the array form passed to the MOPS library and the results read back. Column
 * indices are 1-based, and the bound arrays list the variables first and the constraint rows after
 * them.
 */
using System.Collections.Generic;

using Optimization.Solver.Interfaces;
using Optimization.Operators.Interfaces;

namespace Optimization.Solver.MOPS
{
	internal class MOPSModelData
	{
		public int NVar = 0;
		public int NCon = 0;
		public int NNZ = 0;
		/// <summary>
		/// 1 to minimize, -1 when the objective is maximized.
		/// </summary>
		public int Direction = 1;
		public double ObjFuncConst = 0;

		public int Solstatus;
		public int Phase;
		public double ObjFuncVal;

		public int[] VariableTypes;
		public double[] ObjectiveCoefficients;
		public double[] LowerBounds;
		public double[] UpperBounds;
		public int[] RowIndices;
		public int[] ColumnIndices;
		public double[] NonZeroValues;
		public int[] status;
		public double[] redcost;
		public double[] activities;

		public Dictionary<string, int> variablesInMOPS;
		public List<MOPSTermList> constraintTermLists;
	}
}
