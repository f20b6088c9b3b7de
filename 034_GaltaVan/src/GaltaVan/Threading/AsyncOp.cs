using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Threading
{
    /// <summary>
    /// An operation running in the background: it reports progress, may be cancelled, and
    /// completes once with an <see cref="AsyncResult"/>. Completion callbacks and events are
    /// raised through the operation's <see cref="EventInvoker"/>.
    /// </summary>
    public partial class AsyncOp
    {
        private readonly object syncRoot = new object();
        private readonly OpInfo opInfo;
        private readonly EventInvoker invoker;
        private readonly object userState;
        private readonly TaskCompletionSource<AsyncResult> done = new TaskCompletionSource<AsyncResult>();
        private List<Action<AsyncResult>> callbacks;
        private AsyncResult result;
        private OpProgress currentProgress;
        private bool pending;

        /// <summary>
        /// Creates an operation that completes with <paramref name="task"/>. Cancelling the
        /// operation cancels <paramref name="opInfo"/>, whose token the task is expected to
        /// observe.
        /// </summary>
        public AsyncOp(Task task, OpInfo opInfo = null)
            : this(opInfo, EventInvoker.Global, null)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            task.ContinueWith(t => Finish(CreateCompletedEventArgs(), CreateResult(t)),
                CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        protected AsyncOp(OpInfo opInfo, EventInvoker invoker, object userState)
        {
            this.opInfo = opInfo ?? new OpInfo();
            this.invoker = invoker ?? EventInvoker.Global;
            this.userState = userState;
            this.opInfo.ProgressChanged += (s, e) => OnProgressChanged(this.opInfo.GetProgress());
        }

        /// <summary>
        /// Starts <paramref name="method"/> with a new operation's token and returns the
        /// operation. An exception thrown by the method itself fails the operation.
        /// </summary>
        public static AsyncOp Execute(TaskMethodInvoker method)
        {
            OpInfo opInfo = new OpInfo();
            Task task;
            try
            {
                task = method(opInfo.Token);
            }
            catch (Exception ex)
            {
                task = Task.FromException(ex);
            }
            return new AsyncOp(task, opInfo);
        }

        public static AsyncOp<T> Execute<T>(TaskMethodInvoker<T> method)
        {
            OpInfo opInfo = new OpInfo();
            Task<T> task;
            try
            {
                task = method(opInfo.Token);
            }
            catch (Exception ex)
            {
                task = Task.FromException<T>(ex);
            }
            return new AsyncOp<T>(task, opInfo);
        }

        /// <summary>
        /// Raised once, when the operation has completed.
        /// </summary>
        public event OperationCompletedEventHandler Completed;

        public event OpProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raised when the operation starts or stops waiting for other work to finish.
        /// </summary>
        public event EventHandler PendingChanged;

        public OpInfo OpInfo => opInfo;

        public object UserState => userState;

        /// <summary>
        /// A task that completes (never faulted) when the operation has completed.
        /// </summary>
        public Task Task => done.Task;

        public bool IsCompleted
        {
            get { lock (syncRoot) return result != null; }
        }

        /// <summary>
        /// True while the operation has not completed, i.e. its result is still to come.
        /// </summary>
        public bool HasPendingResult => !IsCompleted;

        public bool HasResult
        {
            get { AsyncResult res = AsyncResult; return res != null && res.HasResult; }
        }

        public bool IsCancelled
        {
            get
            {
                AsyncResult res = AsyncResult;
                return res != null ? res.IsCanceled : opInfo.IsCancelled;
            }
        }

        public Exception Error => AsyncResult?.Error;

        /// <summary>
        /// The outcome, or null before the operation has completed.
        /// </summary>
        public AsyncResult AsyncResult
        {
            get { lock (syncRoot) return result; }
        }

        /// <summary>
        /// True while the operation is queued behind other work.
        /// </summary>
        public bool IsPending
        {
            get { lock (syncRoot) return pending; }
        }

        /// <summary>
        /// Called by the queue holding a pending operation to move it to the front.
        /// </summary>
        internal Action<AsyncOp> PrioritizeHandler { get; set; }

        public OpProgress CurrentProgress
        {
            get { lock (syncRoot) return currentProgress ?? opInfo.GetProgress(); }
        }

        public OpProgress GetProgress() => CurrentProgress;

        public void Cancel()
        {
            if (!IsCompleted)
            {
                opInfo.Cancel();
                OnCancel();
            }
        }

        partial void OnCancel();

        /// <summary>
        /// Asks the queue holding this pending operation to run it next.
        /// </summary>
        public void Prioritize()
        {
            if (IsPending)
                PrioritizeHandler?.Invoke(this);
        }

        public void Wait()
        {
            done.Task.Wait();
        }

        public Task<AsyncResult> GetResultAsync() => done.Task;

        /// <summary>
        /// Calls <paramref name="callback"/> with the outcome once the operation has completed,
        /// at once (through the invoker) when it already has.
        /// </summary>
        public void GetResult(Action<AsyncResult> callback)
        {
            AsyncResult res;
            lock (syncRoot)
            {
                res = result;
                if (res == null)
                {
                    if (callbacks == null)
                        callbacks = new List<Action<AsyncResult>>();
                    callbacks.Add(callback);
                }
            }

            if (res != null)
                invoker.BeginInvokeIfRequired(() => callback(res));
        }

        internal void SetPending(bool pending)
        {
            lock (syncRoot)
            {
                if (this.pending == pending)
                    return;
                this.pending = pending;
            }
            invoker.RaiseEvent(PendingChanged, this, EventArgs.Empty);
        }

        protected void OnProgressChanged(OpProgress progress)
        {
            lock (syncRoot)
                currentProgress = progress;
            invoker.RaiseEvent(ProgressChanged, this, new OpProgressChangedEventArgs(progress));
        }

        /// <summary>
        /// Completes the operation; a null result means it was cancelled. Only the first call
        /// completes it, later calls throw.
        /// </summary>
        internal void Finish(OperationCompletedEventArgs e, AsyncResult methodResult)
        {
            List<Action<AsyncResult>> currCallbacks;
            AsyncResult res = methodResult ?? CreateErrorResult(new OperationCanceledException());
            lock (syncRoot)
            {
                if (result != null)
                    throw new InvalidOperationException("Operation already finished");

                result = res;
                currCallbacks = callbacks;
                callbacks = null;
                pending = false;
            }

            done.TrySetResult(res);
            RaiseCompleted(invoker, e);
            if (currCallbacks != null)
            {
                foreach (Action<AsyncResult> callback in currCallbacks)
                    invoker.BeginInvokeIfRequired(() => callback(res));
            }
        }

        protected virtual void RaiseCompleted(EventInvoker invoker, OperationCompletedEventArgs e)
        {
            invoker.RaiseEvent(Completed, this, e);
        }

        protected virtual OperationCompletedEventArgs CreateCompletedEventArgs()
        {
            return new OperationCompletedEventArgs(this);
        }

        /// <summary>
        /// The outcome of a completed task: cancelled, the task's (single inner) error, or success.
        /// </summary>
        protected virtual AsyncResult CreateResult(Task task)
        {
            Exception error = GetTaskError(task);
            return error != null ? CreateErrorResult(error) : new AsyncResult();
        }

        protected virtual AsyncResult CreateErrorResult(Exception error)
        {
            return new AsyncResult(error);
        }

        protected static Exception GetTaskError(Task task)
        {
            if (task.IsCanceled)
                return new OperationCanceledException();

            if (task.IsFaulted)
            {
                AggregateException ex = task.Exception.Flatten();
                return ex.InnerExceptions.Count == 1 ? ex.InnerException : ex;
            }

            return null;
        }
    }
}
