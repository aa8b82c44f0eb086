// Stand-in for the Gurobi .NET API: a variable and a linear constraint of a GRBModel, with their attributes.
using System;

namespace Gurobi
{
    public class GRBVar
    {
        internal string Name;
        internal double LB;
        internal double UB;
        internal double Start = double.NaN;
        internal char VType;
        internal double? Value;
        internal int IISLB;
        internal int IISUB;

        public double Get(GRB.DoubleAttr attribute)
        {
            switch (attribute)
            {
                case GRB.DoubleAttr.LB:
                    return LB;
                case GRB.DoubleAttr.UB:
                    return UB;
                case GRB.DoubleAttr.Start:
                    return Start;
                case GRB.DoubleAttr.X:
                case GRB.DoubleAttr.Xn:
                    if (Value == null)
                        throw new GRBException("Unable to retrieve attribute '" + attribute + "': no solution.");
                    return Value.Value;
            }
            throw new GRBException("Unknown variable attribute " + attribute);
        }

        /// <summary>
        /// Only LB, UB and Start can be set in this stub, where Gurobi also lets other attributes,
        /// such as Obj, be set.
        /// </summary>
        public void Set(GRB.DoubleAttr attribute, double value)
        {
            if (attribute == GRB.DoubleAttr.LB)
                LB = value;
            else if (attribute == GRB.DoubleAttr.UB)
                UB = value;
            else if (attribute == GRB.DoubleAttr.Start)
                Start = value;
            else
                throw new GRBException("Attribute " + attribute + " cannot be set on a variable.");
        }

        /// <summary>
        /// Any string attribute gives the variable's name in this stub, where Gurobi returns the
        /// attribute asked for.
        /// </summary>
        public string Get(GRB.StringAttr attribute)
        {
            return Name;
        }

        public int Get(GRB.IntAttr attribute)
        {
            if (attribute == GRB.IntAttr.IISLB)
                return IISLB;
            if (attribute == GRB.IntAttr.IISUB)
                return IISUB;
            throw new GRBException("Unknown variable attribute " + attribute);
        }

        /// <summary>
        /// Any char attribute sets the variable type in this stub, where Gurobi sets the attribute
        /// named.
        /// </summary>
        public void Set(GRB.CharAttr attribute, char value)
        {
            VType = value;
        }

        public static GRBLinExpr operator *(double coefficient, GRBVar variable)
        {
            var expression = new GRBLinExpr();
            expression.AddTerm(coefficient, variable);
            return expression;
        }
    }

    public class GRBConstr
    {
        internal string Name;
        internal GRBLinExpr Expression;
        internal char Sense;
        internal double Rhs;
        internal double? Pi;
        internal int IIS;

        public string Get(GRB.StringAttr attribute)
        {
            return Name;
        }

        public double Get(GRB.DoubleAttr attribute)
        {
            if (attribute == GRB.DoubleAttr.RHS)
                return Rhs;
            if (attribute == GRB.DoubleAttr.Pi && Pi != null)
                return Pi.Value;
            throw new GRBException("Unable to retrieve attribute '" + attribute + "'.");
        }

        public int Get(GRB.IntAttr attribute)
        {
            if (attribute == GRB.IntAttr.IISConstr)
                return IIS;
            throw new GRBException("Unknown constraint attribute " + attribute);
        }

        public void Set(GRB.DoubleAttr attribute, double value)
        {
            if (attribute != GRB.DoubleAttr.RHS)
                throw new GRBException("Attribute " + attribute + " cannot be set on a constraint.");
            Rhs = value;
        }
    }
}
