/*
 * Blocks profiler work on an AsyncOp until it completes, then records whether it finished and any
 * error, and handles that error as the caller asks. The scheduler that creates the task supplies a
 * continue event and a UI waiter, and the actual waiting is handed to that waiter. A waiter that
 * can block is used when the task blocks the main thread. In the async path, an awaitable waiter
 * is used unless a synchronous wait is requested. Waits notify the owning scheduler when they end,
 * and disposing the task reports its end to the scheduler.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using GaltaVan.Diagnostics;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
    public class ProfilerAsyncTask : IDisposable
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.ProfilerAsyncTask");

        /// <summary>
        /// Scheduler that created this task; it is told when waits finish and when the task is
        /// disposed.
        /// </summary>
        private ProfilerTaskScheduler m_owner;
        /// <summary>
        /// Passed unchanged to every waiter call, so the waiter can use it while the operation
        /// runs.
        /// </summary>
        private ManualResetEvent m_continueEvent;
        private IAsyncOpWaiter m_uiWaiter;

        private bool m_workCompleted;
        private Exception m_error;
        /// <summary>
        /// Set only while a wait is in progress, so a nested wait on the same task is rejected.
        /// </summary>
        private bool m_waiting;

        private AsyncOp m_activeAsyncOperation;

        private ProfilerTaskBehaviour m_behaviour;

        internal ProfilerAsyncTask(ProfilerTaskScheduler owner, ManualResetEvent continueEvent,
            ProfilerTaskBehaviour behaviour,
            IAsyncOpWaiter uiWaiter)
        {
            m_owner = owner;
            m_continueEvent = continueEvent;
            m_uiWaiter = uiWaiter;
            m_behaviour = behaviour;
        }

        public bool WorkCompleted { get { return m_workCompleted; } }

        public Exception Error { get { return m_error; } }

        internal AsyncOp ActiveAsyncOperation { get { return m_activeAsyncOperation; } }

        public void WaitForFinished(
            AsyncOp asyncOp,
            ErrorAction errorAction)
        {
            WaitForFinished(asyncOp, WaitBehavior.Default, errorAction);
        }

        /// <summary>
        /// If the operation is already complete, the wait is skipped. The error is still read from
        /// its result. Unlike the async overload, this overload does not reject a call when an
        /// operation is already recorded; it replaces it.
        /// </summary>
        public void WaitForFinished(
            AsyncOp asyncOp,
            WaitBehavior cancelBehavior,
            ErrorAction errorAction)
        {
            if (asyncOp == null)
                throw new ArgumentNullException("asyncOp");

            m_activeAsyncOperation = asyncOp;
            m_workCompleted = asyncOp.IsCompleted;

            if (!m_workCompleted)
            {
                WaitUntilCompleted(cancelBehavior);
                m_workCompleted = asyncOp.IsCompleted;
            }
            m_error = asyncOp.AsyncResult.Error;

            m_owner.NotifyWaitFinished();
            // With an ErrorAction other than Throw or ShowMessage, the error is only stored, and
            // callers read it through Error.
            if (m_error != null)
            {
                switch (errorAction)
                {
                    case ErrorAction.Throw:
                        throw m_error;
                    case ErrorAction.ShowMessage:
                        dbgLogger.Warn("Async operation failed", m_error);
                        m_uiWaiter.ShowOperationError(m_error);
                        break;
                }
            }
        }

        public Task WaitForFinishedAsync(AsyncOp asyncOp, ErrorAction errorAction)
        {
            return WaitForFinishedAsync(asyncOp, WaitBehavior.Default, errorAction);
        }

        public async Task WaitForFinishedAsync(
            AsyncOp asyncOp,
            WaitBehavior cancelBehavior,
            ErrorAction errorAction)
        {
            if (asyncOp == null)
                throw new ArgumentNullException("asyncOp");

            // This field is assigned only by the two wait methods and is never cleared. After any
            // wait has run on this task, a later async wait on the same instance throws.
            if (m_activeAsyncOperation != null)
                throw new InvalidOperationException("Already waiting for an operation.");

            m_activeAsyncOperation = asyncOp;
            m_workCompleted = asyncOp.IsCompleted;

            if (!m_workCompleted)
            {
                await WaitUntilCompletedAsync(cancelBehavior);
                m_workCompleted = asyncOp.IsCompleted;
            }
            m_error = asyncOp.AsyncResult.Error;

            m_owner.NotifyWaitFinished();
            if (m_error != null)
            {
                switch (errorAction)
                {
                    case ErrorAction.Throw:
                        throw m_error;
                    case ErrorAction.ShowMessage:
                        dbgLogger.Warn("Async operation failed", m_error);
                        m_uiWaiter.ShowOperationError(m_error);
                        break;
                }
            }
        }

        private void WaitUntilCompleted(WaitBehavior cancelBehavior)
        {
            if (m_waiting)
                throw new InvalidOperationException("Cannot reenter WaitUntilCompleted.");

            m_waiting = true;

            try
            {
                IBlockingAsyncOpWaiter blockingWaiter = m_uiWaiter as IBlockingAsyncOpWaiter;

                // The blocking waiter is used only when both conditions hold. Otherwise the
                // general waiter is used, even in main-thread-blocking mode.
                if (m_behaviour == ProfilerTaskBehaviour.BlocksMainThread && blockingWaiter != null)
                {
                    blockingWaiter.WaitForBlockingOperation(m_activeAsyncOperation, m_continueEvent);
                }
                else
                {
                    // TimeSpan.MaxValue is passed as the timeout, so the wait has no time limit.
                    m_uiWaiter.WaitForOperations(
                        new[] { m_activeAsyncOperation }, cancelBehavior,
                        TimeSpan.MaxValue, m_continueEvent);
                }
            }
            finally
            {
                // Running in finally clears the reentrancy flag and notifies the scheduler even
                // when the waiter throws.
                m_waiting = false;
                m_owner.NotifyWaitFinished();
            }
        }

        private async Task WaitUntilCompletedAsync(WaitBehavior cancelBehavior)
        {
            if (m_waiting)
                throw new InvalidOperationException("Cannot reenter WaitUntilCompleted.");

            m_waiting = true;


            try
            {
                IBlockingAsyncOpWaiter blockingWaiter = m_uiWaiter as IBlockingAsyncOpWaiter;

                if (m_behaviour == ProfilerTaskBehaviour.BlocksMainThread && blockingWaiter != null)
                {
                    // This blocking call runs synchronously inside the async method, so the
                    // caller's thread is held until it returns.
                    blockingWaiter.WaitForBlockingOperation(m_activeAsyncOperation, m_continueEvent);
                }
                else
                {
                    IAsyncOpWaiterEx waiterEx = m_uiWaiter as IAsyncOpWaiterEx;
                    // The awaitable path needs both an extended waiter and no SynchronousWait bit.
                    // For example, Default combined with SynchronousWait gives a nonzero mask, so
                    // the blocking WaitForOperations call is used instead.
                    if (waiterEx != null && ((cancelBehavior & WaitBehavior.SynchronousWait) == 0))
                    {
                        await waiterEx.WaitForOperationAsync(
                        m_activeAsyncOperation, cancelBehavior,
                        m_continueEvent);
                    }
                    else
                    {
                        m_uiWaiter.WaitForOperations(
                            new[] { m_activeAsyncOperation }, cancelBehavior,
                            TimeSpan.MaxValue, m_continueEvent);
                    }
                }
            }
            finally
            {
                m_waiting = false;
                m_owner.NotifyWaitFinished();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposing does not cancel or wait for the active operation; it only ends the task with
        /// the scheduler.
        /// </summary>
        public void Dispose()
        {
            m_owner.EndTask();
        }

        #endregion IDisposable Members
    }
}
