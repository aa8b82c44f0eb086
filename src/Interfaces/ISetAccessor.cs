using System;
using System.Collections.Generic;

namespace Optimization.Interfaces
{
    /// <summary>
    /// Set accessor interface.
    /// </summary>
    /// <typeparam name="T">T must be a subclass of IModel (such as Model).</typeparam>
    /// <typeparam name="S">S must be a subclass of IVariable (such as Variable).</typeparam>
    public interface ISetAccessor<T, out S>
    {
        /// <summary>
        /// Elements the accessor is applied over.
        /// </summary>
        IEnumerable<S> Set { get; }

        /// <summary>
        /// Maps a model to an element of type S.
        /// </summary>
        Func<T, S> Accessor { get; }
    }
}
