/*
 * Serves window requests for a profiler UI hosted in a separate process, as a single-instance
 * service whose calls can arrive concurrently on arbitrary threads. Each call resolves a window
 * through the shared window manager by its id, then runs the UI work on the dispatcher
 * synchronization context. Creation, handle and caption requests return tasks. Close, attach,
 * activation and prepare-close calls block until the dispatcher finishes. The theme change is
 * queued without waiting. Unknown ids are logged and produce a neutral result instead of an
 * exception.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.UI.Interactivity;

using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler;
using System.Runtime.CompilerServices;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// With multiple concurrency and no captured synchronization context, these methods may run in
    /// parallel off the UI thread, which is why window work is marshaled through syncContext.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class OutOfProcWindowService : IOutOfProcWindowService
    {
        readonly GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider appService;
        readonly OutOfProcWindowManager windowManager;
        readonly IReentrantSyncContext syncContext;

        private static readonly ILogger logger = LoggerManager.GetLogger(typeof(OutOfProcWindowService));
        private ProfilerApplicationImpl profilerApp;

        /// <summary>
        /// The direct cast throws if the current application is not a ProfilerApplicationImpl.
        /// </summary>
        public OutOfProcWindowService() : this(GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider.Instance, (ProfilerApplicationImpl)ProfilerApplication.Current)
        {
        }

        internal OutOfProcWindowService(GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider appService, ProfilerApplicationImpl profilerApplication)
        {
            this.appService = appService;
            this.profilerApp = profilerApplication;

            windowManager = appService.WindowManager;
            syncContext = appService.DispatcherSynchronizationContext;

            // Runs once per service instance, before any window call can be served.
            this.appService.EnsureApplicationInitialized();
        }

        public Task<OutOfProcWindowId> CreateWindowAsync(string windowType)
        {
            logger.Info("Create window " + windowType);
            return syncContext.InvokeAsync(() => 
            {
                // If initialization fails, callers receive OutOfProcWindowId.Empty rather than a
                // fault, and no window is created.
                if (!profilerApp.DoInitialize())
                {
                    logger.Warn("Cannot create window because profiler is not initialized.");
                    return OutOfProcWindowId.Empty;
                }
                
                var data = windowManager.CreateWindow();
                // The window must be created before it is initialized with the requested type; the
                // id returned is the one assigned by CreateWindow.
                windowManager.InitWindow(data, windowType);

                return data.WindowId;
            });
        }

        public void Close(OutOfProcWindowId windowId)
        {
            logger.Info($"Close window {windowId}");
            // The lookup runs on the calling thread; only the close notification is marshaled, and
            // Invoke waits for it to finish.
            var data = windowManager.GetWindow(windowId);
            if (data != null)
            {
                syncContext.Invoke(()=>
                {
                    windowManager.OnWindowClosed(data);
                });
            }
            else
            {
                logger.Warn($"Closed window not found {windowId}");
            }
        }

        public Task<int> GetWindowHandleAsync(OutOfProcWindowId windowId)
        {
            // The lambda is async because obtaining the handle is itself awaited. NarrowSigned
            // makes the pointer fit the int result.
            return syncContext.InvokeAsync<int>(async () =>
            {
                var data = windowManager.GetWindow(windowId);
                // An unknown window yields a zero handle.
                var result = data != null ? await data.GetHandle() : IntPtr.Zero;
                return OutOfProcParameter.NarrowSigned(result);
            });
        }

        public Task<string> GetWindowCaptionAsync(OutOfProcWindowId windowId)
        {
            return syncContext.InvokeAsync(() =>
            {
                var data = windowManager.GetWindow(windowId);
                // An unknown window gets an empty caption rather than null.
                return data?.Caption ?? "";
            });
        }

        public void OnAttached(OutOfProcWindowId windowId)
        {
            logger.Info($"Attach window {windowId}");
            var data = windowManager.GetWindow(windowId);
            if (data != null)
            {
                // Keyboard setup runs on the dispatcher thread, and the caller waits for it.
                syncContext.Invoke(data.SetupWindowKeyboard);
            }
            else
            {
                logger.Warn($"Attached window not found {windowId}");
            }
        }

        public void OnWindowActivated(OutOfProcWindowId windowId)
        {
            logger.Info($"Window activated {windowId}");
            var data = windowManager.GetWindow(windowId);
            if (data != null)
            {
                // The active flag is recorded immediately, even when WindowData is not yet set,
                // but the manager is notified only once WindowData exists.
                data.IsActive = true;
                if (data.WindowData != null)
                {
                    syncContext.Invoke(() => windowManager.OnWindowActivated(data));
                }
            }
            else
            {
                logger.Warn($"Activated window not found {windowId}");
            }
        }

        public void OnWindowDeactivated(OutOfProcWindowId windowId)
        {
            logger.Info($"Window deactivated {windowId}");
            var data = windowManager.GetWindow(windowId);
            if (data != null)
            {
                // Mirrors activation: the flag always changes, but notification requires
                // WindowData.
                data.IsActive = false;
                if (data.WindowData != null)
                {
                    syncContext.Invoke(() => windowManager.OnWindowDeactivated(data));
                }
            }
            else
            {
                logger.Warn($"Deactivated window not found {windowId}");
            }
        }

        public bool PrepareClose(OutOfProcWindowId windowId)
        {
            logger.Info($"Prepare close for {windowId}");
            var data = windowManager.GetWindow(windowId);

            // An empty id still reaches OnPrepareClose, with data null, so the manager answers for
            // that case. A non-empty unknown id skips the manager and returns true.
            if (windowId == OutOfProcWindowId.Empty || data != null)
            {
                return syncContext.Invoke<bool>(() => windowManager.OnPrepareClose(data));
            }
            else
            {
                if (windowId != OutOfProcWindowId.Empty)
                    logger.Warn($"Window to prepare not found {windowId}");
    
                return true;
            }
        }

        public void SetHostThemeName(string themeName)
        {
            // Queued without waiting, so the caller returns before the theme is applied. The cast
            // runs inside the queued work, so a type mismatch surfaces on the dispatcher, not to
            // the caller.
            syncContext.BeginInvokeAlways(() =>
            {
                var profApp = (global::A.VsOutOfProcProfilerApplication)profilerApp;

                profApp.VsTheme = themeName;
            });
            
        }

    }
}
