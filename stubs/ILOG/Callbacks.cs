// Stand-in for ILOG.CPLEX.Cplex's nested types: the aborter, the callbacks the adapters derive from,
// branch directions, statuses and parameters.
using System.Linq;
using ILOG.Concert;

namespace ILOG.CPLEX
{
    public partial class Cplex
    {
        public class Aborter
        {
            internal volatile bool Aborted;

            public void Abort()
            {
                Aborted = true;
            }
        }

        public abstract class Callback
        {
            internal Cplex Owner;

            public abstract void Main();

            /// <summary>
            /// Stops the whole solve after this callback.
            /// </summary>
            protected void Abort()
            {
                Owner._abort = true;
            }
        }

        public abstract class MIPInfoCallback : Callback
        {
            protected bool HasIncumbent()
            {
                return Owner._incumbent != null;
            }

            protected double IncumbentObjValue
            {
                get { return Owner._incumbentObjective; }
            }

            protected int Nnodes
            {
                get { return Owner.Nnodes; }
            }

            protected double GetIncumbentValue(INumVar variable)
            {
                return Owner._incumbent[Owner._vars.IndexOf((NumVar)variable)];
            }
        }

        public abstract class MIPCallback : MIPInfoCallback
        {
        }

        public abstract class ControlCallback : MIPCallback
        {
            /// <summary>
            /// The variable's lower bound at the current node.
            /// </summary>
            protected double GetLB(INumVar variable)
            {
                return Owner._node.Lower[Owner._vars.IndexOf((NumVar)variable)];
            }

            protected double GetUB(INumVar variable)
            {
                return Owner._node.Upper[Owner._vars.IndexOf((NumVar)variable)];
            }

            /// <summary>
            /// The objective of the current node's relaxation.
            /// </summary>
            protected double ObjValue
            {
                get { return Owner._nodeObjective; }
            }
        }

        public abstract class BranchCallback : ControlCallback
        {
            /// <summary>
            /// Fills, for each child of the current node, its variables, their new bounds and the
            /// directions; gives the children's objective estimates.
            /// </summary>
            protected double[] GetBranches(INumVar[][] variables, double[][] bounds, BranchDirection[][] directions)
            {
                var children = Owner._children;
                for (var i = 0; i < children.Count && i < variables.Length; i++)
                {
                    variables[i] = children[i].Variables.Select(k => (INumVar)Owner._vars[k]).ToArray();
                    bounds[i] = children[i].Bounds;
                    directions[i] = children[i].Directions;
                }
                // Every child's estimate in this stub is the current node's relaxation objective,
                // where CPLEX gives an estimate for each child.
                return children.Select(child => Owner._nodeObjective).ToArray();
            }

            /// <summary>
            /// Drops the current node: its children are not searched.
            /// </summary>
            protected void Prune()
            {
                Owner._prune = true;
            }

            protected int Nremainingnodes
            {
                get { return Owner._open.Count; }
            }
        }

        public sealed class BranchDirection
        {
            public static readonly BranchDirection Up = new BranchDirection();
            public static readonly BranchDirection Down = new BranchDirection();
        }

        public sealed class Status
        {
            public static readonly Status Optimal = new Status("Optimal");
            public static readonly Status Feasible = new Status("Feasible");
            public static readonly Status Infeasible = new Status("Infeasible");
            public static readonly Status Unbounded = new Status("Unbounded");
            public static readonly Status Unknown = new Status("Unknown");

            private readonly string _name;

            private Status(string name)
            {
                _name = name;
            }

            public override string ToString()
            {
                return _name;
            }
        }

        public sealed class DoubleParam
        {
            public static readonly DoubleParam TiLim = new DoubleParam();
            public static readonly DoubleParam EpGap = new DoubleParam();
            public static readonly DoubleParam EpAGap = new DoubleParam();
            public static readonly DoubleParam EpOpt = new DoubleParam();
            public static readonly DoubleParam TreLim = new DoubleParam();
            public static readonly DoubleParam CutUp = new DoubleParam();
            public static readonly DoubleParam CutLo = new DoubleParam();
        }
    }
}
