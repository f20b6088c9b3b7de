/*
 * Defines an exception type that carries a message and a wrapped inner exception.
 */
using System;

namespace ProfilerUi
{
    public class WrappedException : Exception
    {
        /// <summary>
        /// Being internal, only code in this assembly can construct it.
        /// </summary>
        internal WrappedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
