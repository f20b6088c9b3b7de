/*
 * Hosts WPF profiler views inside borderless child Win32 windows whose frames belong to an
 * external host service, and keeps a registry of those windows keyed by id. OutOfProcWindowManager
 * first creates an empty window. InitWindow then builds the view, presenter and command handler
 * for a named window type and calls SetContent, which releases anyone waiting for the window's
 * handle. Activation, deactivation, close requests and closes arrive through the manager's On
 * methods, which raise events and pass activation on to screen presenters. While its content has
 * focus, each window sends keyboard messages to the host as a begin call and a later end call, and
 * hands tab-out to the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Settings;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.NetMemProfiler.Commands;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    public static class OutOfProcWindowManagerExtensions
    {
        /// <summary>
        /// Gives callers that hold only the interface a window's data; the result is null both for
        /// an unknown id and for a window whose content was never set.
        /// </summary>
        internal static object GetWindowData(this GaltaVan.NetMemProfiler.IOutOfProcWindowManager windowManager, OutOfProcWindowId id)
        {
            return windowManager.GetWindow(id)?.WindowData;
        }
    }
}

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Owns one HwndSource-backed child window for a WPF control and relays its keyboard and focus
    /// traffic to the host service. A window created without a root counts as not shown until
    /// SetContent runs. CleanupWindow must run at the end, because the thread-wide preprocess event
    /// keeps references to this object's handlers.
    /// </summary>
    internal class OutOfProcWindow : IKeyboardInputSite
    {
        private readonly IOutOfProcWindowHostService hostService;
        private readonly global::A.DispatcherReentrantSyncContext services;
        private readonly OutOfProcWindowId id;

        /// <summary>
        /// Creates a window with no content, so WaitUntilWindowShownAsync stays pending until
        /// SetContent is called.
        /// </summary>
        internal OutOfProcWindow(OutOfProcWindowId id, IOutOfProcWindowHostService hostService, global::A.DispatcherReentrantSyncContext callBacks) : this(id, hostService, (ICommandHandler)null, (Control)null, callBacks)
        {
        }

        internal OutOfProcWindow(OutOfProcWindowId id, IOutOfProcWindowHostService hostService, ICommandHandler commandHander, Control root, global::A.DispatcherReentrantSyncContext callBacks)
        {
            this.id = id;
            this.hostService = hostService;
            services = callBacks;

            // Subscribed here, before SetupWindowKeyboard adds the second handler, so for each
            // message this handler runs first and can record LastMessage for the second one to
            // match.
            ComponentDispatcher.ThreadPreprocessMessage += this.Global_ThreadPreprocessMessage;

            HwndSourceParameters parameters = new HwndSourceParameters("NmpOutOfProcWindow");
            // A style of zero is replaced straight away by DisableBorder, which turns the window
            // into a child that clips its children.
            parameters.WindowStyle = 0;

            // The Disposed hook lets the hosted control be disposed whenever the source goes away.
            var win = hwndSource = new HwndSource(parameters);
            win.Disposed += this.HwndSource_Disposed;

            DisableBorder(win.Handle);

            win.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.White;
            // Manual sizing leaves the window's size to the host rather than to the content.
            win.SizeToContent = System.Windows.SizeToContent.Manual;

            // With a root given up front there is nothing to wait for, so waitingForContentSource
            // stays null and the show-wait completes at once.
            if (root != null)
            {
                this.CommandHandler = commandHander;
                this.docAsyncControl = root;
                win.RootVisual = root;
            }
            else
                waitingForContentSource = new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Makes the hosted window a child window without caption and border.
        /// </summary>
        private static void DisableBorder(IntPtr handle)
        {
            // WS_CHILD | WS_CLIPCHILDREN
            NativeMethods.SetWindowLong(handle, NativeMethods.GWL_STYLE, new IntPtr(0x42000000));
            // Frame-related style changes made with SetWindowLong take effect only after
            // SetWindowPos with SWP_FRAMECHANGED; the other flags keep position, size and z-order
            // unchanged.
            NativeMethods.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0,
                NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_FRAMECHANGED);
        }

        /// <summary>
        /// Message ids that Global_ThreadPreprocessMessage forwards to the host; every other
        /// message passes through untouched.
        /// </summary>
        private static readonly uint[] keyboardMessages = new[]{ WindowMessages.WM_KEYDOWN, WindowMessages.WM_KEYUP,
            WindowMessages.WM_CHAR, WindowMessages.WM_SYSKEYDOWN, WindowMessages.WM_SYSKEYUP, WindowMessages.WM_SYSCHAR, WindowMessages.WM_SYSDEADCHAR };

        private static readonly uint[] mouseMessages = new[]{ WindowMessages.WM_KEYDOWN, WindowMessages.WM_KEYUP,
            WindowMessages.WM_CHAR, WindowMessages.WM_SYSKEYDOWN, WindowMessages.WM_SYSKEYUP, WindowMessages.WM_SYSCHAR, WindowMessages.WM_SYSDEADCHAR };

        /// <summary>
        /// Runs when the HwndSource is disposed, including from CleanupWindow. It detaches itself
        /// and disposes the hosted control if that control is IDisposable.
        /// </summary>
        private void HwndSource_Disposed(object sender, EventArgs e)
        {
            if (this.hwndSource != null)
                this.hwndSource.Disposed -= this.HwndSource_Disposed;

            (this.docAsyncControl as IDisposable)?.Dispose();
            this.docAsyncControl = null;
        }

        /// <summary>
        /// Holds the last permanent caption; temporary and preview captions are stored as an empty
        /// string.
        /// </summary>
        public string Caption => this.caption;

        public ICommandHandler CommandHandler { get; private set; }

        public Control Content => this.docAsyncControl;

        /// <summary>
        /// Last keyboard message recorded by Global_ThreadPreprocessMessage.
        /// Global_ThreadPreprocessMessage2 matches against it by hwnd and message id, then zeroes
        /// the id once the message is paired.
        /// </summary>
        private MSG LastMessage = new MSG();

        private bool isSubscribedKeyEvents;
        private string caption;
        private TaskCompletionSource<bool> waitingForContentSource;
        private HwndSource hwndSource;
        private Control docAsyncControl;
        private bool isActive;
        private object windowData;

        public bool IsActive
        {
            get => this.isActive;
            internal set => isActive = value;
        }

        public object WindowData
        {
            get => this.windowData;
            private set => this.windowData = value;
        }

        public OutOfProcWindowId WindowId => this.id;

        IKeyboardInputSink IKeyboardInputSite.Sink => this.hwndSource;

        /// <summary>
        /// Swaps the root visual and completes the pending show-wait. For a window made without a
        /// root the TaskCompletionSource can be completed only once, so a second call throws from
        /// SetResult.
        /// </summary>
        public void SetContent(Control docAsyncControl, ICommandHandler commandHandler, object windowData)
        {
            this.docAsyncControl = docAsyncControl;
            this.hwndSource.RootVisual = docAsyncControl;
            this.CommandHandler = commandHandler;
            this.WindowData = windowData;

            this.waitingForContentSource?.SetResult(true);
        }

        /// <summary>
        /// The host is told first, and the local caption changes only if that call did not throw.
        /// Every exception is swallowed. Example: SetCaption(path, true) shows the path, but
        /// Caption stays empty.
        /// </summary>
        public void SetCaption(string caption, bool isTemporary)
        {
            try
            {
                this.hostService?.SetWindowCaption(this.id, caption, isTemporary);
                this.caption = isTemporary ? "" : caption;
            }
            catch
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Lets the host refuse the change: the cached caption changes only when the host returns
        /// true. Any exception, including the one from awaiting a null task when there is no host
        /// service, yields false.
        /// </summary>
        public async Task<bool> TrySetCaptionAsync(string caption, bool preview)
        {
            try
            {
                var result = await hostService?.TrySetWindowCaptionAsync(this.id,caption, preview);
                if (result)
                    this.caption = preview ? "" : caption;
                return result;
            }
            catch
            {
                // Ignore exceptions
                return false;
            }
        }

        public Task WaitUntilWindowShownAsync()
        {
            return waitingForContentSource?.Task ?? Task.FromResult(true);
        }

        /// <summary>
        /// Waits for content first, so a caller never gets the handle of a window that is still
        /// empty.
        /// </summary>
        internal async Task<IntPtr> GetHandle()
        {
            await WaitUntilWindowShownAsync();
            return this.hwndSource.Handle;
        }

        /// <summary>
        /// Call it once, after content is set; it does nothing without content. In Continue mode
        /// Tab and Ctrl+Tab leave the content at its edges, which WPF reports through
        /// OnNoMoreTabStops. Each call subscribes the second handler again.
        /// </summary>
        internal void SetupWindowKeyboard()
        {
            var content = this.docAsyncControl;
            if (content != null)
            {
                KeyboardNavigation.SetTabNavigation(content, KeyboardNavigationMode.Continue);
                KeyboardNavigation.SetControlTabNavigation(content, KeyboardNavigationMode.Continue);
                ((IKeyboardInputSink)hwndSource).KeyboardInputSite = this;
                this.isSubscribedKeyEvents = true;
                ComponentDispatcher.ThreadPreprocessMessage += this.Global_ThreadPreprocessMessage2;
            }
        }

        /// <summary>
        /// Order matters. Both handlers are removed so the thread event stops calling into this
        /// window. The data is disposed next. Disposing the HwndSource raises Disposed, whose
        /// handler needs the field still set in order to detach itself and dispose the control, so
        /// the field is cleared only afterwards.
        /// </summary>
        internal void CleanupWindow()
        {
            ComponentDispatcher.ThreadPreprocessMessage -= this.Global_ThreadPreprocessMessage;

            if (this.isSubscribedKeyEvents)
            {
                ComponentDispatcher.ThreadPreprocessMessage -= this.Global_ThreadPreprocessMessage2;
            }

            (this.WindowData as IDisposable)?.Dispose();
            this.hwndSource?.Dispose();
            this.hwndSource = null;
        }

        /// <summary>
        /// Called by WPF when tabbing runs past the last or first stop; the host decides the
        /// outcome, and false is returned when no value comes back.
        /// </summary>
        bool IKeyboardInputSite.OnNoMoreTabStops(System.Windows.Input.TraversalRequest request)
        {
            return this.services.InvokeInBackgroundValue(this.hostService, services => services.TabOut(id, new WpfTraversalRequest(request))).GetValueOrDefault();
        }

        /// <summary>
        /// Second half of the keyboard round trip. It was subscribed later, so it sees the message
        /// after the first handler and any subscribers added in between. It acts only on the
        /// message recorded there, and zeroing the recorded id means each message is ended once.
        /// </summary>
        private void Global_ThreadPreprocessMessage2(ref MSG msg, ref bool handled)
        {
            uint message = (uint)msg.message;

            if (LastMessage.hwnd == msg.hwnd && LastMessage.message == msg.message)
                LastMessage.message = 0;
            else
                return;

            // A lambda cannot capture ref parameters, so msg and handled are copied into locals
            // first.
            MSG currentMessage = msg;
            bool currentHandled = handled;
            handled = this.services.InvokeInBackgroundValue(this.hostService, services => services.EndPreProcessMessage(this.id,
                new GaltaVan.Profiler.VsIntegration.OutOfProc.WindowsMessage(currentMessage), currentHandled)).GetValueOrDefault();
        }

        /// <summary>
        /// First half: when a message is still unhandled and focus is inside this window, a
        /// keyboard message is recorded and offered to the host. The host's answer becomes the
        /// handled flag, and a missing answer counts as not handled.
        /// </summary>
        private void Global_ThreadPreprocessMessage(ref MSG msg, ref bool handled)
        {
            uint message = (uint)msg.message;

            if (!handled && ((IKeyboardInputSink)hwndSource).HasFocusWithin())
            {
                if (keyboardMessages.Contains(message))
                {
                    LastMessage = msg;

                    MSG currentMessage = msg;
                    bool currentHandled = handled;
                    handled = this.services.InvokeInBackgroundValue(this.hostService, services => services.BeginPreProcessMessage(this.id, new GaltaVan.Profiler.VsIntegration.OutOfProc.WindowsMessage(currentMessage), currentHandled)).GetValueOrDefault();
                }
            }
        }

        void IKeyboardInputSite.Unregister()
        {

        }
    }

    internal class OutOfProcWindowEventArgs : EventArgs
    {
        private readonly OutOfProcWindow window;

        internal OutOfProcWindowEventArgs(OutOfProcWindow window)
        {
            this.window = window;
        }

        internal OutOfProcWindow Window => window;
    }

    /// <summary>
    /// Handlers set Cancel to veto closing; OnPrepareClose reads it back after all handlers have
    /// run.
    /// </summary>
    internal class CancelOutOfProcWindowEventArgs : CancelEventArgs
    {
        private readonly OutOfProcWindow window;

        internal CancelOutOfProcWindowEventArgs(OutOfProcWindow window)
        {
            this.window = window;
        }

        internal OutOfProcWindow Window => window;
    }

    /// <summary>
    /// Registry of out-of-process windows keyed by id. The lock guards only the dictionary; events
    /// are raised and host calls are made outside it.
    /// </summary>
    internal class OutOfProcWindowManager : IOutOfProcWindowManager, IWindowManager, IDisposable
    {
        private ProfilerApplicationImpl profiler;
        private readonly Dictionary<OutOfProcWindowId, OutOfProcWindow> windows = new Dictionary<OutOfProcWindowId, OutOfProcWindow>();
        private static readonly GaltaVan.Diagnostics.ILogger Logger = GaltaVan.Diagnostics.LoggerManager.GetLogger(typeof(OutOfProcWindowManager));
        private object syncRoot = new object();
        private IOutOfProcWindowHostService toolWindowHostService;
        private global::A.DispatcherReentrantSyncContext callBacks;

        public OutOfProcWindowManager(ProfilerApplicationImpl profiler, IOutOfProcWindowHostService toolWindowHostService, global::A.DispatcherReentrantSyncContext callBacks)
        {
            this.profiler = profiler;
            this.toolWindowHostService = toolWindowHostService;
            this.callBacks = callBacks;
        }

        public event OutOfProcWindowEventHandler WindowActivated;

        public event OutOfProcWindowEventHandler WindowClosed;

        public event OutOfProcWindowEventHandler WindowDeactivated;

        public event CancelOutOfProcWindowEventHandler WindowPrepareClose;

        /// <summary>
        /// Matches by reference. If several windows share the data, the last one enumerated is
        /// activated, while GetWindowForData returns the first. With no match nothing happens, and
        /// the host call runs after the lock is released.
        /// </summary>
        public void ActivateWindowForData(object windowData)
        {
            OutOfProcWindow selectedWindow = null;
            lock (syncRoot)
            {
                foreach (var kvp in windows)
                {
                    if (kvp.Value.WindowData == windowData)
                        selectedWindow = kvp.Value;
                }
            }

            if (selectedWindow != null)
            {
                callBacks.InvokeInBackground(toolWindowHostService, services => services.ActivateWindow(selectedWindow.WindowId));
            }
        }

        /// <summary>
        /// The new window has no content, and its handle wait stays pending until InitWindow fills
        /// it. Add throws if the id is already registered.
        /// </summary>
        public OutOfProcWindow CreateWindow()
        {
            Logger.Info("CreateWindow called");

            lock (syncRoot)
            {
                OutOfProcWindowId newId = OutOfProcWindowId.NewId();
                var newWindow = new OutOfProcWindow(newId, toolWindowHostService, callBacks);

                windows.Add(newId, newWindow);
                Logger.Info($"Windows {newId} created.");

                return newWindow;
            }
        }

        public OutOfProcWindow GetWindow(OutOfProcWindowId id)
        {
            lock (syncRoot)
            {
                // Returns null for an id that is not registered, for example after the window has
                // closed.
                windows.TryGetValue(id, out OutOfProcWindow window);
                return window;
            }
        }

        public object GetPresenter(OutOfProcWindowId windowId)
        {
            return this.GetWindow(windowId)?.WindowData;
        }

        public OutOfProcWindow GetWindowForData(object windowData)
        {
            lock (syncRoot)
            {
                return windows.Values.FirstOrDefault(w => w.WindowData == windowData);
            }
        }

        /// <summary>
        /// Second step after CreateWindow. It builds the parts for windowType, installs them with
        /// SetContent and returns the presenter, which also becomes the window's data. If the
        /// window was activated before it had content, activation is replayed here. Unknown types
        /// throw ArgumentException.
        /// </summary>
        public object InitWindow(OutOfProcWindow window, string windowType)
        {
            Logger.Info($"InitWindow {window.WindowId} ({windowType})");
            switch (windowType)
            {
                case "ProfilerSession":
                    {
                        EditorWpfControl dockedControl = new EditorWpfControl();
                        var comparison = this.profiler.CreateComparison();

                        // Session work runs on a scheduler tied to the comparison's event invoker.
                        // Its waits show progress in the docked control through the presenter's
                        // main progress model.
                        ProfilerTaskScheduler memWorkQueue = new ProfilerTaskScheduler(comparison.EventInvoker);
                        var presenter = new ProfilerMainPresenter(this.profiler, comparison, memWorkQueue,
                            this.profiler.DialogServices);
                        var waiterService = new AsyncWaiterService(dockedControl);
                        waiterService.DialogServices = this.profiler.DialogServices;
                        waiterService.ProgressViewModel = presenter.ViewModel.MainProgress;
                        memWorkQueue.AsyncWaiter = waiterService;
                        dockedControl.DataContext = presenter.ViewModel;

                        var commandHandler = new global::NetMemProfiler.VsIntegration.Dialogs.ProfilerMainOutOfProcView(dockedControl, dockedControl.MainViewControl,
                            presenter.ViewModel, window.WindowId, this.toolWindowHostService);

                        window.SetContent(dockedControl, commandHandler, presenter);

                        if (window.IsActive)
                            OnWindowActivated(window);

                        // Refreshing the status bar is best effort; a failing host call is
                        // swallowed so it cannot escape the presenter's event.
                        presenter.ActiveStatusMessageChanged += (o, e) =>
                        {
                            try
                            {
                                toolWindowHostService.UpdateUI(window.WindowId, "StatusBar");
                            }
                            catch (Exception)
                            {
                            }
                        };

                        // When the caption changes, a session saved to a non-temporary file shows
                        // its path as a temporary caption. Otherwise, such as for a session still
                        // in a temporary file, the document caption is set as the permanent one.
                        presenter.DocumentModel.PropertyChanged += (o, e) =>
                        {
                            if (e.IsPropertyChanged("Caption"))
                            {
                                var filePath = presenter.DocumentModel.SessionPresenter.Session?.SessionFile;
                                if (filePath != null && !filePath.IsTemporaryFile)
                                    window.SetCaption(filePath.FilePath, true);
                                else
                                    window.SetCaption(presenter.DocumentModel.Caption, false);

                            }
                        };

                        return presenter;
                    }

                case "ProjectsToolWindow":
                    // Reuses the profiler's single projects presenter instead of creating one, and
                    // supplies no command handler.
                    var content = new ProjectsToolWindowControl();
                    var presenter1 = this.profiler.ProjectsPresenter;
                    content.DataContext = presenter1.ViewModel;

                    window.SetContent(content, null, presenter1);

                    return presenter1;


                case "ProfilerProject":
                    {
                        var content1 = new ProjectEditorControl();
                        var presenter2 = new SettingsEditorPresenter(
                            this.profiler.SessionFileManager, this.profiler.RemoteProfilingManager, this.profiler.RealTimeSeriesFactoryManager);
                        var id = window.WindowId;
                        var commandHandler = new global::A.ProjectEditorWindow(content1, content1.settingsView,
                            presenter2.ViewModel, id, this.toolWindowHostService);

                        content1.DataContext = presenter2.ViewModel;
                        window.SetContent(content1, commandHandler, presenter2);
                        if (window.IsActive)
                            OnWindowActivated(window);

                        // Keeps the host's dirty marker in step with the presenter's modified
                        // state.
                        presenter2.ModifiedChanged += (o, e) => this.toolWindowHostService.NotifyDocumentDirty(id, presenter2.IsModified);

                        presenter2.ViewModel.PropertyChanged += (o, e) =>
                        {
                            if (e.IsPropertyChanged("Caption"))
                            {
                                SetProjectCaption(window, presenter2);
                            }
                        };

                        // Sets the first caption now; later changes follow the view model's
                        // Caption notifications.
                        SetProjectCaption(window, presenter2);

                        return presenter2;
                    }
                default:
                    throw new ArgumentException($"Unknown window type '{windowType}'.", nameof(windowType));
            }
        }

        /// <summary>
        /// Leaves the caption unchanged while the project has no file path.
        /// </summary>
        private void SetProjectCaption(OutOfProcWindow window, SettingsEditorPresenter presenter)
        {
            if (!String.IsNullOrEmpty(presenter.Project?.FilePath))
                window.SetCaption(presenter.Project.FilePath, true);
        }

        /// <summary>
        /// Subscribers are notified before the screen presenter is activated; for data that is not
        /// a ScreenPresenter, only the event is raised.
        /// </summary>
        public void OnWindowActivated(OutOfProcWindow window)
        {
            Logger.Info($"OnWindowActivated {window}");

            WindowActivated?.Invoke(this, new OutOfProcWindowEventArgs(window));    
                        
            if (window.WindowData is ScreenPresenter screenPresenter)
            {
                screenPresenter.Activate();
            }
        }

        /// <summary>
        /// Removes the window under the lock but raises WindowClosed outside it, and only for a
        /// window that was still registered, so closing twice notifies once. Cleanup runs in both
        /// cases.
        /// </summary>
        public void OnWindowClosed(OutOfProcWindow window)
        {
            Logger.Info($"OnWindowClosed {window}");
            bool removed;
            lock (syncRoot)
                removed = windows.Remove(window.WindowId);
            if (removed)
                WindowClosed?.Invoke(this, new OutOfProcWindowEventArgs(window));
            else
                Logger.Warn($"Closed window not found {window}");

            window.CleanupWindow();
        }

        public void OnWindowDeactivated(OutOfProcWindow window)
        {
            Logger.Info($"OnWindowDeactivated {window}");
            WindowDeactivated?.Invoke(this, new OutOfProcWindowEventArgs(window));

            if (window.WindowData is ScreenPresenter screenPresenter)
            {
                screenPresenter.Deactivate();
            }
        }

        /// <summary>
        /// Returns true to allow closing. With no subscribers it is true, and any handler setting
        /// Cancel blocks the close.
        /// </summary>
        public bool OnPrepareClose(OutOfProcWindow window)
        {
            Logger.Info($"OnPrepareClose {window}");

            CancelOutOfProcWindowEventArgs args = new CancelOutOfProcWindowEventArgs(window);
            WindowPrepareClose?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>
        /// Closes every remaining window. The snapshot is needed because OnWindowClosed removes
        /// dictionary entries, which would break a live enumeration. Each failure is logged, so the
        /// other windows still close.
        /// </summary>
        public void Dispose()
        {
            OutOfProcWindow[] windowsCopy;
            lock (syncRoot)
                windowsCopy = this.windows.Values.ToArray();
            foreach (var window in windowsCopy)
            {
                try
                {
                    OnWindowClosed(window);
                }
                catch (Exception err)
                {
                    Logger.Error("Failed to force window close in OutOfProcWindowManager.Dispose", err);
                }
            }
        }
    }

    /// <summary>
    /// Win32 keyboard message ids, compared against MSG.message after a cast to uint.
    /// </summary>
    internal static class WindowMessages
    {
        // Windows messages for keyboard
        internal const uint WM_KEYDOWN = 0x0100;
        internal const uint WM_KEYUP = 0x0101;
        internal const uint WM_CHAR = 0x0102;
        internal const uint WM_SYSKEYDOWN = 0x0104;
        internal const uint WM_SYSKEYUP = 0x0105;
        internal const uint WM_SYSCHAR = 0x0106;
        internal const uint WM_SYSDEADCHAR = 0x0107;
    }
}
