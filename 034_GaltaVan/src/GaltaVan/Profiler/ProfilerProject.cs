using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using DataSeries = GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A profiler project file: the process to profile and the settings of its sessions. The
    /// file holds the XML form (Data.ProfilerProject); what this class does not hold is written
    /// back as it was read. Changing the settings marks the project modified until it is saved.
    /// </summary>
    public class ProfilerProject : INotifyPropertyChanged
    {
        /// <summary>
        /// These serializers are built once and shared, because building an XmlSerializer generates
        /// serialization code for the type.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Data.ProfilerProject));
        private static readonly XmlSerializer ignoredIssuesSerializer = new XmlSerializer(typeof(Data.IgnoredIssuesCollection));

        /// <summary>
        /// This object is kept for the whole life of the project. Save overwrites only the members
        /// this class models and writes the rest back as loaded.
        /// </summary>
        private readonly Data.ProfilerProject data;
        private readonly ProfileProcessStartInfo startInfo;
        private readonly SessionSettings settings;
        private readonly Memory.DataCollectionRuleCollection instanceDataCollectionRules;
        private readonly List<SessionFileHeader> sessionFiles = new List<SessionFileHeader>();
        /// <summary>
        /// These are rules the model could not read. Save appends them after the model's rules so
        /// they are not lost.
        /// </summary>
        private readonly List<Data.IgnoredIssue> unreadIgnoredIssues = new List<Data.IgnoredIssue>();
        private string filePath;
        private bool isModified;

        public ProfilerProject(string filePath)
        {
            // Read errors and invalid XML propagate from the constructor. The stream is closed
            // before anything else is built.
            using (Stream stream = File.OpenRead(filePath))
            {
                this.data = (Data.ProfilerProject)serializer.Deserialize(stream);
            }

            // The path is made absolute so session paths resolve against the project folder
            // whatever the current directory is later. Save compares against this form.
            this.filePath = Path.GetFullPath(filePath);
            this.settings = this.data.SessionSettings != null ? new SessionSettings(this.data.SessionSettings) : new SessionSettings();
            this.startInfo = this.data.StartInfo != null ? ToStartInfo(this.data.StartInfo) : new ProfileProcessStartInfo();
            // Each change handler is attached only after its loaded values are in place, so
            // loading never marks the project modified.
            this.startInfo.Changed += (sender, e) => this.IsModified = true;
            this.settings.SettingsChanged += (sender, e) => this.IsModified = true;
            this.instanceDataCollectionRules = this.data.InstanceDataCollectionRules != null
                ? new Memory.DataCollectionRuleCollection(this.data.InstanceDataCollectionRules) : new Memory.DataCollectionRuleCollection(true);
            this.instanceDataCollectionRules.RulesChanged += (sender, e) => this.IsModified = true;
            // Only TypeInstancesFilterDefinition entries are loaded. Save writes FilterDefinitions
            // from Filters alone, so other entries are not written back.
            foreach (Memory.TypeInstancesFilterDefinition filter in (this.data.FilterDefinitions?.Filters ?? new object[0]).OfType<Memory.TypeInstancesFilterDefinition>())
                this.Filters.Add(filter);
            this.Filters.Changed += (sender, e) => this.IsModified = true;
            foreach (Data.IgnoredIssue issue in this.data.IgnoredIssues?.IgnoredIssues ?? new Data.IgnoredIssue[0])
            {
                Memory.Analysis.IgnoredIssue rule = ToIgnoredIssue(issue);
                if (rule != null)
                    this.IgnoredIssues.Add(rule);
                else
                    this.unreadIgnoredIssues.Add(issue);
            }
            this.IgnoredIssues.Changed += (sender, e) => this.IsModified = true;

            // A session file is looked up where it was, else beside the project as it was then.
            foreach (Data.SessionFileHeader sessionFile in this.data.SessionFileHeaders ?? new Data.SessionFileHeader[0])
            {
                // The stored absolute path is used when that file exists. Otherwise the relative
                // path is combined with the project folder. An entry with neither path is skipped.
                string path = ResolvePath(Path.GetDirectoryName(this.filePath), sessionFile.AbsolutePath, sessionFile.RelativePath);
                if (!string.IsNullOrEmpty(path))
                    this.sessionFiles.Add(new SessionFileHeader(path));
            }

            foreach (Data.RealTime.RealTimePresentationLayout layout in this.data.RealTimeLayouts?.Layouts ?? new Data.RealTime.RealTimePresentationLayout[0])
                this.RealTimeLayouts.Collection.Add(ToLayout(layout, Path.GetDirectoryName(this.filePath)));
            // The layout is chosen by name, taking the first match. It is null when nothing
            // matches.
            this.RealTimeLayouts.SelectedLayout = this.RealTimeLayouts.Collection.FirstOrDefault(l => l.Name == this.data.RealTimeLayouts?.SelectedLayout);
            this.RealTimeLayouts.Changed += (sender, e) => this.IsModified = true;
        }

        /// <summary>
        /// A new project of startInfo with settings and instanceDataCollectionRules; it has no path
        /// until it is saved.
        /// </summary>
        public ProfilerProject(ProfileProcessStartInfo startInfo, SessionSettings settings, Memory.DataCollectionRuleCollection instanceDataCollectionRules)
        {
            // This constructor attaches no change handlers, and FilePath, Name and
            // NameWithoutExtension stay null until Save.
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
                // Setting the value it already has leaves IsModified as it is.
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
            // This returns a copy, so callers cannot change the project's list through it.
            return this.sessionFiles.ToArray();
        }

        /// <summary>
        /// Adds the session file at <paramref name="sessionFilePath"/>, unless the project holds it already.
        /// </summary>
        public void AddSession(string sessionFilePath)
        {
            var sessionFile = new SessionFileHeader(sessionFilePath);
            // Paths are compared ignoring case, so a file whose path differs only in case is not
            // added twice.
            if (this.sessionFiles.Exists(f => string.Equals(f.FilePath, sessionFile.FilePath, StringComparison.OrdinalIgnoreCase)))
                return;

            this.sessionFiles.Add(sessionFile);
            this.IsModified = true;
            this.SessionFilesChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveSession(SessionFileHeader sessionFile)
        {
            // Nothing happens, and no event is raised, when the header is not in the list.
            if (this.sessionFiles.Remove(sessionFile))
            {
                this.IsModified = true;
                this.SessionFilesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Contains(ProfilerSession session)
        {
            // The project is compared by reference, and only active sessions can belong to it.
            return session is ActiveSession activeSession && activeSession.Project == this;
        }

        public bool IsModified
        {
            get { return this.isModified; }
            // Only the class sets this, and ModifiedChanged fires only on a real change.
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
            // The existing serialized settings, or a new object when there are none, are passed to
            // ToSerialized to be filled.
            this.data.SessionSettings = this.settings.ToSerialized(this.data.SessionSettings ?? new Data.SessionSettings());
            this.data.InstanceDataCollectionRules = this.instanceDataCollectionRules.ToSerialized();
            this.data.FilterDefinitions = new Data.FilterDefinitions { Filters = this.Filters.ToArray<object>() };
            this.data.IgnoredIssues = this.ToData(this.IgnoredIssues);
            // Relative paths are computed against the folder of the target path. A save under a
            // new path therefore writes them relative to the new location.
            string projectFolder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            this.data.SessionFileHeaders = this.sessionFiles.ConvertAll(f => new Data.SessionFileHeader
            {
                AbsolutePath = f.FilePath,
                RelativePath = GetRelativePath(projectFolder, f.FilePath)
            }).ToArray();
            this.data.RealTimeLayouts = new Data.RealTime.RealTimePresentationLayouts
            {
                SelectedLayout = this.RealTimeLayouts.SelectedLayout?.Name,
                Layouts = this.RealTimeLayouts.Collection.Select(l => ToData(l, projectFolder)).ToArray()
            };
            // File.Create truncates an existing file. If serialization throws, the file is left
            // partly written, while filePath and IsModified keep their old values.
            using (Stream stream = File.Create(filePath))
            {
                serializer.Serialize(stream, this.data);
            }

            string fullPath = Path.GetFullPath(filePath);
            // Only FilePath is announced, although Name and NameWithoutExtension change with it.
            if (!string.Equals(fullPath, this.filePath, StringComparison.OrdinalIgnoreCase))
            {
                this.filePath = fullPath;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.FilePath)));
            }

            // The flag is cleared last, only after the file was written.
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
            // The trailing separator makes Uri treat the folder as a directory. Without it, the
            // relative path would be made against its parent. Example: folder C:\proj with
            // C:\proj\s\a.x gives "s\a.x", and with C:\other\a.x it gives "..\other\a.x".
            Uri folderUri = new Uri(folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar);
            // Uri escapes characters such as spaces ("%20"), so the result is unescaped before the
            // separators are switched back.
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(new Uri(path)).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        private static string ResolvePath(string folder, string absolutePath, string relativePath)
        {
            // Example: a missing C:\old\s.x with relative "s.x" and folder C:\new gives
            // C:\new\s.x. When both paths are empty, the absolute one is returned unchanged.
            if ((string.IsNullOrEmpty(absolutePath) || !File.Exists(absolutePath)) && !string.IsNullOrEmpty(relativePath))
                return Path.Combine(folder, relativePath);
            return absolutePath;
        }

        /// <summary>
        /// A rule of the file form as the rule's own reader reads it; null where it uses what the
        /// model has no class or setting for (TypesAndCallStacksIssueCriteria,
        /// TypesIssueCriteria.IncludeDerived, NamedCallStack.IsTruncated and FunctionVisibilityLevel):
        /// such a rule is kept as it was read and written back.
        /// </summary>
        private static Memory.Analysis.IgnoredIssue ToIgnoredIssue(Data.IgnoredIssue d)
        {
            var text = new StringWriter();
            // The rule is written with the file form's serializer and read back with the model's
            // own ReadXml, so both agree on one XML shape.
            ignoredIssuesSerializer.Serialize(text, new Data.IgnoredIssuesCollection { IgnoredIssues = new[] { d } });
            var issues = new Memory.Analysis.IgnoredIssuesCollection();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                try
                {
                    ((IXmlSerializable)issues).ReadXml(reader);
                }
                catch (Exception e) when (e.GetBaseException() is XmlException)
                {
                    return null;
                }
            }
            return issues[0];
        }

        /// <summary>
        /// The rules in the file form, as the rules' own writer writes them, then the rules kept as
        /// they were read.
        /// </summary>
        private Data.IgnoredIssuesCollection ToData(Memory.Analysis.IgnoredIssuesCollection issues)
        {
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                // The wrapper element uses the project namespace, so the file form's serializer
                // can read it as a collection.
                writer.WriteStartElement("IgnoredIssues", Data.ProfilerProject.Namespace);
                ((IXmlSerializable)issues).WriteXml(writer);
                writer.WriteEndElement();
            }
            var d = (Data.IgnoredIssuesCollection)ignoredIssuesSerializer.Deserialize(new StringReader(text.ToString()));
            // With no model rules, IgnoredIssues comes back null and is replaced by an empty array
            // before the unread rules are appended.
            d.IgnoredIssues = (d.IgnoredIssues ?? new Data.IgnoredIssue[0]).Concat(this.unreadIgnoredIssues).ToArray();
            return d;
        }

        /// <summary>
        /// A saved real-time layout as the real-time view edits it; a source without a session
        /// shows the current session, a session's relative path is taken from folder.
        /// </summary>
        internal static RealTimePresentationLayout ToLayout(Data.RealTime.RealTimePresentationLayout d, string folder)
        {
            var layout = new RealTimePresentationLayout(d.Name) { SourcesExpanded = d.SourcesExpanded, SettingsExpanded = d.SettingsExpanded };
            // When Settings is missing, UseEndTimes is false and the accumulation keeps the
            // model's defaults.
            layout.Settings.UseEndTimes = d.Settings?.UseEndTimes ?? false;
            CopyAccumulation(d.Settings?.AccumulationSettings, layout.Settings.AccumulationSettings);
            foreach (Data.RealTime.RealTimeSourceItem s in d.Sources ?? new Data.RealTime.RealTimeSourceItem[0])
            {
                Data.SessionReference session = s.SourceReference?.Session;
                // A source with no session, or with no usable path, gets a null session header.
                string path = session != null ? ResolvePath(folder, session.AbsolutePath, session.RelativePath) : null;
                Data.RealTime.SessionExecutionContextFilterDefinition filter = s.SourceReference?.Filter;
                var reference = new RealTimeSourceReference(!string.IsNullOrEmpty(path) ? new SessionFileHeader(path) : null,
                    filter != null ? new SessionExecutionContextFilterDefinition(filter) : null);
                layout.Sources.Add(new RealTimeSourceItem(reference, s.IsIncluded)
                {
                    IsPrimary = s.IsPrimary,
                    OriginTime = ToTimeOffset(s.OriginTime),
                    EndTime = ToTimeOffset(s.EndTime)
                });
            }

            foreach (Data.RealTime.RealTimeSeriesCategorySettings c in d.Categories ?? new Data.RealTime.RealTimeSeriesCategorySettings[0])
            {
                var category = new RealTimeSeriesCategorySettings(new RealTimeSeriesFactoryId(c.FactoryId), c.CategoryKey, c.Name) { IsExpanded = c.IsExpanded };
                foreach (DataSeries.RealTimeItemSettings item in c.Items ?? new DataSeries.RealTimeItemSettings[0])
                    category.Items.Add(ToItem(item));
                layout.Categories.Add(category);
            }

            return layout;
        }

        private static RealTimeItemSettings ToItem(DataSeries.RealTimeItemSettings d)
        {
            var factoryId = new RealTimeSeriesFactoryId(d.FactoryId);
            // When no presentation type is stored, it is None. ByName throws when the model enum
            // has no member of the stored name.
            SeriesPresentationType presentationType = d.PresentationType.HasValue ? ByName<SeriesPresentationType>(d.PresentationType.Value) : SeriesPresentationType.None;
            RealTimeItemSettings item;
            // A group's series are converted one by one through this same method.
            if (d is DataSeries.RealTimeGroupSettings g)
            {
                var group = new RealTimeSeriesGroup(factoryId, d.SeriesKey) { IsIncluded = g.IsIncluded, PresentationType = presentationType };
                foreach (DataSeries.RealTimeSeriesSettings series in g.Series ?? new DataSeries.RealTimeSeriesSettings[0])
                    group.AddSeries((RealTimeSeriesSettings)ToItem(series));
                item = group;
            }
            else
            {
                // An item that is neither a group nor a series gets a null IsIncluded, and
                // HideIfMatchingSeriesAvailable defaults to true.
                var s = d as DataSeries.RealTimeSeriesSettings;
                item = new RealTimeSeriesSettings(factoryId, d.SeriesKey, presentationType)
                {
                    IsIncluded = s?.IsIncluded,
                    HideIfMatchingSeriesAvailable = s?.HideIfMatchingSeriesAvailable ?? true
                };
            }

            item.Color = d.Color;
            item.ColorIndex = d.ColorIndex;
            // When no style is stored, the item keeps its default style.
            if (d.ValueSeriesPresentationStyle.HasValue)
                item.ValueSeriesPresentationStyle = ByName<ValueSeriesPresentationStyle>(d.ValueSeriesPresentationStyle.Value);
            item.AxisOrder = d.AxisOrder;
            item.OverrideAccumulationSettings = d.OverrideAccumulationSettings;
            CopyAccumulation(d.AccumulationSettings, item.AccumulationSettings);
            item.DisplayFormat = d.DisplayFormat;
            return item;
        }

        internal static Data.RealTime.RealTimePresentationLayout ToData(RealTimePresentationLayout layout, string projectFolder)
        {
            return new Data.RealTime.RealTimePresentationLayout
            {
                Name = layout.Name,
                SourcesExpanded = layout.SourcesExpanded,
                SettingsExpanded = layout.SettingsExpanded,
                Settings = new Data.RealTime.RealTimePresentationSettings
                {
                    UseEndTimes = layout.Settings.UseEndTimes,
                    AccumulationSettings = ToData(layout.Settings.AccumulationSettings)
                },
                Sources = layout.Sources.Select(s => new Data.RealTime.RealTimeSourceItem
                {
                    IsIncluded = s.IsIncluded,
                    IsPrimary = s.IsPrimary,
                    SourceReference = new Data.RealTime.RealTimeSourceReference
                    {
                        Session = s.SourceReference.Session != null
                            ? new Data.SessionReference { AbsolutePath = s.SourceReference.Session.FilePath, RelativePath = GetRelativePath(projectFolder, s.SourceReference.Session.FilePath) }
                            : null,
                        Filter = s.SourceReference.Filter?.ToSerializationDefinition()
                    },
                    OriginTime = ToData(s.OriginTime),
                    EndTime = ToData(s.EndTime)
                }).ToArray(),
                Categories = layout.Categories.Select(c => new Data.RealTime.RealTimeSeriesCategorySettings
                {
                    FactoryId = c.FactoryId.ToString(),
                    CategoryKey = c.CategoryKey,
                    Name = c.Name,
                    IsExpanded = c.IsExpanded,
                    Items = c.Items.Select(ToData).ToArray()
                }).ToArray()
            };
        }

        private static DataSeries.RealTimeItemSettings ToData(RealTimeItemSettings item)
        {
            DataSeries.RealTimeItemSettings d;
            // Every item that is not a group is cast to RealTimeSeriesSettings. Any other item
            // type throws InvalidCastException.
            if (item is RealTimeSeriesGroup group)
                d = new DataSeries.RealTimeGroupSettings { IsIncluded = group.IsIncluded, Series = group.Series.Select(s => (DataSeries.RealTimeSeriesSettings)ToData(s)).ToArray() };
            else
                d = new DataSeries.RealTimeSeriesSettings
                {
                    IsIncluded = ((RealTimeSeriesSettings)item).IsIncluded,
                    HideIfMatchingSeriesAvailable = ((RealTimeSeriesSettings)item).HideIfMatchingSeriesAvailable
                };
            d.FactoryId = item.FactoryId.ToString();
            d.SeriesKey = item.ItemKey;
            d.Color = item.Color;
            d.ColorIndex = item.ColorIndex;
            // The file form names fewer presentation types; the others are left unset.
            d.PresentationType = Enum.TryParse(item.PresentationType.ToString(), out DataSeries.SeriesPresentationType presentationType)
                ? presentationType : (DataSeries.SeriesPresentationType?)null;
            // Unlike the presentation type, the style is mapped with ByName, which throws if the
            // file enum has no member of that name.
            d.ValueSeriesPresentationStyle = ByName<DataSeries.ValueSeriesPresentationStyle>(item.ValueSeriesPresentationStyle);
            d.AxisOrder = item.AxisOrder;
            d.OverrideAccumulationSettings = item.OverrideAccumulationSettings;
            d.AccumulationSettings = ToData(item.AccumulationSettings);
            d.DisplayFormat = item.DisplayFormat;
            return d;
        }

        private static void CopyAccumulation(DataSeries.AccumulationSettings d, AccumulationSettings settings)
        {
            // A missing block leaves the settings as they are.
            if (d == null)
                return;
            settings.AveragingWindow = d.AveragingWindow;
            settings.AccumulationInterval = d.AccumulationInterval;
            settings.RecentDataAccumulationInterval = d.RecentDataAccumulationInterval;
        }

        private static DataSeries.AccumulationSettings ToData(AccumulationSettings settings)
        {
            return new DataSeries.AccumulationSettings
            {
                AveragingWindow = settings.AveragingWindow,
                AccumulationInterval = settings.AccumulationInterval,
                RecentDataAccumulationInterval = settings.RecentDataAccumulationInterval
            };
        }

        private static TimeOffsetInfo ToTimeOffset(Data.RealTime.TimeOffsetInfo d)
        {
            return d == null ? null : new TimeOffsetInfo { Category = d.Category, CategoryIndex = d.CategoryIndex, Text = d.Text, TextIndex = d.TextIndex };
        }

        private static Data.RealTime.TimeOffsetInfo ToData(TimeOffsetInfo t)
        {
            return t == null ? null : new Data.RealTime.TimeOffsetInfo { Category = t.Category, CategoryIndex = t.CategoryIndex, Text = t.Text, TextIndex = t.TextIndex };
        }

        /// <summary>
        /// This maps enums by member name, not by number, and Enum.Parse throws ArgumentException
        /// when T has no member of that name. Example: ProfilingType.UnitTest becomes the member of
        /// T named UnitTest, whatever its number.
        /// </summary>
        private static T ByName<T>(Enum value)
        {
            return (T)Enum.Parse(typeof(T), value.ToString());
        }

        internal static ProfileProcessStartInfo ToStartInfo(Data.ProfileProcessStartInfo d)
        {
            var info = new ProfileProcessStartInfo();
            // All values are set between BeginInit and EndInit, so the name is derived once at the
            // end. ProfilingName is still "" at that point, so it becomes the file name of
            // ProgramPath.
            info.BeginInit();
            info.ProfilingType = ByName<ProfilingType>(d.ProfilingType);
            info.ConnectAction = ByName<ProfilerConnectAction>(d.ConnectAction);
            // Program wins when both are set. ProgramPath is read only when Program is empty.
            info.ProgramPath = !string.IsNullOrEmpty(d.Program) ? d.Program : d.ProgramPath ?? "";
            info.ProgramArguments = d.ProgramArguments ?? "";
            info.WorkingDirectory = d.WorkingDirectory ?? "";
            info.ServiceName = d.ServiceName ?? "";
            info.WebPort = d.WebPort;
            info.ProcessId = d.ProcessId;
            info.AttachType = ByName<AttachType>(d.AttachType);
            info.ProcessName = d.ProcessName ?? "";
            // new Version throws when the stored text is not a valid version.
            info.AttachRuntimeVersion = string.IsNullOrEmpty(d.AttachRuntimeVersion) ? null : new Version(d.AttachRuntimeVersion);
            // When no version is stored, the default WebDevVersion is kept.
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
                // Only the file name, arguments, working directory and UseShellExecute are stored.
                // Other ProcessStartInfo settings keep their defaults.
                info.ConnectStartInfo = new System.Diagnostics.ProcessStartInfo(d.ConnectStartInfo.FileName, d.ConnectStartInfo.Arguments);
                info.ConnectStartInfo.WorkingDirectory = d.ConnectStartInfo.WorkingDirectory;
                info.ConnectStartInfo.UseShellExecute = d.ConnectStartInfo.UseShellExecute;
            }

            info.AllowedProcesses = ByName<AllowedProcess>(d.AllowedProcesses);
            info.AllowedAppPoolNames = d.AllowedAppPoolNames;
            // When no filter is stored, ProcessFilter stays null and every allowed process is
            // profiled.
            if (d.ProcessFilter != null)
                info.ProcessFilter = new ProcessFilter { ProcessNames = d.ProcessFilter.ProcessNames, FilterType = ByName<ProcessFilterType>(d.ProcessFilter.FilterType) };
            info.TestFramework = ByName<UnitTestFramework>(d.TestFramework);
            info.SilverlightStartType = ByName<SilverlightStartType>(d.SilverlightStartType);
            info.EndInit();
            return info;
        }

        internal static Data.ProfileProcessStartInfo ToData(ProfileProcessStartInfo info)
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
            // This is always written, even though reading treats it as optional.
            d.WebDevVersion = ByName<Data.WebDevVersion>(info.WebDevVersion);
            d.VirtualPath = info.VirtualPath;
            d.RequestUrl = info.RequestUrl;
            d.Site = info.Site;
            // The Windows Store app is stored as its two ids only, and each is null when no app is
            // set.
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
            if (info.ProcessFilter != null)
                d.ProcessFilter = new Data.ProcessFilter { ProcessNames = info.ProcessFilter.ProcessNames, FilterType = ByName<Data.ProcessFilterType>(info.ProcessFilter.FilterType) };
            d.TestFramework = ByName<Data.UnitTestFramework>(info.TestFramework);
            d.SilverlightStartType = ByName<Data.SilverlightStartType>(info.SilverlightStartType);
            return d;
        }
    }
}
