/*
 * Waits for asynchronous operations, using the inherited console waiting when the application runs
 * as a console and a modal wait window otherwise. In window mode the dialog is shown for a single
 * operation; if it closes while that operation is still running, waiting continues through the
 * inherited message-loop wait. For a blocking operation the window runs on its own STA thread
 * while the calling thread waits, after which the UI is refreshed. Errors go to a message box
 * outside console mode.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DevExpress.Mvvm;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
    internal class ProfilerWaitWindowAsyncOpWaiter : ConsoleAsyncOpWaiter
    {
        private ProfilerApplication m_application;

        public ProfilerWaitWindowAsyncOpWaiter(ProfilerApplication application, ILogger stdLogger) : base(stdLogger)
        {
            m_application = application;
        }

        private static readonly GaltaVan.Diagnostics.ILogger dbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.ProfilerWaitFormAsyncOpWaiter");

        public override void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeOut, ManualResetEvent continueEvent)
        {
            if (m_application.IsConsole)
            {
                base.WaitForOperations(operations, cancelBehavior, timeOut, continueEvent);
            }
            else
            {
                var ops = ArrayUtilities.ToArray(operations);

                // The window path handles exactly one operation, so an empty sequence or several
                // operations throw.
                if (ops.Length != 1)
                {
                    throw new NotImplementedException();
                }
                object window;
                AsyncOp asyncOp = ops[0];
                // The window sets the continue event once it has loaded, so a waiter on that event
                // resumes only after the dialog is visible.
                window = new ProfilerWaitWindow(asyncOp, continueEvent);

                m_application.DialogServices.ShowDialog("Please wait...", window);
                // The dialog can close while the operation is still running, so waiting continues
                // through the inherited message loop.
                if (!asyncOp.IsCompleted)
                {
                    dbgLogger.Error("Wait form closed before operation completed");
                    this.MessageLoopWait(operations, continueEvent);
                }
            }            
        }

        public void WaitForBlockingOperation(AsyncOp operation, ManualResetEvent continueEvent)
        {
            // The dialog runs on a separate thread, so the calling thread stays free to run its
            // own message-loop wait below.
            Thread thread = new Thread(() =>
                {
                    ProfilerWaitWindow window = new ProfilerWaitWindow(operation, continueEvent);
                    m_application.DialogServices.ShowDialog("Please wait...", window);
                });

            // WPF windows require a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            
            this.MessageLoopWait(new AsyncOp[] { operation }, continueEvent);
            // The UI is refreshed only after the wait returns.
            m_application.UpdateUI();
        }

        public override void ShowOperationError(Exception error)
        {
            if (m_application.IsConsole)
            {
                base.ShowOperationError(error);
            }
            else
            {
                m_application.MessageBoxService.ShowMessage("The operation failed with the following error: " + Environment.NewLine + error.Message, ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
            }
        }
    }
}
