/*
 * Starts, launches or attaches processes under the Visual Studio debugger for the profiler, and
 * lets a memory snapshot be taken while the debugger is stopped at a breakpoint. Each start path
 * runs on the event invoker's synchronization context, records the resulting StartedProcessInfo in
 * a locked shared list, and rethrows non-fatal errors on the calling thread. BeginCollectSnapshot
 * uses that list to choose how to evaluate a sleep expression in the debuggee. It loops those
 * evaluations until EndCollectSnapshot sets a shared flag, so the two calls must be paired.
 * SessionConnected and SessionDisconnected register and unregister the profiled process with a
 * native debugger engine, and the disconnect also removes the process's temporary files.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using EnvDTE;
using EnvDTE80;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.Profiler;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    internal class DbgProcessStarter : ICustomProcessStarter
    {
        /// <summary>
        /// Supplies the package whose AttachDebugger, LaunchDebugger and LaunchAppPackage methods
        /// do the actual debugger work.
        /// </summary>
        readonly VsProfilerApplication application;
        /// <summary>
        /// Its SyncContext is where every debugger call is made: the start methods block on Invoke,
        /// while snapshot collection posts with BeginInvokeAlways.
        /// </summary>
        readonly EventInvoker eventInvoker;

        const string CSharpEvalPrefix = "@C#-eval@";

#pragma warning disable 0414
        /// <summary>
        /// Set to true by EndCollectSnapshot from another thread and reset to false when a
        /// break-mode snapshot begins; the snapshot loop keeps evaluating 100 ms sleeps until it
        /// reads true.
        /// </summary>
        bool m_snapshotFinished;
#pragma warning restore 0414
        const string InstrumentationAssemblyName = "GaltaVan.NetMemProfiler.InstrumentationHelper2, Version=4.0.0.0, Culture=neutral, PublicKeyToken=2dc3dfad160eda83";

        /// <summary>
        /// Holds every process started or attached here, looked up by id in BeginCollectSnapshot
        /// and SessionDisconnected. All access locks the list because additions happen inside
        /// delegates run on the synchronization context.
        /// </summary>
        readonly List<StartedProcessInfo> startedProcesses = new List<StartedProcessInfo>();

        internal DbgProcessStarter(VsProfilerApplication application, EventInvoker eventInvoker)
        {
            this.application = application;
            this.eventInvoker = eventInvoker;
        }

        #region ICustomProcessStarter Members

        public bool AllowDeclarativeAssertions
        {
            get { return false; }
        }

        /// <summary>
        /// With an initializer, the process is started by ProcessInfo.StartProcess, and the
        /// initializer and debugger attach run before the primary thread is resumed. Without one,
        /// the package launches the process directly under the debugger. The locals are read right
        /// after Invoke returns, so this relies on Invoke finishing the delegate first.
        /// </summary>
        public ProcessInfo StartProcess(System.Diagnostics.ProcessStartInfo startInfo, ProcessType processType, ProcessInitializer processInitializer)
        {
            Exception launchException = null;
            StartedProcessInfo startedProcInfo = null;

            // Non-fatal exceptions are captured and rethrown after Invoke so the caller sees them
            // on its own thread; fatal ones are rethrown inside the delegate.
            eventInvoker.SyncContext.Invoke(delegate()
            {
                try
                {
                    if (processInitializer != null)
                    {
                        ProcessInfo procInfo = ProcessInfo.StartProcess(startInfo, true);
                        if (processInitializer != null)
                            processInitializer(procInfo);

                        startedProcInfo = application.Package.AttachDebugger(procInfo, processType);
                        // Resumed last so the primary thread doesn't run before the initializer
                        // has run and the debugger is attached.
                        procInfo.ResumePrimaryThread();
                    }
                    else
                    {
                        startedProcInfo = application.Package.LaunchDebugger(startInfo, processType, null);
                    }

                    lock (startedProcesses)
                        startedProcesses.Add(startedProcInfo);
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                        throw;

                    launchException = x;
                }
            });

            if (launchException != null)
                throw launchException;

            // A null StartedProcessInfo from the package yields a null result rather than an
            // exception.
            if (startedProcInfo == null)
                return null;

            return startedProcInfo.ProcessInfo;
        }

        /// <summary>
        /// Passing a processInitializer throws NotImplementedException before anything is launched;
        /// error capture and the null result follow the same pattern as StartProcess.
        /// </summary>
        public ProcessInfo LaunchAppPackage(WinStoreApp app, IDictionary<string, string> environment, ProcessInitializer processInitializer)
        {
            if (app == null)
                throw new ArgumentNullException("app");

            if (processInitializer != null)
                throw new NotImplementedException("processInitializer not implemented in LaunchAppPackage");

            Exception launchException = null;
            StartedProcessInfo startedProcInfo = null;
            eventInvoker.SyncContext.Invoke(delegate()
            {
                try
                {
                    // StringDictionary stores keys in lower case, so keys that differ only in case
                    // collapse and the later one in enumeration order wins; for example, PATH and
                    // Path end up as a single entry.
                    var environmentVariables = new System.Collections.Specialized.StringDictionary();
                    if (environment != null)
                        foreach (KeyValuePair<string, string> variable in environment)
                            environmentVariables[variable.Key] = variable.Value;
                    startedProcInfo = application.Package.LaunchAppPackage(app, environmentVariables);
                    lock (startedProcesses)
                        startedProcesses.Add(startedProcInfo);
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                        throw;

                    launchException = x;
                }
            });

            if (launchException != null)
                throw launchException;

            if (startedProcInfo == null)
                return null;

            return startedProcInfo.ProcessInfo;
        }

        /// <summary>
        /// Attaches the debugger to an already running process and records it, with the same error
        /// and null handling as StartProcess.
        /// </summary>
        public ProcessInfo AttachProcess(ProcessInfo procInfo, ProcessType processType)
        {
            Exception launchException = null;
            StartedProcessInfo startedProcInfo = null;

            eventInvoker.SyncContext.Invoke(delegate()
            {
                try
                {
                    startedProcInfo = application.Package.AttachDebugger(procInfo, processType);
                    lock (startedProcesses)
                        startedProcesses.Add(startedProcInfo);
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                        throw;

                    launchException = x;
                }
            });

            if (launchException != null)
                throw launchException;

            if (startedProcInfo == null)
                return null;

            return startedProcInfo.ProcessInfo;
        }

        /// <summary>
        /// A process id of 0 makes this return without doing anything. So does an id that matches
        /// no recorded process when every recorded entry has a ProcessInfo.
        /// </summary>
        public void BeginCollectSnapshot(int processId)
        {
            if (processId != 0)
            {
                StartedProcessInfo startedProcInfo = null;
                bool unknownProc = false;
                DbgLaunchAction? commonLaunchAction = null;
                lock (startedProcesses)
                {
                    bool firstProc = true;
                    // One pass finds the entry for processId, notes whether any entry lacks a
                    // ProcessInfo, and computes the launch action shared by all entries. For
                    // actions A, A the common action is A; for A, B it becomes null and stays
                    // null, since only the first entry sets it. An empty list leaves it null.
                    foreach (StartedProcessInfo sp in startedProcesses)
                    {
                        if (sp.ProcessInfo != null)
                        {
                            if (sp.ProcessInfo.Id == processId)
                                startedProcInfo = sp;
                        }
                        else
                        {
                            unknownProc = true;
                        }

                        if (firstProc)
                            commonLaunchAction = sp.LaunchAction;
                        else if (commonLaunchAction != sp.LaunchAction)
                            commonLaunchAction = null;
                        firstProc = false;
                    }
                }

                if (startedProcInfo != null || unknownProc)
                {
                    Exception snapshotError = null;
                    // Signalled once the first sleep evaluation succeeds, or from the delegate's
                    // finally if the wait never started. The caller therefore blocks only until
                    // the debuggee has begun sleeping or the attempt has ended.
                    System.Threading.ManualResetEvent continueSnapshotEvent = new System.Threading.ManualResetEvent(false);
                    try
                    {
                        // Posted rather than invoked synchronously, because the delegate keeps
                        // running its evaluation loop after it releases this thread.
                        eventInvoker.SyncContext.BeginInvokeAlways(delegate()
                        {
                            MemProfilerVSPackage package = application.Package;

                            bool snapshotWaitStarted = false;
                            try
                            {
                                Debugger debugger = ((_DTE)package.DTE).Debugger;
                                // Outside break mode the delegate does nothing, and the finally
                                // just releases the caller.
                                if (debugger.CurrentMode == dbgDebugMode.dbgBreakMode)
                                {
                                    m_snapshotFinished = false;

                                    // Without a matching entry, and with differing launch actions
                                    // across entries, there is no way to choose the expression
                                    // form.
                                    if (commonLaunchAction == null && startedProcInfo == null)
                                        throw new ProfilerException("Profiled process not identified. Snapshot collection cannot be performed while stopped at a breakpoint.");

                                    DbgLaunchAction launchAction = startedProcInfo != null ? startedProcInfo.LaunchAction : (DbgLaunchAction)commonLaunchAction;

                                    Process currProc = debugger.CurrentProcess;
                                    Process profiledProc = null;

                                    // The evaluations must run in the profiled process, so the
                                    // debugger is switched to it when it isn't current.
                                    if (currProc == null || currProc.ProcessID != processId)
                                    {
                                        // The current process isn't the profiled process, so find the correct process to use..

                                        foreach (Process proc in debugger.DebuggedProcesses)
                                        {
                                            if (proc.ProcessID == processId)
                                            {
                                                profiledProc = proc;
                                                break;
                                            }
                                        }
                                        if (profiledProc == null)
                                            throw new ProfilerException("Failed to locate debugged profiler process.");

                                        debugger.CurrentProcess = profiledProc;
                                    }
                                    try
                                    {
                                        StackFrame sf = debugger.CurrentStackFrame;

                                        // A zero-length sleep is evaluated first to confirm that
                                        // evaluation works in this frame before the caller is
                                        // released. On failure, Value carries the debugger's
                                        // message.
                                        Expression expr = debugger.GetExpression(GetSleepExpression(launchAction, sf, 0), false, -1);
                                        if (!expr.IsValidValue)
                                            throw new ProfilerException(expr.Value);

                                        continueSnapshotEvent.Set();
                                        snapshotWaitStarted = true;

                                        while (!m_snapshotFinished)
                                        {
                                            // A 100 ms sleep is evaluated in the debuggee on each
                                            // pass until EndCollectSnapshot sets
                                            // m_snapshotFinished.
                                            expr = debugger.GetExpression(GetSleepExpression(launchAction, sf, 100), false, -1);
                                            if (!expr.IsValidValue)
                                                throw new ProfilerException(expr.Value);
                                        }
                                    }
                                    finally
                                    {
                                        // Restores the process that was current before the switch;
                                        // profiledProc is non-null only when a switch was made.
                                        if (currProc != profiledProc && currProc != null && profiledProc != null)
                                            debugger.CurrentProcess = currProc;
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                // An error raised before the event is set is stored before the
                                // finally releases the caller, so the rethrow below sees it.
                                snapshotError = x;
                            }
                            finally
                            {
                                if (!snapshotWaitStarted)
                                    continueSnapshotEvent.Set();
                            }
                        });

                        continueSnapshotEvent.WaitOne();

                        if (snapshotError != null)
                            throw snapshotError;
                    }
                    finally
                    {
                        if (continueSnapshotEvent != null)
                            continueSnapshotEvent.Dispose();
                    }
                }
            }
        }

        private string GetSleepExpression(DbgLaunchAction launchAction, StackFrame currFrame, int value)
        {
            if (launchAction == DbgLaunchAction.UseStdDbgEngine)
            {
                switch (currFrame != null ? currFrame.Language : null)
                {
                    case "C#":
                        return "System.Threading.Thread.Sleep(" + value + ")";
                    case "Cpp":
                        return "System.Threading.Thread.Sleep(" + value + ")";
                    case "Basic":
                        return "System.Threading.Thread.Sleep(" + value + ")";
                }
            }
            else
            {
                return "@C#-eval@System.Threading.Thread.Sleep(" + value + ")";
            }

            throw new ProfilerException("Cannot collect snapshot because current stack frame is not supported");
        }

        private bool IsSupportedLanguage(string lang)
        {
            return !string.IsNullOrEmpty(lang);
        }

        /// <summary>
        /// Ends the evaluation loop started by BeginCollectSnapshot; the loop notices once the
        /// sleep evaluation in progress returns.
        /// </summary>
        public void EndCollectSnapshot()
        {
            m_snapshotFinished = true;
        }

        /// <summary>
        /// Registers the process handle, id and debugger exchange entry point with the native
        /// engine; SessionDisconnected undoes this by id.
        /// </summary>
        public void SessionConnected(ProcessInfo profiledProcess, long debuggerExchangeEntryPoint)
        {            
            UnsafeNativeMethods.AddProfiledProcess(profiledProcess.Handle, profiledProcess.Id, debuggerExchangeEntryPoint);            
        }

        public void SessionDisconnected(ProcessInfo profiledProcess)
        {
            // Remove the profiled process as soon as the session has disconnected, as
            // we can't wait until the whole process has ended, since session can be disconnected
            // and reconnected any number of times.
            UnsafeNativeMethods.RemoveProfiledProcess(profiledProcess.Id);

            StartedProcessInfo sp;
            lock (startedProcesses)
            {
                // Find returns the first entry whose id matches, or null if none does, in which
                // case no temporary files are removed.
                sp = startedProcesses.Find(
                delegate(StartedProcessInfo spi)
                {
                    return spi.ProcessInfo != null && spi.ProcessInfo.Id == profiledProcess.Id;
                });
            }

            if (sp != null && sp.TemporaryFiles != null)
            {
                foreach (string file in sp.TemporaryFiles)
                {
                    TemporaryFileManager.RemoveTemporaryFile(file);
                }
            }
        }

        /// <summary>
        /// SuppressUnmanagedCodeSecurity skips the runtime's unmanaged-code permission stack walk
        /// on each call into the ProfilerDbgEngine native library.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class UnsafeNativeMethods
        {
            [DllImport("ProfilerDbgEngine", EntryPoint = "AddProfiledProcess")]
            internal static extern int AddProfiledProcess(
                IntPtr hProcess,
                int procId,
                long fnDebuggerExchangeEntryPoint);

            [DllImport("ProfilerDbgEngine", EntryPoint = "RemoveProfiledProcess")]
            internal static extern int RemoveProfiledProcess(int procId);
        }

        #endregion

    }
}
