/*
 * Presents a tree of settings pages and applies their edits to session settings, user preferences,
 * launch info and data collection rules. Assigning Project or Session picks the page set, the
 * caption and the data, and each data setter pushes the current values into the pages through
 * UpdatePageData. Settings and preferences are edited on clones and are copied back with Assign
 * only in ApplyChanges, after validation. Start info, connection info and rules are handed to the
 * pages as they are. Page change events set the modified flag once and raise ModifiedChanged,
 * except while isUpdating is set, and pages of the same type are reused when the page set changes.
 */
using DevExpress.Mvvm;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.Remote.Client;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;
using GaltaVan.Profiler.Settings.ViewModels;
using GaltaVan.Profiler.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Threading;
using System.Threading;

namespace GaltaVan.Profiler.Settings
{
    public class SettingsEditorPresenter : IDisposable
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(typeof(SettingsEditorPresenter));

        /// <summary>
        /// Created once; holds the tree nodes, the caption, the apply command and the apply button
        /// state that the presenter drives.
        /// </summary>
        public SettingsEditorViewModel ViewModel { get; } = SettingsEditorViewModel.Create();

        /// <summary>
        /// Starts at the enum's default value, which is the set the constructor's UpdatePages call
        /// builds pages for.
        /// </summary>
        private PropertyPagesSet pagesSet;

        /// <summary>
        /// Set by GetWantedPages only for the Project and Session sets; ApplyChanges reads its
        /// ConnectionInfo back into the project.
        /// </summary>
        private LaunchSettingsViewModel? launchSettingsPage;
        private RemoteAgentConnectionInfo? connectionInfo;
        private ProfilerProject? project;
        private ActiveSession? session;
        /// <summary>
        /// While true, CurrPage_Changed ignores events, so swapping the real-time layout storage is
        /// not counted as a user edit.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// Set to true by CurrPage_Changed and cleared at the end of ApplyChanges.
        /// </summary>
        private bool modified;

        /// <summary>
        /// settings is the caller's object and editSettings is a clone handed to the pages, so
        /// closing without applying leaves settings untouched.
        /// </summary>
        private SessionSettings settings = new SessionSettings();
        private SessionSettings editSettings = new SessionSettings();

        /// <summary>
        /// Same split as the settings pair: pages edit editPreferences, and ApplyChanges copies it
        /// into preferences.
        /// </summary>
        private UserPreferences preferences = new UserPreferences();
        private UserPreferences editPreferences = new UserPreferences();

        private ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo();


        private RemoteProfilingManager remoteProfilingManager;
        private DataCollectionRuleCollection collectionRules = new DataCollectionRuleCollection(true);
        private global::GaltaVan.NetMemProfiler.IHelpProvider? helpProvider;
        private string settingsName;

        /// <summary>
        /// Starts empty and is replaced by UpdatePages; CreatePage searches it so existing pages
        /// can be reused.
        /// </summary>
        private SettingsPageViewModel[] currPages = new SettingsPageViewModel[0];

        /// <summary>
        /// The getter returns the page of the first selected node in EnumNodes order, so children
        /// are checked before their group. The setter selects only leaf nodes, because a group node
        /// carries its first child's page and would otherwise be selected as well.
        /// </summary>
        private SettingsPageViewModel? activePage
        {
            get
            {
                foreach (var node in EnumNodes(ViewModel.SettingsNodes))
                {
                    if (node.IsSelected)
                        return node.Page;
                }

                return null;
            }
            set
            {
                foreach (var node in EnumNodes(ViewModel.SettingsNodes))
                {
                    node.IsSelected = node.Children.Length == 0 && node.Page == value;
                }
            }
        }

        /// <summary>
        /// Walks the tree depth first and yields children before their parent; a group with
        /// children A and B yields A, B, then the group.
        /// </summary>
        private static IEnumerable<SettingsNode> EnumNodes(IList<SettingsNode> nodes)
        {
            foreach (var node in nodes)
            {
                foreach (var childNode in EnumNodes(node.Children))
                {
                    yield return childNode;
                }

                yield return node;
            }
        }

        public event EventHandler? ChangesApplied;

