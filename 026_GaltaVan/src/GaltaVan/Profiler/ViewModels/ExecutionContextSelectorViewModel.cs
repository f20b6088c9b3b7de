/*
 * Holds the lists and current choices for a process, runtime and AppDomain selector, together with
 * flags that decide which selectors are shown. List and selection properties raise a change
 * notification only when the value changes. The item classes wrap a profiler object and supply its
 * display text; a null wrapped object stands for an "all" or "none" entry. Instances come from
 * Create, which builds them through the DevExpress POCO ViewModelSource factory, and the
 * RaisePropertyChanged override keeps AnySelectorVisible in step with the three visibility flags.
 */
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler.Runtime;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace GaltaVan.Profiler.ViewModels
{
    public class ExecutionContextSelectorViewModel : GaltaVan.ComponentModel.ObservableBase
    {
        ReadOnlyCollection<SelectorProcessItem> processes;
        ReadOnlyCollection<SelectorRuntimeItem> runtimes;
        ReadOnlyCollection<SelectorAppDomainItem> appDomains;

        bool runtimeAppDomainSelectorVisible;

        SelectorProcessItem selectedProcess;

        SelectorRuntimeItem selectedRuntime;

        SelectorAppDomainItem selectedAppDomain;

        /// <summary>
        /// Protected so that instances are created through Create rather than directly.
        /// </summary>
        protected ExecutionContextSelectorViewModel()
        { }

        public static ExecutionContextSelectorViewModel Create()
        {
            // ViewModelSource.Factory returns a constructor delegate, which is invoked at once.
            return ViewModelSource.Factory(() => new ExecutionContextSelectorViewModel())();
        }

        public ReadOnlyCollection<SelectorProcessItem> Processes
        {
            get { return this.processes; }
            set
            {
                if (this.processes != value)
                {
                    this.processes = value;
                    this.RaisePropertyChanged(nameof(this.Processes));
                }
            }
        }

        public SelectorProcessItem SelectedProcess
        {
            get { return this.selectedProcess; }
            set
            {
                if (this.selectedProcess != value)
                {
                    this.selectedProcess = value;
                    this.RaisePropertyChanged(nameof(this.SelectedProcess));
                }
            }
        }

        /// <summary>
        /// Returns SessionProcessId.Empty both when nothing is selected and when the selected item
        /// wraps no process, which is the "&lt;None&gt;" entry.
        /// </summary>
        public SessionProcessId SelectedProcessId
        {
            get
            {
                if (this.selectedProcess == null || this.selectedProcess.Process == null)
                    return SessionProcessId.Empty;

                return this.selectedProcess.Process.Id;
            }
        }

        public ReadOnlyCollection<SelectorRuntimeItem> Runtimes
        {
            get => this.runtimes;
            internal set
            {
                if (this.runtimes != value)
                {
                    this.runtimes = value;
                    this.RaisePropertyChanged(nameof(this.Runtimes));
                }
            }
        }

        public SelectorRuntimeItem SelectedRuntime
        {
            get { return this.selectedRuntime; }
            set
            {
                if (this.selectedRuntime != value)
                {
                    this.selectedRuntime = value;
                    this.RaisePropertyChanged(nameof(this.SelectedRuntime));
                }
            }
        }

        public ReadOnlyCollection<SelectorAppDomainItem> AppDomains
        {
            get => this.appDomains;
            internal set
            {
                if (this.appDomains != value)
                {
                    this.appDomains = value;
                    this.RaisePropertyChanged(nameof(this.AppDomains));
                }
            }
        }

        public SelectorAppDomainItem SelectedAppDomain
        {
            get { return this.selectedAppDomain; }
            set
            {
                if (this.selectedAppDomain != value)
                {
                    this.selectedAppDomain = value;
                    this.RaisePropertyChanged(nameof(this.SelectedAppDomain));
                }
            }
        }

        /// <summary>
        /// We separate runtime and AppDomain selector visibility for grid views that
        /// require it for both client and server reports.
        /// </summary>
        public bool RuntimeAppDomainSelectorVisible
        {
            get { return this.runtimeAppDomainSelectorVisible; }
            set
            {
                if (this.runtimeAppDomainSelectorVisible != value)
                {
                    this.runtimeAppDomainSelectorVisible = value;
                    this.RaisePropertyChanged(nameof(this.RuntimeAppDomainSelectorVisible));
                }
            }
        }

        /// <summary>
        /// Computed and never stored; its change notification comes from the RaisePropertyChanged
        /// override whenever one of the three flags changes.
        /// </summary>
        public bool AnySelectorVisible
        {
            get => this.ProcessSelectorVisible
                || this.RuntimeSelectorVisible
                || this.AppDomainSelectorVisible;
        }

        /// <summary>
        /// These virtual auto-properties are left for the POCO-generated subclass; their setters
        /// are open to the assembly and to subclasses.
        /// </summary>
        public virtual bool ProcessSelectorVisible { get; protected internal set; }
        public virtual bool RuntimeSelectorVisible { get; protected internal set; }
        public virtual bool AppDomainSelectorVisible { get; protected internal set; }

        /// <summary>
        /// The base notification is raised first. For any of the three visibility flags, a
        /// notification for AnySelectorVisible follows. That name matches no case, so the nested
        /// call does not cascade. "memberName ?? """ keeps a null name from reaching the switch.
        /// </summary>
        protected override void RaisePropertyChanged(ComponentModel.PropertyType propertyType, [CallerMemberName]string memberName = "")
        {
            base.RaisePropertyChanged(propertyType, memberName);
            switch (memberName ?? "")
            {
                case nameof(ProcessSelectorVisible):
                case nameof(RuntimeSelectorVisible):
                case nameof(AppDomainSelectorVisible):
                    this.RaisePropertyChanged(nameof(this.AnySelectorVisible));
                    break;
            }
        }
    }

    /// <summary>
    /// Pairs an AppDomain with an IsActive flag supplied by the creator and not computed here; a
    /// null AppDomain represents the "all AppDomains" entry.
    /// </summary>
    public class SelectorAppDomainItem
    {
        private ManagedAppDomain m_appDomain;
        private bool m_isActive;

        internal SelectorAppDomainItem(ManagedAppDomain appDomain, bool isActive)
        {
            m_appDomain = appDomain;
            m_isActive = isActive;
        }

        public ManagedAppDomain AppDomain
        {
            get { return m_appDomain; }
        }

        public bool IsActive
        {
            get { return m_isActive; }
        }

        /// <summary>
        /// Example: an AppDomain named "Default" with Id 1 is shown as "Default (1)".
        /// </summary>
        public override string ToString()
        {
            if (m_appDomain != null)
                return string.Format(Presenters.ProfilerCultureInfo.CurrentCulture, "{0} ({1})", m_appDomain.Name, m_appDomain.Id);

            return NetMemProfiler.Properties.Resources.AllAppDomainsItem;
        }
    }

    /// <summary>
    /// Wraps a profiled process for the process list; a null process represents the "&lt;None&gt;"
    /// entry.
    /// </summary>
    public class SelectorProcessItem
    {
        private ProfiledProcess process;

        internal SelectorProcessItem(ProfiledProcess process)
        {
            this.process = process;
        }

        public ProfiledProcess Process
        {
            get { return this.process; }
        }

        public override string ToString()
        {
            // Three cases: no process gives "<None>", an OS process id of 0 gives "<Unknown>", and
            // otherwise the text is, for example, "[1234] worker".
            if (this.process != null)
            {
                if (this.process.Header.OsPid != 0)
                    return string.Format(Presenters.ProfilerCultureInfo.CurrentCulture, "[{0}] {1}", this.process.Header.OsPid, this.process.Header.ProcessName);

                return "<Unknown>";
            }

            return "<None>";
        }
    }

    /// <summary>
    /// Class describing a selectable runtime item in the UI
    /// </summary>
    public class SelectorRuntimeItem
    {
        private ManagedRuntime m_runtime;

        internal SelectorRuntimeItem(ManagedRuntime appDomain)
        {
            m_runtime = appDomain;
        }

        public ManagedRuntime Runtime
        {
            get { return m_runtime; }
        }

        public override string ToString()
        {
            // A null runtime shows the "all runtimes" resource text; otherwise the text is ".NET
            // runtime" followed by the runtime's Version.
            if (m_runtime != null)
                return string.Format(Presenters.ProfilerCultureInfo.CurrentCulture, ".NET runtime {0}", m_runtime.Version);

            return NetMemProfiler.Properties.Resources.AllRuntimesItem;
        }
    }

    /// <summary>
    /// Class describing a selectable thread item in the UI
    /// </summary>
    public class SelectorThreadItem
    {
        private ManagedThread m_thread;
        private bool m_isActive;

        /// <summary>
        /// As with AppDomains, IsActive is supplied by the creator, and a null thread represents
        /// the "all threads" entry.
        /// </summary>
        internal SelectorThreadItem(ManagedThread thread, bool isActive)
        {
            m_thread = thread;
            m_isActive = isActive;
        }

        public ManagedThread Thread
        {
            get { return m_thread; }
        }

        public bool IsActive
        {
            get { return m_isActive; }
        }

        public override string ToString()
        {
            if (m_thread != null)
            {
                string name;
                // An unnamed thread, whose name is null or empty, shows the NoThreadName resource
                // text instead.
                if (!string.IsNullOrEmpty(m_thread.Name))
                    name = m_thread.Name;
                else
                    name = NetMemProfiler.Properties.Resources.NoThreadName;
                // The OS thread id is written in lowercase hex and followed by the managed id.
                // Example: OS id 6812, name "Worker", Id 5 gives "[0x1a9c] Worker (5)".
                return string.Format(Presenters.ProfilerCultureInfo.CurrentCulture, "[0x{0:x}] {1} ({2})", m_thread.OsThreadId, name, m_thread.Id);
            }

            return NetMemProfiler.Properties.Resources.AllThreadsItem;
        }
    }
}
