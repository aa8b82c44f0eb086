// Stand-in for ILOG.Concert: the modelling objects the CPLEX adapters use. Every expression is held as
// a constant, linear terms and (for products of two variables) quadratic terms.
using System.Collections.Generic;
using System.Linq;

namespace ILOG.Concert
{
    public interface IAddable
    {
    }

    public interface INumExpr
    {
    }

    public interface INumVar : INumExpr, IAddable
    {
        double LB { get; set; }
        double UB { get; set; }
        string Name { get; }
        NumVarType Type { get; }
    }

    /// <summary>
    /// This stub declares only AddTerm, unlike ILOG.Concert's ILinearNumExpr, which also has
    /// members such as AddTerms and Constant.
    /// </summary>
    public interface ILinearNumExpr : INumExpr
    {
        void AddTerm(double coefficient, INumVar variable);
    }

    /// <summary>
    /// This stub's range has no Expr to read its expression back, unlike ILOG.Concert's IRange.
    /// </summary>
    public interface IRange : IAddable
    {
        double LB { get; set; }
        double UB { get; set; }
        string Name { get; }
    }

    public interface IObjective : IAddable
    {
    }

    public interface IConversion : IAddable
    {
    }

    public sealed class NumVarType
    {
        public static readonly NumVarType Float = new NumVarType("Float");
        public static readonly NumVarType Int = new NumVarType("Int");
        public static readonly NumVarType Bool = new NumVarType("Bool");

        private readonly string _name;

        private NumVarType(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    public sealed class ObjectiveSense
    {
        public static readonly ObjectiveSense Minimize = new ObjectiveSense();
        public static readonly ObjectiveSense Maximize = new ObjectiveSense();
    }

    /// <summary>
    /// constant + Σ coefficient·variable + Σ coefficient·variable·variable.
    /// </summary>
    internal class NumExpr : ILinearNumExpr
    {
        internal double Constant;
        internal readonly List<KeyValuePair<NumVar, double>> Linear = new List<KeyValuePair<NumVar, double>>();
        internal readonly List<KeyValuePair<NumVar[], double>> Quadratic = new List<KeyValuePair<NumVar[], double>>();

        public void AddTerm(double coefficient, INumVar variable)
        {
            Linear.Add(new KeyValuePair<NumVar, double>((NumVar)variable, coefficient));
        }

        internal static NumExpr Of(INumExpr expression)
        {
            var variable = expression as NumVar;
            if (variable == null)
                return (NumExpr)expression;
            var term = new NumExpr();
            term.AddTerm(1, variable);
            return term;
        }

        internal NumExpr Scaled(double factor)
        {
            var scaled = new NumExpr { Constant = factor * Constant };
            scaled.Linear.AddRange(Linear.Select(term => new KeyValuePair<NumVar, double>(term.Key, factor * term.Value)));
            scaled.Quadratic.AddRange(Quadratic.Select(term => new KeyValuePair<NumVar[], double>(term.Key, factor * term.Value)));
            return scaled;
        }
    }

    internal class NumVar : INumVar
    {
        internal NumVarType Converted;

        public double LB { get; set; }
        public double UB { get; set; }
        public string Name { get; internal set; }
        public NumVarType Type { get; internal set; }

        /// <summary>
        /// The type after the conversions added to the model.
        /// </summary>
        internal bool IsInteger
        {
            get { return (Converted ?? Type) != NumVarType.Float; }
        }
    }

    internal class NumRange : IRange
    {
        internal NumExpr Expression;

        public double LB { get; set; }
        public double UB { get; set; }
        public string Name { get; internal set; }
    }

    internal class Objective : IObjective
    {
        internal ObjectiveSense Sense;
        internal NumExpr Expression;
    }

    internal class Conversion : IConversion
    {
        internal NumVar Variable;
        internal NumVarType Type;
    }

    internal class SOS : IAddable
    {
        internal NumVar[] Members;
        internal int Type;
    }
}