        private RealTimeSettingsViewModel realTimeSettingsVm;

        private RealTimeSummaryPresenter realTimeLayoutsPresenter;

        /// <summary>
        /// The setter runs under isUpdating so that layout events raised during the swap don't mark
        /// the editor modified; IsDefaultLayout is true only for the Default page set.
        /// </summary>
        public IProfilerStorageProvider<RealTimeLayoutsStorage, RealTimePresentationLayout> RealTimeLayoutsProvider
        {
            get
            {
                return this.realTimeLayoutsPresenter.LayoutStorageProvider;
            }
            set
            {
                this.isUpdating = true;
                try
                {
                    this.realTimeLayoutsPresenter.LayoutStorageProvider = value;
                    this.realTimeLayoutsPresenter.IsDefaultLayout = this.pagesSet == PropertyPagesSet.Default;
                }
                finally { this.isUpdating = false; }
            }
        }

        public PropertyPagesSet PagesSet
        {
            get { return this.pagesSet; }
            set
            {
                // Only the four listed values are accepted; any other value throws
                // ArgumentException before any state changes.
                switch (value)
                {
                    case PropertyPagesSet.Default:
                    case PropertyPagesSet.Project:
                    case PropertyPagesSet.Session:
                    case PropertyPagesSet.SessionSettings:
                        break;
                    default:
                        throw new ArgumentException(nameof(value));
                }

                // Pages are rebuilt only when the set actually changes.
                if (this.pagesSet != value)
                {
                    dbgLogger.Info("PagesSet changed");
                    this.pagesSet = value;
                    this.UpdatePages();
                }
            }
        }

        public bool IsModified
        {
            get
            {
                return Volatile.Read(ref modified);
            }
        }

        /// <summary>
        /// A non-null project clears the session, switches to Project pages and loads the settings,
        /// rules, connection and start info from the project. PagesSet is set first so the pages
        /// exist before the data setters push values into them. Assigning null only logs and leaves
        /// the current pages and data in place.
        /// </summary>
        public ProfilerProject? Project
        {
            get { return Volatile.Read(ref this.project); }
            set
            {
                if (this.project != value)
                {
                    Volatile.Write(ref this.project, value);
                    if (this.project != null)
                    {
                        dbgLogger.Info($"Project '{this.project.Name}' assigned");
                        // The field is cleared directly rather than through the Session setter, so
                        // no session logging or reload happens.
                        this.session = null;
                        this.PagesSet = PropertyPagesSet.Project;
                        this.SettingsName = $"Project '{this.project.NameWithoutExtension}'";
                        this.Settings = project.Settings;
                        this.DataCollectionRules = project.InstanceDataCollectionRules;
                        // Passing null leaves the real-time layouts without a storage provider
                        // while a project is edited.
                        this.RealTimeLayoutsProvider = null;
                        this.ConnectionInfo = project.ConnectionInfo;
                        this.StartInfo = project.StartInfo;
                    }
                    else
                        dbgLogger.Info("null project assigned");
                }
            }
        }

        /// <summary>
        /// A non-null session clears the project and loads the settings, rules and start info from
        /// the session in the same order as the Project setter; null only logs.
        /// </summary>
        public ActiveSession? Session
        {
            get
            {
                return session;
            }
            set
            {
                if (this.session != value)
                {
                    this.session = value;
                    if (this.session != null)
                    {
                        dbgLogger.Info($"Session '{this.session.StartInfo.ProfilingName}' assigned");
                        this.project = null;
                        this.PagesSet = PropertyPagesSet.Session;
                        this.SettingsName = $"Session '{this.session.StartInfo.ProfilingName}'";
                        this.Settings = session.Settings;
                        this.DataCollectionRules = session.InstanceDataCollectionRules;
                        this.StartInfo = session.StartInfo;
                    }
                    else
                        dbgLogger.Info("null session assigned");
                }
            }
        }

        public string SettingsName
        {
            get
            {
                return settingsName;
            }
            set
            {
                // Null is stored as an empty string. A name of "Session 'X'" gives the caption
                // "Session 'X' Property Pages", and the tree is rebuilt because this name labels
                // the group of regular pages.
                if (value == null)
                    value = "";
                if (this.settingsName != value)
                {
                    this.settingsName = value;
                    this.ViewModel.Caption = $"{this.settingsName} Property Pages";
                    this.UpdateTreeView();
                }
            }
        }

