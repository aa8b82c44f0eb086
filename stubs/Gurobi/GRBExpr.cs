// Stand-in for the Gurobi .NET API: linear and quadratic expressions over GRBVar.
using System.Collections.Generic;
using System.Linq;

namespace Gurobi
{
    public abstract class GRBExpr
    {
    }

    public class GRBLinExpr : GRBExpr
    {
        /// <summary>
        /// Here the constant and terms are internal, and the class has no Size, GetVar, GetCoeff or
        /// Constant to read them back, unlike Gurobi's GRBLinExpr, which exposes these.
        /// </summary>
        internal double Constant;
        internal readonly List<KeyValuePair<GRBVar, double>> Terms = new List<KeyValuePair<GRBVar, double>>();

        public GRBLinExpr()
        {
        }

        public GRBLinExpr(double constant)
        {
            Constant = constant;
        }

        public static implicit operator GRBLinExpr(double constant)
        {
            return new GRBLinExpr(constant);
        }

        public void AddTerm(double coefficient, GRBVar variable)
        {
            Terms.Add(new KeyValuePair<GRBVar, double>(variable, coefficient));
        }

        public void Add(GRBLinExpr expression)
        {
            MultAdd(1, expression);
        }

        public void MultAdd(double multiplier, GRBLinExpr expression)
        {
            Constant += multiplier * expression.Constant;
            Terms.AddRange(expression.Terms.Select(term => new KeyValuePair<GRBVar, double>(term.Key, multiplier * term.Value)).ToList());
        }

        public static GRBQuadExpr operator *(GRBLinExpr expression, GRBVar variable)
        {
            var product = new GRBQuadExpr();
            product.Linear.AddTerm(expression.Constant, variable);
            foreach (var term in expression.Terms)
                product.Quadratic.Add(new KeyValuePair<GRBVar[], double>(new[] { term.Key, variable }, term.Value));
            return product;
        }
    }

    public class GRBQuadExpr : GRBExpr
    {
        internal readonly GRBLinExpr Linear = new GRBLinExpr();
        internal readonly List<KeyValuePair<GRBVar[], double>> Quadratic = new List<KeyValuePair<GRBVar[], double>>();

        public void Add(GRBQuadExpr expression)
        {
            Linear.Add(expression.Linear);
            Quadratic.AddRange(expression.Quadratic);
        }

        public void Add(GRBLinExpr expression)
        {
            Linear.Add(expression);
        }

        public static implicit operator GRBQuadExpr(GRBLinExpr expression)
        {
            var quadratic = new GRBQuadExpr();
            quadratic.Linear.Add(expression);
            return quadratic;
        }

        public static GRBQuadExpr operator *(GRBQuadExpr expression, double factor)
        {
            var product = new GRBQuadExpr();
            product.Linear.MultAdd(factor, expression.Linear);
            product.Quadratic.AddRange(expression.Quadratic.Select(term => new KeyValuePair<GRBVar[], double>(term.Key, factor * term.Value)));
            return product;
        }
    }
}
