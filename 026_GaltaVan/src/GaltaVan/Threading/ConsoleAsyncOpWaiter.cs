using System;
using System.Collections.Generic;
using System.Threading;

using GaltaVan.Diagnostics;
using GaltaVan.WinInterop.User;
using KernelNativeMethods = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods;
using UserNativeMethods = GaltaVan.WinInterop.User.UnsafeNativeMethods;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Provides application support for waiting for operations to complete, i.e. provides the waiting behavior for the <see cref="M:GaltaVan.Threading.AsyncOp`1.Wait(GaltaVan.Threading.WaitBehavior)">AsyncOp.Wait</see> method.
    /// </summary>
    /// <seealso cref="GaltaVan.Threading.IAsyncOpWaiter"/>
    public class ConsoleAsyncOpWaiter : IAsyncOpWaiter
    {
        private ILogger m_stdLogger;
        private string m_lastWorkDescription;
        private string m_lastStepDescription;

        /// <summary>
        /// Constructs a new <see cref="T:GaltaVan.Threading.ConsoleAsyncOpWaiter">ConsoleAsyncOpWaiter</see>.
        /// </summary>
        /// <param name="stdLogger">The <see cref="T:GaltaVan.Diagnostics.ILogger">logger</see> where progress information should be written.</param>
        public ConsoleAsyncOpWaiter(ILogger stdLogger)
        {
            m_stdLogger = stdLogger;
        }


        /// <summary>
        /// Waits for the specified <see cref="T:GaltaVan.Threading.AsyncOp">asynchronous operations</see> to complete.
        /// </summary>
        /// <param name="operations">The <see cref="T:GaltaVan.Threading.AsyncOp">asynchronous operations</see> that should be waited for.</param>
        /// <param name="continueEvent">A handle for a <see cref="T:System.Threading.ManualResetEvent">ManualResetEvent</see> that
        /// should be set shortly after the wait is initiated.</param>
        /// <param name="cancelBehavior">Determines which operations should be cancelled, if a <see cref="T:System.Threading.ThreadAbortException">ThreadAbortException</see>
        /// occurs while waiting for completion.</param>
        /// <param name="timeOut">A <see cref="T:System.TimeSpan">TimeSpan</see> specifying how long to wait for the operations to complete.</param>
        public virtual void WaitForOperations(IEnumerable<AsyncOp> operations,
            WaitBehavior cancelBehavior, TimeSpan timeOut, ManualResetEvent continueEvent)
        {
            foreach (AsyncOp op in operations)
            {
                op.ProgressChanged += new OpProgressChangedEventHandler(this.asyncOp_ProgressChanged);
            }

            // Handlers stay attached for the whole wait, so progress events raised while the
            // message loop runs are logged; they are detached once the loop returns.
            this.MessageLoopWait(operations, continueEvent);

            foreach (AsyncOp op in operations)
            {
                op.ProgressChanged -= new OpProgressChangedEventHandler(this.asyncOp_ProgressChanged);
            }
        }

        /// <summary>
        /// Starts a simple wait for completion message loop.
        /// </summary>
        /// <param name="operations">The <see cref="T:GaltaVan.Threading.AsyncOp">asynchronous operations</see> that should be waited for.</param>
        /// <param name="continueEvent">A handle for a <see cref="T:System.Threading.ManualResetEvent">ManualResetEvent</see> that
        /// should be set shortly after the wait is initiated.</param>
        protected void MessageLoopWait(IEnumerable<AsyncOp> operations, ManualResetEvent continueEvent)
        {
            if (continueEvent != null)
            {
                continueEvent.Set();
            }

            bool workCompleted = false;

            // The sequence is copied to an array so it is enumerated only once here and the
            // callbacks below count against a fixed number of operations.
            List<AsyncOp> opsList = new List<AsyncOp>();
            opsList.AddRange(operations);
            AsyncOp[] ops = opsList.ToArray();
            int nActiveOps = ops.Length;

            // With no operations there is nothing to wait for, so the message loop below is
            // skipped entirely.
            if (nActiveOps == 0)
            {
                this.m_lastWorkDescription = null;
                workCompleted = true;
            }
            else
            {
                // The thread id is captured so a completion callback, which may run on another
                // thread, can post a message back to this thread.
                int threadId = KernelNativeMethods.GetCurrentThreadId();
                foreach (AsyncOp op in ops)
                {
                    op.GetResult(
                        delegate(AsyncResult res)
                        {
                            // The last operation to finish brings the counter to zero; only that
                            // callback ends the wait.
                            if (Interlocked.Decrement(ref nActiveOps) == 0)
                            {
                                this.m_lastWorkDescription = null;
                                workCompleted = true;
                                // Posting a WM_USER message wakes GetMessage, which would
                                // otherwise block until some unrelated message arrived, so the
                                // loop can observe workCompleted.
                                UserNativeMethods.PostThreadMessage(threadId, WM_USER, IntPtr.Zero, IntPtr.Zero);
                            }
                        });
                }
            }

            while (!workCompleted)
            {
                MSG msg;
                int retVal = UserNativeMethods.GetMessage(out msg, IntPtr.Zero, 0, 0);
                // GetMessage returns 0 for WM_QUIT and -1 on failure; looping on -1 would spin
                // forever, so both end the wait even if operations are still running.
                if (retVal == 0 || retVal == -1)
                {
                    // Either a WM_QUIT message or an error (-1) was returned.
                    break;
                }
                
                UserNativeMethods.TranslateMessage(ref msg);
                UserNativeMethods.DispatchMessage(ref msg);
            }
        }

        private void asyncOp_ProgressChanged(object source, OpProgressChangedEventArgs e)
        {
            AsyncOp asyncOp = (AsyncOp)source;

            if (this.m_stdLogger != null)
            {
                // A new top-level message is logged once, and the last step is reset so the first
                // child message under it is always written.
                if (this.m_lastWorkDescription != e.Progress.Message)
                {
                    this.m_lastStepDescription = null;
                    this.m_stdLogger.Info(e.Progress.Message);
                }

                OpProgress childProgress = e.Progress.ChildProgress;
                // Child messages are indented with a tab and written only when non-empty and
                // different from the previous step, so repeated progress reports add no duplicate
                // lines.
                if (childProgress != null &&
                    childProgress.Message.Length > 0 &&
                    childProgress.Message != this.m_lastStepDescription)
                {
                    this.m_stdLogger.Info("\t" + childProgress.Message);
                }
                this.m_lastWorkDescription = e.Progress.Message;
                // An empty string, rather than null, is stored when there is no child progress.
                this.m_lastStepDescription = (childProgress != null) ? childProgress.Message : "";
            }
        }

        /// <summary>
        /// Shows an error to the user.
        /// </summary>
        /// <param name="error">An exception that specifies the error</param>
        public virtual void ShowOperationError(Exception error)
        {
            if (this.m_stdLogger != null)
            {
                string message;
                message = "The operation failed with the following error: " + error.Message;

                this.m_stdLogger.Error(message);
            }
        }

        private const int WM_USER = 0x0400;
    }
}
