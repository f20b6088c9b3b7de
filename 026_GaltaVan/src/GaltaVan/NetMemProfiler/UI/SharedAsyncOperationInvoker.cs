/*
 * Lets several requesters share one asynchronous operation when they invoke the same delegate with
 * equal arguments. Invoke looks up or creates a worker keyed by the delegate and its arguments,
 * registers the requester, and starts the delegate once some requester is active. Every caller
 * gets the same active operation, and the dictionary entry is removed when that operation
 * completes. The generic path differs only in creating a typed worker, whose operation and
 * completion arguments carry the result type.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.UI
{
    /// <summary>
    /// Shares running asynchronous operations between requesters that invoke
    /// the same delegate with the same arguments.
    /// </summary>
    internal sealed class SharedAsyncOperationInvoker : IAsyncOperationInvoker
    {
        /// <summary>
        /// Holds only operations that have not completed yet, because each completion handler
        /// removes its key.
        /// </summary>
        private Dictionary<OperationKey, SharedOperationWorker> workers = new Dictionary<OperationKey, SharedOperationWorker>();

        public SharedAsyncOperationInvoker()
        {
        }

        public AsyncOp Invoke( IOperationRequester requester, Delegate method, object[] args )
        {
            OperationKey key = new OperationKey( method, args );
            SharedOperationWorker worker;
            if( !workers.TryGetValue( key, out worker ) )
            {
                worker = new SharedOperationWorker( EventInvoker.Global, method, args );
                workers.Add( key, worker );
                // Removing the entry on completion makes a later identical request start a fresh
                // operation instead of reusing a finished one.
                worker.ActiveOperation.Completed += ( sender, e ) => workers.Remove( key );
            }

            worker.AddRequester( requester );
            // The worker may stay unstarted if no requester is active yet. The operation is still
            // returned, and a later Invoke with an active requester starts it.
            worker.StartIfRequested();
            return worker.ActiveOperation;
        }

        public AsyncOp<T> Invoke<T>( IOperationRequester requester, Delegate method, object[] args )
        {
            OperationKey key = new OperationKey( method, args );
            SharedOperationWorker worker;
            if( !workers.TryGetValue( key, out worker ) )
            {
                worker = new SharedOperationWorker<T>( EventInvoker.Global, method, args );
                workers.Add( key, worker );
                worker.ActiveOperation.Completed += ( sender, e ) => workers.Remove( key );
            }

            worker.AddRequester( requester );
            worker.StartIfRequested();
            // The typed worker creates an AsyncOp<T> as its active operation, which is what this
            // cast expects.
            return (AsyncOp<T>)worker.ActiveOperation;
        }

        /// <summary>
        /// Runs the delegate's own AsyncOp as its single child operation and reports that
        /// operation's AsyncResult as its own.
        /// </summary>
        private class SharedOperationWorker : ContinuationAsyncWorkerBase
        {
            private Delegate method;
            private object[] args;
            private bool isStarted;
            private AsyncOp operation;
            private List<IOperationRequester> requesters = new List<IOperationRequester>();

            internal SharedOperationWorker( EventInvoker eventInvoker, Delegate method, object[] args )
                : base( (OperationInfo)null, eventInvoker )
            {
                this.method = method;
                this.args = args;
            }

            /// <summary>
            /// Reads the inner operation, so Start must have run first.
            /// </summary>
            protected override AsyncResult ExecuteCore()
            {
                return operation.AsyncResult;
            }

            internal bool IsStarted
            {
                get
                {
                    return isStarted;
                }
            }

            internal void AddRequester( IOperationRequester requester )
            {
                requesters.Add( requester );
            }

            /// <summary>
            /// A null requester counts as active, so a request without a requester starts the work
            /// immediately.
            /// </summary>
            internal void StartIfRequested()
            {
                if( !isStarted )
                {
                    bool start = false;
                    foreach( IOperationRequester requester in requesters )
                    {
                        if( requester == null || requester.IsActive() )
                        {
                            start = true;
                            break;
                        }
                    }

                    if( start )
                        Start();
                }
            }

            /// <summary>
            /// The flag is set before invoking, so a re-entrant call cannot start the work twice.
            /// It is reset if the delegate throws, so a later request can retry. The delegate must
            /// return an AsyncOp.
            /// </summary>
            internal void Start()
            {
                if( !isStarted )
                {
                    isStarted = true;
                    try
                    {
                        operation = (AsyncOp)method.DynamicInvoke( args );
                    }
                    catch
                    {
                        isStarted = false;
                        throw;
                    }
                    InitChildOperations( new AsyncOp[] { operation } );
                }
            }
        }

        /// <summary>
        /// Overrides creation so that the active operation is an AsyncOp&lt;T&gt; and the
        /// completion arguments carry the typed result.
        /// </summary>
        private sealed class SharedOperationWorker<T> : SharedOperationWorker
        {
            internal SharedOperationWorker( EventInvoker eventInvoker, Delegate method, object[] args )
                : base( eventInvoker, method, args )
            {
            }

            protected override AsyncOp CreateActiveAsyncOperation( EventInvoker eventInvoker, object userState )
            {
                return new AsyncOp<T>( this, eventInvoker, userState );
            }

            protected override OperationCompletedEventArgs CreateCompletedEventArgs()
            {
                return new OperationCompletedEventArgs<T>( (AsyncOp<T>)ActiveOperation );
            }
        }

        private struct OperationKey : IEquatable<OperationKey>
        {
            private Delegate method;
            private object[] args;
            private int hashCode;

            internal OperationKey( Delegate method, object[] args )
            {
                this.method = method;
                this.args = args;
                // The hash is the delegate's hash plus the sum of the argument hashes, with nulls
                // adding 0. Argument order does not change it, but Equals compares arguments
                // position by position. So swapped arguments share a hash yet remain distinct
                // keys.
                this.hashCode = method.GetHashCode();
                if( args != null )
                {
                    for( int i = 0; i < args.Length; i++ )
                        hashCode += args[i] != null ? args[i].GetHashCode() : 0;
                }
            }

            public bool Equals( OperationKey other )
            {
                // A null argument array and an empty one count as equal; each pair of arguments is
                // compared with object.Equals.
                int count = args != null ? args.Length : 0;
                int otherCount = other.args != null ? other.args.Length : 0;
                if( count == otherCount && method.Equals( other.method ) )
                {
                    for( int i = 0; i < count; i++ )
                    {
                        if( !object.Equals( args[i], other.args[i] ) )
                            return false;
                    }

                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                return hashCode;
            }

            public override bool Equals( object obj )
            {
                return obj is OperationKey && Equals( (OperationKey)obj );
            }
        }
    }
}
