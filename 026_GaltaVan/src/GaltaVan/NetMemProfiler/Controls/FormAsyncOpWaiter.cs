namespace GaltaVan.NetMemProfiler.Controls
{
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.Drawing;

    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.WinInterop.User;
    using GaltaVan.Threading;

    /// <summary>
    /// An implementation of <see cref="IAsyncOpWaiter"/> that uses a modal dialog form, 
    /// provided as a generic type parameter, when waiting for operations.
    /// </summary>
    /// <typeparam name="TForm">The type of form that should be used as a wait form.</typeparam>
    public class FormAsyncOpWaiter<TForm> : IAsyncOpWaiter
        where TForm : System.Windows.Forms.Form, new()
    {
        /// <summary>
        /// Waits non-blocking for a collection of operations.
        /// </summary>
        /// <param name="operations">The operations to wait for. Exactly one operation is supported.</param>
        /// <param name="cancelBehavior">The behavior to use if and when the wait is canceled.</param>
        /// <param name="timeOut">The time to wait before timing out.</param>
        /// <param name="continueEvent">An event associated with the wait.</param>
        public void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeOut, System.Threading.ManualResetEvent continueEvent)
        {
            AsyncOp[] opArray = ArrayUtilities.ToArray(operations);
            if (opArray.Length != 1)
                throw new NotImplementedException();

            AsyncOp operation = opArray[0];
            // The callback is registered before the form exists. If the operation is already done,
            // m_waitForm is still null and nothing is disposed.
            operation.GetResult(res => operation_Completed());

            using (Form waitForm = new TForm())
            {
                Form currForm;
                try
                {
                    // ActiveForm may belong to another thread. It is used as a host only when it
                    // can be touched from this thread.
                    currForm = Form.ActiveForm;
                    if (currForm != null && currForm.InvokeRequired)
                        currForm = null;
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;

                    currForm = null;
                }

                // With a host form, the wait form is embedded as a child control, centred in the
                // host's client area. Input to the host is disabled while a local GetMessage loop
                // runs until completion.
                if (currForm != null)
                {
                    waitForm.TopLevel = false;
                    // For example, a 600×400 client area and a 300×140 form place the form at
                    // (150, 130).
                    waitForm.Location = new Point(
                        (currForm.ClientSize.Width - waitForm.Width) / 2,
                        (currForm.ClientSize.Height - waitForm.Height) / 2);
                    currForm.Controls.Add(waitForm);
                    waitForm.BringToFront();
                    waitForm.Visible = true;
                    if (continueEvent != null)
                        continueEvent.Set();

                    bool oldEnableState = currForm.Enabled;
                    UnsafeNativeMethods.EnableWindow(currForm.Handle, false);
                    MSG msg;

                    while (!operation.IsCompleted)
                    {
                        int getMsgResult = UnsafeNativeMethods.GetMessage(out msg, IntPtr.Zero, 0, 0);
                        // A return of 0 means WM_QUIT and -1 means an error. Both end the loop
                        // even if the operation has not completed.
                        if (getMsgResult == 0)
                            break;
                        if (getMsgResult == -1)
                        {
                            break;
                        }
                        UnsafeNativeMethods.TranslateMessage(ref msg);
                        UnsafeNativeMethods.DispatchMessage(ref msg);
                    }

                    // Restores the enabled state the host had before the wait, not simply true.
                    UnsafeNativeMethods.EnableWindow(currForm.Handle, oldEnableState);
                }
                else
                {
                    // The completion callback disposes this form, which ends the ShowDialog below.
                    // It is used only when there is no host form.
                    this.m_waitForm = waitForm;
                    m_waitForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    if (continueEvent != null)
                        continueEvent.Set();
                }

                // In the host case m_waitForm is still null, so no dialog is shown. The check on
                // IsCompleted skips ShowDialog when completion already happened.
                if (m_waitForm != null && !operation.IsCompleted)
                    m_waitForm.ShowDialog(currForm);
            }

            // Cleared so a completion callback arriving after the wait does not dispose a form
            // that is already gone.
            m_waitForm = null;
        }

        Form m_waitForm;
        private void operation_Completed()
        {
            if (m_waitForm != null)
                m_waitForm.Dispose();
        }

        /// <summary>
        /// Does nothing; this waiter does not present operation errors.
        /// </summary>
        /// <param name="error">The error raised by the operation.</param>
        public void ShowOperationError(Exception error)
        {
        }
    }
}
