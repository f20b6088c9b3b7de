/*
 * Tracks remote asynchronous operations by pairing each RemoteAsyncOp with a task completion
 * source, so a caller gets a Task that finishes when the remote side reports a result. BoomOp
 * registers an operation and returns its task. Progress forwards remote progress to the
 * operation's token. Completed removes the entry and settles the task as canceled, faulted or
 * successful. The shared dictionary is locked on every access, and an operation must be registered
 * before its completion arrives, because Completed drops unknown operations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.Remote;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Client
{
    /// <summary>
    /// Helper class for tracking remote async operations.
    /// </summary>
    class RemoteAsyncOpTracker
    {
        private readonly RemoteAgentConnector connector;

        /// <summary>
        /// Maps each pending operation to its tracker info; entries are added by BoomOp and removed
        /// only by Completed.
        /// </summary>
        private Dictionary<RemoteAsyncOp, OpTrackerInfo> ops = new Dictionary<RemoteAsyncOp, OpTrackerInfo>();

        internal RemoteAsyncOpTracker(RemoteAgentConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// Sends a cancel request through the connector's remote async service, or does nothing
        /// when that service is null; as an async void method it has no caller to observe failures,
        /// so every exception is swallowed here.
        /// </summary>
        internal async void CancelRequested( RemoteAsyncOp asyncOp )
        {
            try
            {
                var remoteService = connector.RemoteAsyncService;
                if (remoteService != null)
                {
                    // Wraps the Begin/End pair in a task; ConfigureAwait(false) lets the
                    // continuation run on any thread.
                    await Task.Factory.FromAsync<RemoteAsyncOp>(
                        remoteService.BeginCancelRequested,
                        remoteService.EndCancelRequested,
                        asyncOp, null).ConfigureAwait(false);
                }
            }
            catch( Exception )
            {
                // Ignore 
            }
        }

        /// <summary>
        /// The typed variant: the remote result is cast to T when the operation completes.
        /// </summary>
        internal Task<T> BoomOp<T>( RemoteAsyncOp<T> asyncOp, OpInfoToken opToken )
        {
            var completionSource = new TaskCompletionSource<T>();

            OpTrackerInfo info = new TypedOpTrackerInfo<T>(opToken, completionSource);

            lock( ops )
            {
                // Dictionary.Add throws ArgumentException if the same operation is registered
                // twice while still pending.
                ops.Add(asyncOp, info);
            }

            // A registration is made only for a real token; if the token is already canceled,
            // Register runs the callback at once.
            if( opToken.CancellationToken != CancellationToken.None )
            {
                opToken.CancellationToken.Register(() => CancelRequested( asyncOp ) );
            }
            return completionSource.Task;
        }

        /// <summary>
        /// The untyped variant: the bool result is only a placeholder, and callers see a plain
        /// Task.
        /// </summary>
        internal Task BoomOp( RemoteAsyncOp asyncOp, OpInfoToken opToken )
        {
            var completionSource = new TaskCompletionSource<bool>();

            OpTrackerInfo info = new TaskOpTrackerInfo(opToken, completionSource );

            lock( ops )
            {
                ops.Add(asyncOp, info);
            }
            if( opToken.CancellationToken != CancellationToken.None )
            {
                opToken.CancellationToken.Register(() => CancelRequested(asyncOp));
            }
            return completionSource.Task;
        }        

        /// <summary>
        /// Progress for an unknown or already completed operation is ignored, and the token is
        /// updated outside the lock.
        /// </summary>
        internal void Progress( RemoteAsyncOp asyncOp, OpProgress progress)
        {
            OpTrackerInfo info;

            lock (ops)
            {
                ops.TryGetValue(asyncOp, out info);
            }
            if( info != null )
                info.OpToken.ApplyRemoteProgress( progress );
        }

        internal void Completed( RemoteAsyncOp asyncOp, RemoteAsyncResult result )
        {
            OpTrackerInfo info;

            lock (ops)
            {
                // Removing under the lock means that only one Completed call can settle a given
                // operation; a duplicate finds no entry, which avoids setting the completion
                // source twice.
                if ( ops.TryGetValue( asyncOp, out info ) )
                    ops.Remove( asyncOp );
            }
            if( info != null)
                info.SetCompleted( result );
        }

        /// <summary>
        /// Holds an operation's token and knows how to settle its completion source from a
        /// RemoteAsyncResult.
        /// </summary>
        private abstract class OpTrackerInfo
        {
            internal readonly OpInfoToken OpToken;

            internal abstract void SetCompleted(RemoteAsyncResult result );

            internal OpTrackerInfo(OpInfoToken opToken )
            {
                this.OpToken = opToken;
            }
        }

        private class TaskOpTrackerInfo : OpTrackerInfo
        {
            internal readonly TaskCompletionSource<bool> Source;

            internal TaskOpTrackerInfo( OpInfoToken token, TaskCompletionSource<bool> source)
                : base( token )
            {
                this.Source = source;
            }

            /// <summary>
            /// Cancellation is checked before the error, so a result that is both canceled and
            /// failed ends as canceled.
            /// </summary>
            internal override void SetCompleted( RemoteAsyncResult result)
            {
                if (result.IsCanceled)
                    Source.SetCanceled();
                else if (result.Error != null)
                {
                    Source.SetException( RemoteAsyncResult.CreateException(result.Error));
                }
                else
                    Source.SetResult(true);
            }

            internal Task<bool> Task
            { 
                get { return Source.Task; }
            }
        }

        private class TypedOpTrackerInfo<T> : OpTrackerInfo
        {
            internal readonly TaskCompletionSource<T> Source;

            internal TypedOpTrackerInfo(OpInfoToken token, TaskCompletionSource<T> source)
                : base(token)
            {
                this.Source = source;
            }

            /// <summary>
            /// Same order as the untyped tracker: canceled, then error, then Result cast to T.
            /// </summary>
            internal override void SetCompleted(RemoteAsyncResult result)
            {
                if (result.IsCanceled)
                    Source.SetCanceled();
                else if (result.Error != null)
                {
                    Source.SetException( RemoteAsyncResult.CreateException(result.Error));
                }
                else
                    Source.SetResult((T)result.Result);
            }

            internal Task<T> Task
            {
                get { return Source.Task; }
            }
        }
    }
}
