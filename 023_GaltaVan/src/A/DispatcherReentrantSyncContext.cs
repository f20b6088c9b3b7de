/*
 * Routes work onto one WPF Dispatcher thread along three paths: plain dispatcher posts, a
 * reentrant queue, and a non-blocking queue. The reentrant queue, guarded by reentrantLock, is
 * drained one call at a time by posted callbacks, by CheckReentrantCall, and by
 * RunWhileProcessingReentrantCalls while the dispatcher thread waits for background work. Invoke
 * from another thread therefore still completes while the dispatcher thread is inside such a wait.
 * pendingReentrantCallEvent stays set while that queue holds calls. The non-blocking queue runs
 * only while blockCount, guarded by blockLock, is zero, and each BlockNonBlockingCalls must be
 * balanced by disposing its BlockScope.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace A
{
    internal class DispatcherReentrantSyncContext : SynchronizationContext, IReentrantSyncContext, ISyncContextEx
    {
        /// <summary>
        /// Bound once in the constructor and reused for every post instead of creating a new
        /// delegate each time.
        /// </summary>
        private readonly Action processReentrantCallAction;
        private readonly SendOrPostCallback processReentrantCallCallback;
        private Dispatcher dispatcher;
        /// <summary>
        /// Wraps the same dispatcher. The reentrant callbacks are posted through it.
        /// </summary>
        private SynchronizationContext dispatcherContext;
        /// <summary>
        /// Number of open BlockScopes. Non-blocking calls run only when it is zero. It is read and
        /// written only under blockLock.
        /// </summary>
        private int blockCount;
        private readonly IExceptionHandler exceptionHandler;
        /// <summary>
        /// Also serves as the monitor that TryInvokeNonBlocking waits on and that
        /// BlockNonBlockingCalls and the call wrappers pulse.
        /// </summary>
        private readonly object blockLock = new object();
        private Queue<PendingCall> nonBlockingCalls = new Queue<PendingCall>();
        private Queue<PendingCall> reentrantCalls = new Queue<PendingCall>();
        /// <summary>
        /// Manual-reset event that is set while reentrantCalls is non-empty and reset under
        /// reentrantLock when the last call is dequeued. RunWhileProcessingReentrantCalls waits on
        /// it, and it is also exposed to other waiters.
        /// </summary>
        private ManualResetEvent pendingReentrantCallEvent = new ManualResetEvent(false);
        private object reentrantLock = new object();

        internal DispatcherReentrantSyncContext(Dispatcher dispatcher, IExceptionHandler exceptionHandler)
        {
            this.dispatcher = dispatcher;
            this.dispatcherContext = new DispatcherSynchronizationContext(this.dispatcher);
            this.exceptionHandler = exceptionHandler;
            this.processReentrantCallAction = this.ProcessNextReentrantCall;
            this.processReentrantCallCallback = this.OnReentrantCallPosted;
        }

        public event EventHandler BackgroundCallStarting;

        /// <summary>
        /// Compares dispatchers, while the other methods compare the dispatcher's Thread with the
        /// current thread.
        /// </summary>
        public bool InvokeRequired => this.dispatcher != Dispatcher.CurrentDispatcher;

        public WaitHandle PendingReentrantCallEvent => this.pendingReentrantCallEvent;

        /// <summary>
        /// The pulse wakes TryInvokeNonBlocking waiters so they can see the new block and cancel a
        /// wrapper that has not started yet. Dispose the returned scope exactly once to undo this
        /// increment.
        /// </summary>
        public BlockScope BlockNonBlockingCalls()
        {
            lock (this.blockLock)
            {
                this.blockCount++;
                Monitor.PulseAll(this.blockLock);
            }

            return new BlockScope(this);
        }

        public void BeginInvokeAlways(Action action)
        {
            this.dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Each call enqueues one item and posts one callback that dequeues at most one item. The
        /// item may already have been taken by CheckReentrantCall or
        /// RunWhileProcessingReentrantCalls, in which case the callback runs a later item or
        /// nothing. The event is set only on the empty-to-one transition because it is already set
        /// otherwise.
        /// </summary>
        public void BeginInvokeReentrant(Action action)
        {
            // The call is not waitable, so disposing it here releases nothing and the queued
            // instance stays usable.
            using (var call = new PendingCall(action, false))
            {
                lock (this.reentrantLock)
                {
                    this.reentrantCalls.Enqueue(call);
                    if (this.reentrantCalls.Count == 1)
                    {
                        this.pendingReentrantCallEvent.Set();
                    }
                }

                this.dispatcherContext.Post(this.processReentrantCallCallback, null);
            }
        }

        /// <summary>
        /// On the dispatcher thread the action runs synchronously before this method returns. From
        /// other threads it is only posted.
        /// </summary>
        public void BeginInvokeIfRequired(Action action)
        {
            if (this.dispatcher.Thread == Thread.CurrentThread)
            {
                action();
                return;
            }

            BeginInvokeAlways(action);
        }

        /// <summary>
        /// The call is always queued. When blocked, no drain is scheduled, and
        /// UnblockNonBlockingCalls drains it instead. For example, with blockCount 1 and call A
        /// queued, disposing the scope drops the count to 0 and A runs.
        /// </summary>
        public void BeginInvokeNonBlocking(Action action)
        {
            bool canProcess;
            lock (this.blockLock)
            {
                this.nonBlockingCalls.Enqueue(new PendingCall(action, false));
                canProcess = this.blockCount == 0;
            }

            if (canProcess)
            {
                BeginInvokeAlways(this.ProcessNonBlockingCalls);
            }
        }

        /// <summary>
        /// Lets long-running code on the dispatcher thread serve at most one pending reentrant
        /// call. It throws InvalidOperationException when called from any other thread.
        /// </summary>
        public void CheckReentrantCall()
        {
            if (this.dispatcher.Thread != Thread.CurrentThread)
            {
                throw new InvalidOperationException();
            }

            PendingCall call = null;
            lock (this.reentrantLock)
            {
                if (this.reentrantCalls.Count > 0)
                {
                    call = this.reentrantCalls.Dequeue();
                    if (this.reentrantCalls.Count == 0)
                    {
                        this.pendingReentrantCallEvent.Reset();
                    }
                }
            }

            if (call != null)
            {
                this.ExecuteCall(call);
            }
        }

        /// <summary>
        /// Returns the same instance, so every copy shares the queues, the block count and the
        /// event.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Only the decrement that reaches zero drains the queue. It drains inline on the
        /// dispatcher thread and through a post from any other thread.
        /// </summary>
        public void UnblockNonBlockingCalls()
        {
            bool unblocked;
            lock (this.blockLock)
            {
                unblocked = --this.blockCount == 0;
            }

            if (unblocked)
            {
                if (!InvokeRequired)
                {
                    this.ProcessNonBlockingCalls();
                    return;
                }

                BeginInvokeAlways(this.ProcessNonBlockingCalls);
            }
        }

        /// <summary>
        /// Off the dispatcher thread, the action goes through the reentrant queue rather than a
        /// plain post. The dispatcher thread can then run it while waiting inside
        /// RunWhileProcessingReentrantCalls, and the calling thread blocks until it is done.
        /// </summary>
        public void Invoke(Action action)
        {
            if (this.dispatcher.Thread == Thread.CurrentThread)
            {
                action();
                return;
            }

            using (var call = new PendingCall(action, true))
            {
                lock (this.reentrantLock)
                {
                    this.reentrantCalls.Enqueue(call);
                    if (this.reentrantCalls.Count == 1)
                    {
                        this.pendingReentrantCallEvent.Set();
                    }
                }

                this.dispatcherContext.Post(this.OnInvokePosted, null);
                // A single handle with timeout -1 waits without limit until ExecuteCall sets the
                // event.
                WaitHandle.WaitAny(new WaitHandle[] { call.CompletedEvent }, -1);
                // ExecuteCall stores the exception and does not report it, because a waitable call
                // has a CompletedEvent. Here it is rethrown on the calling thread.
                if (call.Error != null)
                {
                    throw call.Error;
                }
            }
        }

        /// <summary>
        /// Post bypasses the reentrant queue, so posted work does not run during reentrant waits.
        /// Send goes through Invoke and can.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            BeginInvokeAlways(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        /// <summary>
        /// Returns false at once when blocked. Otherwise it queues a wrapper and waits on
        /// blockLock. It returns true once the wrapper has finished, even if a block began while it
        /// ran. It returns false if a block began before the wrapper started, because the wrapper
        /// then sees cancelled and skips the action. All four flags are touched only under
        /// blockLock.
        /// </summary>
        public bool TryInvokeNonBlocking(Action action)
        {
            lock (this.blockLock)
            {
                if (this.blockCount > 0)
                {
                    return false;
                }
            }

            bool completed = false;
            bool running = false;
            bool cancelled = false;
            bool skipped = false;

            Action call = () =>
            {
                lock (this.blockLock)
                {
                    if (cancelled)
                    {
                        skipped = true;
                        Monitor.PulseAll(this.blockLock);
                        return;
                    }

                    running = true;
                }

                // The finally sets completed and wakes the waiter even when the action throws. The
                // exception then reaches ExecuteCall, which reports it, and the caller still gets
                // true.
                try
                {
                    action();
                }
                finally
                {
                    lock (this.blockLock)
                    {
                        running = false;
                        completed = true;
                        Monitor.PulseAll(this.blockLock);
                    }
                }
            };

            lock (this.reentrantLock)
            {
                this.reentrantCalls.Enqueue(new PendingCall(call, false));
                // The event is set without the Count check because setting it when already set
                // changes nothing.
                this.pendingReentrantCallEvent.Set();
            }

            this.dispatcher.BeginInvoke(this.processReentrantCallAction);

            // Monitor.Wait releases blockLock while sleeping and reacquires it before the flags
            // are rechecked.
            lock (this.blockLock)
            {
                while (true)
                {
                    if (!running)
                    {
                        if (completed)
                        {
                            return true;
                        }

                        if (skipped)
                        {
                            return false;
                        }

                        // Cancellation is decided only while the wrapper is not running. After
                        // that the loop waits for the wrapper to set skipped, or completed if it
                        // had already started.
                        if (this.blockCount > 0)
                        {
                            cancelled = true;
                        }
                    }

                    Monitor.Wait(this.blockLock);
                }
            }
        }

        /// <summary>
        /// A null argument runs nothing. A failure inside the action is rethrown by
        /// RunWhileProcessingReentrantCalls, reported here and swallowed, so callers never see the
        /// exception.
        /// </summary>
        internal void InvokeInBackground<TArg>(TArg argument, Action<TArg> action)
        {
            if (argument != null)
            {
                try
                {
                    this.RunWhileProcessingReentrantCalls(() => action(argument));
                }
                catch (Exception ex)
                {
                    this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.Report);
                }
            }
        }

        /// <summary>
        /// Both a null argument and a failure return null, so a null result does not tell them
        /// apart.
        /// </summary>
        internal TResult InvokeInBackground<TArg, TResult>(TArg argument, Func<TArg, TResult> func) where TResult : class
        {
            if (argument != null)
            {
                try
                {
                    TResult result = default(TResult);
                    this.RunWhileProcessingReentrantCalls(() => result = func(argument));
                    return result;
                }
                catch (Exception ex)
                {
                    this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.Report);
                }
            }

            return default(TResult);
        }

        /// <summary>
        /// The struct result is wrapped in a nullable, so null means a null argument or a failure.
        /// </summary>
        internal TResult? InvokeInBackgroundValue<TArg, TResult>(TArg argument, Func<TArg, TResult> func) where TResult : struct
        {
            if (argument != null)
            {
                try
                {
                    TResult? result = default(TResult?);
                    this.RunWhileProcessingReentrantCalls(() => result = func(argument));
                    return result;
                }
                catch (Exception ex)
                {
                    this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.Report);
                }
            }

            return default(TResult?);
        }

        /// <summary>
        /// Here null can also be the value that func itself returned.
        /// </summary>
        internal TResult? InvokeInBackgroundValue<TArg, TResult>(TArg argument, Func<TArg, TResult?> func) where TResult : struct
        {
            if (argument != null)
            {
                try
                {
                    TResult? result = default(TResult?);
                    this.RunWhileProcessingReentrantCalls(() => result = func(argument));
                    return result;
                }
                catch (Exception ex)
                {
                    this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.Report);
                }
            }

            return default(TResult?);
        }

        /// <summary>
        /// Runs the action on the thread pool while the calling thread keeps executing reentrant
        /// calls one at a time. A background action that calls Invoke is served by this loop
        /// instead of waiting for the dispatcher. Any exception from the action is rethrown here
        /// after the loop ends.
        /// </summary>
        internal void RunWhileProcessingReentrantCalls(Action action)
        {
            this.BackgroundCallStarting?.Invoke(this, EventArgs.Empty);

            bool completed = false;
            Exception backgroundException = null;
            var completedEvent = new ManualResetEvent(false);
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        backgroundException = ex;
                    }
                    finally
                    {
                        // completed and the event change under reentrantLock, which the loop also
                        // holds while checking completed. Together with the manual-reset event,
                        // this means the wait below cannot miss the finish.
                        lock (this.reentrantLock)
                        {
                            completed = true;
                            completedEvent.Set();
                        }
                    }
                });

                WaitHandle[] waitHandles = new WaitHandle[] { completedEvent, this.pendingReentrantCallEvent };
                while (true)
                {
                    PendingCall call = null;
                    lock (this.reentrantLock)
                    {
                        // Completion is checked before dequeuing, so calls still queued when the
                        // action ends are left for their posted callbacks.
                        if (completed)
                        {
                            break;
                        }

                        if (this.reentrantCalls.Count > 0)
                        {
                            call = this.reentrantCalls.Dequeue();
                            if (this.reentrantCalls.Count == 0)
                            {
                                this.pendingReentrantCallEvent.Reset();
                            }
                        }
                    }

                    if (call != null)
                    {
                        this.ExecuteCall(call);
                    }
                    else
                    {
                        // Wakes when the background action finishes or a reentrant call is queued.
                        WaitHandle.WaitAny(waitHandles, -1);
                    }
                }
            }
            finally
            {
                // The loop breaks only after the background side has called Set under the lock, so
                // this dispose follows the event's last use.
                completedEvent.Dispose();
            }

            // Written before the background side enters the lock that the loop later takes, so the
            // value is visible here.
            if (backgroundException != null)
            {
                throw backgroundException;
            }
        }

        /// <summary>
        /// The target of the posted callbacks. It does nothing if other drainers have already
        /// emptied the queue.
        /// </summary>
        private void ProcessNextReentrantCall()
        {
            PendingCall call = null;
            lock (this.reentrantLock)
            {
                if (this.reentrantCalls.Count > 0)
                {
                    call = this.reentrantCalls.Dequeue();
                    if (this.reentrantCalls.Count == 0)
                    {
                        this.pendingReentrantCallEvent.Reset();
                    }
                }
            }

            if (call != null)
            {
                this.ExecuteCall(call);
            }
        }

        /// <summary>
        /// Rechecks blockCount before each call, so a block opened by a running call stops the
        /// drain. The remaining calls then wait for the next unblock. Calls run outside the lock,
        /// so they may themselves enqueue or block.
        /// </summary>
        private void ProcessNonBlockingCalls()
        {
            while (true)
            {
                PendingCall call;
                lock (this.blockLock)
                {
                    if (this.blockCount > 0 || this.nonBlockingCalls.Count == 0)
                    {
                        return;
                    }

                    call = this.nonBlockingCalls.Dequeue();
                }

                call.SyncAction();
            }
        }

        /// <summary>
        /// A sync call with no CompletedEvent has nobody waiting, so its exception is reported. A
        /// waitable call keeps the exception in Error for Invoke. An async call completes its
        /// TaskCompletionSource when the returned task finishes.
        /// </summary>
        private void ExecuteCall(PendingCall call)
        {
            if (call.SyncAction != null)
            {
                try
                {
                    call.SyncAction();
                }
                catch (Exception ex)
                {
                    call.Error = ex;
                    if (call.CompletedEvent == null)
                    {
                        this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.Report);
                    }
                }
                finally
                {
                    // Set in the finally so a waiting Invoke is released whether the action
                    // succeeded or failed.
                    call.CompletedEvent?.Set();
                }

                return;
            }

            Task task = call.AsyncAction();
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    call.Completion.SetException(t.Exception);
                    return;
                }

                call.Completion.SetResult(true);
            });
        }

        private void OnReentrantCallPosted(object state)
        {
            this.ProcessNextReentrantCall();
        }

        private void OnInvokePosted(object state)
        {
            this.ProcessNextReentrantCall();
        }

        /// <summary>
        /// Dispose clears context, so disposing the same copy twice unblocks once. Each copy of the
        /// struct holds its own reference, so disposing two copies decrements twice.
        /// </summary>
        public struct BlockScope : IDisposable
        {
            private DispatcherReentrantSyncContext context;

            internal BlockScope(DispatcherReentrantSyncContext context)
            {
                this.context = context;
            }

            public void Dispose()
            {
                if (this.context != null)
                {
                    this.context.UnblockNonBlockingCalls();
                    this.context = null;
                }
            }
        }

        /// <summary>
        /// One queued unit of work. It holds either a SyncAction, with an optional CompletedEvent
        /// and Error for a waiting caller, or an AsyncAction with its Completion.
        /// </summary>
        private class PendingCall : IDisposable
        {
            internal readonly Action SyncAction;
            internal readonly Func<Task> AsyncAction;
            internal TaskCompletionSource<bool> Completion;
            internal ManualResetEvent CompletedEvent;
            internal Exception Error;

            /// <summary>
            /// Only Invoke passes true. Other callers queue calls that nobody waits on.
            /// </summary>
            internal PendingCall(Action action, bool waitable)
            {
                this.SyncAction = action;
                if (waitable)
                {
                    this.CompletedEvent = new ManualResetEvent(false);
                }
            }

            internal PendingCall(Func<Task> asyncAction)
            {
                this.AsyncAction = asyncAction;
                this.Completion = new TaskCompletionSource<bool>();
            }

            /// <summary>
            /// Releases only the wait event. The queued actions are untouched.
            /// </summary>
            public void Dispose()
            {
                this.CompletedEvent?.Dispose();
            }
        }
    }
}
