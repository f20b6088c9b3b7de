namespace GaltaVan.Threading
{
    using GaltaVan.Diagnostics;
    using System;
    using System.Threading.Tasks;

    internal static class TaskExtensions
    {
        /// <summary>
        /// Ignores the specified task.
        /// </summary>
        internal static void Forget(this System.Threading.Tasks.Task task)
        {
            // This method is used to mark a Task returning method as properly handled, e.g. when it's started as a "background" task or
            // an async method is called in a synchronous way. It basically has no functionality.
        }

        internal static void Forget(this System.Threading.Tasks.Task task, Action<Exception> exceptionHandler)
        {
            // Runs the handler only when the task faults; cancellation and success are ignored.
            // The handler gets the whole AggregateException.
            task.ContinueWith(t => exceptionHandler(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// For handlers such as ExceptionManager.UnexpectedException that answer whether the
        /// exception should go on; nobody observes the continuation, so the answer is dropped.
        /// </summary>
        internal static void Forget(this System.Threading.Tasks.Task task, Func<Exception, bool> exceptionHandler)
        {
            task.ContinueWith(t => exceptionHandler(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        internal static void Forget(this System.Threading.Tasks.Task task, IExceptionHandler exceptionHandler)
        {
            // Unexpected exceptions are asked to be rethrown, which happens on a continuation
            // thread nobody observes.
            task.ContinueWith(t => exceptionHandler.HandleException(t.Exception, UnexpectedExceptionAction.RethrowUnexpected), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Blocks until the task has ended; its exception, if any, is thrown as it is.
        /// </summary>
        internal static void AwaiterResult(System.Threading.Tasks.Task task)
        {
            task.GetAwaiter().GetResult();
        }

        internal static TResult AwaiterResult<TResult>(Task<TResult> task)
        {
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The await continues on the caller's synchronization context.
        /// </summary>
        internal static System.Runtime.CompilerServices.ConfiguredTaskAwaitable WithContext(this System.Threading.Tasks.Task task)
        {
            return task.ConfigureAwait(true);
        }

        internal static System.Runtime.CompilerServices.ConfiguredTaskAwaitable<TResult> WithContext<TResult>(this Task<TResult> task)
        {
            return task.ConfigureAwait(true);
        }

        /// <summary>
        /// The await continues on any thread, not on the caller's synchronization context.
        /// </summary>
        internal static System.Runtime.CompilerServices.ConfiguredTaskAwaitable ContextFree(this System.Threading.Tasks.Task task)
        {
            return task.ConfigureAwait(false);
        }

        internal static System.Runtime.CompilerServices.ConfiguredTaskAwaitable<TResult> ContextFree<TResult>(this Task<TResult> task)
        {
            return task.ConfigureAwait(false);
        }

        internal static TResult GetSyncResult<TResult>(this Task<TResult> task)
        {
            // Never blocks: a task that has not finished throws instead of waiting on Result.
            task.ExpectCompleted();
            return task.Result;
        }

        internal static void ExpectCompleted(this System.Threading.Tasks.Task task)
        {
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    return;

                case TaskStatus.Canceled:
                    throw new OperationCanceledException();

                case TaskStatus.Faulted:
                    // Rethrows the first inner exception so callers see the original error type
                    // rather than an AggregateException.
                    if (task.Exception.InnerExceptions.Count > 0)
                    {
                        throw task.Exception.InnerExceptions[0];
                    }
                    else
                    {
                        throw task.Exception;
                    }
                default:
                    // Covers every status before completion, such as Created, WaitingToRun or
                    // Running.
                    throw new InvalidOperationException("Synchronous task is not completed.");
            }
        }
    }
}