        public NetMemProfiler.IHelpProvider? HelpProvider
        {
            get
            {
                return this.helpProvider;
            }
            set
            {
                if (this.helpProvider != value)
                {
                    this.helpProvider = value;
                    // Only the pages that exist at this moment receive the new provider.
                    foreach (var page in currPages)
                    {
                        page.HelpProvider = value;
                    }
                }
            }
        }

        public SessionSettings Settings
        {
            get { return settings; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // The fresh clone replaces any pending edits, and the pages are reloaded with it.
                this.settings = value;
                this.editSettings = this.settings.Clone();
                this.UpdatePageData();
            }
        }

        public UserPreferences Preferences
        {
            get { return preferences; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                this.preferences = value;
                this.editPreferences = this.preferences.Clone();
                this.UpdatePageData();
            }
        }

        public ProfileProcessStartInfo StartInfo
        {
            get { return startInfo; }
            set
            {
                dbgLogger.Info("Assigning StartInfo");
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // Not cloned: pages that edit start info receive the caller's object itself.
                this.startInfo = value;
                this.UpdatePageData();
            }
        }

        public RemoteAgentConnectionInfo? ConnectionInfo
        {
            get { return connectionInfo; }
            set
            {
                dbgLogger.Info("Assigning ConnectionInfo");
                this.connectionInfo = value;
                this.UpdatePageData();
            }
        }

        public DataCollectionRuleCollection DataCollectionRules
        {
            get { return collectionRules; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                this.collectionRules = value;
                this.UpdatePageData();
            }
        }

        /// <summary>
        /// Layout and real-time settings events are routed to CurrPage_Changed like page events.
        /// The apply command closes the dialog only when ApplyChanges succeeds, and UpdatePages
        /// builds the initial pages and tree.
        /// </summary>
        public SettingsEditorPresenter(ISessionFileManager sessionFileManager, RemoteProfilingManager remoteProfilingManager, RealTimeSeriesFactoryManager seriesFactoryManager)
        {
            this.remoteProfilingManager = remoteProfilingManager;
            this.realTimeSettingsVm = RealTimeSettingsViewModel.Create();
            this.realTimeLayoutsPresenter = new RealTimeSummaryPresenter(sessionFileManager, seriesFactoryManager, realTimeSettingsVm.Layouts);
            this.realTimeLayoutsPresenter.LayoutItemSettingsModified += this.CurrPage_Changed;
            this.realTimeLayoutsPresenter.LayoutModified += this.CurrPage_Changed;
            this.realTimeLayoutsPresenter.SelectedLayoutChanged += this.CurrPage_Changed;
            this.realTimeSettingsVm.Changed += this.CurrPage_Changed;

            this.ViewModel.ApplyCommand = new DelegateCommand(
                () =>
                {
                    if (ApplyChanges())
                        this.ViewModel.DialogResult = true;
                });

            UpdatePages();
        }

