/*
 * Shows a modal wait dialog for one asynchronous operation and closes it with a true dialog result
 * when the operation reports its result. On load it signals the caller's continue event, shows the
 * current progress and registers a completion callback. If completion has not happened by then, a
 * dispatcher timer polls progress until the operation finishes, and completion stops that timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Views
{
    public partial class ProfilerWaitWindow : ThemedWindow
    {
        private bool allowCancel;
        private AsyncOp asyncOp;
        private bool cancelClicked;
        private bool completed;
        private System.Threading.ManualResetEvent continueEvent;

        private DispatcherTimer timer;

        public ProfilerWaitWindow(AsyncOp asyncOp, System.Threading.ManualResetEvent continueEvent)
        {
            this.InitializeComponent();

            this.asyncOp = asyncOp;
            this.continueEvent = continueEvent;

            Loaded += ProfilerWaitWindow_Loaded;
        }

        /// <summary>
        /// Setting the dialog result closes the modal window and makes the show call return.
        /// </summary>
        private void AsyncOp_Completed(AsyncResult res)
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            completed = true;
            this.DialogResult = true;
        }

        private void ProfilerWaitWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing ensures the setup runs once, even if the window loads again.
            Loaded -= ProfilerWaitWindow_Loaded;
            if (continueEvent != null)
            {
                continueEvent.Set();
            }

            UpdateProgress(asyncOp.CurrentProgress);
            asyncOp.GetResult(res =>
                {
                    AsyncOp_Completed(res);
                });
            
            // If the completion callback already ran during the result call, no timer is created.
            if (!completed)
            {
                timer = new DispatcherTimer();
                timer.Tick += Timer_Tick;
                timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (asyncOp != null)
            {
                if (!asyncOp.IsCompleted)
                {
                    // Polling runs only while the operation is still running.
                    UpdateProgress(asyncOp.GetProgress());
                }
            }
        }

        private void UpdateProgress(OpProgress progress)
        {
            if (timer != null)
            {
                // The timer stops when there is no progress or the progress has a percentage, and
                // keeps running otherwise.
                if (progress == null || progress.ProgressPercentage.HasValue)
                {
                    timer.Stop();
                }
                else
                {
                    timer.Start();
                }
            }            
        }
    }
}
