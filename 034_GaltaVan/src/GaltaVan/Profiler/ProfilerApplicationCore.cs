using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The profiler application's defaults, shared by all its views: the default session settings,
    /// instance data collection rules, ignored issues, filters and real-time layouts, and the
    /// factory for new comparisons.
    /// </summary>
    public abstract class ProfilerApplicationCore : ProfilerApplication
    {
        private static readonly ILogger logger = LoggerManager.GetLogger(typeof(ProfilerApplicationCore).FullName);

        private const string DefaultIgnoredIssuesFileName = "DefaultIgnoredIssues.xml";
        private const string DefaultFiltersFileName = "DefaultFilters.xml";
        private const string InstalledFiltersFileName = "DefaultFilters.xml";
        private const string DefaultCollectionRulesFileName = "DefaultInstanceDataCollectionRules.xml";

        private readonly SessionSettings defaultSettings = new SessionSettings();
        private DataCollectionRuleCollection defaultInstanceDataCollectionRules;
        private IgnoredIssuesCollection defaultIgnoredIssues;
        private FilterDefinitionCollection defaultFilters;
        private readonly RealTimeLayoutsStorage defaultRealTimeLayouts = new RealTimeLayoutsStorage();
        private readonly RealTimeLayoutsStorage factoryRealTimeLayouts = new RealTimeLayoutsStorage();
        private readonly List<TypeInstancesFilterDefinition> predefinedFilters = new List<TypeInstancesFilterDefinition>();

        public event EventHandler IgnoredIssuesChanged;

        public event EventHandler FiltersChanged;

        public override SessionSettings DefaultSettings => this.defaultSettings;

        /// <summary>
        /// The instance data collection rules of new sessions: the user's saved ones, read on first
        /// use, else the standard rules.
        /// </summary>
        public DataCollectionRuleCollection DefaultInstanceDataCollectionRules
        {
            get
            {
                if (this.defaultInstanceDataCollectionRules == null)
                {
                    var saved = Load<GaltaVan.NetMemProfiler.Core.Serialization.InstanceDataCollectionRulesCollection>(UserFile(DefaultCollectionRulesFileName));
                    this.defaultInstanceDataCollectionRules = saved != null ? new DataCollectionRuleCollection(saved) : new DataCollectionRuleCollection(true);
                }

                return this.defaultInstanceDataCollectionRules;
            }
        }

        /// <summary>
        /// The ignored issues that apply to all sessions, read from the user's application data
        /// folder on first use.
        /// </summary>
        public IgnoredIssuesCollection DefaultIgnoredIssues
        {
            get
            {
                if (this.defaultIgnoredIssues == null)
                    this.defaultIgnoredIssues = Load<IgnoredIssuesCollection>(UserFile(DefaultIgnoredIssuesFileName)) ?? new IgnoredIssuesCollection();
                return this.defaultIgnoredIssues;
            }
        }

        /// <summary>
        /// The filters that apply to all sessions: the user's saved ones, else the installed ones.
        /// </summary>
        public override FilterDefinitionCollection DefaultFilters
        {
            get
            {
                if (this.defaultFilters == null)
                {
                    this.defaultFilters = Load<FilterDefinitionCollection>(UserFile(DefaultFiltersFileName))
                        ?? this.LoadInstalledDefaultFilters()
                        ?? new FilterDefinitionCollection();
                }

                return this.defaultFilters;
            }
        }

        public ICollection<TypeInstancesFilterDefinition> PredefinedFilters => this.predefinedFilters;

        public RealTimeLayoutsStorage DefaultRealTimeLayouts => this.defaultRealTimeLayouts;

        public RealTimeLayoutsStorage FactoryRealTimeLayouts => this.factoryRealTimeLayouts;

        public ProfilerComparison CreateComparison()
        {
            return this.CreateComparison(new EventInvoker());
        }

        public virtual ProfilerComparison CreateComparison(EventInvoker eventInvoker)
        {
            return new ProfilerComparison(eventInvoker);
        }

        /// <summary>
        /// Reads the filters installed with the profiler, or returns null when there are none.
        /// </summary>
        public FilterDefinitionCollection LoadInstalledDefaultFilters()
        {
            return Load<FilterDefinitionCollection>(Path.Combine(ProfilerFolders.GetProfilerBasePath(), InstalledFiltersFileName));
        }

        public void SaveDefaultIgnoredIssues()
        {
            Save(UserFile(DefaultIgnoredIssuesFileName), this.DefaultIgnoredIssues);
        }

        public void SaveDefaultCollectionRules()
        {
            Save(UserFile(DefaultCollectionRulesFileName), this.DefaultInstanceDataCollectionRules.ToSerialized());
        }

        public void SaveDefaultFilters()
        {
            Save(UserFile(DefaultFiltersFileName), this.DefaultFilters);
        }

        public void NotifyIgnoredIssuesChanged()
        {
            this.IgnoredIssuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public override void NotifyFiltersChanged()
        {
            this.FiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        private static string UserFile(string fileName)
        {
            return Path.Combine(ProfilerFolders.ApplicationDataFolder, fileName);
        }

        /// <summary>
        /// A missing or unreadable file gives null; the reason of an unreadable one is logged.
        /// </summary>
        private static T Load<T>(string path) where T : class
        {
            if (!File.Exists(path))
                return null;

            try
            {
                using (var stream = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (Exception e) when (!ExceptionManager.IsFatalException(e))
            {
                logger.Warn(string.Format("Failed to read {0}", path), e);
                return null;
            }
        }

        private static void Save<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }
    }
}
