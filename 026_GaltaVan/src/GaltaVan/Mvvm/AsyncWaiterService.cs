/*
 * Shows a blocking progress wait while one or more AsyncOp operations run. It waits in one of
 * three ways: modally through a dialog built from DialogWindowTemplate, by pushing a nested
 * dispatcher frame, or by awaiting a TaskCompletionSource. Both public wait methods go through the
 * private WaitForOperations, which disables the UI through the progress view model, starts an
 * optional DispatcherTimer for the time-out and hands the operations to a ProgressPresenter. The
 * wait ends when the presenter raises Completed or the timer fires. Afterwards the view model is
 * re-enabled, the focused element is restored, and a TimeoutException is thrown if the timer ended
 * the wait.
 */
#region Using Directives

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Threading;

using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GaltaVan.NetMemProfiler.Presenters;

#endregion

namespace GaltaVan.Mvvm
{
    public class AsyncWaiterService : ServiceBase, IAsyncOpWaiterService
    {
        /// <summary>
        /// Element whose focused element is saved before a wait and restored after it; when null,
        /// the behavior's AssociatedObject is used instead.
        /// </summary>
        private UIElement focusScope;
        private bool waiting;

        public AsyncWaiterService()
            : base()
        {
        }

        public AsyncWaiterService(UIElement focusScope) : base()
        {
            this.focusScope = focusScope;
        }

        #region IAsyncOpWaiterEx Members

        public static readonly DependencyProperty DialogServicesProperty = DependencyProperty.Register(
            nameof(DialogServices), typeof(IDialogServices), typeof(AsyncWaiterService), new PropertyMetadata(null));

        public static readonly DependencyProperty DialogWindowTemplateProperty = DependencyProperty.Register(
            nameof(DialogWindowTemplate), typeof(DataTemplate), typeof(AsyncWaiterService), new PropertyMetadata(null));

        /// <summary>
        /// Replacing the view model calls ProgressViewModelChanged, which resets the new instance
        /// to an idle, enabled state.
        /// </summary>
        public static readonly DependencyProperty ProgressViewModelProperty = DependencyProperty.Register(
            nameof(ProgressViewModel), typeof(BlockingProgressViewModel), typeof(AsyncWaiterService), new PropertyMetadata(null, (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
                ((AsyncWaiterService)s).ProgressViewModelChanged();
            }));

        public IDialogServices DialogServices
        {
            get { return (IDialogServices)GetValue(DialogServicesProperty); }
            set { SetValue(DialogServicesProperty, value); }
        }

        public DataTemplate DialogWindowTemplate
        {
            get { return (DataTemplate)GetValue(DialogWindowTemplateProperty); }
            set { SetValue(DialogWindowTemplateProperty, value); }
        }

        public ILogger Logger { get; set; }

        public BlockingProgressViewModel ProgressViewModel
        {
            get { return (BlockingProgressViewModel)GetValue(ProgressViewModelProperty); }
            set { SetValue(ProgressViewModelProperty, value); }
        }

        public void ShowOperationError(Exception error)
        {
            // Without dialog services the error is dropped and nothing is shown.
            if (DialogServices != null)
            {
                DialogServices.ShowMessage("The operation failed with the following error: " + Environment.NewLine +
                                           error.Message, ".NET Memory Profiler", DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Stop);
            }
        }


        public void WaitForBlockingOperation(AsyncOp operation, ManualResetEvent continueEvent)
        {
            var progressHandler = new BlockingProgressViewModel();
            progressHandler.IsUiEnabled = false;
            progressHandler.IsLimitedUiEnabled = false;
            ProgressPresenter presenter = new ProgressPresenter(progressHandler, WaitBehavior.Default, true);
            presenter.ActiveOperation = operation;

            Thread t = new Thread(() =>
            {
                throw new System.NotImplementedException("WinForms");
            });
            t.Start();

            // The nested frame keeps the dispatcher pumping messages while this call blocks; the
            // Completed handler clears Continue, which makes PushFrame return.
            var frame = new DispatcherFrame();

            // Set the callback function for when the operation is finished
            presenter.Completed += (s, e) =>
            {
                if (frame != null)
                    frame.Continue = false;
            };
            // The continue event is signalled just before PushFrame blocks, so a thread waiting on
            // it is released once the handler is attached.
            continueEvent?.Set();
            Dispatcher.PushFrame(frame);
        }


        public Task WaitForOperationAsync(AsyncOp operation, WaitBehavior cancelBehavior, ManualResetEvent continueEvent)
        {
            // TimeSpan.MaxValue means no time-out timer is created, so this wait ends only when
            // the presenter completes.
            return WaitForOperations(new AsyncOp[] { operation }, cancelBehavior, System.TimeSpan.MaxValue, continueEvent, true);
        }

        public void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior waitBehavior, System.TimeSpan timeOut, ManualResetEvent continueEvent)
        {
            // Adding SynchronousWait forces allowAsync off, so the await branch in the private
            // method is never taken and the wait happens inside the call before the task reaches
            // ExpectCompleted.
            WaitForOperations(operations, waitBehavior | WaitBehavior.SynchronousWait, timeOut, continueEvent, false).ExpectCompleted();
        }

        private void ProgressViewModelChanged()
        {
            var progressViewModel = this.ProgressViewModel;
            if (progressViewModel != null)
            {
                progressViewModel.HasProgress = false;

                // Both flags go back to true here, so a newly bound view model starts with the UI
                // usable and no progress shown.
                progressViewModel.IsUiEnabled = progressViewModel.IsLimitedUiEnabled = true;
            }
        }

        #endregion

