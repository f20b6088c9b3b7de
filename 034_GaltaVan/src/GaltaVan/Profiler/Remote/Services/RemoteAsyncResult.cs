using System;

namespace GaltaVan.Profiler.Remote.Services
{
    /// <summary>
    /// How a remote asynchronous operation ended, sent back to the client with the operation:
    /// cancelled, failed with an error, or completed with a result (null for operations without
    /// one).
    /// </summary>
    [Serializable]
    public class RemoteAsyncResult
    {
        private readonly bool isCanceled;
        private readonly Exception error;
        private readonly object result;

        public RemoteAsyncResult(object result)
        {
            this.result = result;
        }

        public RemoteAsyncResult(Exception error)
        {
            this.error = error;
            this.isCanceled = error is OperationCanceledException;
        }

        public bool IsCanceled
        {
            get { return this.isCanceled; }
        }

        public Exception Error
        {
            get { return this.error; }
        }

        public object Result
        {
            get { return this.result; }
        }

        /// <summary>
        /// The exception to raise on the client for an error of the remote operation: a profiler
        /// error keeps its kind and message, any other error becomes a profiler error with the
        /// remote error as its inner exception.
        /// </summary>
        public static Exception CreateException(Exception error)
        {
            if (error == null)
                throw new ArgumentNullException("error");

            ProfilerAttachException attachError = error as ProfilerAttachException;
            if (attachError != null)
                return new ProfilerAttachException(attachError.Message, attachError.Error);

            return new ProfilerException(error.Message, error);
        }
    }
}
