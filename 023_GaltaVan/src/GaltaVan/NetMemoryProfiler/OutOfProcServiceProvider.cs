/*
 * Runs the service side of an out-of-process profiler session and ties its lifetime to another
 * process. StartServices opens client proxies to the host's pipe address and then opens this
 * process's own service hosts on a second address, with the dispatcher sync context current. It
 * then starts a background wait for the initializing process's ID and for that process to exit. A
 * host fault, the process exiting, a shutdown request or a 100-second wait with no process ID all
 * lead to the same shutdown. That shutdown stops the hosts once and posts the shutdown action to
 * the dispatcher.
 */
using System;
using System.ServiceModel;
using Dx = DevExpress.Xpf;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.VsIntegration;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Commands;

namespace GaltaVan.NetMemoryProfiler
{
    /// <summary>
    /// When running in out-of-proc mode has this class provides the 
    /// different services.
    /// </summary>
    internal class OutOfProcServiceProvider : IOutOfProcServiceProvider
    {
        #region Fields

        #region Private Fields

        /// <summary>
        /// The application that the hosted services work on; it supplies IsProfiling and
        /// DoInitialize, and it is handed to the window manager and the command host.
        /// </summary>
        private readonly global::A.VsOutOfProcProfilerApplication mpApp;
        private readonly string baseServiceName;
        /// <summary>
        /// Installed as the current context while the hosts are opened, and used to post the
        /// shutdown action.
        /// </summary>
        private readonly global::A.DispatcherReentrantSyncContext dispContext;
        /// <summary>
        /// Guards hostStarted and initProcessId, and is also the monitor that WaitForExit waits on
        /// and that StopServices and SetInitProcessId pulse.
        /// </summary>
        private readonly object initSync = new object();
        /// <summary>
        /// Zero means no process is known yet; WaitForExit keeps waiting while it stays zero.
        /// </summary>
        private int initProcessId;
        private ServiceHost hostService;
        private ServiceHost windowService;
        /// <summary>
        /// True from the moment StartServices claims the start until StopServices clears it; read
        /// and written only under initSync.
        /// </summary>
        private bool hostStarted;
        private ServiceHost commandService;
        private ServiceHost sessionService;
        private ServiceHost outOfProcProjectService;
        /// <summary>
        /// Posted to the dispatcher at most once per start, by the call that actually stops the
        /// services.
        /// </summary>
        Action shutdownAction;
        private GaltaVan.Profiler.VsIntegration.OutOfProc.IOutOfProcVsService outOfProcVsService;
        private IOutOfProcWindowHostService outOfProcWindowHostService;
        private bool isMainThreadBlocked;
        private ICommandHandler defaultCommandHandler;
        private OutOfProcWindowManager windowManager;
        private OutOfProcCommandService outOfProcCommandService;
        #endregion

