using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A profiler project file: the process to profile and the settings of its sessions. The
    /// file holds the XML form (Data.ProfilerProject); what this class does not hold is written
    /// back as it was read. Changing the settings marks the project modified until it is saved.
    /// </summary>
    public class ProfilerProject : INotifyPropertyChanged
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Data.ProfilerProject));

        private readonly Data.ProfilerProject data;
        private readonly ProfileProcessStartInfo startInfo;
        private readonly SessionSettings settings;
        private readonly Memory.DataCollectionRuleCollection instanceDataCollectionRules;
        private readonly List<SessionFileHeader> sessionFiles = new List<SessionFileHeader>();
        private string filePath;
        private bool isModified;

        public ProfilerProject(string filePath)
        {
            using (Stream stream = File.OpenRead(filePath))
            {
                this.data = (Data.ProfilerProject)serializer.Deserialize(stream);
            }

            this.filePath = Path.GetFullPath(filePath);
            this.settings = this.data.SessionSettings != null ? new SessionSettings(this.data.SessionSettings) : new SessionSettings();
            this.startInfo = this.data.StartInfo != null ? ToStartInfo(this.data.StartInfo) : new ProfileProcessStartInfo();
            this.settings.SettingsChanged += (sender, e) => this.IsModified = true;
            this.instanceDataCollectionRules = this.data.InstanceDataCollectionRules != null
                ? new Memory.DataCollectionRuleCollection(this.data.InstanceDataCollectionRules) : new Memory.DataCollectionRuleCollection(true);
            this.instanceDataCollectionRules.RulesChanged += (sender, e) => this.IsModified = true;
            this.Filters.Changed += (sender, e) => this.IsModified = true;
            this.IgnoredIssues.Changed += (sender, e) => this.IsModified = true;

            // A session file is looked up where it was, else beside the project as it was then.
            foreach (Data.SessionFileHeader sessionFile in this.data.SessionFileHeaders ?? new Data.SessionFileHeader[0])
            {
                string path = sessionFile.AbsolutePath;
                if ((string.IsNullOrEmpty(path) || !File.Exists(path)) && !string.IsNullOrEmpty(sessionFile.RelativePath))
                    path = Path.Combine(Path.GetDirectoryName(this.filePath), sessionFile.RelativePath);
                if (!string.IsNullOrEmpty(path))
                    this.sessionFiles.Add(new SessionFileHeader(path));
            }
        }

        /// <summary>
        /// A new project of startInfo with settings and instanceDataCollectionRules; it has no path
        /// until it is saved.
        /// </summary>
        public ProfilerProject(ProfileProcessStartInfo startInfo, SessionSettings settings, Memory.DataCollectionRuleCollection instanceDataCollectionRules)
        {
            this.data = new Data.ProfilerProject();
            this.startInfo = startInfo;
            this.settings = settings;
            this.instanceDataCollectionRules = instanceDataCollectionRules;
        }

        /// <summary>
        /// Raised when a session file is added to or removed from the project.
        /// </summary>
        public event EventHandler SessionFilesChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ModifiedChanged;

        public string FilePath => this.filePath;

        public string Name => Path.GetFileName(this.filePath);

        public string NameWithoutExtension => Path.GetFileNameWithoutExtension(this.filePath);

        public ProfileProcessStartInfo StartInfo => this.startInfo;

        public SessionSettings Settings => this.settings;

        /// <summary>
        /// The remote agent that the project's sessions run on; null for local sessions. It is
        /// kept in the project file.
        /// </summary>
        public Data.RemoteAgentConnectionInfo ConnectionInfo
        {
            get { return this.data.ConnectionInfo; }
            set
            {
                if (this.data.ConnectionInfo != value)
                {
                    this.data.ConnectionInfo = value;
                    this.IsModified = true;
                }
            }
        }

        public Memory.DataCollectionRuleCollection InstanceDataCollectionRules => this.instanceDataCollectionRules;

        /// <summary>
        /// The filters stored with the project, offered in the sessions started from it.
        /// </summary>
        public Memory.FilterDefinitionCollection Filters { get; } = new Memory.FilterDefinitionCollection();

        /// <summary>
        /// The analysis ignore rules kept with the project.
        /// </summary>
        public Memory.Analysis.IgnoredIssuesCollection IgnoredIssues { get; } = new Memory.Analysis.IgnoredIssuesCollection();

        /// <summary>
        /// The real-time layouts kept with the project, offered in the sessions started from it.
        /// </summary>
        public RealTime.Presenters.RealTimeLayoutsStorage RealTimeLayouts { get; } = new RealTime.Presenters.RealTimeLayoutsStorage();

        /// <summary>
        /// Whether the session was started from this project.
        /// </summary>
        public SessionFileHeader[] GetSessionFiles()
        {
            return this.sessionFiles.ToArray();
        }

        /// <summary>
        /// Adds the session file at <paramref name="sessionFilePath"/>, unless the project holds it already.
        /// </summary>
        public void AddSession(string sessionFilePath)
        {
            var sessionFile = new SessionFileHeader(sessionFilePath);
            if (this.sessionFiles.Exists(f => string.Equals(f.FilePath, sessionFile.FilePath, StringComparison.OrdinalIgnoreCase)))
                return;

            this.sessionFiles.Add(sessionFile);
            this.IsModified = true;
            this.SessionFilesChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveSession(SessionFileHeader sessionFile)
        {
            if (this.sessionFiles.Remove(sessionFile))
            {
                this.IsModified = true;
                this.SessionFilesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Contains(ProfilerSession session)
        {
            return session is ActiveSession activeSession && activeSession.Project == this;
        }

        public bool IsModified
        {
            get { return this.isModified; }
            private set
            {
                if (this.isModified != value)
                {
                    this.isModified = value;
                    this.ModifiedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Writes the project to filePath, which becomes its path.
        /// </summary>
        public void Save(string filePath)
        {
            this.data.StartInfo = ToData(this.startInfo);
            this.data.SessionSettings = this.settings.ToSerialized(this.data.SessionSettings ?? new Data.SessionSettings());
            this.data.InstanceDataCollectionRules = this.instanceDataCollectionRules.ToSerialized();
            string projectFolder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            this.data.SessionFileHeaders = this.sessionFiles.ConvertAll(f => new Data.SessionFileHeader
            {
                AbsolutePath = f.FilePath,
                RelativePath = GetRelativePath(projectFolder, f.FilePath)
            }).ToArray();
            using (Stream stream = File.Create(filePath))
            {
                serializer.Serialize(stream, this.data);
            }

            string fullPath = Path.GetFullPath(filePath);
            if (!string.Equals(fullPath, this.filePath, StringComparison.OrdinalIgnoreCase))
            {
                this.filePath = fullPath;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.FilePath)));
            }

            this.IsModified = false;
        }

        public override string ToString()
        {
            return this.NameWithoutExtension;
        }

        /// <summary>
        /// The enums of the two forms don't all order their members alike, so they are mapped by
        /// name.
        /// </summary>
        private static string GetRelativePath(string folder, string path)
        {
            Uri folderUri = new Uri(folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar);
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(new Uri(path)).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        private static T ByName<T>(Enum value)
        {
            return (T)Enum.Parse(typeof(T), value.ToString());
        }

        internal static ProfileProcessStartInfo ToStartInfo(Data.ProfileProcessStartInfo d)
        {
            var info = new ProfileProcessStartInfo();
            info.BeginInit();
            info.ProfilingType = ByName<ProfilingType>(d.ProfilingType);
            info.ConnectAction = ByName<ProfilerConnectAction>(d.ConnectAction);
            info.ProgramPath = !string.IsNullOrEmpty(d.Program) ? d.Program : d.ProgramPath ?? "";
            info.ProgramArguments = d.ProgramArguments ?? "";
            info.WorkingDirectory = d.WorkingDirectory ?? "";
            info.ServiceName = d.ServiceName ?? "";
            info.WebPort = d.WebPort;
            info.ProcessId = d.ProcessId;
            info.AttachType = ByName<AttachType>(d.AttachType);
            info.ProcessName = d.ProcessName ?? "";
            info.AttachRuntimeVersion = string.IsNullOrEmpty(d.AttachRuntimeVersion) ? null : new Version(d.AttachRuntimeVersion);
            if (d.WebDevVersion.HasValue)
                info.WebDevVersion = ByName<WebDevVersion>(d.WebDevVersion.Value);
            info.VirtualPath = d.VirtualPath ?? "";
            info.RequestUrl = d.RequestUrl ?? "";
            info.Site = d.Site ?? "";
            info.IISExpressAppPool = d.IISExpressAppPool ?? "";
            info.IISExpressConfig = d.IISExpressConfig ?? "";
            info.RunAs64Bit = d.RunAs64Bit;
            info.RunInIsolation = d.RunInIsolation;
            info.PassThroughExitCode = d.PassThroughExitCode;
            info.ToolPath = d.ToolPath ?? "";
            info.IsDotNetCore = d.IsDotNetCore ?? false;
            if (d.ConnectStartInfo != null)
            {
                info.ConnectStartInfo = new System.Diagnostics.ProcessStartInfo(d.ConnectStartInfo.FileName, d.ConnectStartInfo.Arguments);
                info.ConnectStartInfo.WorkingDirectory = d.ConnectStartInfo.WorkingDirectory;
                info.ConnectStartInfo.UseShellExecute = d.ConnectStartInfo.UseShellExecute;
            }

            info.AllowedProcesses = ByName<AllowedProcess>(d.AllowedProcesses);
            info.AllowedAppPoolNames = d.AllowedAppPoolNames;
            info.TestFramework = ByName<UnitTestFramework>(d.TestFramework);
            info.SilverlightStartType = ByName<SilverlightStartType>(d.SilverlightStartType);
            info.EndInit();
            return info;
        }

        private static Data.ProfileProcessStartInfo ToData(ProfileProcessStartInfo info)
        {
            var d = new Data.ProfileProcessStartInfo();
            d.ProfilingType = ByName<Data.ProfilingType>(info.ProfilingType);
            d.ConnectAction = ByName<Data.ProfilerConnectAction>(info.ConnectAction);
            // XML files hold the path as Program; ProgramPath is never written there.
            d.Program = info.ProgramPath;
            d.ProgramArguments = info.ProgramArguments;
            d.WorkingDirectory = info.WorkingDirectory;
            d.ServiceName = info.ServiceName;
            d.WebPort = info.WebPort;
            d.ProcessId = info.ProcessId;
            d.AttachType = ByName<Data.AttachType>(info.AttachType);
            d.ProcessName = info.ProcessName;
            d.AttachRuntimeVersion = info.AttachRuntimeVersion?.ToString();
            d.WebDevVersion = ByName<Data.WebDevVersion>(info.WebDevVersion);
            d.VirtualPath = info.VirtualPath;
            d.RequestUrl = info.RequestUrl;
            d.Site = info.Site;
            d.WinStorePackageId = info.WinStoreApp?.PackageId;
            d.WinStoreAppUserModelId = info.WinStoreApp?.UserModelId;
            d.IISExpressAppPool = info.IISExpressAppPool;
            d.IISExpressConfig = info.IISExpressConfig;
            d.RunAs64Bit = info.RunAs64Bit;
            d.RunInIsolation = info.RunInIsolation;
            d.PassThroughExitCode = info.PassThroughExitCode;
            d.ToolPath = info.ToolPath;
            d.IsDotNetCore = info.IsDotNetCore;
            if (info.ConnectStartInfo != null)
            {
                d.ConnectStartInfo = new Data.ConnectStartInfo
                {
                    FileName = info.ConnectStartInfo.FileName,
                    Arguments = info.ConnectStartInfo.Arguments,
                    WorkingDirectory = info.ConnectStartInfo.WorkingDirectory,
                    UseShellExecute = info.ConnectStartInfo.UseShellExecute
                };
            }

            d.AllowedProcesses = ByName<Data.AllowedProcess>(info.AllowedProcesses);
            d.AllowedAppPoolNames = info.AllowedAppPoolNames;
            d.TestFramework = ByName<Data.UnitTestFramework>(info.TestFramework);
            d.SilverlightStartType = ByName<Data.SilverlightStartType>(info.SilverlightStartType);
            return d;
        }
    }
}
