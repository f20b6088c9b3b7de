using System;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Threading;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Decides how caught exceptions are treated: fatal ones are always rethrown, remoting
    /// failures are told apart, and unexpected ones are logged and handed to the application's
    /// UnhandledException handler.
    /// </summary>
    public static class ExceptionManager
    {
        private static bool handleDomainExceptions = true;

        /// <summary>
        /// Raised by UnexpectedException for exceptions that are not fatal.
        /// </summary>
        public static event ThreadExceptionEventHandler UnhandledException;

        public static ILogger ExceptionLogger { get; set; }

        /// <summary>
        /// Whether the profiler handles the exceptions of its AppDomain; false when it is hosted
        /// by another application, which handles them itself.
        /// </summary>
        public static bool HandleDomainExceptions
        {
            get { return handleDomainExceptions; }
            set { handleDomainExceptions = value; }
        }

        /// <summary>
        /// True for exceptions after which the process cannot go on safely.
        /// </summary>
        public static bool IsFatalException(Exception exception)
        {
            return exception is OutOfMemoryException
                || exception is StackOverflowException
                || exception is ThreadAbortException
                || exception is AccessViolationException;
        }

        /// <summary>
        /// True for failures of the channel to another process.
        /// </summary>
        public static bool IsRemotingException(Exception exception)
        {
            return exception is RemotingException || exception is CommunicationException;
        }

        /// <summary>
        /// The exception that a faulted task stands for: the single inner exception of an
        /// AggregateException, else the exception itself.
        /// </summary>
        public static Exception GetTaskException(Exception exception)
        {
            AggregateException aggregate = exception as AggregateException;
            if (aggregate != null)
            {
                aggregate = aggregate.Flatten();
                if (aggregate.InnerExceptions.Count == 1)
                    return aggregate.InnerExceptions[0];
            }
            return exception;
        }

        /// <summary>
        /// Logs the exception and hands it to UnhandledException. Returns true when the caller
        /// is to rethrow it: when it is fatal, or when no handler is registered.
        /// </summary>
        public static bool UnexpectedException(Exception exception)
        {
            ILogger logger = ExceptionLogger;
            if (logger != null)
                logger.Error("Unexpected exception", exception);

            ThreadExceptionEventHandler handler = UnhandledException;
            if (IsFatalException(exception) || handler == null)
                return true;

            handler(null, new ThreadExceptionEventArgs(exception));
            return false;
        }
    }
}
