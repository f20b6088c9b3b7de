/*
 * Adds typed-result workers. Each one overrides CreateActiveAsyncOperation to build an
 * AsyncOp<TResult>, exposes ActiveOperation cast back to that type, and builds
 * OperationCompletedEventArgs<TResult> from it. The cast holds as long as the active operation
 * comes from that override. AsyncWorker<TResult> leaves ExecuteCore abstract for subclasses. The
 * two manual workers throw from ExecuteCore and finish only when their owner calls NotifyFinished,
 * which hands the result to FinishOperation.
 */
using GaltaVan.Diagnostics;
using System;

namespace GaltaVan.Threading
{
    public abstract class AsyncWorker<TResult> : AsyncWorker
    {
        protected AsyncWorker(OperationInfo opInfo, EventInvoker syncInvoker, object userState) 
            : base(opInfo, syncInvoker, userState)
        {
        }

        /// <summary>
        /// Passes no OperationInfo and no invoker, keeping only the user state.
        /// </summary>
        protected AsyncWorker(object userState)
            : base(null, null, userState)
        {
        }

        protected internal new AsyncOp<TResult> ActiveOperation
        {
            // An explicit cast, so an operation of another type throws InvalidCastException.
            get { return (AsyncOp<TResult>)base.ActiveOperation; }
        }

        protected override OperationCompletedEventArgs CreateCompletedEventArgs()
        {
            return new OperationCompletedEventArgs<TResult>(ActiveOperation);
        }

        /// <summary>
        /// Redeclared abstract so every subclass must supply its own work.
        /// </summary>
        protected abstract override AsyncResult ExecuteCore();

        protected override AsyncOp CreateActiveAsyncOperation(EventInvoker syncInvoker, object userState)
        {
            return new AsyncOp<TResult>(this, syncInvoker, userState);
        }

    }

    public class ManualAsyncWorker : AsyncWorkerBase
    {
        /// <summary>
        /// Starts with no operation info, invoker or user state.
        /// </summary>
        public ManualAsyncWorker()
            : base(null, null, null)
        {
        }

        public void NotifyFinished(AsyncResult result)
        {
            FinishOperation(result);
        }

        protected override AsyncResult ExecuteCore()
        {
            throw new InvalidOperationException("A ManualAsyncWorker is not supposed to be executed. Call NotifyFinished when finished.");
        }
    }

    public class ManualAsyncWorker<TResult> : AsyncWorkerBase
    {
        public ManualAsyncWorker()
            : base(null, null, null)
        {
        }

        public new AsyncOp<TResult> ActiveOperation
        {
            get { return (AsyncOp<TResult>)base.ActiveOperation; }
        }

        /// <summary>
        /// Accepts only a typed AsyncResult&lt;TResult&gt;, so the completed operation carries a
        /// TResult.
        /// </summary>
        public void NotifyFinished(AsyncResult<TResult> result)
        {
            FinishOperation(result);
        }

        protected override AsyncResult ExecuteCore()
        {
            throw new InvalidOperationException("A ManualAsyncWorker is not supposed to be executed. Call NotifyFinished when finished.");
        }
        protected override OperationCompletedEventArgs CreateCompletedEventArgs()
        {
            return new OperationCompletedEventArgs<TResult>(ActiveOperation);
        }

        protected override AsyncOp CreateActiveAsyncOperation(EventInvoker syncInvoker, object userState)
        {
            return new AsyncOp<TResult>(this, syncInvoker, userState);
        }

    }

}
