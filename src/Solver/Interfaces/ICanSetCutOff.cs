/*
 * Solver extension that takes its cutoff as a settable Func<double> instead of a number.
 */
using System;
using Optimization.Interfaces;

namespace Optimization.Solver.Interfaces
{
    public interface ICanSetCutOff : ISolver
    {
        Func<double> SetCutOff { get; set; }
    }
}
