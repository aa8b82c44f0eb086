using System;

namespace Optimization.Solver
{
    /// <summary>
    /// Names a solver adapter, its version and the type of its configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SolverAttribute : Attribute
    {
        public string SolverName { get; set; }
        public string Version { get; set; }
        public Type SolverConfiguration { get; set; }
    }
}
