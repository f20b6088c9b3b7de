/*
 * Tracks remote asynchronous operations that callers await. P registers an operation under a lock
 * and returns a task backed by a TaskCompletionSource. K forwards progress reports to the caller's
 * token, and W removes the entry and completes the task from the remote result. When the caller's
 * cancellation token fires, a closure calls J, which asks the remote client to cancel; the task
 * itself still settles only when W later delivers a result. The pendingOperations dictionary is
 * the shared state and is touched only inside a lock on itself.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Threading;

namespace A
{
    internal class BF
    {
        private RemoteAgentConnector connector;

        /// <summary>
        /// Keyed by operation; an entry lives from P until W completes it, and every access is
        /// guarded by locking this dictionary.
        /// </summary>
        private Dictionary<GaltaVan.Profiler.Remote.RemoteAsyncOp, BF.PendingOperation> pendingOperations =
            new Dictionary<GaltaVan.Profiler.Remote.RemoteAsyncOp, BF.PendingOperation>();

        internal BF(RemoteAgentConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// Sends a cancel request through the client read from connector.QQ, using the Begin/End
        /// pair wrapped by FromAsync; when QQ is null nothing is sent. Being async void, it returns
        /// to the cancellation callback at the first await, and every exception is swallowed so a
        /// failed request never reaches the caller's Cancel.
        /// </summary>
        internal async void J(GaltaVan.Profiler.Remote.RemoteAsyncOp op)
        {

            try
            {
                IRemoteAsyncServiceClient client = this.connector.QQ;
                if (client != null)
                {
                    await Task.Factory.FromAsync<GaltaVan.Profiler.Remote.RemoteAsyncOp>(
                        client.BeginCancelRequested, client.EndCancelRequested, op, null).ConfigureAwait(false);
                }
            }
            catch (System.Exception)
            {

            }
        }

        internal Task<T> P<T>(GaltaVan.Profiler.Remote.RemoteAsyncOp<T> op, OpInfoToken token)
        {
            BF.CancelClosure<T> closure = new BF.CancelClosure<T>();
            closure.Owner = this;
            closure.Op = op;
            BF.ResultPendingOperation<T> pending = new BF.ResultPendingOperation<T>(token);
            lock (this.pendingOperations)
            {
                // Dictionary.Add throws ArgumentException if the same operation is registered
                // twice, and it does so before any cancellation callback is hooked up.
                this.pendingOperations.Add((GaltaVan.Profiler.Remote.RemoteAsyncOp)closure.Op, pending);
            }

            // A token equal to CancellationToken.None can never be canceled, so no callback is
            // registered for it.
            if (token.CancellationToken != CancellationToken.None)
            {
                token.CancellationToken.Register(new System.Action(closure.Cancel));
            }

            return pending.CompletionTask;
        }

        internal Task P(GaltaVan.Profiler.Remote.RemoteAsyncOp op, OpInfoToken token)
        {
            BF.CancelClosure closure = new BF.CancelClosure();
            closure.Owner = this;
            closure.Op = op;
            // The untyped overload completes a Task<bool>, which is handed to the caller only as a
            // plain Task.
            BF.VoidPendingOperation pending = new BF.VoidPendingOperation(token);
            lock (this.pendingOperations)
            {
                this.pendingOperations.Add(closure.Op, pending);
            }

            if (token.CancellationToken != CancellationToken.None)
            {
                token.CancellationToken.Register(new System.Action(closure.Cancel));
            }

            return pending.CompletionTask;
        }

        internal void K(GaltaVan.Profiler.Remote.RemoteAsyncOp op, OpProgress progress)
        {
            BF.PendingOperation pending;
            lock (this.pendingOperations)
            {
                // An unknown or already completed operation leaves pending null, so a late
                // progress report is dropped.
                this.pendingOperations.TryGetValue(op, out pending);
            }

            if (pending != null)
            {
                // This runs outside the lock, so the token's R does not hold up other threads that
                // are registering or completing operations.
                pending.Token.R(progress);
            }
        }

        internal void W(GaltaVan.Profiler.Remote.RemoteAsyncOp op, RemoteAsyncResult result)
        {
            BF.PendingOperation pending;
            lock (this.pendingOperations)
            {
                // The lookup and the removal happen under the same lock, so only one W call can
                // take a given entry; a repeated or unknown result finds nothing and is ignored.
                if (this.pendingOperations.TryGetValue(op, out pending))
                {
                    this.pendingOperations.Remove(op);
                }
            }

            if (pending != null)
            {
                // Completion runs after the lock is released because TaskCompletionSource may run
                // awaiting continuations inline on this thread.
                pending.Complete(result);
            }
        }

        /// <summary>
        /// Common base so that one dictionary can hold both typed and untyped operations; Complete
        /// maps a RemoteAsyncResult onto the derived class's task.
        /// </summary>
        private abstract class PendingOperation
        {
            internal readonly OpInfoToken Token;

            internal abstract void Complete(RemoteAsyncResult result);

            internal PendingOperation(OpInfoToken token) { this.Token = token; }
        }

        private class VoidPendingOperation : BF.PendingOperation
        {
            internal TaskCompletionSource<bool> completionSource;
            internal VoidPendingOperation(OpInfoToken token) : base(token)
            {
                this.completionSource = new TaskCompletionSource<bool>();
            }

            internal override void Complete(RemoteAsyncResult result)
            {
                // Cancellation is checked first, so a result that is both canceled and carries an
                // Error ends as a canceled task.
                if (result.IsCanceled)
                {
                    this.completionSource.SetCanceled();
                }
                else if (result.Error != null)
                {
                    this.completionSource.SetException(RemoteAsyncResult.CreateException(result.Error));
                }
                else
                {
                    this.completionSource.SetResult(true);
                }
            }

            internal Task<bool> CompletionTask
            {
                get
                {
                    return this.completionSource.Task;
                }
            }
        }

        private class ResultPendingOperation<T> : BF.PendingOperation
        {
            internal TaskCompletionSource<T> completionSource;

            internal ResultPendingOperation(OpInfoToken token) : base(token)
            {
                this.completionSource = new TaskCompletionSource<T>();
            }

            internal override void Complete(RemoteAsyncResult result)
            {
                if (result.IsCanceled)
                {
                    this.completionSource.SetCanceled();
                }
                else if (result.Error != null)
                {
                    this.completionSource.SetException(RemoteAsyncResult.CreateException(result.Error));
                }
                else
                {
                    // The cast throws InvalidCastException if Result does not hold a T.
                    this.completionSource.SetResult((T)result.Result);
                }
            }

            internal Task<T> CompletionTask
            {
                get
                {
                    return this.completionSource.Task;
                }
            }
        }

        /// <summary>
        /// Carries the owner and the operation into the Action registered on the cancellation
        /// token, so the callback can call J for that operation.
        /// </summary>
        private sealed class CancelClosure<T>
        {
            public BF Owner;
            public GaltaVan.Profiler.Remote.RemoteAsyncOp<T> Op;

            internal void Cancel()
            {
                this.Owner.J(this.Op);
            }
        }

        private sealed class CancelClosure
        {
            public BF Owner;
            public GaltaVan.Profiler.Remote.RemoteAsyncOp Op;

            internal void Cancel()
            {
                this.Owner.J(this.Op);
            }
        }
    }
}