        /// <summary>
        /// Builds the ordered page list for a set. Default adds the preferences page first, plus
        /// symbol file locations outside the Standard edition. Project and Session add the launch
        /// page after the general page. The real-time settings page is always the same instance.
        /// For Project this gives 10 pages: profiling level, instance tracking, general, launch,
        /// snapshots, session file, real-time, memory leak, instance data collection and call
        /// stacks.
        /// </summary>
        private SettingsPageViewModel[] GetWantedPages(PropertyPagesSet pagesSet)
        {
            List<SettingsPageViewModel> pages = new List<SettingsPageViewModel>();

            if (pagesSet == PropertyPagesSet.Default)
            {
                pages.Add(this.CreatePage(() => PreferencesViewModel.Create()));

                if (ProfilerSettings.Edition != ProfilerEdition.Standard)
                    pages.Add(this.CreatePage(() => SymbolFileLocationsViewModel.Create()));
            }

            pages.Add(this.CreatePage(() => ProfilingLevelViewModel.Create()));
            pages.Add(this.CreatePage(() => InstanceTrackingViewModel.Create()));
            pages.Add(this.CreatePage(() => GeneralSettingsViewModel.Create()));

            if (pagesSet == PropertyPagesSet.Project || pagesSet == PropertyPagesSet.Session)
            {
                // Add the launch settings for Project/Session
                this.launchSettingsPage = this.CreatePage(() => LaunchSettingsViewModel.Create(this.remoteProfilingManager));
                pages.Add(launchSettingsPage);
            }
            else
                this.launchSettingsPage = null;

            pages.Add(this.CreatePage(() => SnapshotsViewModel.Create()));

            pages.Add(this.CreatePage(() => SessionFileViewModel.Create()));

            pages.Add(this.realTimeSettingsVm);

            pages.Add(this.CreatePage(() => MemoryLeakViewModel.Create()));

            pages.Add(this.CreatePage(() => InstanceDataCollectionViewModel.Create()));
            pages.Add(this.CreatePage(() => CallStacksSettingsViewModel.Create()));

            return pages.ToArray();
        }

        /// <summary>
        /// Reuses the page of exactly this type from the current list, so its state and its Changed
        /// subscription carry over to the new set. Only newly created pages are subscribed, which
        /// avoids duplicate handlers; this has to run before UpdatePages replaces currPages.
        /// </summary>
        private TPageVM CreatePage<TPageVM>(Func<TPageVM> createFunc)
            where TPageVM : SettingsPageViewModel
        {
            TPageVM? page = this.currPages?.FirstOrDefault(p => p.GetType() ==
                typeof(TPageVM)) as TPageVM;

            if (page == null)
            {
                page = createFunc();
                page.Changed += CurrPage_Changed;
            }

            return page;
        }

        public event EventHandler? ModifiedChanged;

