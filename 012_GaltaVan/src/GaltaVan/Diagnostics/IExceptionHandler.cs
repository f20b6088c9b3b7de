using System;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Handles the exceptions of a part of the application that reports them its own way.
    /// </summary>
    public interface IExceptionHandler
    {
        /// <summary>
        /// Returns true when the exception has been handled.
        /// </summary>
        bool HandleException(Exception e, UnexpectedExceptionAction unexpectedExceptionAction);

        void UnhandledException(Exception e);
    }
}
