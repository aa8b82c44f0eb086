using System;

namespace Optimization.Solver.Interfaces
{
    /// <summary>
    /// A lightweight callback function interface.
    /// 
    /// Solver may provide information via the registered callback function.
    /// </summary>
    public interface IStatus<T>
    {
        /// <summary>
        /// Null until subscribed, so it must be raised through a null check.
        /// </summary>
        event Action<T> Status;
    }
}
