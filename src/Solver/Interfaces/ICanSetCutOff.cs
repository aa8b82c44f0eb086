using System;
using Optimization.Interfaces;

namespace Optimization.Solver.Interfaces
{
    /// <summary>
    /// Same shape as the Cplex124 interface but a distinct type, so the two are not
    /// interchangeable.
    /// </summary>
    public interface ICanSetCutOff : ISolver
    {
        Func<double> SetCutOff { get; set; }
    }
}
