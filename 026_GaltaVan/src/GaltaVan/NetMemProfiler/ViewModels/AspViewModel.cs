/*
 * Holds the settings for launching a web application under the profiler with one of three hosts:
 * IIS, IIS Express or the development web server. Under the DevExpress POCO convention, each
 * On...Changed method runs after its virtual property changes, and these handlers start background
 * refreshes through RunAsync. RunAsync cancels the operation already stored in the same field
 * before starting a new one, so only the latest of each kind runs. The m_updatingUI counter tells
 * handlers to skip cascading work while the code sets properties itself. A connection change runs
 * UpdateConnectionAsync, which checks the site folder, loads IIS Express sites, app pools and
 * request pages in that order, then recomputes which controls are enabled; CreateStartInfo and
 * RetrieveFromStartInfo convert between these properties and a ProfileProcessStartInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class AspViewModel : GaltaVan.Profiler.Settings.ViewModels.ProcessSelectionViewModel, IDisposable, IDataErrorInfo
    {
        private const string NoRequestFile = "(none)";
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.ViewModels.AspViewModel");

        /// <summary>
        /// Default documents probed in the site folder in this order; each one that exists is
        /// listed right after the base URL, ahead of the other pages found by the directory
        /// listing.
        /// </summary>
        private static readonly string[] WantedUrlFiles = new string[]
        { "Default.aspx", "Default.htm", "Default.html", "index.aspx", "index.htm", "index.html" };

        /// <summary>
        /// Semicolon-separated mask handed to GetDirectoryItems so the listing returns only page
        /// files.
        /// </summary>
        private static readonly string WantedUrlExtensions = "*.aspx;*.htm;*.html";

        /// <summary>
        /// Latest folder-existence check, kept here so RunAsync can cancel it and GetAsyncOps can
        /// report it.
        /// </summary>
        private  AsyncOp webSiteDirExistsOp;
        /// <summary>
        /// Null while a check is pending, was cancelled or has not run yet. CreateStartInfo treats
        /// null as a missing folder, while ValidateWebSiteDir rejects only an explicit false.
        /// </summary>
        private bool? webSiteDirExists;

        private bool hasConnection;
        /// <summary>
        /// Nesting counter: while it is above zero, change handlers skip their side effects. Every
        /// increment in this class is paired with a decrement, mostly in a finally block, so an
        /// exception cannot leave handlers switched off.
        /// </summary>
        private int m_updatingUI = 0;
        private bool m_enabled = true;
        /// <summary>
        /// Set once the user types a virtual path; after that, a folder change replaces the path
        /// only if it still equals the one derived from the previous folder.
        /// </summary>
        bool m_virtualPathEdited = false;
        /// <summary>
        /// True only when more than one development server was located; only then does
        /// RetrieveFromStartInfo restore WebDevVersion.
        /// </summary>
        bool m_needWebDevVersion = false;

        /// <summary>
        /// Each AsyncOp field holds the latest operation of one kind, so starting a new one cancels
        /// the old one of the same kind.
        /// </summary>
        private AsyncOp requestPagesOp;
        private AsyncOp iisSitesOp;
        private bool m_iisExpressInstalled;
        private IisState? m_iisState;
        private GaltaVan.Profiler.ProfilingType profilingType;
        /// <summary>
        /// Site selection to restore once the IIS Express site list has been reloaded; it is
        /// matched by name only.
        /// </summary>
        private IISExpressSite pendingIisExpressSite;
        /// <summary>
        /// App pool names to select once the pool list is loaded, used when names arrive before the
        /// list exists.
        /// </summary>
        private IList pendingAppPools;
        private AsyncOp updateConnectionOp;

        /// <summary>
        /// Protected because instances come from Create, which builds a DevExpress POCO subclass
        /// that raises notifications for the virtual properties and calls the matching On...Changed
        /// handlers; a plain instance would get neither.
        /// </summary>
        protected AspViewModel(GaltaVan.Profiler.Settings.ViewModels.RemoteAgentSelectionViewModel remoteAgentSelector)
            : base(remoteAgentSelector)
        {
            this.Init();
        }

        internal static AspViewModel Create(
            GaltaVan.Profiler.Settings.ViewModels.RemoteAgentSelectionViewModel remoteAgentSelector)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() =>
                new AspViewModel(remoteAgentSelector));
        }

        #region Properties

        public GaltaVan.Profiler.ProfilingType ProfilingType
        {
            get
            {
                return this.profilingType;
            }
            set
            {
                // Assigning the current value does nothing. Any type other than the three web
                // hosts, such as Silverlight or None, throws before any state changes.
                if (value != this.profilingType)
                {
                    if (value != Profiler.ProfilingType.IIS
                        && value != Profiler.ProfilingType.IISExpress
                        && value != Profiler.ProfilingType.WebDevServer)
                    {
                        throw new ArgumentException("Invalid ProfilingType");
                    }

                    this.profilingType = value;
                    // The request-page refresh starts before listeners hear of the new type; the
                    // three Use* flags below are computed from profilingType, so their
                    // notifications have to be raised by hand.
                    OnProfilingTypeChanged();
                    RaisePropertyChanged(nameof(ProfilingType));
                    RaisePropertyChanged(nameof(this.UseIISExpress));
                    RaisePropertyChanged(nameof(this.UseWebDev));
                    RaisePropertyChanged(nameof(this.UseIIS));
                }
            }
        }

        public bool UseIISExpress
        {
            get
            {
                return this.profilingType == Profiler.ProfilingType.IISExpress;
            }
            set
            {
                // Assigning false is ignored; the host is switched only by setting another Use*
                // flag to true, as with a radio-button group.
                if (value)
                    this.ProfilingType = Profiler.ProfilingType.IISExpress;
            }
        }

        public virtual bool UseWebDev
        {
            get
            {
                return this.profilingType == Profiler.ProfilingType.WebDevServer;
            }
            set
            {
                if (value)
                    this.ProfilingType = Profiler.ProfilingType.WebDevServer;
            }
        }

        public virtual bool UseIIS
        {
            get
            {
                return this.profilingType == Profiler.ProfilingType.IIS;

            }
            set
            {
                if (value)
                    this.ProfilingType = Profiler.ProfilingType.IIS;
            }
        }

		/// <summary>
		/// Under the DevExpress POCO pattern, the generated subclass overrides this getter to fetch
		/// the service from the service container. A plain instance gets null, and BrowseWebSiteDir
		/// then does nothing when no agent is connected.
		/// </summary>
		protected virtual DevExpress.Mvvm.IFolderBrowserDialogService FolderBrowserDialogService
		{
			get { return null; }
		}

        #endregion

        private void OnProfilingTypeChanged()
        {
            // Skipped during programmatic updates such as Init selecting IIS or
            // RetrieveFromStartInfo restoring a type, so a restored RequestPage is not cleared.
            if (m_updatingUI == 0)
            {
                m_updatingUI++;
                try
                {
                    this.RequestPage = "";
                    this.BeginUpdateRequestPages();
                }
                finally
                {
                    m_updatingUI--;
                }
            }
        }


        private void BeginUpdateRequestPages()
        {
            // Fire and forget: the operation is stored in requestPagesOp, so the next call cancels
            // it.
            this.AsyncUpdateRequestPages().Task.Forget();
        }

        #region WebSiteDir

        public virtual string WebSiteDir { get; set; }
        public virtual string[] WebSiteDirItems { get; set; }

        /// <summary>
        /// Trailing slashes are stripped first. Assigning the trimmed value re-enters this handler,
        /// so this call returns and the nested call does the rest; for example "C:\Sites\Shop\\"
        /// becomes "C:\Sites\Shop".
        /// </summary>
        protected void OnWebSiteDirChanged(string oldValue)
        {
            string currDir = this.WebSiteDir;
            if (currDir != null)
            {
                while (currDir.EndsWith(@"\")
                    || currDir.EndsWith("/"))
                {
                    currDir = currDir.Substring(0, currDir.Length - 1);
                }

                if (currDir != this.WebSiteDir)
                {
                    this.WebSiteDir = currDir;
                    return;
                }
            }

            if (m_updatingUI == 0)
            {
                // Example: the folder moves from C:\Sites\Blog to C:\Sites\Shop while VirtualPath
                // is "/Blog". ExtractVirtualPath(old) gives "/Blog" and GetVirtualPath(true) gives
                // "/Blog", so the path becomes "/Shop" even though it was marked as edited.
                if (!m_virtualPathEdited || this.ExtractVirtualPath(oldValue) == this.GetVirtualPath(true))
                {
					string currVPath = this.ExtractVirtualPath(this.WebSiteDir);
                    // An empty result comes from an empty folder or one whose name cannot be
                    // parsed; the old virtual path is then kept.
                    if (currVPath.Length > 0)
                    {
                        // The counter is raised so OnVirtualPathChanged does not treat this
                        // programmatic change as a user edit.
                        m_updatingUI++;
                        try
                        {
                            this.VirtualPath = currVPath;
                        }
                        finally
                        {
                            m_updatingUI--;
                        }
                    }
                }
            }

            // Only the development server uses the folder. Passing false keeps a missing folder in
            // the box, so validation can report it instead of the box emptying under the user.
            if (this.UseWebDev)
            {
                this.AsyncUpdateWebSiteDirExists(false).Task.Forget();
                this.BeginUpdateRequestPages();
            }

        }

        private async Task UpdateWebSiteDirExistsAsync(bool clearIfNotExists, CancellationToken cancellationToken)
        {
            // Reset to null first, so CreateStartInfo returns null while the check is still
            // running.
            this.webSiteDirExists = null;
            bool dirExists = await this.DirectoryExistsAsync(this.WebSiteDir, cancellationToken);
            // A cancelled check stops here and leaves the flag null instead of storing a result
            // for a folder that may have changed since.
            cancellationToken.ThrowIfCancellationRequested();
            this.webSiteDirExists = dirExists;

            // Only UpdateConnectionAsync passes true, so after a connection change a folder
            // reported as missing is emptied rather than kept.
            if (clearIfNotExists && !dirExists)
            {
                this.WebSiteDir = string.Empty;
            }
        }

        AsyncOp AsyncUpdateWebSiteDirExists(bool clearIfNotExists, CancellationToken cancellationToken = default)
        {
            return RunAsync(ref this.webSiteDirExistsOp, ct => this.UpdateWebSiteDirExistsAsync(clearIfNotExists, ct), cancellationToken);
        }

        /// <summary>
        /// Cancels whatever op sits in the slot, then calls func with the new OpInfo's token. The
        /// func body runs up to its first await before the slot is reassigned, so code in that
        /// synchronous part still sees the previous op in the field.
        /// </summary>
        AsyncOp RunAsync(ref AsyncOp asyncOp, Func<CancellationToken, Task> func, CancellationToken cancellationToken = default)
        {
            asyncOp?.Cancel();
            OpInfo opInfo = new OpInfo(cancellationToken);

            asyncOp = new AsyncOp(func(opInfo.CancellationToken), opInfo);
            return asyncOp;
        }

        /// <summary>
        /// Same as the non-generic version, but returns the task itself so callers can await its
        /// result.
        /// </summary>
        Task<TResult> RunAsync<TResult>(ref AsyncOp<TResult> asyncOp, Func<CancellationToken, Task<TResult>> func, CancellationToken cancellationToken = default)
        {
            asyncOp?.Cancel();
            OpInfo opInfo = new OpInfo(cancellationToken);

            Task<TResult> task = func(opInfo.CancellationToken);
            asyncOp = new AsyncOp<TResult>(task, opInfo);
            return task;
        }

        /// <summary>
        /// Saves the current selection as pending, clears the list, reloads sites from the
        /// configured file or from the defaults, then reselects the pending site by name or falls
        /// back to the first site. Cancellation is swallowed and other errors are logged, so the
        /// task completes without a fault.
        /// </summary>
        async Task InitIISExpressSitesAsync(CancellationToken cancellationToken)
        {
            try
            {
                IISExpressSite selSite = null;
                IISExpressSite[] sites;
                this.m_updatingUI++;
                try
                {
                    // Keeps an earlier pending site when nothing is selected, so a name restored
                    // by RetrieveFromStartInfo survives reloads that found no sites.
                    this.pendingIisExpressSite = this.SelectedIisExpressItem ?? this.pendingIisExpressSite;
                    this.IisExpressItems = new IISExpressSite[0];
                    this.SelectedIisExpressItem = null;

                    IIisProviderWrapper iis = await this.GetIisServiceAsync(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    // Without a service the list stays empty; the finally block still lowers the
                    // counter, and the pending site is kept for the next reload.
                    if (iis == null)
                        return;

                    InstalledIisExpress installedExpress = await iis.GetInstalledIisExpress();
                    cancellationToken.ThrowIfCancellationRequested();

                    // InstalledIisExpress is used as a set of flags: any value other than None
                    // counts as installed, and the 64-bit option is shown only when the
                    // IisExpress64 bit is set.
                    this.m_iisExpressInstalled = installedExpress != InstalledIisExpress.None;
                    this.IisExpress64Visible = (installedExpress & InstalledIisExpress.IisExpress64) != 0;
                    if (!string.IsNullOrEmpty(this.IisExpressConfigFile))
                    {
                        sites = await iis.GetIisExpressSites(this.IisExpressConfigFile);
                    }
                    else
                    {
                        sites = await iis.GetDefaultIisExpressSites();
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                    this.IisExpressItems = sites;

                    iis = null; // To free up remote connection/attempt calling Dispose.
                }
                finally
                {
                    this.m_updatingUI--;
                }

                // When no sites come back, pendingIisExpressSite is not cleared, so the selection
                // can still be restored by a later reload.
                if (sites.Length > 0)
                {
                    if (this.pendingIisExpressSite != null)
                    {
                        // Try to find the new site in these sites.
                        selSite = Array.Find(sites, s => s.Name == this.pendingIisExpressSite.Name);
                    }

                    this.pendingIisExpressSite = null;

                    // Example: with pending "Shop" and sites "Blog" and "Shop", "Shop" is
                    // selected; with pending "Old", the first site "Blog" is selected.
                    this.SelectedIisExpressItem = selSite ?? sites[0];
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception x)
            {
                DbgLogger.Error("Failed to initialize IIS Express sites.", x);
            }
        }

        AsyncOp AsyncInitIISExpressSites(CancellationToken cancellationToken = default)
        {
            return RunAsync(ref this.iisSitesOp, this.InitIISExpressSitesAsync, cancellationToken);
        }

        /// <summary>
        /// Runs without an AsyncOp slot, so it is cancelled only through the token it receives.
        /// Pools are loaded only when the IIS state is InstalledAndAdmin; in any other state
        /// AppPoolItems stays empty, and m_iisState is kept for UpdateEnabled.
        /// </summary>
        async Task InitIISAppPoolsAsync(CancellationToken cancellationToken)
        {
            this.m_updatingUI++;
            try
            {
                try
                {
                    // Same pending pattern as the IIS Express sites: the current selection, or
                    // earlier pending names, survive the reload.
                    this.pendingAppPools = this.SelectedAppPoolItems ?? this.pendingAppPools;
                    this.AppPoolItems = new string[0];
                    this.SelectedAppPoolItems = null;

                    IIisProviderWrapper iis = await this.GetIisServiceAsync(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    if (iis != null)
                    {
                        var iisState = await iis.GetIisState();
                        cancellationToken.ThrowIfCancellationRequested();
                        this.m_iisState = iisState;
                        if (iisState == IisState.InstalledAndAdmin)
                        {
                            var appPools = await iis.GetIisAppPools();
                            cancellationToken.ThrowIfCancellationRequested();
                            this.AppPoolItems = appPools;
                            if (appPools.Length > 0)
                            {
                                if (this.pendingAppPools != null)
                                {
                                    // Pending names are applied without checking that they appear
                                    // in the loaded list. The pending set is dropped only after a
                                    // non-empty list has been loaded.
                                    this.SelectedAppPoolItems = this.pendingAppPools;
                                }
                                this.pendingAppPools = null;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception x)
                {
                    DbgLogger.Error("Failed to initialize IIS AppPools.", x);
                }
            }
            finally
            {
                this.m_updatingUI--;
            }
        }

        /// <summary>
        /// Turns the last path segment into a virtual path, for example "C:\Sites\Shop" into
        /// "/Shop". Null or empty input gives "", and so does any non-fatal exception raised while
        /// parsing the path.
        /// </summary>
        private string ExtractVirtualPath(string url)
        {
            if (url == null || url.Length == 0)
                return "";

            try
            {
                string vPath = Path.GetFileName(url);
                if (vPath != null)
                    return "/" + vPath;
            }
            catch (Exception x)
            {
                if (ExceptionManager.IsFatalException(x))
                    throw;
            }

            return "";
        }

        private void UpdateWebDevFolders()
        {
            // Recently used site folders fill the folder drop-down.
            string[] webDevFolders = ProfilerHistories.WebDevFoldersHistory.GetStrings(false);
            this.WebSiteDirItems = webDevFolders;
        }

        #endregion

        #region VirtualPath

        public virtual string VirtualPath { get; set; }

        /// <summary>
        /// A user edit marks the path as edited and, for the development server, refreshes the
        /// pages, because their base URL is built from the virtual path.
        /// </summary>
        protected void OnVirtualPathChanged()
        {
            if (m_updatingUI > 0)
                return;

            m_virtualPathEdited = true;
            if (this.UseWebDev)
                this.BeginUpdateRequestPages();
        }


        #endregion

        #region IisExpressConfigFile

        public virtual string IisExpressConfigFile { get; set; }

        protected void OnIisExpressConfigFileChanged()
        {
            // Programmatic changes, such as those in RetrieveFromStartInfo, skip the reload; that
            // method calls UpdateIISExpressSites itself once the counter has dropped.
            if (m_updatingUI > 0)
                return;

            this.UpdateIISExpressSites();
        }

        private void UpdateIISExpressSites()
        {
            if (UseIISExpress)
            {
                this.AsyncInitIISExpressSites()
                    .Task.Forget();
            }
        }

        public virtual IISExpressSite[] IisExpressItems { get; protected set; }

        public virtual IISExpressSite SelectedIisExpressItem { get; set; }

        protected void OnSelectedIisExpressItemChanged()
        {
            // The page list of an IIS Express site comes from the site's base URLs, so a new site
            // needs a new list. This handler does not check the update counter.
            if (this.UseIISExpress)
                this.BeginUpdateRequestPages();
        }
        #endregion

        #region WebPort

        public virtual int? WebPort { get; set; }

        public virtual WebDevVersion WebDevVersion { get; set; }

        public WebDevVersionItem[] WebDevVersions { get; private set; }

        #endregion

        #region RequestPage

        public virtual string RequestPage { get; set; }

		protected void OnRequestPageChanged()
		{
		}

		public virtual int RequestPageIndex { get; set; }

		/// <summary>
		/// Copies the picked entry into RequestPage only for user changes with a non-negative
		/// index; the reset to -1 during a refresh is ignored.
		/// </summary>
		protected void OnRequestPageIndexChanged()
		{
			if (!this.IsUpdatingUI
				&& this.RequestPageIndex >= 0
				&& this.RequestPageIndex <= (this.RequestPages?.Length))
			{
				this.RequestPage = this.RequestPages[this.RequestPageIndex];
			}
		}

		public virtual string[] RequestPages { get; protected set; }

		/// <summary>
		/// Regular expression set by UpdatePageMask for the development server, where every request
		/// URL must start with the placeholder host.
		/// </summary>
		public virtual string RequestPageMask { get; protected set; }

        #endregion

        #region Enabled properties

        public virtual bool UseRequestPageMask { get; protected set; }

        public virtual bool WebSiteDirEnabled { get; protected set; }

        public virtual bool PortEditEnabled { get; protected set; }

        public virtual bool VirtualPathEnabled { get; protected set; }

        public virtual bool BrowseEnabled { get; protected set; }

        public virtual bool WebDevVersionEnabled { get; protected set; }

        public virtual bool WebDevVersionVisible { get; protected set; }

        public virtual bool UseIisEnabled { get; protected set; }

        public virtual string IisLabel { get; protected set; }

        public virtual bool UseWebDevEnabled { get; protected set; }

        public virtual bool UseIisExpressEnabled { get; protected set; }

        public virtual bool IisExpress64Visible { get; protected set; }

        public virtual bool UseIisExpress64 { get; set; }

        public virtual bool IisExpressSiteEnabled { get; protected set; }

        public virtual string[] AppPoolItems { get; protected set; }

        public virtual IList SelectedAppPoolItems { get; set; }

        /// <summary>
        /// Removes duplicate names by assigning a new array. That assignment runs this handler
        /// again, which finds no duplicates and stops; for example, a list holding "Default" twice
        /// is replaced by one holding it once.
        /// </summary>
        protected virtual void OnSelectedAppPoolItemsChanged()
        {
            IList appPools = this.SelectedAppPoolItems;
            if (appPools != null)
            {
                HashSet<string> set = new HashSet<string>();
                bool changed = false;
                foreach (string poolName in appPools)
                {
                    if (!set.Add(poolName))
                        changed = true;
                }

                if (changed)
                    this.SelectedAppPoolItems = set.ToArray();
            }
        }

        #endregion

        internal bool Enabled
        {
            get
            {
                return this.m_enabled;
            }
            set
            {
                // Only a real change recomputes which controls are enabled.
                if (this.m_enabled != value)
                {
                    this.m_enabled = value;
                    UpdateEnabled();
                }
            }
        }

        public string[] IisExpressConfigHistory { get; private set; }

        /// <summary>
        /// With an agent connection, the remote folder browser dialog is shown; otherwise the local
        /// folder dialog is used. WebSiteDir is assigned only when the dialog is confirmed, which
        /// then runs OnWebSiteDirChanged.
        /// </summary>
        public void BrowseWebSiteDir()
        {
            if (this.AgentConnection != null)
            {
                var agentConnector = base.AgentConnector;
                var fileBrowserService = agentConnector?.FileBrowserService;
                var dialogService = DialogService;
                if (fileBrowserService != null &&
                    dialogService != null)
                {
                    var browserVM = RemoteFolderBrowserViewModel.Create(fileBrowserService);

                    browserVM.SelectedFolderPath = this.WebSiteDir;
                    // A null dialog result counts as cancel.
                    if (dialogService.ShowDialog(browserVM) ?? false)
                        this.WebSiteDir = browserVM.SelectedFolderPath;
                }
            }
            else
            {
                var folderBrowserDialogService = this.FolderBrowserDialogService;
                if (folderBrowserDialogService != null)
                {
                    folderBrowserDialogService.StartPath = this.WebSiteDir;
                    if (folderBrowserDialogService.ShowDialog() && !string.IsNullOrEmpty(folderBrowserDialogService.ResultPath))
                        this.WebSiteDir = folderBrowserDialogService.ResultPath;
                }
            }
        }

        /// <summary>
        /// Its result is re-queried whenever UpdateEnabled raises CanExecuteChanged for
        /// BrowseWebSiteDir.
        /// </summary>
        public bool CanBrowseWebSiteDir()
        {
            if (!UseWebDev)
                return false;
            if (this.AgentConnection != null)
            {
                var agentConnector = base.AgentConnector;
                return agentConnector?.FileBrowserService != null;
            }
            else
            {
                return FolderBrowserDialogService != null;
            }
        }

        public void BrowseIisExpressConfig()
        {
            string configFile = this.BrowseFile("Select IIS Express Config", this.IisExpressConfigFile, "IIS Express config file (*.config)|*.config");
            // An empty result leaves the file unchanged; a new file triggers the site reload
            // through OnIisExpressConfigFileChanged.
            if (!string.IsNullOrEmpty(configFile))
                this.IisExpressConfigFile = configFile;
        }

        public bool CanBrowseIisExpressConfig()
        {
            if (this.AgentConnection != null)
            {
                var agentConnector = base.AgentConnector;
                return agentConnector?.FileBrowserService != null;
            }
            else
            {
                return this.OpenFileDialogService != null;
            }
        }

        #region AppPools
        #endregion

        #region CreateStartInfo
        /// <summary>
        /// Returns null when the chosen host is not ready: the development server folder has not
        /// been confirmed to exist, or no IIS Express site is selected. For Silverlight,
        /// ProfilingType stays Silverlight and the host goes into SilverlightStartType.
        /// </summary>
        internal ProfileProcessStartInfo CreateStartInfo(bool isSilverlight)
        {
            ProfileProcessStartInfo info = new ProfileProcessStartInfo();

            if (isSilverlight)
                info.ProfilingType = ProfilingType.Silverlight;

            if (this.UseWebDev)
            {
                // Null, meaning still checking or cancelled, is treated the same as a missing
                // folder.
                if (!(this.webSiteDirExists ?? false))
                    return null;

                if (isSilverlight)
                    info.SilverlightStartType = SilverlightStartType.WebDevServer;
                else
                    info.ProfilingType = Profiler.ProfilingType.WebDevServer;
                info.ProgramPath = this.WebSiteDir;
                info.VirtualPath = this.VirtualPath;
                // A blank port is stored as 0; RetrieveFromStartInfo turns 0 back into null.
                info.WebPort = this.WebPort ?? 0;
                info.WebDevVersion = this.WebDevVersion;
            }
            else if (this.UseIIS)
            {
                if (isSilverlight)
                    info.SilverlightStartType = SilverlightStartType.IIS;
                else
                    info.ProfilingType = Profiler.ProfilingType.IIS;

                // Selected pools are joined with ';', so "Default" and "Api" become "Default;Api",
                // which RetrieveFromStartInfo splits again. It stays null when nothing is
                // selected.
                string? appPoolNames = null;

                if (this.SelectedAppPoolItems != null)
                {
                    StringBuilder appPools = new StringBuilder();
                    foreach (string? pool in this.SelectedAppPoolItems)
                    {
                        if (appPools.Length > 0)
                            appPools.Append(';');
                        appPools.Append(pool);
                    }
                    appPoolNames = appPools.ToString();
                }

                // The edition decides whether every process is profiled or only the first managed
                // one.
                info.AllowedProcesses = GaltaVan.Profiler.ProfilerSettings.Edition == ProfilerEdition.Professional
                    ? AllowedProcess.All
                    : AllowedProcess.FirstManaged;
                info.AllowedAppPoolNames = appPoolNames;
            }
            else if (this.UseIISExpress)
            {
                if (this.SelectedIisExpressItem == null)
                    return null;

                if (isSilverlight)
                    info.SilverlightStartType = SilverlightStartType.IISExpress;
                else
                    info.ProfilingType = Profiler.ProfilingType.IISExpress;
                info.RunAs64Bit = this.UseIisExpress64;
                info.IISExpressConfig = this.IisExpressConfigFile;

                info.AllowedProcesses = GaltaVan.Profiler.ProfilerSettings.Edition == ProfilerEdition.Professional
                    ? AllowedProcess.All
                    : AllowedProcess.FirstManaged;

                info.Site = this.SelectedIisExpressItem?.Name;
            }
            else
            {
                return null;
            }

            // A non-empty page switches the connect action to requesting that URL.
            if (!string.IsNullOrEmpty(RequestPage))
            {
                info.ConnectAction = Profiler.ProfilerConnectAction.RequestUrl;
                info.RequestUrl = RequestPage;
            }
            return info;
        }
        #endregion

        #region InitFromStartInfo

        /// <summary>
        /// Restores properties with the counter raised, so handlers neither clear RequestPage nor
        /// mark the virtual path as edited. Silverlight start info is first mapped to its host
        /// through SilverlightStartType.
        /// </summary>
        internal void RetrieveFromStartInfo(ProfileProcessStartInfo startInfo)
        {
            this.m_updatingUI++;
            try
            {
                var profilingType = startInfo.ProfilingType;
                if (profilingType == Profiler.ProfilingType.Silverlight)
                {
                    switch (startInfo.SilverlightStartType)
                    {
                        case SilverlightStartType.WebDevServer:
                            profilingType = Profiler.ProfilingType.WebDevServer;
                            break;
                        case SilverlightStartType.IISExpress:
                            profilingType = Profiler.ProfilingType.IISExpress;
                            break;
                        case SilverlightStartType.IIS:
                            profilingType = Profiler.ProfilingType.IIS;
                            break;
                    }
                }

                if (profilingType == Profiler.ProfilingType.IISExpress
                    || profilingType == Profiler.ProfilingType.IIS
                    || profilingType == Profiler.ProfilingType.WebDevServer)
                {
                    // Because the counter is raised, the setter's OnProfilingTypeChanged does
                    // nothing here.
                    this.ProfilingType = profilingType;
                    switch (startInfo.ProfilingType)
                    {
                        case Profiler.ProfilingType.WebDevServer:
                            this.WebSiteDir = startInfo.ProgramPath;
                            this.VirtualPath = startInfo.VirtualPath;
                            if (startInfo.WebPort != 0)
                                this.WebPort = startInfo.WebPort;
                            else
                                this.WebPort = null;
                            if (m_needWebDevVersion)
                                this.WebDevVersion = startInfo.WebDevVersion;
                            break;
                        case Profiler.ProfilingType.IISExpress:
                            if (!string.IsNullOrEmpty(startInfo.Site))
                            {
                                // Placeholder holding only the site name. InitIISExpressSitesAsync
                                // moves it to pending and selects the loaded site with the same
                                // name.
                                this.SelectedIisExpressItem = new IISExpressSite(startInfo.Site, null, null, null);
                            }
                            this.IisExpressConfigFile = startInfo.IISExpressConfig;
                            this.UseIisExpress64 = startInfo.RunAs64Bit ?? false;
                            break;
                    }

                    // Names go to pending when the pool list is not loaded yet, so
                    // InitIISAppPoolsAsync can apply them later; otherwise they are selected
                    // directly.
                    if (!string.IsNullOrEmpty(startInfo.AllowedAppPoolNames))
                    {
                        if (this.AppPoolItems == null || this.AppPoolItems.Length == 0)
                        {
                            this.pendingAppPools = startInfo.AllowedAppPoolNames.Split(';');
                        }
                        else
                        {
                            this.SelectedAppPoolItems = startInfo.AllowedAppPoolNames.Split(';');
                        }
                    }
                }

                if (startInfo.ConnectAction == Profiler.ProfilerConnectAction.RequestUrl
                    && startInfo.RequestUrl.Length > 0)
                {
                    this.RequestPage = startInfo.RequestUrl;
                }


            }
            finally
            {
                this.m_updatingUI--;
            }
            // The site reload runs after the counter drops, because the config file handler
            // skipped it during the restore.
            if (this.UseIISExpress)
                this.UpdateIISExpressSites();
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Locates development servers. With none, their inputs are disabled and IIS is selected;
        /// with more than one, the version picker is shown. The connection update starts only after
        /// the counter has dropped back.
        /// </summary>
        private void Init()
        {
            this.WebSiteDir = "";
            this.m_updatingUI++;

            WebDevServerLocation[] wdLocations = GaltaVan.Profiler.ProfilerFolders.LocateWebDevServers();
            if (wdLocations.Length == 0)
            {
                // If no web server is installed, disable everything.
                this.UseWebDevEnabled = false;
                this.WebSiteDirEnabled = false;
                this.VirtualPathEnabled = false;
                this.PortEditEnabled = false;
                this.WebDevVersionEnabled = false;
                // Runs inside the counter, so no page refresh starts from this assignment.
                this.UseIIS = true;
            }
            else
            {
                this.WebDevVersions = Array.ConvertAll(wdLocations,
                         s => new WebDevVersionItem(s.Version));
                if (wdLocations.Length > 1)
                {
                    m_needWebDevVersion = true;
                    this.WebDevVersionVisible = true;
                }
                else
                {
                    this.WebDevVersionVisible = false;
                }
            }

            UpdateWebDevFolders();
			this.m_updatingUI--;
			// Starts the background chain that checks the folder, loads sites, pools and pages,
			// and enables controls.
			BeginUpdateConnection();
            StringHistory iisExpressConfigHistory = ProfilerHistories.IisExpressConfigHistory;
            IisExpressConfigHistory = iisExpressConfigHistory.GetStrings(false);
		}

		/// <summary>
		/// Clears the list, collects candidate URLs for the current host, merges history entries
		/// ahead of discovered ones, then keeps the previous RequestPage selected if it is still
		/// listed, or selects the first entry.
		/// </summary>
		private async Task UpdateRequestPagesAsync(CancellationToken cancellationToken)
		{
			this.m_updatingUI++;
			try
			{
				// Cleared under the counter, so the index reset does not overwrite RequestPage.
				this.RequestPageIndex = -1;
				this.RequestPages = null;
				this.UpdateEnabled();
			}
			finally
			{
				this.m_updatingUI--;
			}

            List<string>? requestFiles = new List<string>();
			string[] recentUrls = new string[0];

			if (this.UseWebDev)
			{
                IClientFileBrowserService service = await this.GetFileBrowserServiceAsync(cancellationToken);
                if(service != null)
                {
                    string baseUrl = ExtractBaseUrl(this.GetVirtualPath(false));
                    string baseDir = this.WebSiteDir;

                    // The base URL also serves as the history key, so each virtual path keeps its
                    // own URL history.
                    recentUrls = await GetPagesFromDirectory(service, baseDir, baseUrl, baseUrl, requestFiles, cancellationToken);
                }
				
			}
			else if (this.UseIIS)
			{
				// IIS uses one shared URL history and appends the server's virtual directories.
				recentUrls = ProfilerHistories.AspUrlsHistory.GetStrings(false);

				IIisProviderWrapper iis = await this.GetIisServiceAsync(cancellationToken);
					cancellationToken.ThrowIfCancellationRequested();
				if (iis != null)
				{
					var virDirs = await iis.GetIisVirtualDirectories();
					cancellationToken.ThrowIfCancellationRequested();

					foreach (var url in virDirs)
						requestFiles.Add(url);
				}
			}
			else if (this.UseIISExpress)
			{
				IISExpressSite site = this.SelectedIisExpressItem;
				if (site != null)
				{
                    // IIS Express keeps history per site name and lists the site's bound base
                    // URLs.
                    recentUrls = GetIISExpressPages(site, requestFiles);
				}
			}

			// A cancelled refresh stops before publishing anything; the newer refresh fills the
			// list.
			cancellationToken.ThrowIfCancellationRequested();

			this.m_updatingUI++;
			try
			{
				this.UpdateEnabled();


				// History comes first, so recently used URLs lead the list.
				var allRequestPages = this.MergeUrls(requestFiles, recentUrls);
				this.RequestPages = allRequestPages;
			}
			finally
			{
				this.m_updatingUI--;
			}
			// Setting the index outside the counter runs OnRequestPageIndexChanged, which writes
			// the same URL back into RequestPage.
			if(!string.IsNullOrEmpty(this.RequestPage))
            {
				// Use recent page
				int index = System.Array.IndexOf(this.RequestPages, this.RequestPage);
                if(index >= 0)
                {
					this.RequestPageIndex = index;
                }
			}

			// With no match, the first entry is selected and copied into RequestPage; with an
			// empty list, the index stays -1 and RequestPage is left as it was.
			if (this.RequestPageIndex < 0 && this.RequestPages.Length > 0)
				this.RequestPageIndex = 0;

			this.UpdatePageMask();
        }

        AsyncOp AsyncUpdateRequestPages(CancellationToken cancellationToken = default)
        {
            return RunAsync(ref this.requestPagesOp, ct => this.UpdateRequestPagesAsync(ct), cancellationToken);
        }

		#region Connection

		/// <summary>
		/// With an agent connection, the connector's remote service is used, or null when there is
		/// no connector; without one, a local service is created.
		/// </summary>
		private async Task<IClientFileBrowserService?> GetFileBrowserServiceAsync(CancellationToken cancellationToken)
        {
            IClientFileBrowserService? fileBrowser;
            var agentConnection = this.AgentConnection;
            if (agentConnection != null)
            {
                var agentConnector = base.AgentConnector;
                fileBrowser = agentConnector != null
                    ? await agentConnector.GetFileBrowserServiceAsync(cancellationToken)
                    : null;
            }
            else
            {
                fileBrowser = new LocalFileBrowserService();
            }

            return fileBrowser;
        }

        private async Task<IIisProviderWrapper?> GetIisServiceAsync(CancellationToken cancellationToken)
        {
            IIisProviderWrapper? iisProvider;
            var agentConnection = this.AgentConnection;
            if (agentConnection != null)
            {
                var agentConnector = base.AgentConnector;
                iisProvider = agentConnector != null
                    ? await agentConnector.GetIisServiceAsync(cancellationToken)
                    : null;
            }
            else
            {
                iisProvider = new LocalIisProviderService();
            }

            return iisProvider;
        }

        #endregion

        /// <summary>
        /// Prefixes the trimmed virtual path with the placeholder host "&lt;webdev&gt;" and adds a
        /// trailing slash for a non-empty path.
        /// </summary>
        internal static string ExtractBaseUrl(string vPath)
        {
            string baseUrl = "http://<webdev>/" + GetVirtualPath(vPath, false);

            if (vPath.Length > 0)
                baseUrl += '/';
            return baseUrl;
        }

        /// <summary>
        /// Trims spaces and slashes from both ends; includeSlash adds one leading slash and turns
        /// an all-slash input into "/". Examples: " /Shop/ " gives "Shop" or "/Shop"; null or ""
        /// gives "" either way.
        /// </summary>
        internal static string GetVirtualPath(string? virtualPath, bool includeSlash)
        {
            if (string.IsNullOrEmpty(virtualPath))
                return string.Empty;

            virtualPath = virtualPath.Trim(' ', '/');

            if (includeSlash)
            {
                if (virtualPath.Length == 0)
                    virtualPath = "/";
                else if (virtualPath.Length > 0 && virtualPath[0] != '/')
                    virtualPath = virtualPath.Insert(0, "/");
            }

            return virtualPath;
        }

        private string GetVirtualPath(bool includeSlash)
        {
            return GetVirtualPath(this.VirtualPath, includeSlash);
        }

        /// <summary>
        /// Derives VirtualPath from the folder name unless the user has edited it, raising the
        /// counter so the change is not taken as an edit.
        /// </summary>
        private void UpdateVirtualPath()
        {
            if (m_virtualPathEdited)
                return;

            try
            {
                string? vPath = Path.GetFileName(this.WebSiteDir);
                if (vPath != null)
                {
                    this.m_updatingUI++;
                    try
                    {
                        this.VirtualPath = "/" + vPath;
                    }
                    finally
                    {
                        this.m_updatingUI--;
                    }
                }
            }
            catch (Exception x)
            {
                if (ExceptionManager.IsFatalException(x))
                    throw;
            }
        }

		/// <summary>
		/// Returns this key's history URLs, normalised by FixUrl, and appends to requestFiles the
		/// base URL, the default documents that exist, then other matching files. A failure in the
		/// directory listing is ignored unless fatal, while a failing existence check propagates.
		/// </summary>
		private async Task<string[]> GetPagesFromDirectory(
            IClientFileBrowserService service,
            string baseDir, 
            string baseUrl, 
            string historyKey,
            List<string> requestFiles,
            CancellationToken cancellationToken)
        {
            string[] historyUrls = ProfilerHistories.GetWebDevUrlsHistory(historyKey).GetStrings(false);
            // Rewrites stored URLs onto the placeholder host so they match the mask and the
            // discovered entries.
            historyUrls = Array.ConvertAll(historyUrls, url => this.FixUrl(url));

            List<string> foundFiles = new List<string>();
            requestFiles.Add(baseUrl);
            // Check for a standard default.asp/htm/html/index.bla file
            // These files are the default for file browsing by HTTP servers.
            string[] addFiles = WantedUrlFiles;

            foreach (string file in addFiles)
            {
                bool fileExists = await service.FileExistsAsync(
                    Path.Combine(baseDir, file), cancellationToken);
                if (fileExists)
                {
                    requestFiles.Add(baseUrl + file);
                    // Names are compared in lower case, so a listed "default.aspx" does not
                    // duplicate a found "Default.aspx".
                    foundFiles.Add(file.ToLower());
                }
            }

            try
            {
                FileBrowserItem[] items = await service
                    .GetDirectoryItems(baseDir, WantedUrlExtensions, cancellationToken);
                foreach (FileBrowserItem item in items)
                {
                    if (item.Type == FileBrowserItemType.File)
                    {
                        string file = item.Name;
                        if (!foundFiles.Contains(file.ToLower()))
                        {
                            requestFiles.Add(baseUrl + file);
                            foundFiles.Add(file.ToLower());
                        }
                    }
                }
            }
            catch(Exception x)
            {
                if (ExceptionManager.IsFatalException(x))
                    throw;
            }


            return historyUrls;
        }

        private string[] GetIISExpressPages(IISExpressSite site, List<string> requestFiles)
        {
            // If this is an IIS Express site, we should find the URIs bound to the site,
            // and add it as the first entries in the returned files.
            string[] recentUrls = Array.ConvertAll(ProfilerHistories.GetWebDevUrlsHistory(site.Name).GetStrings(false),
                url => FixUrl(url));

            // The site's bound URLs are appended after anything already in requestFiles.
            requestFiles.AddRange(site.BaseUrls);

            return recentUrls;
        }



        /// <summary>
        /// Every input needs a connection and the Enabled flag. IIS additionally needs IIS to be
        /// running, and IIS Express needs an installation to be detected. The IIS label mentions
        /// administrator rights when IIS is only Installed (no administrator rights).
        /// </summary>
        private void UpdateEnabled()
        {
            bool isWebDev = this.UseWebDev;
            bool useConn = this.hasConnection && this.m_enabled;

            this.WebSiteDirEnabled = isWebDev && useConn;
            this.PortEditEnabled = isWebDev && useConn;
            this.VirtualPathEnabled = isWebDev && useConn;
            this.BrowseEnabled = isWebDev && useConn;
            this.WebDevVersionEnabled = isWebDev && useConn;

            bool isIIS = this.UseIIS;

            this.UseIisEnabled = useConn && (this.m_iisState == IisState.InstalledAndAdmin);
            this.IisLabel = (this.m_iisState == IisState.Installed)
                ? "Launch using Internet Information Services (requires administrator privileges)"
                : "Launch using Internet Information Services";
            this.UseIisExpressEnabled = useConn && this.m_iisExpressInstalled;
            this.IisExpressSiteEnabled = useConn && this.m_iisExpressInstalled && this.UseIISExpress;
            this.UseWebDevEnabled = useConn;

            // CanBrowseWebSiteDir depends on the host and the connector, so the browse command is
            // re-queried here.
            this.RaiseCanExecuteChanged(vm => vm.BrowseWebSiteDir());
        }

        private void UpdatePageMask()
        {
            if (this.UseWebDev)
            {
                this.RequestPageMask = "http:\\/\\/\\<webdev\\>\\/.*";
                this.UseRequestPageMask = true;
            }
            else
            {
                this.UseRequestPageMask = false;
            }
        }

        private string FixUrl(string currUrl)
        {
            string fixedUrl = currUrl;
            if (this.UseWebDev)
            {
                if (!currUrl.StartsWith("http://<webdev>/"))
                {
                    try
                    {
                        Uri uri = new Uri(currUrl);
                        string absPath = uri.AbsolutePath;
                        if (absPath.StartsWith("/"))
                            absPath = absPath.Substring(1);
                        fixedUrl = "http://<webdev>/" + absPath;
                    }
                    catch (Exception x)
                    {
                        if (ExceptionManager.IsFatalException(x))
                            throw;

                        fixedUrl = "http://<webdev>/" + currUrl;
                    }
                }
            }

            return fixedUrl;
        }

        /// <summary>
        /// Keeps first-seen order, history before discovered files, and drops exact, case-sensitive
        /// duplicates.
        /// </summary>
        private string[] MergeUrls(IList<string> requestFiles, string[] recentUrls)
        {

            List<string> allRequestPages = new List<string>();
            foreach (string url in recentUrls)
            {
                if (!allRequestPages.Contains(url))
                    allRequestPages.Add(url);
            }

            foreach (string url in requestFiles)
            {
                if (!allRequestPages.Contains(url))
                    allRequestPages.Add(url);
            }

            return allRequestPages.ToArray();
        }

        /// <summary>
        /// BeginUpdate and EndUpdate share the handlers' counter, so each call must be matched by
        /// one call of the other.
        /// </summary>
        internal void BeginUpdate()
        {
            this.m_updatingUI++;
        }

        internal void EndUpdate()
        {
            this.m_updatingUI--;
        }

        internal bool IsUpdatingUI
        {
            get
            {
                return this.m_updatingUI > 0;
            }
        }

        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            base.AppendAsyncOps(asyncOps);
        }

        protected override void ValidateCore(ModelValidator validator, string? changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // ProfilingType can be None only while it has never been set; the setter rejects None.
            if (this.ProfilingType == GaltaVan.Profiler.ProfilingType.None)
                validator.AddError("You must specify the type of web server to use.");

            if (this.UseIISExpress)
            {
                // Installation is checked before selection, so only one IIS Express error is
                // reported at a time.
                if (!this.m_iisExpressInstalled)
                    validator.AddError(nameof(this.UseIISExpress), "IIS Express is not available.");
                else if (this.SelectedIisExpressItem == null)
                    validator.AddError(nameof(this.SelectedIisExpressItem), "You must select IIS Express site.");
            }

            this.ValidateWebSiteDir(validator);

            if (this.UseWebDev)
            {
                // A blank port passes; zero, negative values and values above 65535 are rejected.
                if (this.WebPort is not null and <= 0 or > 0xffff)
                {
                    validator.AddError("WebPort", "A value between 0 and 65535 must be entered.");
                }
            }
        }

        /// <summary>
        /// Accepts a null validator when only the result is wanted. A folder whose check is still
        /// pending passes here, though CreateStartInfo still refuses it.
        /// </summary>
        internal bool ValidateWebSiteDir(ModelValidator validator)
        {
            if (this.UseWebDev &&
                (string.IsNullOrEmpty(this.WebSiteDir) ||
                this.webSiteDirExists == false))
            {
                if(validator != null)
                    validator.AddError(nameof(this.WebSiteDir), "A valid folder must be specified.");
                return false;
            }

            return true;
        }

		public static void BuildMetadata(DevExpress.Mvvm.DataAnnotations.MetadataBuilder<AspViewModel> builder)
		{
		}
		#endregion

		protected override void OnConnectionStateChanged()
		{
			base.OnConnectionStateChanged();
			// Any connection change restarts the whole refresh chain.
			BeginUpdateConnection();
		}

		private void BeginUpdateConnection()
		{
            this.AsyncUpdateConnection().Task.Forget();
		}

        /// <summary>
        /// Cancels the tracked operations and disables the controls first. RunAsync calls this body
        /// before storing the new op, so the slot still holds the previous run here and the current
        /// run does not cancel itself.
        /// </summary>
        async Task UpdateConnectionAsync(CancellationToken cancellationToken)
        {
            this.CancelAsyncOps();
            this.hasConnection = false;

            this.UpdateEnabled();

            var agentConnection = this.AgentConnection;
            // Goes on when working locally, or when connected remotely with a connector; otherwise
            // the controls stay disabled.
            if (agentConnection == null || base.AgentConnector != null)
            {
                // The steps run one after another. UpdateEnabled at the end relies on m_iisState
                // and m_iisExpressInstalled, which the earlier steps set.
                await this.AsyncUpdateWebSiteDirExists(true, cancellationToken).Task;
                await this.AsyncInitIISExpressSites(cancellationToken).Task;
                await this.InitIISAppPoolsAsync(cancellationToken);

                await this.AsyncUpdateRequestPages(cancellationToken).Task;
                cancellationToken.ThrowIfCancellationRequested();
                // Checked again, because the connection may have changed during the awaits.
                this.hasConnection = this.AgentConnection == null || base.AgentConnector != null;

                this.UpdateEnabled();
            }
        }

        AsyncOp AsyncUpdateConnection(CancellationToken cancellationToken = default)
        {
            return this.RunAsync(ref this.updateConnectionOp, this.UpdateConnectionAsync, cancellationToken);
        }

        private void CancelAsyncOps()
        {
            foreach (var asyncOp in this.GetAsyncOps())
                asyncOp.Cancel();
        }

        /// <summary>
        /// Yields only the slots that are set: folder check, request pages, IIS Express sites and
        /// connection update; pool loading has no slot.
        /// </summary>
        internal IEnumerable<AsyncOp> GetAsyncOps()
        {
            if (this.webSiteDirExistsOp != null)
                yield return webSiteDirExistsOp;
            if(this.requestPagesOp != null)
                yield return requestPagesOp;
            if (this.iisSitesOp != null)
                yield return iisSitesOp;
            if(this.updateConnectionOp != null)
                yield return updateConnectionOp;
        }

        public override void Dispose()
        {
            // Pending operations are cancelled before base cleanup runs.
            CancelAsyncOps();

			base.Dispose();
        }

		public override ProfileProcessStartInfo? CreateStartInfo()
		{
            // The base-class entry point always builds non-Silverlight start info.
            return this.CreateStartInfo(false);
		}

		public override void InitFromStartInfo(ProfileProcessStartInfo startInfo)
		{
            RetrieveFromStartInfo(startInfo);
		}

	}
}
