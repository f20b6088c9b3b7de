/*
 * Exception that pairs a message with the exception it wraps.
 */
using System;

namespace Profiler.Views
{
    public class WrappedException : Exception
    {
        /// <summary>
        /// Internal constructor: only this assembly can create instances.
        /// </summary>
        internal WrappedException(String message, Exception innerException) : base(message, innerException) { }
    }
}
