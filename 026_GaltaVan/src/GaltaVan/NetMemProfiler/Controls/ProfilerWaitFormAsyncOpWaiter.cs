/*
 * Waits for profiler operations with a ProfilerWaitForm. In console mode it uses the
 * ConsoleAsyncOpWaiter base instead. WaitForOperations shows the form modally over the
 * application's top-level window for a single operation. If the dialog returns before the
 * operation completes, it logs the case and falls back to MessageLoopWait.
 * WaitForBlockingOperation shows the form on a separate thread while the calling thread runs
 * MessageLoopWait and then refreshes the UI. ShowOperationError uses a message box outside console
 * mode.
 */
namespace GaltaVan.NetMemProfiler.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.Threading;

    /// <summary>
    /// An implementation of <see cref="IAsyncOpWaiter"/> that uses non-modal dialog form 
    /// when waiting for operations.
    /// </summary>
    public class ProfilerWaitFormAsyncOpWaiter : ConsoleAsyncOpWaiter, IBlockingAsyncOpWaiter
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.ProfilerWaitFormAsyncOpWaiter");

        private ProfilerApplication m_application;

        public ProfilerWaitFormAsyncOpWaiter(ProfilerApplication application, ILogger stdLogger)
            : base(stdLogger)
        {
            m_application = application;
        }

        public override void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeOut, System.Threading.ManualResetEvent continueEvent)
        {
            if (m_application.IsConsole)
            {
                base.WaitForOperations(operations, cancelBehavior, timeOut, continueEvent);
                return;
            }

            AsyncOp[] opArray = ArrayUtilities.ToArray(operations);
            // Zero operations or more than one throw NotImplementedException.
            if (opArray.Length != 1)
                throw new NotImplementedException();

            AsyncOp operation = opArray[0];
            IWin32Window topLevelWin = m_application.TopLevelWindow;
            // The event is passed to the form, which sets it in OnLoad after ShowDialog has
            // started.
            using (ProfilerWaitForm waitForm = new ProfilerWaitForm(operation, continueEvent))
            {
                if (topLevelWin == null)
                {
                    // With no top-level window there is no parent, so the form's default
                    // CenterParent is replaced.
                    waitForm.StartPosition = FormStartPosition.CenterScreen;
                }
                waitForm.ShowDialog(topLevelWin);
                // If ShowDialog returns while the operation is still running, a message-loop wait
                // covers the rest of it.
                if (!operation.IsCompleted)
                {
                    dbgLogger.Error("Wait form closed before operation completed");

                    // Wait for operation necessary in order to avoid reporting instances was giving errors without it
                    MessageLoopWait(operations, continueEvent);
                }
            }
        }

        public void WaitForBlockingOperation(AsyncOp operation, System.Threading.ManualResetEvent continueEvent)
        {
            IWin32Window topLevelWin = m_application.TopLevelWindow;

            // The form is created and shown on its own thread with its own modal loop. It gets no
            // event; continueEvent goes only to MessageLoopWait.
            System.Threading.Thread t = new System.Threading.Thread(delegate()
            {
                using (ProfilerWaitForm waitForm = new ProfilerWaitForm(operation, null))
                {
                    if (topLevelWin == null)
                    {
                        waitForm.StartPosition = FormStartPosition.CenterScreen;
                    }
                    waitForm.ShowDialog(topLevelWin);
                }
            });

            t.Start();
            // The calling thread waits here, and the UI is refreshed only after the wait returns.
            MessageLoopWait(new AsyncOp[] { operation }, continueEvent);
            m_application.UpdateUI();
        }

        public override void ShowOperationError(Exception error)
        {
            if (m_application.IsConsole)
            {
                base.ShowOperationError(error);
                return;
            }

            // The user sees a fixed prefix, a line break, then error.Message.
            m_application.ShowMessageBox(m_application.TopLevelWindow, "The operation failed with the following error: " + Environment.NewLine + error.Message,
                ".NET Memory Profiler",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
        }
    }
}
