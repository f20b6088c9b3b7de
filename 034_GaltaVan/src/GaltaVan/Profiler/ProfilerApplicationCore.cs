using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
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
        private const string DefaultRealTimeLayoutsFileName = "DefaultRealTimeLayouts.xml";
        private const string DefaultSettingsFileName = "DefaultSessionSettings.xml";
        private const string PreferencesFileName = "UserPreferences.xml";

        private readonly SessionSettings defaultSettings = new SessionSettings();
        private bool defaultSettingsRead;
        private DataCollectionRuleCollection defaultInstanceDataCollectionRules;
        private IgnoredIssuesCollection defaultIgnoredIssues;
        private FilterDefinitionCollection defaultFilters;
        private readonly RealTimeLayoutsStorage defaultRealTimeLayouts = new RealTimeLayoutsStorage();
        private readonly RealTimeLayoutsStorage factoryRealTimeLayouts = new RealTimeLayoutsStorage();
        private bool defaultRealTimeLayoutsRead;
        private readonly List<TypeInstancesFilterDefinition> predefinedFilters = new List<TypeInstancesFilterDefinition>();

        public event EventHandler IgnoredIssuesChanged;

        public event EventHandler FiltersChanged;

        /// <summary>
        /// The settings of new sessions: the user's saved ones, read on first use, else the
        /// defaults of SessionSettings.
        /// </summary>
        public override SessionSettings DefaultSettings
        {
            get
            {
                if (!this.defaultSettingsRead)
                {
                    this.defaultSettingsRead = true;
                    LoadSettings(UserFile(DefaultSettingsFileName), this.defaultSettings);
                }

                return this.defaultSettings;
            }
        }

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

        /// <summary>
        /// The real-time layouts of new sessions: the user's saved ones, read on first use, else a
        /// copy of the factory layouts.
        /// </summary>
        public RealTimeLayoutsStorage DefaultRealTimeLayouts
        {
            get
            {
                if (!this.defaultRealTimeLayoutsRead)
                {
                    this.defaultRealTimeLayoutsRead = true;
                    if (!LoadRealTimeLayouts(UserFile(DefaultRealTimeLayoutsFileName), this.defaultRealTimeLayouts))
                        this.defaultRealTimeLayouts.Assign(this.factoryRealTimeLayouts);
                }

                return this.defaultRealTimeLayouts;
            }
        }

        /// <summary>
        /// The layouts the profiler comes with, filled by the application from its series
        /// factories (CreateStandardLayout).
        /// </summary>
        public RealTimeLayoutsStorage FactoryRealTimeLayouts => this.factoryRealTimeLayouts;

        /// <summary>
        /// The "Standard" layout: the current session as the primary source, and every series
        /// that the factory lists without a session, each shown or not as its description says.
        /// </summary>
        public static RealTimePresentationLayout CreateStandardLayout(RealTimeSeriesFactory factory)
        {
            var layout = new RealTimePresentationLayout("Standard");
            layout.Sources.Add(new RealTimeSourceItem(new RealTimeSourceReference(null, null), true) { IsPrimary = true });
            foreach (RealTimeSeriesCategory category in factory?.GetAvailableCategoriesAsync(null, default).Result ?? new RealTimeSeriesCategory[0])
            {
                var settings = new RealTimeSeriesCategorySettings(category.FactoryId, category.Key, category.Name);
                foreach (RealTimeSeriesDescription series in factory.GetAvailableItemsAsync(null, category.Key, null, default).Result.OfType<RealTimeSeriesDescription>())
                    settings.Items.Add(new RealTimeSeriesSettings(factory.Id, series.ItemKey, series.DefaultPresentationType));
                layout.Categories.Add(settings);
            }

            return layout;
        }

        /// <summary>
        /// Reads a layouts file (a RealTimeLayouts document) into storage; false when there is
        /// none or it can't be read.
        /// </summary>
        public static bool LoadRealTimeLayouts(string path, RealTimeLayoutsStorage storage)
        {
            var saved = Load<GaltaVan.NetMemProfiler.Core.Serialization.RealTime.RealTimePresentationLayouts>(path);
            if (saved == null)
                return false;

            foreach (var layout in saved.Layouts ?? new GaltaVan.NetMemProfiler.Core.Serialization.RealTime.RealTimePresentationLayout[0])
                storage.Collection.Add(ProfilerProject.ToLayout(layout, Path.GetDirectoryName(path)));
            storage.SelectedLayout = storage.Collection.FirstOrDefault(l => l.Name == saved.SelectedLayout);
            return true;
        }

        public static void SaveRealTimeLayouts(string path, RealTimeLayoutsStorage storage)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Save(path, new GaltaVan.NetMemProfiler.Core.Serialization.RealTime.RealTimePresentationLayouts
            {
                SelectedLayout = storage.SelectedLayout?.Name,
                Layouts = storage.Collection.Select(l => ProfilerProject.ToData(l, folder)).ToArray()
            });
        }

        /// <summary>
        /// Reads settings written by SaveSettings (a SessionSettings element, as in project files)
        /// into settings; false, leaving them as they are, when there is none or it can't be read.
        /// </summary>
        public static bool LoadSettings(string path, SessionSettings settings)
        {
            var saved = Load<GaltaVan.NetMemProfiler.Core.Serialization.SessionSettings>(path);
            if (saved == null)
                return false;

            settings.Assign(new SessionSettings(saved));
            return true;
        }

        public static void SaveSettings(string path, SessionSettings settings)
        {
            Save(path, settings.ToSerialized(new GaltaVan.NetMemProfiler.Core.Serialization.SessionSettings()));
        }

        /// <summary>
        /// Reads preferences written by SavePreferences into preferences; false, leaving them as
        /// they are, when there is none or it can't be read.
        /// </summary>
        public static bool LoadPreferences(string path, UserPreferences preferences)
        {
            var saved = Load<UserPreferences>(path);
            if (saved == null)
                return false;

            preferences.Assign(saved);
            return true;
        }

        public static void SavePreferences(string path, UserPreferences preferences)
        {
            Save(path, preferences);
        }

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

        public void SaveDefaultRealTimeLayouts()
        {
            SaveRealTimeLayouts(UserFile(DefaultRealTimeLayoutsFileName), this.DefaultRealTimeLayouts);
        }

        public void SaveDefaultSettings()
        {
            SaveSettings(UserFile(DefaultSettingsFileName), this.DefaultSettings);
        }

        public void SaveUserPreferences()
        {
            SavePreferences(UserFile(PreferencesFileName), this.Preferences);
        }

        /// <summary>
        /// Reads the user's saved preferences into preferences, the application's own.
        /// </summary>
        protected void LoadUserPreferences(UserPreferences preferences)
        {
            LoadPreferences(UserFile(PreferencesFileName), preferences);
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
