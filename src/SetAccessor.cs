using System;
using System.Collections.Generic;
using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    /// Pairs a set of S values with a function that reads an S from a T, such as a fuel's energy
    /// per liter. Both are stored as given, without null checks.
    /// </summary>
    internal class SetAccessor<T, S> : ISetAccessor<T,S> 
    {
        private readonly IEnumerable<S> _set;
        private readonly Func<T, S> _accessor;
        #region ISetAccessor Members

        /// <summary>
        /// Gets the set associated with this accessor
        /// </summary>
        /// <value>The set.</value>
        public IEnumerable<S> Set
        {
            get { return _set; }
        }

        /// <summary>
        /// Gets the accessor.
        /// </summary>
        /// <value>The accessor.</value>
        public Func<T, S> Accessor
        {
            get { return _accessor; }
        }


        /// <summary>
        /// Creates an accessor that accesses attributes of IEnumerable T
        /// e.g. a fuel set may contain properties like "Tax function" or "Energy per Liter"
        /// </summary>
        /// <param name="set">The set.</param>
        /// <param name="accessor">The accessor.</param>
        public SetAccessor(IEnumerable<S> set, Func<T, S> accessor)
        {
            _set = set;
            _accessor = accessor;
        }

        #endregion
    }
}
