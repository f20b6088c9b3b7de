using System;
using System.ComponentModel;
using System.IO;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// How a profiled process is started or attached to. This is the program's own start info; the
    /// XML forms in the Serialization namespaces are copied into it (ProfileProcessStartInfoSerializer).
    /// Values are set between BeginInit and EndInit; EndInit updates the profiling name.
    /// </summary>
    public class ProfileProcessStartInfo : ISupportInitialize
    {
        /// <summary>
        /// This is the nesting depth of BeginInit calls. The profiling name is updated only when
        /// the outermost EndInit closes.
        /// </summary>
        private int initCount;

        public ProfileProcessStartInfo()
        {
        }

        public ProfileProcessStartInfo(ProfilingType profilingType, string name)
        {
            // The name is not checked against the type. For types not listed below, it sets
            // neither the path nor the service name and only becomes the profiling name.
            this.ProfilingType = profilingType;
            // The name is also the program path or the service name, by type (as callers pass it).
            switch (profilingType)
            {
                case ProfilingType.Application:
                case ProfilingType.WebDevServer:
                case ProfilingType.WpfBrowserApplication:
                case ProfilingType.Silverlight:
                case ProfilingType.WinStoreApp:
                case ProfilingType.MemoryDumpImport:
                case ProfilingType.UnitTest:
                    // A null name is stored as "", so the string properties stay non-null like
                    // their defaults.
                    this.ProgramPath = name ?? "";
                    break;
                case ProfilingType.Service:
                    this.ServiceName = name ?? "";
                    break;
            }
            // A null or empty name falls back to the file name of ProgramPath. For a service
            // ProgramPath is "", so the profiling name becomes "".
            this.UpdateProfilingName(name);
        }

        /// <summary>
        /// Starts the Windows Store app <paramref name="winStoreApp"/>, named by its display name.
        /// </summary>
        public ProfileProcessStartInfo(WinStoreApp winStoreApp)
        {
            this.ProfilingType = ProfilingType.WinStoreApp;
            this.WinStoreApp = winStoreApp;
            // DisplayName is read at once, so winStoreApp must not be null.
            this.UpdateProfilingName(winStoreApp.DisplayName);
        }

        public string ProfilingName { get; private set; } = "";

        /// <summary>
        /// Raised when Assign has changed a value (an edit of the launch settings page).
        /// </summary>
        public event EventHandler Changed;

        public ProfilingType ProfilingType { get; set; }

        public ProfilerConnectAction ConnectAction { get; set; }

        public string ProgramPath { get; set; } = "";

        public string ProgramArguments { get; set; } = "";

        public string WorkingDirectory { get; set; } = "";

        public string ServiceName { get; set; } = "";

        public int WebPort { get; set; }

        public int ProcessId { get; set; }

        public AttachType AttachType { get; set; }

        public string ProcessName { get; set; } = "";

        /// <summary>
        /// Null when no runtime version is given.
        /// </summary>
        public Version AttachRuntimeVersion { get; set; }

        public WebDevVersion WebDevVersion { get; set; }

        public string VirtualPath { get; set; } = "";

        public string RequestUrl { get; set; } = "";

        public string Site { get; set; } = "";

        public WinStoreApp WinStoreApp { get; set; }

        public string IISExpressAppPool { get; set; } = "";

        public string IISExpressConfig { get; set; } = "";

        /// <summary>
        /// Null means no choice was made. It is not the same as false.
        /// </summary>
        public bool? RunAs64Bit { get; set; }

        public bool RunInIsolation { get; set; }

        public bool PassThroughExitCode { get; set; }

        public string ToolPath { get; set; } = "";

        public bool IsDotNetCore { get; set; }

        public System.Diagnostics.ProcessStartInfo ConnectStartInfo { get; set; }

        public AllowedProcess AllowedProcesses { get; set; }

        public string AllowedAppPoolNames { get; set; }

        /// <summary>
        /// Which of the processes that are allowed are profiled, by name; null profiles all of them.
        /// </summary>
        public ProcessFilter ProcessFilter { get; set; }

        public UnitTestFramework TestFramework { get; set; }

        public SilverlightStartType SilverlightStartType { get; set; }

        /// <summary>
        /// Calls may be nested, and each one needs a matching EndInit.
        /// </summary>
        public void BeginInit()
        {
            this.initCount++;
        }

        public void EndInit()
        {
            // An EndInit with no open BeginInit is ignored, so the count never goes below zero.
            // The name comes from the current ProfilingName, so a name already set is kept. An
            // empty one becomes the file name of ProgramPath: "" with @"C:\app\Foo.exe" gives
            // "Foo.exe".
            if (this.initCount > 0 && --this.initCount == 0)
                this.UpdateProfilingName(this.ProfilingName);
        }

        /// <summary>
        /// An empty suggestedName gives the program's file name.
        /// </summary>
        protected virtual string GetProfilingName(string suggestedName)
        {
            if (!string.IsNullOrEmpty(suggestedName))
                return suggestedName;

            // Path.GetFileName keeps the extension, so "C:\a\b.exe" gives "b.exe". A path that
            // ends in a separator gives "".
            return string.IsNullOrEmpty(this.ProgramPath) ? "" : Path.GetFileName(this.ProgramPath);
        }

        protected void UpdateProfilingName(string suggestedName)
        {
            // The ?? keeps ProfilingName non-null even if an override returns null.
            this.ProfilingName = this.GetProfilingName(suggestedName) ?? "";
        }

        public virtual ProfileProcessStartInfo Clone()
        {
            // The clone is always this base type, so a derived class must override Clone to keep
            // its own type. Handlers of Changed are not carried over.
            var clone = new ProfileProcessStartInfo();
            clone.Assign(this);
            return clone;
        }

        /// <summary>
        /// Copies the values of other. Returns true if any value differed.
        /// </summary>
        public virtual bool Assign(ProfileProcessStartInfo other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            // ProfilingName is copied as it stands. It is not derived again from the new
            // ProgramPath.
            bool isChanged = false;
            Set(this.ProfilingName, other.ProfilingName, v => this.ProfilingName = v, ref isChanged);
            Set(this.ProfilingType, other.ProfilingType, v => this.ProfilingType = v, ref isChanged);
            Set(this.ConnectAction, other.ConnectAction, v => this.ConnectAction = v, ref isChanged);
            Set(this.ProgramPath, other.ProgramPath, v => this.ProgramPath = v, ref isChanged);
            Set(this.ProgramArguments, other.ProgramArguments, v => this.ProgramArguments = v, ref isChanged);
            Set(this.WorkingDirectory, other.WorkingDirectory, v => this.WorkingDirectory = v, ref isChanged);
            Set(this.ServiceName, other.ServiceName, v => this.ServiceName = v, ref isChanged);
            Set(this.WebPort, other.WebPort, v => this.WebPort = v, ref isChanged);
            Set(this.ProcessId, other.ProcessId, v => this.ProcessId = v, ref isChanged);
            Set(this.AttachType, other.AttachType, v => this.AttachType = v, ref isChanged);
            Set(this.ProcessName, other.ProcessName, v => this.ProcessName = v, ref isChanged);
            // Reference-typed values (AttachRuntimeVersion, WinStoreApp, ConnectStartInfo,
            // ProcessFilter) are assigned, not copied. After Assign, both instances hold the same
            // objects.
            Set(this.AttachRuntimeVersion, other.AttachRuntimeVersion, v => this.AttachRuntimeVersion = v, ref isChanged);
            Set(this.WebDevVersion, other.WebDevVersion, v => this.WebDevVersion = v, ref isChanged);
            Set(this.VirtualPath, other.VirtualPath, v => this.VirtualPath = v, ref isChanged);
            Set(this.RequestUrl, other.RequestUrl, v => this.RequestUrl = v, ref isChanged);
            Set(this.Site, other.Site, v => this.Site = v, ref isChanged);
            Set(this.WinStoreApp, other.WinStoreApp, v => this.WinStoreApp = v, ref isChanged);
            Set(this.IISExpressAppPool, other.IISExpressAppPool, v => this.IISExpressAppPool = v, ref isChanged);
            Set(this.IISExpressConfig, other.IISExpressConfig, v => this.IISExpressConfig = v, ref isChanged);
            Set(this.RunAs64Bit, other.RunAs64Bit, v => this.RunAs64Bit = v, ref isChanged);
            Set(this.RunInIsolation, other.RunInIsolation, v => this.RunInIsolation = v, ref isChanged);
            Set(this.PassThroughExitCode, other.PassThroughExitCode, v => this.PassThroughExitCode = v, ref isChanged);
            Set(this.ToolPath, other.ToolPath, v => this.ToolPath = v, ref isChanged);
            Set(this.IsDotNetCore, other.IsDotNetCore, v => this.IsDotNetCore = v, ref isChanged);
            Set(this.ConnectStartInfo, other.ConnectStartInfo, v => this.ConnectStartInfo = v, ref isChanged);
            Set(this.AllowedProcesses, other.AllowedProcesses, v => this.AllowedProcesses = v, ref isChanged);
            Set(this.AllowedAppPoolNames, other.AllowedAppPoolNames, v => this.AllowedAppPoolNames = v, ref isChanged);
            Set(this.ProcessFilter, other.ProcessFilter, v => this.ProcessFilter = v, ref isChanged);
            Set(this.TestFramework, other.TestFramework, v => this.TestFramework = v, ref isChanged);
            Set(this.SilverlightStartType, other.SilverlightStartType, v => this.SilverlightStartType = v, ref isChanged);
            // Changed is raised at most once, after every value is copied. Handlers therefore see
            // the complete new state.
            if (isChanged)
                this.Changed?.Invoke(this, EventArgs.Empty);
            return isChanged;
        }

        private static void Set<T>(T current, T value, Action<T> setter, ref bool isChanged)
        {
            // object.Equals treats two nulls as equal and compares strings by content. Boxed value
            // types, including the nullable RunAs64Bit, are compared by value.
            if (!object.Equals(current, value))
            {
                setter(value);
                isChanged = true;
            }
        }
    }
}
