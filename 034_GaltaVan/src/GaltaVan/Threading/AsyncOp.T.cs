using System;
using System.Threading.Tasks;

namespace GaltaVan.Threading
{
    /// <summary>
    /// An operation that completes with a value of type <typeparamref name="T"/>.
    /// </summary>
    public partial class AsyncOp<T> : AsyncOp
    {
        public AsyncOp(Task<T> task, OpInfo opInfo = null)
            : base(task, opInfo)
        {
        }

        /// <summary>
        /// Creates an operation whose task fills <paramref name="partialResult"/> as it goes, so
        /// that <see cref="Stop"/> can end it with the result gathered so far.
        /// </summary>
        public AsyncOp(Task<T> task, OpInfo opInfo, T partialResult)
            : base(task, opInfo)
        {
            this.partialResult = partialResult;
        }

        protected AsyncOp(OpInfo opInfo, EventInvoker invoker, object userState)
            : base(opInfo, invoker, userState)
        {
        }

        /// <summary>
        /// An operation that has already completed with <paramref name="result"/>.
        /// </summary>
        public static AsyncOp<T> FromResult(T result)
        {
            return new AsyncOp<T>(System.Threading.Tasks.Task.FromResult(result));
        }

        private volatile bool stopped;
        private T partialResult;

        public new event OperationCompletedEventHandler<T> Completed;

        /// <summary>
        /// Ends the operation early: its work is cancelled, but the operation completes with the
        /// result gathered so far instead of as cancelled.
        /// </summary>
        public void Stop()
        {
            this.stopped = true;
            Cancel();
        }

        public new AsyncResult<T> AsyncResult => (AsyncResult<T>)base.AsyncResult;

        /// <summary>
        /// The value, or the default value unless the operation has a result.
        /// </summary>
        public T Result
        {
            get
            {
                AsyncResult<T> res = AsyncResult;
                return res != null ? res.Result : default(T);
            }
        }

        public new Task<AsyncResult<T>> GetResultAsync()
        {
            return base.GetResultAsync().ContinueWith(t => (AsyncResult<T>)t.Result, TaskContinuationOptions.ExecuteSynchronously);
        }

        public void GetResult(Action<AsyncResult<T>> callback)
        {
            base.GetResult(res => callback((AsyncResult<T>)res));
        }

        protected override void RaiseCompleted(EventInvoker invoker, OperationCompletedEventArgs e)
        {
            base.RaiseCompleted(invoker, e);
            invoker.RaiseEvent(Completed, this, e);
        }

        protected override OperationCompletedEventArgs CreateCompletedEventArgs()
        {
            return new OperationCompletedEventArgs<T>(this);
        }

        protected override AsyncResult CreateResult(Task task)
        {
            Exception error = GetTaskError(task);
            if (error is OperationCanceledException && this.stopped)
                return new AsyncResult<T>(this.partialResult);
            return error != null ? CreateErrorResult(error) : new AsyncResult<T>(((Task<T>)task).Result);
        }

        protected override AsyncResult CreateErrorResult(Exception error)
        {
            return new AsyncResult<T>(error);
        }
    }
}
