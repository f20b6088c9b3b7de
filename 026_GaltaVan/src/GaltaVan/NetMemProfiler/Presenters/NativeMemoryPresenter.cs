/*
 * Fills a native memory view with physical and committed memory trees and a statistics text, taken
 * from one of three sources chosen by the view model's MemorySource: the compared snapshot, the
 * difference between snapshots, or a live process picked from a sorted process list. Changes to
 * Visible and MemorySource rebuild the whole page through UpdateUnmanagedPage, and a new
 * SelectedProcess re-reads only that process through UpdateSelectedProcess. The Refresh command
 * rebuilds the process list, disposing the old entries. The Trim command shrinks the selected
 * process's working set and then re-reads it. UpdateMemoryTree and UpdateMemoryStatistics are the
 * shared end points that write into the view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.WinInterop;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class NativeMemoryPresenter : DetailsPresenterBase, INativeMemoryPresenter
    {
        /// <summary>
        /// Byte threshold used by GetSizeText: sizes below 100 MB are shown in KB, larger ones in
        /// MB.
        /// </summary>
        private long MbLimit = 100 * 1024 * 1024;

        #region UnmanagedProcessInfo

        /// <summary>
        /// Wraps a ProcessInfo with its name, PID, profiled and .NET flags, and a handle opened for
        /// query and memory reading; Dispose releases the wrapped process only when the constructor
        /// was told this object owns it.
        /// </summary>
        private class UnmanagedProcessInfo : IDisposable
        {
            private readonly GaltaVan.Diagnostics.ProcessInfo process;
            private string name;
            private int pid;
            private bool profiledProcess;
            private bool dotNetProcess;
            private SafeProcessHandle handle;
            private bool ownsProcess;
            private static readonly ILogger dbgLogger = LoggerManager.GetLogger(typeof(UnmanagedProcessInfo));

            internal UnmanagedProcessInfo(ProcessInfo process, bool profiledProcess, bool dotNetProcess, bool ownsProcess)
            {
                this.process = process;
                this.ownsProcess = ownsProcess;

                this.profiledProcess = profiledProcess;
                this.dotNetProcess = dotNetProcess;

                dbgLogger.Info("Getting process name");
                this.name = process.ProcessName;
                dbgLogger.Info("Retrieved process name: " + this.name);

                // The handle is opened with only QueryInformation and VmRead rights, which is
                // enough for reading the process's memory but not for changing it.
                this.handle = process.GetHandle(
                    ProcessRights.QueryInformation
                    | ProcessRights.VmRead);
                this.pid = process.Id;
            }


            public string Name
            {
                get { return name; }
            }
            public int Pid
            {
                get { return pid; }
            }
            public SafeProcessHandle Handle
            {
                get { return handle; }
            }

            public bool IsProfiledProcess
            {
                get { return profiledProcess; }
            }

            public bool IsDotNetProcess
            {
                get { return dotNetProcess; }
            }

            public ProcessInfo Process
            {
                get { return this.process; }
            }

            public void Dispose()
            {
                if (this.ownsProcess)
                    this.process.Dispose();
            }

            /// <summary>
            /// Example: Name "C:\app\foo.exe", PID 42 and only the .NET flag set gives ".NET
            /// process [foo.exe, PID:42]"; the profiled flag takes precedence over the .NET flag.
            /// </summary>
            public override string ToString()
            {
                string procName = Name;
                try
                {
                    procName = Path.GetFileName(procName);
                }
                catch (Exception ex)
                {
                    // A non-fatal failure of Path.GetFileName keeps the full name for display,
                    // while fatal exceptions still propagate.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }

                if (profiledProcess)
                    return string.Format("Profiled process [{0}, PID:{1}]", procName, Pid);
                else if (this.dotNetProcess)
                    return string.Format(".NET process [{0}, PID:{1}]", procName, Pid);
                else
                    return string.Format("Unmanaged process [{0}, PID:{1}]", procName, Pid);
            }
        }

        #endregion

        /// <summary>
        /// Orders process entries with the profiled process first, then managed before unmanaged,
        /// then by process name.
        /// </summary>
        private sealed class ProcessComparer : IComparer<ProcessEntry>
        {
            public ProcessComparer()
            {
            }

            public int Compare(ProcessEntry? pi1, ProcessEntry? pi2)
            {
                // Null entries are not expected; the assertion is checked only in debug builds.
                System.Diagnostics.Debug.Assert(pi1 != null && pi2 != null);

                // Profiled process should always be on top.
                if (pi1.IsProfiledProcess)
                {
                    // Two profiled processes compare as equal, so their names are not compared.
                    if (!pi2.IsProfiledProcess)
                        return -1;
                    else
                        return 0;
                }
                else if (pi2.IsProfiledProcess)
                    return 1;

                // We prefer managed to unmanaged.
                if (pi1.ProcessInfo.IsManaged && !pi2.ProcessInfo.IsManaged)
                    return -1;
                else if (pi2.ProcessInfo.IsManaged && !pi1.ProcessInfo.IsManaged)
                    return 1;

                // string.Compare with two arguments uses a culture-sensitive, case-sensitive
                // comparison.
                return string.Compare(pi1.ProcessInfo.ProcessName, pi2.ProcessInfo.ProcessName);
            }
        }

        /// <summary>
        /// The view model is created here and handed to the base class, which is what makes the
        /// typed ViewModel cast below valid.
        /// </summary>
        internal NativeMemoryPresenter(ProfilerMainPresenter owner)
            : base(owner, NativeMemoryViewModel.Create())
        {
            this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            this.ViewModel.RefreshCommand = new DevExpress.Mvvm.DelegateCommand(
                () => this.UpdateUnmanagedProcessList());
            this.ViewModel.PhysicalMemory.TrimCommand = new DevExpress.Mvvm.DelegateCommand(
                () => this.TrimWorkingSet());
        }

        /// <summary>
        /// Uses a separate handle with SetQuota rights, which the using block releases before the
        /// process is read again.
        /// </summary>
        private void TrimWorkingSet()
        {
            ProcessEntry? processInfo = this.ViewModel.SelectedProcess;
            if (processInfo != null)
            {
                // Passing -1 as both minimum and maximum asks Windows to remove as many pages as
                // possible from the working set.
                using (SafeProcessHandle handle = processInfo.ProcessInfo.GetHandle(ProcessRights.SetQuota))
                    SetProcessWorkingSetSize(handle, new IntPtr(-1), new IntPtr(-1));

                // Re-reads the process so the trees show the working set as it is after trimming.
                this.UpdateSelectedProcess();
            }
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(SafeProcessHandle process, IntPtr minimumWorkingSetSize, IntPtr maximumWorkingSetSize);

        /// <summary>
        /// A new snapshot comparison changes the Snapshot and SnapshotComparison data, so the page
        /// is rebuilt.
        /// </summary>
        protected internal override void ComparedSnapshotsChanged()
        {
            base.ComparedSnapshotsChanged();

            this.UpdateUnmanagedPage();
        }

        /// <summary>
        /// Visible and MemorySource affect which data the whole page shows, while a new selection
        /// only needs that process re-read; UpdateSelectedProcess itself does nothing unless the
        /// source is SelectedProcess.
        /// </summary>
        void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.ViewModel.Visible):
                case nameof(this.ViewModel.MemorySource):
                    this.UpdateUnmanagedPage();
                    break;
                case nameof(this.ViewModel.SelectedProcess):
                    this.UpdateSelectedProcess();
                    break;
            }
        }

        /// <summary>
        /// Hides the base property with a typed view; the cast relies on the base holding the
        /// object passed in by the constructor.
        /// </summary>
        public new NativeMemoryViewModel ViewModel => (NativeMemoryViewModel)base.ViewModel;

        private void UpdateUnmanagedPage()
        {
            // Nothing is computed while the page is hidden; making it visible raises a Visible
            // change that brings execution back here.
            if (!this.ViewModel.Visible)
                return;

            bool enabledProcess = false;
            switch (this.ViewModel.MemorySource)
            {
                case NativeMemorySource.Snapshot:
                    {
                        // In both snapshot modes isProfiledProcess is true, so the total size text
                        // also shows the size including profiler data.
                        this.UpdateMemoryTree(
                            this.ViewModel.PhysicalMemory,
                            this.Comparison.GetPhysicalMemoryEntries(),
                            true,
                            true);

                        this.UpdateMemoryTree(
                            this.ViewModel.CommittedMemory,
                            this.Comparison.GetCommittedMemoryEntries(),
                            false,
                            true);

                        this.UpdateMemoryStatistics(this.Comparison.NativeMemoryStatistics);
                        break;
                    }
                case NativeMemorySource.SnapshotComparison:
                    {
                        this.UpdateMemoryTree(
                            this.ViewModel.PhysicalMemory,
                            this.Comparison.GetPhysicalMemoryDiffEntries(),
                            true,
                            true);

                        this.UpdateMemoryTree(
                            this.ViewModel.CommittedMemory,
                            this.Comparison.GetCommittedMemoryDiffEntries(),
                            false,
                            true);

                        // Snapshot differences carry no statistics, so the statistics text is
                        // cleared.
                        this.UpdateMemoryStatistics(null);
                        break;
                    }
                case NativeMemorySource.SelectedProcess:
                    // This branch fills no tree itself; process data reaches the trees through
                    // UpdateSelectedProcess, which runs on SelectedProcess property changes.
                    UpdateUnmanagedProcessList();
                    enabledProcess = true;
                    break;
                default:
                    // In release builds an unknown source leaves the trees as they were and
                    // disables the process controls below.
                    System.Diagnostics.Debug.Fail("Unknown memory source: " + this.ViewModel.MemorySource);
                    break;
            }

            // The process picker and the trim button are enabled and visible only when showing a
            // live process.
            this.ViewModel.ProcessEnabled = enabledProcess;
            this.ViewModel.PhysicalMemory.ProcessEnabled = enabledProcess;
            this.ViewModel.PhysicalMemory.TrimVisible = enabledProcess;
        }


        /// <summary>
        /// Replaces the process list and keeps the selection on the same PID when that process
        /// still exists, clears it when it has gone, and selects the first entry when nothing was
        /// selected before.
        /// </summary>
        private void UpdateUnmanagedProcessList()
        {
            bool hadSelectedProcess = false;
            int selectedPid = 0;
            ProcessEntry? selectedProcess = this.ViewModel.SelectedProcess;
            if (selectedProcess != null)
            {
                hadSelectedProcess = true;
                // The PID is captured before the old entries are disposed below.
                selectedPid = selectedProcess.ProcessInfo.Id;
            }

            // False asks for every process, not only managed ones.
            ProcessEntry[] currentProcesses = GetProcesses(false);

            if (this.ViewModel.Processes != null)
            {
                foreach (ViewModels.ProcessEntry item in this.ViewModel.Processes)
                {
                    item.Dispose();
                }
            }

            this.ViewModel.Processes = currentProcesses;

            if (hadSelectedProcess)
            {
                ProcessEntry? newSelectedProcess = null;

                // The loop does not stop at the first match, so if several entries share the PID
                // the last one is selected.
                for (int i = 0; i < currentProcesses.Length; i++)
                {
                    try
                    {
                        // An entry whose Id cannot be read is skipped by the empty catch.
                        if (currentProcesses[i].ProcessInfo.Id == selectedPid)
                            newSelectedProcess = currentProcesses[i];
                    }
                    catch (InvalidOperationException) // Can be thrown if the process has been terminated
                    {
                    }
                }

                // Null here clears the selection when the previously selected process is no longer
                // listed.
                this.ViewModel.SelectedProcess = newSelectedProcess;
            }
            else if (currentProcesses.Length > 0)
                this.ViewModel.SelectedProcess = currentProcesses[0];
        }

        /// <summary>
        /// Builds one ProcessEntry per process and marks those whose PID matches a process profiled
        /// by the current session. Example: with profiled PIDs {1200}, only the process with Id
        /// 1200 is marked. The result is sorted by ProcessComparer.
        /// </summary>
        private ProcessEntry[] GetProcesses(bool onlyManaged)
        {
            ProcessInfo[] processes = ProcessInfo.GetProcesses((onlyManaged ? ProcessType.Managed : ProcessType.Any));
            int[]? profiledPids = null;

            // The as cast yields null for any other session type, and then no process is marked as
            // profiled.
            ActiveSession session = this.Session as ActiveSession;
            if (session != null)
            {
                // In ManualLogging sessions profiledPids stays null, so no process is marked.
                if (session.StartInfo.ProfilingType != ProfilingType.ManualLogging)
                    profiledPids = session.GetProfiledProcesses().Select(p => p.Header.OsPid).ToArray();
            }

            ProcessEntry[] processInfos = new ProcessEntry[processes.Length];

            for (int i = 0; i < processes.Length; i++)
            {
                // Array.IndexOf is a linear search, repeated for each process.
                bool isProfiledProcess = !(profiledPids == null || Array.IndexOf(profiledPids, processes[i].Id) < 0);
                processInfos[i] = new ProcessEntry(processes[i], isProfiledProcess);
            }

            Array.Sort(processInfos, new ProcessComparer());
            return processInfos;
        }

        /// <summary>
        /// Reads physical memory, committed memory and statistics of the selected process, but only
        /// when the source is SelectedProcess.
        /// </summary>
        private void UpdateSelectedProcess()
        {
            if (this.ViewModel.MemorySource == NativeMemorySource.SelectedProcess)
            {
                ProcessEntry? processInfo = this.ViewModel.SelectedProcess;
                if (processInfo != null)
                {
                    // profiledProcess stays null here, so the tracker gets no profiled process and
                    // both trees are built with isProfiledProcess false, leaving profiler data out
                    // of the totals.
                    ProfiledProcess? profiledProcess = null;


                    try
                    {
                        UnmanagedMemoryTracker tracker = new UnmanagedMemoryTracker(processInfo.ProcessInfo, profiledProcess);
                        MemoryEntry[] entries = tracker.GetPhysicalMemoryInfo();
                        UpdateMemoryTree(this.ViewModel.PhysicalMemory, entries, true, profiledProcess != null);
                        entries = tracker.GetCommittedMemoryInfo();
                        UpdateMemoryTree(this.ViewModel.CommittedMemory, entries, false, profiledProcess != null);
                        UpdateMemoryStatistics(tracker.MemoryStatistics);
                    }
                    catch (UnmanagedMemoryTrackerException ex)
                    {
                        // Empty arrays make UpdateMemoryTree show its placeholder node, so a
                        // tracker failure leaves an empty view rather than data from the previous
                        // process.
                        this.UpdateMemoryTree(this.ViewModel.PhysicalMemory, new MemoryEntry[0], true, profiledProcess != null);
                        this.UpdateMemoryTree(this.ViewModel.CommittedMemory, new MemoryEntry[0], false, profiledProcess != null);
                        this.UpdateMemoryStatistics(null);

                        string msg = ex.Message;

                        if (ex.InnerException != null)
                            msg += "\nDetails: " + ex.InnerException.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Writes two texts into the committed memory view: the header holds managed heap share and
        /// utilization, available virtual memory and the largest block, and the contents hold the
        /// large heap figures. Each part appears only when its value is present, and null
        /// statistics clear both texts.
        /// </summary>
        private void UpdateMemoryStatistics(NativeMemoryStatistics? memStatistics)
        {
            if (memStatistics != null)
            {
                var headerBuilder = new StringBuilder();
                var contentsBuilder = new StringBuilder();

                long size;

                if (memStatistics.ManagedHeapsSize != null)
                {
                    size = memStatistics.ManagedHeapsSize.Value;
                    // Example: 50 MB of managed heaps over 200 MB private committed memory gives
                    // 0.25, shown by p0 as 25 percent. Because the division is done on doubles, a
                    // zero total gives infinity or NaN instead of an exception.
                    var ratio = (double)size / (double)memStatistics.TotalPrivateCommittedMemory;
                    headerBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Total managed heaps usage: {0:p0} of private committed memory\r\n",
                        ratio);

                    // Assumes the reachable size is set whenever the heaps size is, since .Value
                    // on a null nullable throws InvalidOperationException.
                    size = memStatistics.ManagedHeapsReachableSize.Value;
                    var usage = (double)size / (double)memStatistics.ManagedHeapsSize.Value;
                    headerBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Managed heaps utilization: {0:p0}\r\n",
                        usage);
                }

                if (memStatistics.AvailableVirtualMemory != null)
                    headerBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Available virtual memory: {0}\r\n",
                        this.GetSizeText(memStatistics.AvailableVirtualMemory.Value, false));

                // The largest managed allocation is preferred, and the native one is used only
                // when the managed value is absent.
                long? largestBlock = memStatistics.LargestManagedAlloc;
                if (largestBlock == null)
                    largestBlock = memStatistics.LargestNativeAlloc;

                // This line has no trailing line break, so it is always the last line of the
                // header.
                if (largestBlock != null)
                    headerBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Largest allocatable block: {0}",
                        this.GetSizeText(largestBlock.Value, false));

                if (memStatistics.LargeHeapSize != null)
                {
                    size = memStatistics.LargeHeapSize.Value;
                    var ratio = (double)size / (double)memStatistics.TotalPrivateCommittedMemory;
                    contentsBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Large heap usage: {0:p0} of private committed memory\r\n",
                        ratio);

                    size = memStatistics.LargeHeapReachableSize.Value;
                    var usage = (double)size / (double)memStatistics.LargeHeapSize.Value;
                    contentsBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Large heap utilization: {0:p0}\r\n",
                        usage);

                    contentsBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Large heap fragments: {0:N0}\r\n",
                        memStatistics.LargeHeapFragmentsCount);

                    // The waste is always shown in KB. Dividing by the nullable LargeHeapSize
                    // gives a nullable double for the percentage.
                    contentsBuilder.AppendFormat(
                        ProfilerCultureInfo.CurrentCulture,
                        "Wasted large heap memory (small gaps): {0} ({1:p0} of large heap memory)",
                        this.GetSizeText(memStatistics.LohCommitteddWaste.Value, true),
                        (double)memStatistics.LohCommitteddWaste.Value / memStatistics.LargeHeapSize);
                }

                this.ViewModel.CommittedMemory.InfoHeader = FormattedText.FromPlain(headerBuilder.ToString());
                this.ViewModel.CommittedMemory.InfoContents = FormattedText.FromPlain(contentsBuilder.ToString());
            }
            else
            {
                this.ViewModel.CommittedMemory.InfoHeader = FormattedText.Empty;
                this.ViewModel.CommittedMemory.InfoContents = FormattedText.Empty;
            }
        }

        /// <summary>
        /// Rounds to the nearest unit by adding half a unit before the integer division. Example:
        /// 1,536 bytes gives (1536+512)/1024 = 2 KB, and 150 MB (157,286,400 bytes) gives 150 MB,
        /// since the added 512 KB stays below the next MB.
        /// </summary>
        private string GetSizeText(long size, bool onlyKb)
        {
            if (onlyKb || size < this.MbLimit)
                return string.Format(
                    ProfilerCultureInfo.CurrentCulture,
                    "{0:N0} KB",
                    (size + 512) / 1024);
            else
                return string.Format(
                    ProfilerCultureInfo.CurrentCulture,
                    "{0:N0} MB",
                    (size + 1024 * 512) / 1024 / 1024);
        }

        /// <summary>
        /// Null or empty entries give a single placeholder node and "N/A". Otherwise the tree is
        /// built from the entries and the total is computed in KB, keeping ProfilerData entries
        /// apart from everything else.
        /// </summary>
        private void UpdateMemoryTree(NativeMemoryTreeViewModel treeView, MemoryEntry[] memEntries, bool physical, bool isProfiledProcess)
        {
            if (memEntries == null || memEntries.Length == 0)
            {
                treeView.Nodes = new ViewModels.UnmanagedMemoryTreeNode[] {
                    new ViewModels.UnmanagedMemoryTreeNode("No memory data available", null)
                };
                treeView.TotalSizeText = "N/A";
            }
            else
            {
                UnmanagedMemoryTreeBuilder2 newTree = new UnmanagedMemoryTreeBuilder2(
                    memEntries,
                    physical,
                    isProfiledProcess);

                newTree.Build(true);

                treeView.Nodes = newTree.Nodes;

                long profInfoSize = 0;
                long processInfoSize = 0;
                foreach (MemoryEntry entry in memEntries)
                {
                    // Entries of type ProfilerData count only toward the size that includes
                    // profiler data; every other entry counts as process memory.
                    if (entry.Type == MemoryType.ProfilerData)
                        profInfoSize += entry.Size;
                    else
                        processInfoSize += entry.Size;
                }

                string totalSize;
                if (isProfiledProcess)
                {
                    // Example: 3,000,000 bytes of process memory and 1,048,576 bytes of profiler
                    // data give "2,930KB (3,954KB with profiler data)", each rounded to the
                    // nearest KB.
                    totalSize = string.Format(
                        ProfilerCultureInfo.CurrentCulture,
                        "{0:N0}KB ({1:N0}KB with profiler data)",
                        (processInfoSize + 512) / 1024,
                        (processInfoSize + profInfoSize + 512) / 1024);
                }
                else
                {
                    totalSize = string.Format(
                        ProfilerCultureInfo.CurrentCulture,
                        "{0:N0}KB",
                        (processInfoSize + 512) / 1024);
                }
                treeView.TotalSizeText = totalSize;

                // Only the first top-level node is expanded; a tree with no nodes gets no expanded
                // nodes.
                if (newTree.Nodes.Count > 0)
                    treeView.ExpandedNodes = new ViewModels.UnmanagedMemoryTreeNode[] { newTree.Nodes[0] };
                else
                    treeView.ExpandedNodes = null;
            }
        }
    }
}
