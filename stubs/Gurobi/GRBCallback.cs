// Stand-in for the Gurobi .NET API: the callback a model calls while it solves.
using System.Collections.Generic;
using System.Linq;

namespace Gurobi
{
    public abstract class GRBCallback
    {
        protected int where;
        private Dictionary<int, object> _info;

        protected abstract void Callback();

        internal void Call(int where, Dictionary<int, object> info)
        {
            this.where = where;
            _info = info;
            Callback();
        }

        protected double GetDoubleInfo(int what)
        {
            object value;
            if (!_info.TryGetValue(what, out value) || !(value is double))
                throw new GRBException("No double information " + what + " here.");
            return (double)value;
        }

        protected string GetStringInfo(int what)
        {
            object value;
            if (!_info.TryGetValue(what, out value) || !(value is string))
                throw new GRBException("No string information " + what + " here.");
            return (string)value;
        }

        /// <summary>
        /// Gives each variable's stored value, or NaN where it has none; Gurobi instead returns the
        /// new solution of the current MIPSOL event.
        /// </summary>
        protected double[] GetSolution(GRBVar[] variables)
        {
            return variables.Select(variable => variable.Value ?? double.NaN).ToArray();
        }
    }
}
