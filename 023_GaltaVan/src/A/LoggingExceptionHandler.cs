/*
 * Decides what happens to an exception reported by other code. Communication exceptions are logged
 * as errors and reported as handled. Any other exception is rethrown, passed to the global
 * exception manager, or left unhandled, depending on the action the caller asks for.
 */
#nullable enable
using System;
using GaltaVan.Diagnostics;

namespace A
{
    /// <summary>
    /// Error handler that logs communication errors to a configurable logger
    /// and handles other errors according to the requested action.
    /// </summary>
    internal class LoggingExceptionHandler : IExceptionHandler
    {
        ILogger logger;

        internal LoggingExceptionHandler(ILogger logger)
        {
            this.logger = logger;
        }

        public virtual bool HandleException(Exception e, UnexpectedExceptionAction unexpectedExceptionAction)
        {
            // This check comes before the switch, so a communication exception is logged and
            // reported handled whatever action was requested.
            if (e is System.ServiceModel.CommunicationException)
            {
                logger.Error("Communication exception occurred.", e);
                return true;
            }

            switch (unexpectedExceptionAction)
            {
                case UnexpectedExceptionAction.Throw:
                {
                    throw e;
                }
                case UnexpectedExceptionAction.UnhandledException:
                {
                    UnhandledException(e);
                    return true;
                }
            }

            // Any action value other than Throw or UnhandledException falls through to here, and
            // false tells the caller the exception was not handled.
            return false;
        }

        /// <summary>
        /// This is virtual, so a derived handler can replace where unexpected exceptions are sent.
        /// </summary>
        public virtual void UnhandledException(Exception e)
        {
            ExceptionManager.UnexpectedException(e);
        }
    }
}