        private async Task WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior waitBehavior, System.TimeSpan timeOut, ManualResetEvent continueEvent, bool allowAsync)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(operations, nameof(operations));

            // With an empty sequence the continue event is still set, so a waiting thread is not
            // left blocked, and the method returns without touching the UI, the timer or the view
            // model.
            var anyActiveOps = operations.Any();

            if (!anyActiveOps)
            {
                continueEvent?.Set();
                return;
            }

            this.waiting = true;

            if ((waitBehavior & WaitBehavior.SynchronousWait) != 0)
            {
                allowAsync = false;
            }
            // When no shared view model is bound, a fresh one is used, so the UI state changes
            // below affect only this wait.
            var progressHandler = this.ProgressViewModel;
            if (progressHandler == null)
                progressHandler = new BlockingProgressViewModel();

            // Initialize dialog window, which is shared for both async and blocking waiting.
            var dlgWindowTemplate = this.DialogWindowTemplate;
            FrameworkElement dlgWindowContent = null;
            if (dlgWindowTemplate != null)
                dlgWindowContent = dlgWindowTemplate.LoadContent() as FrameworkElement;

            // If the template's root is itself a Window it is used as is; otherwise the content is
            // wrapped in a borderless DXWindow owned by the window hosting AssociatedObject,
            // centred on it and sized to its content.
            Window dlgWindow = dlgWindowContent as Window;
            if (dlgWindowContent != null)
            {
                if (dlgWindow == null)
                {
                    dlgWindow = new DXWindow();
                    dlgWindow.Content = dlgWindowContent;
                    dlgWindow.ShowInTaskbar = false;
                    dlgWindow.WindowStyle = WindowStyle.None;
                    dlgWindow.Owner = Window.GetWindow(this.AssociatedObject);
                    dlgWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dlgWindow.SizeToContent = SizeToContent.WidthAndHeight;
                }

                dlgWindow.DataContext = progressHandler;

            }
            DispatcherFrame frame = null;

            TaskCompletionSource<bool> taskCompletionSource = null;

            // A frame or a completion source is needed only when no dialog exists; the dialog
            // branch ends when the Completed handler or the timer closes the window.
            if (dlgWindow == null)
            {
                if (allowAsync)
                {
                    //we have to wait for the UI since we don't have explicit blocking variant
                    taskCompletionSource = new TaskCompletionSource<bool>();
                }
                else
                {
                    //this method is blocking - we'll use a dispatcher frame to keep the UI thread running
                    frame = new DispatcherFrame();
                }
            }


            // Disable the UI around this service and save some state
            IInputElement oldFocusElement = null;
            UIElement uiElement = focusScope ?? AssociatedObject;

            if (uiElement != null)
            {
                oldFocusElement = FocusManager.GetFocusedElement(uiElement);
            }

            progressHandler.IsUiEnabled = false;
            // Limited UI stays enabled only when the caller passed AllowLimitedUi; both flags are
            // set back to true after the wait.
            progressHandler.IsLimitedUiEnabled = (waitBehavior & WaitBehavior.AllowLimitedUi) != 0;

            DispatcherTimer timeOutTimer = null;
            bool timedOut = false;
            // Any finite time-out, for example 30 seconds, starts a timer whose first tick ends
            // the wait the same way Completed does and also marks timedOut.
            if (timeOut != System.TimeSpan.MaxValue)
            {
                timeOutTimer = new System.Windows.Threading.DispatcherTimer();
                timeOutTimer.Interval = timeOut;
                timeOutTimer.Tick += (s, e) =>
                {
                    timedOut = true;
                    if (frame != null)
                        frame.Continue = false;
                    if (dlgWindow != null)
                        dlgWindow.Close();

                    if (taskCompletionSource != null)
                        taskCompletionSource.TrySetResult(true);// don't use TrySetCancelled, as we'll get a fault exception in the calling task.
                };
                timeOutTimer.Start();
            }
            // Start the instances of the operations
            ProgressPresenter presenter = new ProgressPresenter(progressHandler, waitBehavior, true)
            {
                Logger = this.Logger
            };
            presenter.AddActiveOperations(operations);


            // Set the callback function for when the operation is finished
            presenter.Completed += (s, e) =>
            {
                if (timeOutTimer != null)
                    timeOutTimer.Stop();
                if (frame != null)
                    frame.Continue = false;
                if (dlgWindow != null)
                    dlgWindow.Close();

                if (taskCompletionSource != null)
                    taskCompletionSource.TrySetResult(true);
            };

            // The event is set only after both handlers are attached, just before the method
            // blocks or awaits.
            continueEvent?.Set();

            // Show the dialog
            if (dlgWindow != null)
            {
                DialogServices.ShowDialog(dlgWindow);
            }
            else if (frame != null)
            {
                System.Windows.Threading.Dispatcher.PushFrame(frame);
            }
            else
            {
                await taskCompletionSource.Task;
            }

            // Unlock the UI
            progressHandler.CancelCommand = null;
            progressHandler.IsUiEnabled = progressHandler.IsLimitedUiEnabled = true;
            progressHandler.HasProgress = false;
            if (oldFocusElement != null)
            {
                UIElement oldFocus = oldFocusElement as UIElement;
                // Walks up through LayoutHelper.GetParent until it finds an element that is
                // visible and focusable; if the walk runs out, the element that was focused
                // originally is used.
                while (oldFocus != null && (!oldFocus.IsVisible || !oldFocus.Focusable))
                    oldFocus = DevExpress.Xpf.Core.Native.LayoutHelper.GetParent(oldFocus, false) as UIElement;


                FocusManager.SetFocusedElement(uiElement, oldFocus ?? oldFocusElement);
            }
            this.waiting = false;

            // The exception is raised only after the UI has been re-enabled and focus restored, so
            // a timed-out wait still leaves the view usable.
            if (timedOut)
                throw new TimeoutException();
        }

    }
}
