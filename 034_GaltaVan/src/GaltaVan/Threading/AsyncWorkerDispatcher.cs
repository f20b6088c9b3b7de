using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Runs workers: each execution gets a thread of its own, at the worker's priority.
    /// </summary>
    internal static class AsyncWorkerDispatcher
    {
        /// <summary>
        /// Starts executing <paramref name="worker"/>.
        /// </summary>
        internal static void BeginExecute(AsyncWorkerBase worker)
        {
            worker.Start();
            Thread thread = new Thread(() => worker.ExecuteOperation());
            thread.IsBackground = true;
            thread.Priority = worker.Priority;
            thread.Name = "AsyncWorker";
            thread.Start();
        }

        /// <summary>
        /// Executes a worker whose child operations have all finished.
        /// </summary>
        internal static void DispatchFinished(AsyncWorkerBase worker)
        {
            BeginExecute(worker);
        }
    }
}