        private void CurrPage_Changed(object? sender, EventArgs e)
        {
            // Raised only on the first change after an apply; later changes do nothing until
            // ApplyChanges clears the flag.
            if (!isUpdating && !this.IsModified)
            {
                Volatile.Write(ref modified, true);
                this.ModifiedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdatePages()
        {
            this.currPages = this.GetWantedPages(this.pagesSet);

            // Project pages share one StdPropertiesProvider; for every other set the provider is
            // reset to null, including on reused pages.
            StdPropertiesProvider? propProvider =
                this.pagesSet == PropertyPagesSet.Project ? new StdPropertiesProvider(null, false) : null;


            foreach (SettingsPageViewModel page in this.currPages)
            {
                // Links each page that supports it to the editor's ViewModel as its parent.
                if (page is ISupportParentViewModel setHost)
                    setHost.ParentViewModel = this.ViewModel;

                page.PropertiesProvider = propProvider;
            }

            this.UpdateTreeView();
        }

        /// <summary>
        /// Groups the pages into a "Preferences" node for IPreferencesEditor pages and a node named
        /// SettingsName for the rest, omitting empty groups and expanding the others. The nodes are
        /// rebuilt from scratch on every call.
        /// </summary>
        private void UpdateTreeView()
        {
            dbgLogger.Info("Begin UpdateTreeView");
            var preferenceNodes = new List<SettingsNode>();

            var regularNodes = new List<SettingsNode>();
            foreach (var page in this.currPages!)
            {
                var pageName = page.Caption;
                var node = new SettingsNode(page, pageName, null);
                if (IsPreferencesPage(page))
                    preferenceNodes.Add(node);
                else
                    regularNodes.Add(node);
            }

            List<SettingsNode> treeNodes = new List<SettingsNode>();
            if (preferenceNodes.Count > 0)
            {
                // nameof yields the literal text "Preferences" for the group label.
                var prefsNode = new SettingsNode(null, nameof(Preferences), preferenceNodes.ToArray());
                prefsNode.IsExpanded = true;
                treeNodes.Add(prefsNode);
            }
            if (regularNodes.Count > 0)
            {
                var settingsNode = new SettingsNode(null, SettingsName, regularNodes.ToArray());
                settingsNode.IsExpanded = true;
                treeNodes.Add(settingsNode);
            }

            this.ViewModel.SettingsNodes = treeNodes.ToArray();
            // The freshly built nodes start unselected, so the first preferences page is selected,
            // or else the first regular page.
            if (this.activePage == null)
            {
                if (preferenceNodes.Count > 0)
                    preferenceNodes[0].IsSelected = true;
                else if (regularNodes.Count > 0)
                    regularNodes[0].IsSelected = true;
            }
            dbgLogger.Info("End UpdateTreeView");
        }

        private static bool IsPreferencesPage(SettingsPageViewModel page)
        {
            return page is IPreferencesEditor;
        }

        /// <summary>
        /// One page may implement several editor interfaces and gets each matching value. Settings
        /// and preferences are passed as the edit clones; start info, connection info, rules and
        /// the session are passed as they are.
        /// </summary>
        private void UpdatePageData()
        {
            dbgLogger.Info("UpdatePageData begin");
            foreach (var page in this.currPages)
            {
                if (page is ISessionSettingsEditor settingsEditor)
                    settingsEditor.Settings = this.editSettings;

                if (page is IProcessStartInfoEditor profStartInfoEditor)
                {
                    profStartInfoEditor.StartInfo = startInfo;
                    profStartInfoEditor.ConnectionInfo = connectionInfo;

                }

                if (page is IInstanceDataCollectionEditor instanceEditor)
                {
                    instanceEditor.DataCollectionRules = this.collectionRules;
                }

                if (page is ISessionPropertiesEditor sessionEditor)
                {
                    sessionEditor.ActiveSession = session;
                }

                if (page is IPreferencesEditor preferencesEditor)
                {
                    preferencesEditor.Preferences = this.editPreferences;
                }
            }
            dbgLogger.Info("UpdatePageData end");
        }

        /// <summary>
        /// Returns true at once when nothing was modified. Otherwise it validates the pages in
        /// order, stops at the first invalid one and selects it. For a project the user may still
        /// choose to apply; for every other set an invalid value returns false and nothing is
        /// applied.
        /// </summary>
        public bool ApplyChanges()
        {
            if (!this.modified)
                return true;

            bool invalidValue = false;

            foreach (var page in this.currPages)
            {
                if (!page.Validate(true))
                {
                    // Selecting the failing page lets the user see the invalid value.
                    this.activePage = page;
                    invalidValue = true;
                    break;
                }
            }

            if (invalidValue)
            {
                if (project != null)
                {
                    if (this.ViewModel.MessageBoxService?.ShowMessage("The project properties contains at least one invalid value. Do you want to apply the changes anyway?",
                    ".NET Memory Profiler",
                     MessageButton.YesNo, MessageIcon.Warning) == MessageResult.No)
                    {
                        return false;
                    }
                }
                else
                    return false; // Not allowed to apply with invalid values
            }

            // The layout presenter commits before the storage provider applies its changes.
            this.realTimeLayoutsPresenter.Commit();
            this.RealTimeLayoutsProvider?.ApplyChanges();

            foreach (var page in this.currPages)
            {
                page.ApplyChanges();
            }

            // The caller's settings object stays the same reference and receives the edited values
            // through Assign.
            this.settings.Assign(this.editSettings);

            if (this.preferences != null)
            {
                this.preferences.Assign(this.editPreferences);
            }

            // Raised after settings and preferences are updated but before the project's
            // connection info is copied from the launch page.
            this.ChangesApplied?.Invoke(this, EventArgs.Empty);


            if (this.project != null)
            {
                if (this.launchSettingsPage != null)
                {
                    project.ConnectionInfo = launchSettingsPage.ConnectionInfo;
                }
            }

            // Clears the flag so the next ApplyChanges returns at once until a page changes again;
            // ModifiedChanged is not raised for this reset.
            Volatile.Write(ref modified, false);
            this.ViewModel.ApplyButtonEnabled = false;

            return true;
        }

        /// <summary>
        /// Disposes the layout presenter and each current page that implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            this.realTimeLayoutsPresenter.Dispose();
            if (currPages != null)
            {
                foreach (var page in this.currPages)
                {
                    (page as IDisposable)?.Dispose();
                }
            }
        }
    }
}
