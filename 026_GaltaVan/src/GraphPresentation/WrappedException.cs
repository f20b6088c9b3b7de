/*
 * Defines an exception that carries a message and wraps its underlying cause.
 */
using System;

namespace GraphPresentation
{
    public class WrappedException : Exception
    {
        /// <summary>
        /// Internal, so only code in this assembly can create it.
        /// </summary>
        internal WrappedException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
