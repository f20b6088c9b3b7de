using System;
using System.Diagnostics;
using System.Globalization;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Threading;

namespace ProfilerSessions
{
    /// <summary>
    /// Starts what one start info of a running session names, so that its processes connect to the
    /// session's connector pipe: a program (service, test runner, ...) through the starter that the
    /// session's starter factory gives for it (with the host's custom starter, if any), a running
    /// process through the attach launchers. A memory dump is imported by the native agent's
    /// debugger engine, which this program does not hold, so that start is refused.
    /// </summary>
    internal sealed class ProcessLauncher
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ProcessLauncher));

        private readonly ManagedProfilingSession session;
        private readonly string connectorPipeName;
        private ProcessStarter processStarter;

        private ProcessLauncher(ManagedProfilingSession session, ProfileProcessStartInfo startInfo, string connectorPipeName)
        {
            this.session = session;
            this.StartInfo = startInfo;
            this.connectorPipeName = connectorPipeName;
        }

        internal static ProcessLauncher Create(ManagedProfilingSession session, ProfileProcessStartInfo startInfo, string connectorPipeName)
        {
            if (startInfo == null)
                throw new ArgumentNullException(nameof(startInfo));
            return new ProcessLauncher(session, startInfo, connectorPipeName);
        }

        internal ProfileProcessStartInfo StartInfo { get; }

        /// <summary>
        /// The host's own starter; null starts the processes directly.
        /// </summary>
        internal ICustomProcessStarter CustomStarter { get; set; }

        /// <summary>
        /// The process started (or attached to); null until then, and for a start that gives none.
        /// </summary>
        internal ProcessInfo ProcessInfo { get; private set; }

        /// <summary>
        /// Whether the process is one that this launcher started (not one it attached to).
        /// </summary>
        internal bool StartsProcess
        {
            get { return this.StartInfo.ProfilingType != ProfilingType.Attach && this.StartInfo.ProfilingType != ProfilingType.MemoryDumpImport; }
        }

        /// <summary>
        /// Gets the start ready: the starter of a program start, with its progress steps.
        /// </summary>
        internal void Prepare(OpInfoToken token)
        {
            if (!this.StartsProcess)
                return;

            this.processStarter = this.session.ProcessStarterFactory.Create(this.session, this.StartInfo);
            this.processStarter.ConnectorPipeName = this.connectorPipeName;
            this.processStarter.CreateStartProgress(token);
        }

        internal ProcessInfo Start(bool resourceTrackerEnabled, OpInfoToken token)
        {
            switch (this.StartInfo.ProfilingType)
            {
                case ProfilingType.Attach:
                    this.ProcessInfo = this.Attach();
                    break;
                case ProfilingType.MemoryDumpImport:
                    throw new ProfilerException("The memory dump '" + this.StartInfo.ProgramPath + "' cannot be imported: the native profiler agent, whose debugger engine reads it, is not available.");
                default:
                    this.processStarter.CustomStarter = this.CustomStarter;
                    this.session.SetActiveProcessStarter(this.processStarter);
                    this.ProcessInfo = this.processStarter.StartAsync(resourceTrackerEnabled, token).GetAwaiter().GetResult();
                    break;
            }

            return this.ProcessInfo;
        }

        /// <summary>
        /// The agent of processInfo has connected to the session.
        /// </summary>
        internal void ProcessConnected(ProcessInfo processInfo)
        {
            if (this.processStarter != null)
                this.processStarter.ProcessConnected(processInfo);
        }

        /// <summary>
        /// Ends the start as the session stops: the starter lets go of what it started; with
        /// endProcess, a started process that never connected is ended.
        /// </summary>
        internal void Stop(bool endProcess, OpInfoToken token)
        {
            if (endProcess && this.StartsProcess && this.ProcessInfo != null)
            {
                try
                {
                    using (Process process = Process.GetProcessById(this.ProcessInfo.Id))
                    {
                        if (!process.HasExited)
                            process.Kill();
                    }
                }
                catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception)
                {
                    // The process has ended already.
                }
            }

            if (this.processStarter != null)
                this.processStarter.DisposeStop(false, token);
        }

        /// <summary>
        /// Attaches the profiler to the running process that the start info names: the host's starter
        /// is told first (it may refuse), then the attach launcher of the process's runtime loads the
        /// agent, which connects to the session's connector pipe.
        /// </summary>
        private ProcessInfo Attach()
        {
            ProcessInfo target = ProcessInfo.FromProcessId(this.StartInfo.ProcessId);
            if (this.CustomStarter != null)
                target = this.CustomStarter.AttachProcess(target, ProcessType.Managed) ?? target;

            if (this.StartInfo.IsDotNetCore)
            {
                int result = A.NetCoreProfilerAttach.AttachProfiler(target.Id, A.NetCoreProfilerAttach.AttachTimeoutMs, this.connectorPipeName,
                    false, ProfilerSettings.ProfilerCallbackClsId, null, null);
                if (result != 0)
                    throw new ProfilerAttachException("The profiler could not be attached to process " + target.Id + ".", ApiAttachError.Other);
            }
            else
            {
                string attachArgument = target.Id.ToString(CultureInfo.InvariantCulture) + " " + this.connectorPipeName;
                using (ProcessInfo attacher = A.ProfilerAttachLauncher.StartAttacher(attachArgument, this.StartInfo.AttachType == AttachType.NoAPI, target.Is64Bit))
                using (Process attacherProcess = Process.GetProcessById(attacher.Id))
                {
                    attacherProcess.WaitForExit();
                    Log.Info("Profiler attacher ended with exit code " + attacherProcess.ExitCode);
                    if (attacherProcess.ExitCode != 0)
                        throw new ProfilerAttachException("The profiler could not be attached to process " + target.Id + ".", ApiAttachError.Other);
                }
            }

            return target;
        }
    }
}
