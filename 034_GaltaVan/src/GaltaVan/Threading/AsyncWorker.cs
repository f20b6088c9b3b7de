/*
 * Runs a unit of work, reports its progress and completion through an AsyncOp, and chains
 * continuation workers that wait on this one. Construction wires the progress tracker to the
 * operation and registers the worker in an optional collection. ExecuteOperation runs ExecuteCore
 * on the calling thread and turns its result or exception into an AsyncResult for FinishOperation.
 * FinishOperation marks the worker finished once, removes it from the collection, completes the
 * operation and notifies the queued continuations. Cancel, the continuation list and the finished
 * flag share one lock object; cancellation is cooperative through CheckCancelled and CancelEvent,
 * with Thread.Abort as an opt-in through AbortOnCancel.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using GaltaVan.Diagnostics;

namespace GaltaVan.Threading
{
    public abstract class AsyncWorkerBase
    {
        /// <summary>
        /// Used only by ExecuteOperation, to log warnings for out-of-memory and general exceptions.
        /// </summary>
        private static readonly ILogger L = LoggerManager.GetLogger("GaltaVan.Threading.AsyncWorker");

        /// <summary>
        /// Cancel passes this as the abort state, which lets ExecuteOperation tell its own aborts
        /// apart from any other abort.
        /// </summary>
        public static readonly object WorkerAbortState = new object();

        private AsyncOp activeOperation;
        /// <summary>
        /// Checked at the start of ExecuteOperation to reject a second run, and cleared when a run
        /// ends by interruption.
        /// </summary>
        private volatile bool executing;
        /// <summary>
        /// Set once, under Lock, in FinishOperation; Cancel reads it under the same lock so that a
        /// finished worker is not aborted.
        /// </summary>
        private volatile bool finished;
        private ProgressTracker progressTracker;
        /// <summary>
        /// Serves as both the lock object and the continuation key.
        /// </summary>
        private object state;
        private object userState;
        private AsyncWorkerCollection collection;
        private volatile bool started;
        private volatile bool cancelRequested;
        /// <summary>
        /// Created lazily by CancelEvent and signalled by Cancel.
        /// </summary>
        private volatile ManualResetEvent cancelEvent;
        private volatile bool interruptRequested;
        private bool polled;
        /// <summary>
        /// Guarded by Lock; created on the first AddContinuation and emptied by FinishOperation
        /// once it has taken a copy.
        /// </summary>
        private List<ContinuationAsyncWorkerBase> continuations;
        /// <summary>
        /// Holds the thread inside ExecuteOperation and is null at any other time; Cancel aborts it
        /// when abortOnCancel is set.
        /// </summary>
        private volatile Thread executingThread;
        private volatile bool abortOnCancel;
        /// <summary>
        /// Set under Lock just before Thread.Abort; it makes FinishOperation skip completion unless
        /// the abort handler passes invokeAborted.
        /// </summary>
        private bool abortRequested;
        private ThreadPriority priority = ThreadPriority.BelowNormal;

        #region AsyncWorkerBase constructors

        /// <summary>
        /// Initializes a new instance with the specified <paramref name="opInfo"/>.
        /// </summary>
        /// <param name="opInfo">the operation info to use. May be <see langword="null"/>.</param>
        /// <param name="syncInvoker">The invoker to user for invoking callbacks.
        /// Use <see langword="null"/> to use <see cref="EventInvoker.Global"/>.</param>
        /// <param name="userState">the user state object.</param>
        protected AsyncWorkerBase(
            OperationInfo opInfo,
            AsyncWorkerCollection collection,
            EventInvoker syncInvoker,
            AsyncWorkerBase childWorker,
            object workerId,
            object userState )
        {
            // The worker id doubles as the lock object and the continuation key; without one the
            // worker locks on an object of its own.
            this.userState = userState;
            this.collection = collection;
            this.state = workerId ?? new object();
            // Overrides of CreateActiveAsyncOperation run here, before any derived constructor
            // body has run, so they must not rely on fields that a derived constructor sets. The
            // operation exists before the Progress subscription, because the handler dereferences
            // it.
            activeOperation = CreateActiveAsyncOperation(syncInvoker ?? EventInvoker.Global, userState);
            progressTracker = new ProgressTracker();
            progressTracker.Progress += progressTracker_Progress;

            // With a null opInfo the tracker is never started.
            if (opInfo != null)
            {
                progressTracker.StartWork(opInfo.Description, opInfo.AllowCancel);
            }

            // FinishOperation removes the worker from the collection again.
            if (this.collection != null)
            {
                this.collection.Add(this);
            }
        }

        /// <summary>
        /// Passes no collection or worker id, so the worker locks on a private object.
        /// </summary>
        protected AsyncWorkerBase( OperationInfo opInfo, EventInvoker syncInvoker, object userState )
           : this(opInfo, null, syncInvoker, null, null, userState)
        {
        }
        #endregion

        protected virtual AsyncOp CreateActiveAsyncOperation(EventInvoker syncInvoker, object userState)
        {
            return new AsyncOp(this, syncInvoker, userState);
        }

        /// <summary>
        /// Creates a continuation bound to this worker's active operation and returns the
        /// continuation's own operation, which the caller then observes.
        /// </summary>
        protected internal virtual AsyncOp<TResult> CreateContinuationAsyncOp<TResult>( OperationInfo opInfo,
            AsyncMethodInvoker<TResult> method, AsyncWorkerMethodInvoker<TResult> workerMethod, AsyncCallback<TResult> callback)
        {
            ContinuationAsyncWorker<TResult> continuation = new ContinuationAsyncWorker<TResult>(opInfo, activeOperation,
                method, workerMethod, callback);
            return continuation.Operation;
        }

        protected internal virtual AsyncOp CreateContinuationAsyncOp(OperationInfo opInfo, AsyncMethodInvoker method, AsyncWorkerMethodInvoker workerMethod, AsyncCallback callback)
        {
            ContinuationAsyncWorker continuation = new ContinuationAsyncWorker(opInfo, activeOperation,
                method, workerMethod, callback);
            return continuation.ActiveOperation;
        }

        #region AsyncWorker Event Handlers

        /// <summary>
        /// Each progress event forwards a fresh snapshot together with the user state to the
        /// operation's progress notification.
        /// </summary>
        private void progressTracker_Progress( object sender, EventArgs e )
        {
            activeOperation.Async_ProgressChanged(
                new ProfilerProgressChangedEventArgs(progressTracker.CreateSnapshot(), userState));
        }
        #endregion

        #region AsyncWorkerBase properties
        internal object Lock
        {
            get { return state; }
        }

        public AsyncOp ActiveOperation
        {
            get { return activeOperation; }
        }

        public ProgressTracker ProgressTracker
        {
            get { return progressTracker; }
        }

        /// <summary>
        /// Gets or sets whether the connect should use Thread.Abort() when CancelAsync is called.
        /// Using Thread.Abort() is not recommended, mainly due ThreadAbortExceptions.
        /// </summary>
        public bool AbortOnCancel
        {
            get { return abortOnCancel; }
            set
            {
                abortOnCancel = value;
            }
        }

        /// <summary>
        /// Gets or sets the thread priority used by the executing thread.
        /// </summary>
        protected internal ThreadPriority Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        /// <summary>
        /// Gets whether the operation will probably be memory intensive.
        /// </summary>
        protected internal virtual bool IsMemoryIntensive
        {
            get { return false; }
        }
        #endregion

        #region AsyncWorkerBase events

        /// <summary>
        /// Raises the event on this worker's operation, then recursively on each continuation
        /// registered at the moment of the call.
        /// </summary>
        internal void InvokeWorkerFinished()
        {
            activeOperation.Async_WorkerFinished(EventArgs.Empty);

            IList<ContinuationAsyncWorkerBase> currContinuations = GetContinuations();

            if (currContinuations != null)
            {
                foreach (ContinuationAsyncWorkerBase continuation in currContinuations)
                {
                    continuation.InvokeWorkerFinished();
                }
            }
        }
        #endregion

        /// <summary>
        /// Copies the list under the lock, so the iteration outside it is not disturbed by a
        /// concurrent AddContinuation or FinishOperation; returns null if no continuation was ever
        /// added.
        /// </summary>
        private IList<ContinuationAsyncWorkerBase> GetContinuations()
        {
            IList<ContinuationAsyncWorkerBase> currContinuations = null;
            lock (Lock)
            {
                if( continuations != null )
                    currContinuations = continuations.ToArray();
            }

            return currContinuations;
        }

        /// <summary>
        /// Only a change of value raises InvokeWorkerFinished: setting false then true raises once,
        /// and setting true again raises nothing.
        /// </summary>
        internal virtual bool AnyExecutingContinuation
        {
            get { return polled; }
            set
            {
                if (polled != value)
                {
                    polled = value;
                    InvokeWorkerFinished();
                }
            }
        }

        /// <summary>
        /// The completion check and the add happen in one lock, so a continuation either lands in
        /// the list that FinishOperation copies or, once the operation reports completed, is
        /// notified directly. That notification runs outside the lock.
        /// </summary>
        internal void AddContinuation( ContinuationAsyncWorkerBase continuation )
        {
            bool completed = false;
            lock (Lock)
            {
                completed = activeOperation.IsCompleted;

                if (!completed)
                {
                    if (continuations == null)
                    {
                        continuations = new List<ContinuationAsyncWorkerBase>();
                    }

                    continuations.Add(continuation);
                }
            }

            if (completed)
            {
                ((IAsyncWorker)continuation).NotifyParentCompleted(this);
            }
        }

        /// <summary>
        /// Gets whether the worker has been started.
        /// </summary>
        internal bool Started
        {
            get { return started; }
        }

        /// <summary>
        /// Gets whether cancellation has been requested.
        /// </summary>
        internal virtual bool Cancelled
        {
            get { return cancelRequested; }
        }

        internal void Start()
        {
            started = true;
        }

        /// <summary>
        /// Only the first call has any effect. An event that CancelEvent has not created yet is
        /// created later already signalled, because it is initialised from cancelRequested.
        /// </summary>
        internal void Cancel()
        {
            bool firstCancel = false;
            Thread currThread;
            lock (Lock)
            {
                if (!cancelRequested)
                {
                    cancelRequested = true;
                    firstCancel = true;

                    if (cancelEvent != null)
                        cancelEvent.Set();
                }
            }

            if (firstCancel)
            {
                // Runs outside the lock, once per worker.
                OnCancelRequested();
                currThread = executingThread;
                // The abort also requires a running thread and a worker that has not finished; the
                // check and the abort are made under the lock that FinishOperation uses to set
                // finished.
                if (abortOnCancel && currThread != null)
                {
                    lock (Lock)
                    {
                        if (!finished)
                        {
                            abortRequested = true;
                            currThread.Abort(WorkerAbortState);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when cancellation is first requested.
        /// </summary>
        protected virtual void OnCancelRequested()
        {
        }

        /// <summary>
        /// Gets whether the information collection should be interrupted.
        /// </summary>
        internal virtual bool Interrupted
        {
            get { return interruptRequested; }
        }

        /// <summary>
        /// Makes CheckCancelled throw OperationInterruptedException, which ExecuteOperation catches
        /// to return false without finishing; ResetInterrupt clears the flag so a later run can
        /// proceed.
        /// </summary>
        internal void Interrupt()
        {
            interruptRequested = true;
        }

        internal void ResetInterrupt()
        {
            interruptRequested = false;
        }

        internal object ContinuationKey
        {
            get { return state; }
        }

        internal object ContinuationArgument
        {
            get { return userState; }
        }

        #region ExecuteAsync methods

        /// <summary>
        /// Validity is checked first, then cancellation before interruption, so a worker that is
        /// both cancelled and interrupted finishes as cancelled instead of returning false.
        /// </summary>
        public void CheckCancelled()
        {
            if (!IsStateValid)
                throw new InvalidOperationException("Async state is not valid");

            if (Cancelled)
            {
                throw new OperationCanceledException();
            }

            if (Interrupted)
            {
                throw new OperationInterruptedException();
            }
        }

        /// <summary>
        /// invokeAborted is true only from the ThreadAbortException handler. That lets an aborted
        /// worker still complete, while any other caller returns early after an abort.
        /// </summary>
        internal void FinishOperation(AsyncResult methodResult, bool invokeAborted)
        {
            OperationCompletedEventArgs e;
            IList<ContinuationAsyncWorkerBase> currContinuations;

            lock (Lock)
            {
                if (!invokeAborted && abortRequested)
                {
                    // Don't invoke callbacks if the job was aborted.
                    return;
                }

                // A second completion throws, so exactly one result reaches the operation.
                if (finished)
                {
                    throw new InvalidOperationException("Operation already finished");
                }

                finished = true;
            }

            // The collection is updated and the operation finished outside the lock, so callbacks
            // raised by Finish can take the lock without deadlocking.
            if (collection != null)
            {
                collection.Remove(this);
            }

            e = CreateCompletedEventArgs();

            activeOperation.Finish(e, methodResult);

            currContinuations = null;
            lock (Lock)
            {
                if (continuations != null)
                {
                    currContinuations = continuations.ToArray();
                    continuations.Clear(); // We will notify all continuations below,
                                           // so we don't need to keep a reference.
                }
            }

            // Each continuation is notified after the operation has finished, so it observes the
            // parent's result.
            if (currContinuations != null)
            {
                foreach (AsyncWorkerBase.IAsyncWorker continuation in currContinuations)
                {
                    continuation.NotifyParentCompleted(this);
                }
            }
        }

        internal void FinishOperation(AsyncResult methodResult)
        {
            FinishOperation(methodResult, false);
        }

        /// <summary>
        /// Returns false only when the run was interrupted and left unfinished; every other outcome
        /// finishes the operation and returns true.
        /// </summary>
        internal bool ExecuteOperation()
        {
            AsyncResult methodResult = null;

            if (executing)
            {
                throw new InvalidOperationException("Operation already started");
            }

            try
            {
                // Recorded before CheckCancelled, so that a Cancel arriving during ExecuteCore can
                // abort this thread.
                executingThread = Thread.CurrentThread;

                CheckCancelled();

                methodResult = ExecuteCore();

                if (methodResult == null)
                {
                    throw new InvalidOperationException("ExecuteCore may not return a null result");
                }

                FinishOperation(methodResult);
            }
            catch (OperationInterruptedException)
            {
                executing = false;
                return false;
            }
            catch (OperationCanceledException ex)
            {
                // When cancellation was requested, the result stays null because ExecuteCore did
                // not return. An OperationCanceledException without a cancel request is recorded
                // as the error.
                if (!cancelRequested)
                {
                    // Must have been a time-out.
                    methodResult  = new AsyncResult(ex);
                }

                FinishOperation(methodResult);
            }
            catch (OutOfMemoryException ex)
            {
                L.Warn("OutOfMemoryException while executing async.",ex);
                methodResult = new AsyncResult(ex);
                FinishOperation(methodResult);
            }
            catch (ThreadAbortException ex)
            {
                // Only an abort issued by Cancel is reset and turned into a cancellation result.
                // Any other abort is recorded, and the runtime raises it again when this handler
                // ends.
                if (ex.ExceptionState == WorkerAbortState)
                {
                    Thread.ResetAbort();
                    methodResult = new AsyncResult(new OperationCanceledException("Operation aborted", ex));
                }
                else
                {
                    methodResult = new AsyncResult(ex);
                }

                FinishOperation(methodResult, true);
            }
            catch (Exception ex)
            {
                L.Warn("Exception while executing async.", ex);
                methodResult = new AsyncResult(ex);
                FinishOperation(methodResult);

                // A fatal exception is first recorded on the operation and then rethrown to the
                // caller.
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }
            finally
            {
                // Cleared on every path, so a later Cancel finds no thread to abort.
                executingThread = null;
            }

            return true;
        }

        /// <summary>
        /// Must return a non-null result; a null return is turned into an InvalidOperationException
        /// result.
        /// </summary>
        protected abstract AsyncResult ExecuteCore();
        #endregion

        /// <summary>
        /// Called once per worker, just before the operation is finished.
        /// </summary>
        protected virtual OperationCompletedEventArgs CreateCompletedEventArgs()
        {
            return new OperationCompletedEventArgs(activeOperation);
        }

        #region ExecuteAsync methods
        /// <summary>
        /// Builds a WorkerOperation with the method in its worker-method slot, starts it, and
        /// returns its operation at once without waiting.
        /// </summary>
        public static AsyncOp<T> ExecuteAsync<T>(OperationInfo opInfo, AsyncWorkerMethodInvoker<T> method, AsyncCallback<T> callback)
        {
            WorkerOperation<T> worker = new WorkerOperation<T>(opInfo,null, null, method, callback);
            worker.BeginExecute();
            return worker.ActiveOperation;
        }

        public static AsyncOp<T> ExecuteAsync<T>(AsyncWorkerMethodInvoker<T> method, AsyncCallback<T> callback)
        {
            return ExecuteAsync<T>(null, method, callback);
        }
        
        /// <summary>
        /// Same as the worker-method form, but the method goes into the plain-method slot of
        /// WorkerOperation.
        /// </summary>
        public static AsyncOp<T> ExecuteAsync<T>(OperationInfo opInfo, AsyncMethodInvoker<T> method, AsyncCallback<T> callback)
        {
            WorkerOperation<T> worker = new WorkerOperation<T>(opInfo,null, method, null, callback);
            worker.BeginExecute();
            return worker.ActiveOperation;
        }

        public static AsyncOp<T> ExecuteAsync<T>(AsyncMethodInvoker<T> method, AsyncCallback<T> callback)
        {
            return ExecuteAsync<T>(null, method, callback);
        }

        public static AsyncOp<T> ExecuteAsync<T>(AsyncWorkerMethodInvoker<T> method)
        {
            return ExecuteAsync(method, null);
        }

        public static AsyncOp<T> ExecuteAsync<T>(AsyncMethodInvoker<T> method)
        {
            return ExecuteAsync(method, null);
        }

        /// <summary>
        /// Non-generic counterpart of the worker-method overload: creates, starts, and returns the
        /// operation immediately.
        /// </summary>
        public static AsyncOp ExecuteAsync(OperationInfo opInfo, AsyncWorkerMethodInvoker method, AsyncCallback callback)
        {
            WorkerOperation worker = new WorkerOperation(opInfo, null, null, method, callback);
            worker.BeginExecute();
            return worker.ActiveOperation;
        }

        public static AsyncOp ExecuteAsync(AsyncWorkerMethodInvoker method, AsyncCallback callback)
        {
            return ExecuteAsync(null, method, callback);
        }

        /// <summary>
        /// Non-generic counterpart of the plain-method overload.
        /// </summary>
        public static AsyncOp ExecuteAsync(OperationInfo opInfo, AsyncMethodInvoker method, AsyncCallback callback)
        {
            WorkerOperation worker = new WorkerOperation(opInfo, null, method, null, callback);
            worker.BeginExecute();
            return worker.ActiveOperation;
        }

        public static AsyncOp ExecuteAsync(AsyncMethodInvoker method, AsyncCallback callback)
        {
            return ExecuteAsync(null, method, callback);
        }

        /// <summary>
        /// Runs with no callback, so completion is observed only through the returned operation.
        /// </summary>
        public static AsyncOp ExecuteAsync(OperationInfo opInfo, AsyncWorkerMethodInvoker method)
        {
            return ExecuteAsync(opInfo, method, null);
        }

        public static AsyncOp ExecuteAsync(AsyncWorkerMethodInvoker method)
        {
            return ExecuteAsync(method, null);
        }

        public static AsyncOp ExecuteAsync(AsyncMethodInvoker method)
        {
            return ExecuteAsync(method, null);
        }
        #endregion

        /// <summary>
        /// Does nothing by default.
        /// </summary>
        internal virtual void CheckProgress()
        {
        }

        /// <summary>
        /// When this is false, CheckCancelled throws InvalidOperationException before looking at
        /// cancellation.
        /// </summary>
        protected internal virtual bool IsStateValid
        {
            get { return true; }
        }

        /// <summary>
        /// Created under the same lock that Cancel uses and initialised from cancelRequested. A
        /// cancel that happened earlier therefore yields an event that is already signalled.
        /// </summary>
        public ManualResetEvent CancelEvent
        {
            get
            {
                lock (Lock)
                {
                    if (cancelEvent == null)
                        cancelEvent = new ManualResetEvent(cancelRequested);

                    return cancelEvent;
                }
            }
        }

        /// <summary>
        /// NotifyParentCompleted is called by FinishOperation and by AddContinuation when the
        /// parent has already completed.
        /// </summary>
        internal interface IAsyncWorker
        {
            void NotifyParentCompleted(AsyncWorkerBase parent);
            void PolledByChildContinuation(AsyncWorkerBase child);
        }
    }

    /// <summary>
    /// Adds the public entry point for running the worker through the dispatcher.
    /// </summary>
    public abstract class AsyncWorker : AsyncWorkerBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance with the specified <paramref name="opInfo"/>.
        /// </summary>
        /// <param name="opInfo">The operation info to use. May be null.</param>
        /// <param name="syncInvoker">The invoker to user for invoking callbacks.
        /// Use <see langword="null"/> to use <see cref="EventInvoker.Global"/>.</param>
        /// <param name="userState">the user state object.</param>
        protected AsyncWorker( OperationInfo opInfo, EventInvoker syncInvoker, object userState )
            : base(opInfo, syncInvoker, userState)
        {
        }
        #endregion

        #region AsyncWorker public methods
        /// <summary>
        /// Starts executing the task.
        /// </summary>
        public void BeginExecute()
        {
            // Hands the worker to the dispatcher and returns without waiting for the work to run.
            AsyncWorkerDispatcher.BeginExecute(this);
        }
        #endregion
    }
}
