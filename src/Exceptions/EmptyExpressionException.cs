using System;
using System.Xml.Serialization;
using System.Diagnostics.Contracts;

namespace Optimization.Exceptions
{
    /// <summary>
    /// Carries only the default message, since its constructor passes nothing to the base.
    /// </summary>
    internal class EmptyExpressionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the EmptyExpressionException class.
        /// </summary>
        public EmptyExpressionException()
            : base()
        {
        }
    }
}