        #region Private Static Fields
        private static readonly GaltaVan.Diagnostics.ILogger Logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.Profiler.VsIntegration.OutOfProcServiceProvider");
        /// <summary>
        /// Assigned once by CreateInstance and never cleared here.
        /// </summary>
        private static OutOfProcServiceProvider instance;
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Only stores its arguments; no pipes or hosts exist until StartServices runs.
        /// </summary>
        private OutOfProcServiceProvider(global::A.VsOutOfProcProfilerApplication ctx, global::A.DispatcherReentrantSyncContext dispContext, string baseServiceName, int initProcessId, Action shutdownAction)
        {
            this.mpApp = ctx;
            this.dispContext = dispContext;
            this.baseServiceName = baseServiceName;
            this.initProcessId = initProcessId;
            this.shutdownAction = shutdownAction;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The default command handler, i.e. the Visual Studio running this instance.
        /// </summary>
        public ICommandHandler DefaultCommandHandler
        {
            get { return defaultCommandHandler; }
            private set { defaultCommandHandler = value; }
        }

        /// <summary>
        /// Gets the dispatcher synchronization context in the UI thread.
        /// </summary>
        /// <value>
        /// The dispatcher synchronization context.
        /// </value>
        public global::A.DispatcherReentrantSyncContext DispatcherSynchronizationContext
        {
            get { return this.dispContext; }
        }

        /// <summary>
        /// Gets the out of proc visual studio service.
        /// </summary>
        /// <value>
        /// The out of proc visual studio service.
        /// </value>
        public GaltaVan.Profiler.VsIntegration.OutOfProc.IOutOfProcVsService OutOfProcVsService
        {
            get { return outOfProcVsService; }
        }

        /// <summary>
        /// Gets the out of proc window host service. This service should be used to call window methods from OutOfProcess.
        /// </summary>
        /// <value>
        /// The out of proc Window host service. 
        /// </value>
        public IOutOfProcWindowHostService OutOfProcWindowHostService
        {
            get { return outOfProcWindowHostService; }
        }

        /// <summary>
        /// Gets the window manager for the out-of-process windows.
        /// </summary>
        /// <value>
        /// The window manager.
        /// </value>
        public OutOfProcWindowManager WindowManager
        {
            get { return windowManager; }
            private set { windowManager = value; }
        }

        /// <summary>
        /// Gets the ID of the initializing process.
        /// </summary>
        public int InitProcessId
        {
            get { return this.initProcessId; }
        }

        /// <summary>
        /// The current instance of this OutOfProcServiceProvider.
        /// </summary>
        internal static OutOfProcServiceProvider Instance
        {
            get { return instance; }
            private set { instance = value; }
        }

        IOutOfProcWindowHostService IOutOfProcServiceProvider.OutOfProcWindowHostService
        {
            get { return outOfProcWindowHostService; }
        }

        IWindowManager IOutOfProcServiceProvider.WindowManager
        {
            get { return WindowManager; }
        }

        /// <summary>
        /// Gets the command service.
        /// </summary>
        /// <value>
        /// The command service.
        /// </value>
        public OutOfProcCommandService CommandService
        {
            get { return outOfProcCommandService; }
            private set { outOfProcCommandService = value; }
        }
        #endregion


        #region Public Internal Methods

        /// <summary>
        /// Only the first call creates the provider; any later call throws, so the stored instance
        /// is never replaced.
        /// </summary>
        internal static void CreateInstance(global::A.VsOutOfProcProfilerApplication ctx, global::A.DispatcherReentrantSyncContext dispContext, string baseServiceName, int initProcessId, Action shutdownAction)
        {
            if (Instance != null)
                throw new InvalidOperationException("OutOfProcServiceProvider already initialized.");

            Instance = new OutOfProcServiceProvider(ctx, dispContext, baseServiceName, initProcessId, shutdownAction);
        }

        /// <summary>
        /// The services work on the application that created this provider; it must be
        /// initialized before the hosts take calls.
        /// </summary>
        internal void EnsureApplicationInitialized()
        {
            // A null ViewModel is taken to mean that the application has not been initialized.
            if (this.mpApp.ViewModel == null)
                throw new InvalidOperationException("The profiler application is not initialized.");
        }

        public bool IsProfiling()
        {
            return this.mpApp.IsProfiling();
        }

        internal void StartServices()
        {
            // The flag is set before any host is created, so a repeated call returns at once, even
            // if the first call is still running or failed partway.
            lock (this.initSync)
            {
                if (hostStarted)
                    return;
                hostStarted = true;
            }

            // Each address ends in baseServiceName; for "abc", the hosts below listen on
            // "localhost/NmpVsOutOfProc/abc", and the proxies connect to
            // "localhost/NmpVsOutOfProcHost/abc".
            NamedPipeBindingInfoFactory nameBinding = new NamedPipeBindingInfoFactory();

            var nameBinding1 = nameBinding.CreateBindingInfo("localhost/NmpVsOutOfProc/" + this.baseServiceName, null);
            var nameBinding2 = nameBinding.CreateBindingInfo("localhost/NmpVsOutOfProcHost/" + this.baseServiceName, null);

            // The proxies are created before the window manager because the manager needs the
            // window host proxy.
            outOfProcWindowHostService = this.CreateClientService<IOutOfProcWindowHostService>(nameBinding2, "OutOfProcWindowHostService");
            outOfProcVsService = this.CreateClientService<IOutOfProcVsService>(nameBinding2, "OutOfProcVsService");

            this.WindowManager = new OutOfProcWindowManager(this.mpApp, outOfProcWindowHostService, this.dispContext);

            // A WCF service host by default captures SynchronizationContext.Current when it opens,
            // so incoming calls are dispatched through dispContext. The finally block restores the
            // caller's context even if a host fails to open.
            var syncContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(this.dispContext);
            try
            {
                this.hostService = CreateServiceHost<IOutOfProcService>(nameBinding1, new OutOfProcServiceBase(this, this.dispContext), "OutOfProcService");
                this.windowService = CreateServiceHost<OutOfProcWindowService, IOutOfProcWindowService>(nameBinding1, "OutOfProcWindowService");

                // Kept as a property because the same instance serves as the singleton behind the
                // command host.
                this.CommandService = new OutOfProcCommandService(this);
                this.commandService = CreateServiceHost<IOutOfProcCommandService>(nameBinding1, this.CommandService, "OutOfProcCommandService");

                this.sessionService = this.CreateServiceHost<OutOfProcSessionService, IOutOfProcSessionService>(nameBinding1, "OutOfProcSessionService");
                this.outOfProcProjectService = this.CreateServiceHost<OutOfProcProjectService, IOutOfProcProjectService>(nameBinding1, "OutOfProcProjectService");

            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(syncContext);
            }

            // Assigned only after every host has opened; if opening fails, the property keeps its
            // earlier value.
            DefaultCommandHandler = new global::A.ProfilerCommandHost(this.mpApp, this.outOfProcWindowHostService);

            // LongRunning because WaitForExit blocks on the monitor for the whole life of the
            // services.
            Task.Factory.StartNew(WaitForExit, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Returns true only for the one call that changes the flag from started to stopped.
        /// PulseAll wakes both wait loops in WaitForExit. The hosts are closed outside the lock. An
        /// exception from one Close skips the remaining closes and is logged, and the method still
        /// returns true.
        /// </summary>
        internal bool StopServices()
        {
            lock (this.initSync)
            {
                if (!hostStarted)
                    return false;
                hostStarted = false;
                Monitor.PulseAll(this.initSync);
            }
            try
            {
                this.hostService.Close();
                this.windowService.Close();
                this.commandService.Close();
                this.sessionService.Close();
                this.outOfProcProjectService.Close();
            }
            catch(Exception x)
            {
                Logger.Error("Failed to stop service host", x);
            }

            return true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Raised for any host or proxy. Shutdown runs on the thread pool so that the communication
        /// object's fault handling is not blocked.
        /// </summary>
        private void HostService_Faulted(object sender, EventArgs e)
        {
            Task.Run(Shutdown);
        }

        /// <summary>
        /// Creates a host for service type S under contract P. The fault handler is attached before
        /// Open, so faults after opening trigger shutdown.
        /// </summary>
        private ServiceHost CreateServiceHost<S, P>(BindingInfo bindingInfo, string serviceName)
        {
            ServiceHost result = bindingInfo.CreateHost<S, P>(serviceName);
            result.Faulted += HostService_Faulted;
            result.Open();
            return result;
        }
        /// <summary>
        /// Serves calls with the given singleton object for contract S.
        /// </summary>
        private ServiceHost CreateServiceHost<S>(BindingInfo bindingInfo, object singleton, string serviceName)
        {
            ServiceHost result = bindingInfo.CreateHost<S>(singleton, serviceName);
            result.Faulted += HostService_Faulted;
            result.Open();
            return result;
        }
        /// <summary>
        /// The created proxy is cast to ICommunicationObject so that a faulted channel also
        /// triggers shutdown.
        /// </summary>
        private S CreateClientService<S>(BindingInfo bindingInfo, string serviceName)
        {
            S result = bindingInfo.CreateService<S>(serviceName);
            ((ICommunicationObject)result).Faulted += HostService_Faulted;
            return result;
        }

        /// <summary>
        /// Fault, process exit, window request and timeout can all reach this point concurrently.
        /// Because StopServices succeeds only once, the shutdown action is posted once per start.
        /// </summary>
        private void ShutdownProcessHandler()
        {
            try
            {
                if (StopServices())
                {
                    // Started our services before, so shutdown.
                    // This should shut down the plugins and the message loop.
                    if (this.shutdownAction != null)
                        this.dispContext.BeginInvokeAlways(this.shutdownAction);
                }
            }
            catch (Exception x)
            {
                Logger.Error("Error during shutdown of OutOfProcServiceProvider", x);
            }
        }

        /// <summary>
        /// Checks the flag so that an exit arriving after stop does nothing. The shutdown itself
        /// runs on another task rather than in the Exited callback.
        /// </summary>
        private void ShutdownIfChildExit(object sender, EventArgs e)
        {
            bool performShutdown = false;
            lock (this.initSync)
            {
                // If the service host has been started we should shutdown because
                // of child exit.
                if (this.hostStarted)
                    performShutdown = true;
            }

            if (performShutdown)
            {
                Task.Run(this.ShutdownAfterProcessExit);
            }
        }

        #region IOutOfProcServiceProvider Members


        /// <summary>
        /// Returns to the caller immediately; stopping and posting the shutdown action happen on
        /// the thread pool.
        /// </summary>
        void IOutOfProcServiceProvider.RequestShutdown()
        {
            Task.Run(this.ShutdownAfterWindowAction);
        }

        /// <summary>
        /// Ignored unless services are running. The pulse wakes WaitForExit's first loop so that it
        /// can start watching this process.
        /// </summary>
        void IOutOfProcServiceProvider.SetInitProcessId(int profiledProcessId)
        {
            lock (this.initSync)
            {
                if (hostStarted)
                {
                    this.initProcessId = profiledProcessId;
                    Monitor.PulseAll(this.initSync);
                }
            }
        }

        /// <summary>
        /// The deadline is fixed once, and the remaining time is recomputed on each pass because a
        /// pulse ends Monitor.Wait early. For example, a pulse at 30 seconds that leaves the ID at
        /// zero resumes the wait with about 70 seconds left.
        /// </summary>
        private void WaitForExit()
        {
            DateTime utcNow = DateTime.UtcNow;
            var maxWaitTime = utcNow + TimeSpan.FromSeconds(100);

            bool timeout = false;
            bool started;
            lock (this.initSync)
            {
                while (this.hostStarted && this.initProcessId == 0)
                {
                    // Wait until the initialization process has been set
                    // or a time limit has been exceeded.
                    var waitTime = maxWaitTime - DateTime.UtcNow;
                    if (waitTime <= TimeSpan.Zero)
                    {
                        timeout = true;
                        break;
                    }
                    Monitor.Wait(this.initSync, waitTime);
                }

                // False if the services were stopped while waiting, or if the deadline passed with
                // no process ID.
                started = this.hostStarted && !timeout;
            }

            if (started)
            {
                try
                {
                    // If no process has that ID, the exception is logged, and no shutdown follows
                    // from this method.
                    using (Process process = Process.GetProcessById(this.initProcessId))
                    {
                        // The handler is attached before EnableRaisingEvents, so an exit raised
                        // right after enabling is not missed.
                        process.Exited += this.ShutdownIfChildExit;
                        process.EnableRaisingEvents = true;

                        lock (this.initSync)
                        {
                            // Wait until the services are stopped.
                            while (this.hostStarted)
                                Monitor.Wait(this.initSync);
                        }

                        process.EnableRaisingEvents = false;
                        process.Exited -= this.ShutdownIfChildExit;
                    }
                }
                catch (Exception x)
                {
                    Logger.Error("Error while waiting for host process exit. Shutting down.", x);
                }
            }

            // No showwindow command while waiting, so we shutdown
            if (timeout)
                ShutdownProcessHandler();
        }

        /// <summary>
        /// Delegates to the application's own initialization and returns its result.
        /// </summary>
        bool IOutOfProcServiceProvider.InitializeProfilerService()
        {
            return this.mpApp.DoInitialize();
        }

        void IOutOfProcServiceProvider.SetMainThreadBlocked()
        {
            this.isMainThreadBlocked = true;
        }

        #endregion



        #endregion

        /// <summary>
        /// Shutdown, ShutdownAfterProcessExit and ShutdownAfterWindowAction are identical. Each is
        /// the entry point for one trigger: a host fault, the process exiting or a window request.
        /// </summary>
        void Shutdown()
        {
            ShutdownProcessHandler();
        }

        void ShutdownAfterProcessExit()
        {
            ShutdownProcessHandler();
        }

        void ShutdownAfterWindowAction()
        {
            ShutdownProcessHandler();
        }
    }
}
