/*
 * Exception type carrying a message and the exception it wraps.
 */
using System;

namespace SharedPresentation
{
    public class WrappedException : Exception
    {
        /// <summary>
        /// Internal, so only this assembly can create instances.
        /// </summary>
        internal WrappedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
