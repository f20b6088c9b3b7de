/*
 * Internal sealed exception carrying a message, optionally wrapping the exception that caused it.
 */
namespace NetMemProfilerBase
{
    using System;

    internal sealed class ProfilerException : Exception
    {
        internal ProfilerException(string message) : base(message)
        {
        }

        internal ProfilerException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
