using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// The outcome of an operation: success, or the error it failed with. A cancelled operation
    /// holds an OperationCanceledException.
    /// </summary>
    [Serializable]
    public class AsyncResult
    {
        private readonly Exception error;

        public AsyncResult()
        {
        }

        public AsyncResult(Exception error)
        {
            this.error = error;
        }

        public Exception Error => error;

        public bool IsCanceled => error is OperationCanceledException;

        public bool HasResult => error == null;
    }
}
