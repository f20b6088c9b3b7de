/*
 * Wizard page view model that lets the user choose how a Silverlight application is started for
 * profiling: from a package file, from a web page, or through a web server that the child Asp view
 * model configures. The constructor builds Asp and then Init restores the last choices from the
 * profiler histories. Changing StartType switches which input panel is visible. Changing XapPath
 * or the connection state cancels any pending package check and starts a new one, which sets
 * xapPathExists, EnableOob and OutOfBrowser. ValidateCore and CreateStartInfo both read
 * xapPathExists, so a package start is accepted only once that check has confirmed the file.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public class DefineSilverlightViewModel : ProcessSelectionWizardPageViewModel
    {
        
        private readonly static ILogger dbgLogger = LoggerManager.GetLogger(
            "-GaltaVan.NetMemProfiler.Wizards.ViewModels.DefineSilverlightViewModel");

        /// <summary>
        /// Launcher-installed result from the most recent completed query; combined with the
        /// package's out-of-browser flag to compute EnableOob.
        /// </summary>
        private bool m_hasSlLauncher;

        /// <summary>
        /// Tri-state package check: null while a check is pending or when no service was obtained,
        /// true when package info came back, false when it did not (including an empty XapPath).
        /// </summary>
        private bool? xapPathExists;

        /// <summary>
        /// The in-flight package check, replaced on every UpdateXap call; reported through
        /// AppendAsyncOps and cancelled on Dispose.
        /// </summary>
        private AsyncOp xapOp;

        /// <summary>
        /// Protected because instances come from Create, whose DevExpress POCO proxy supplies the
        /// change notifications and the On...Changed calls for the virtual properties.
        /// </summary>
        protected DefineSilverlightViewModel(RemoteProfilingManager remoteProfilingManager) : base(remoteProfilingManager, null)
        {
            this.PageTitle = "Define Silverlight profiling";

            // Asp must exist before Init runs, because Init assigns StartType and
            // OnStartTypeChanged then writes Asp.UseWebDev.
            this.Asp = AspViewModel.Create(this.RemoteAgentSelector);
            this.Asp.SetParentViewModel(this);
            this.Init();
        }

        public static DefineSilverlightViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            return ViewModelSource.Create(() => new DefineSilverlightViewModel(remoteProfilingManager));
        }

        public AspViewModel Asp { get; private set; }

        public virtual bool AspPanelVisible { get; protected set; }

        public virtual bool XapPanelVisible { get; protected set; }

        public virtual bool UrlPanelVisible { get; protected set; }

        public virtual string XapPath { get; set; }

        public virtual string[] XapPaths { get; protected set; }

        public virtual string RequestUrl { get; set; }

        public virtual string[] RequestUrls { get; protected set; }

        public virtual bool OutOfBrowser { get; set; }

        public virtual bool EnableOob { get; set; }

        public virtual SilverlightStartType? StartType { get; set; }

        /// <summary>
        /// Returns null here; the DevExpress POCO proxy overrides this to resolve the service
        /// registered under the given key.
        /// </summary>
        [ServiceProperty(Key = "xapOpenFileDialogService")]
        protected virtual IOpenFileDialogService XapOpenFileDialogService { get { return null; } }

        #region Property Changed Methods

        /// <summary>
        /// Called by the POCO proxy after StartType changes; UseWebDev is true only for
        /// WebDevServer, so IISExpress and IIS also leave it false.
        /// </summary>
        public void OnStartTypeChanged()
        {
            this.UpdateStartTypePanels();

            this.Asp.UseWebDev = this.StartType == SilverlightStartType.WebDevServer;
        }

        /// <summary>
        /// Each new path starts a fresh existence check, cancelling any earlier one.
        /// </summary>
        protected void OnXapPathChanged()
        {
            this.UpdateXap();
        }

        #endregion Property Changed Methods
        /// <summary>
        /// At most one panel ends up visible; a null StartType, IISExpress or IIS leaves all three
        /// hidden.
        /// </summary>
        private void UpdateStartTypePanels()
        {
            bool xapPanelVisible = false;
            bool urlPanelVisible = false;
            bool aspPanelVisible = false;

            if (this.StartType != null)
            {
                switch (this.StartType.Value)
                {
                    case SilverlightStartType.ApplicationPackage:
                    case SilverlightStartType.OutOfBrowserApplicationPackage:
                        xapPanelVisible = true;
                        break;
                    case SilverlightStartType.RequestUrl:
                        urlPanelVisible = true;
                        break;
                    case SilverlightStartType.WebDevServer:
                        aspPanelVisible = true;
                        break;
                }
            }

            this.XapPanelVisible = xapPanelVisible;
            this.UrlPanelVisible = urlPanelVisible;
            this.AspPanelVisible = aspPanelVisible;
        }

        /// <summary>
        /// Returns null when nothing can be started yet: no start type, a package not confirmed by
        /// the check (null while pending, or false), or an empty URL.
        /// </summary>
        public override ProfileProcessStartInfo CreateStartInfo()
        {
            if (this.StartType == null)
                return null;

            ProfileProcessStartInfo startInfo = null;

            switch (this.StartType.Value)
            {
                case SilverlightStartType.ApplicationPackage:
                case SilverlightStartType.OutOfBrowserApplicationPackage:
                    if (this.xapPathExists == true)
                    {
                        startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, this.XapPath);
                        // The out-of-browser variant comes from the OutOfBrowser flag, not from
                        // StartType: StartType ApplicationPackage with OutOfBrowser true yields
                        // OutOfBrowserApplicationPackage.
                        if (this.OutOfBrowser)
                        {
                            startInfo.SilverlightStartType = SilverlightStartType.OutOfBrowserApplicationPackage;
                        }
                        else
                        {
                            startInfo.SilverlightStartType = SilverlightStartType.ApplicationPackage;
                        }
                    }
                    break;
                case SilverlightStartType.RequestUrl:
                    if (!String.IsNullOrEmpty(this.RequestUrl))
                    {
                        // A URL start has no file target, so the path is empty and the page goes
                        // in RequestUrl.
                        startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, "");
                        startInfo.SilverlightStartType = SilverlightStartType.RequestUrl;
                        startInfo.RequestUrl = RequestUrl;
                    }
                    break;
                case SilverlightStartType.WebDevServer:
                case SilverlightStartType.IISExpress:
                case SilverlightStartType.IIS:
                    // All three web server modes are built by Asp.
                    startInfo = 
                        this.Asp.CreateStartInfo(true);
                    break;
                default:
                    throw new InvalidOperationException("Unexpected StartType");
            }

            return startInfo;
        }


        /// <summary>
        /// Each branch first clears errors belonging to the inputs of the other modes, so switching
        /// modes drops stale messages. IISExpress and IIS add no checks here beyond the base class.
        /// </summary>
        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);

            if (this.StartType != null)
            {
                switch (this.StartType.Value)
                {
                    case SilverlightStartType.ApplicationPackage:
                    case SilverlightStartType.OutOfBrowserApplicationPackage:
                        validator.RemoveError(nameof(this.RequestUrl));
                        validator.RemoveError(nameof(this.Asp));

                        // In project mode package errors are skipped; a null xapPathExists (check
                        // still pending) adds no error, only a confirmed false does.
                        if (String.IsNullOrEmpty(this.XapPath) && !this.IsProject)
                            validator.AddError(nameof(this.XapPath), "Silverlight package must be specified.");
                        else if (this.xapPathExists == false && !this.IsProject)
                            validator.AddError(nameof(this.XapPath), "Silverlight package cannot be found.");
                        break;
                    case SilverlightStartType.RequestUrl:
                        validator.RemoveError(nameof(this.XapPath));
                        validator.RemoveError(nameof(this.Asp));

                        if (String.IsNullOrEmpty(this.RequestUrl))
                            validator.AddError(nameof(this.RequestUrl), "Web page must be specified.");
                        break;
                    case SilverlightStartType.WebDevServer:
                        validator.RemoveError(nameof(this.XapPath));
                        validator.RemoveError(nameof(this.RequestUrl));
                        // Asp.Validate receives the committing flag, so its checks may differ
                        // between live validation and the final commit.
                        if (!this.Asp.Validate(validator.IsCommitting))
                        {
                            validator.AddError(nameof(this.Asp), "WebDevServer not correctly initialized.");
                        }
                        break;
                    default:
                        break;

                }
            }
            else
            {
                validator.AddError(nameof(this.StartType), "Must select how Silverlight application should be started.");
            }
        }

        /// <summary>
        /// A change of connection can move between the local and the remote Silverlight service, so
        /// the package is checked again on the new target.
        /// </summary>
        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            this.UpdateXap();
        }

        public override void Dispose()
        {
            base.Dispose();
            this.Asp.Dispose();
            // Cancelling lets the running check stop at its next token test instead of writing to
            // this disposed view model.
            if (this.xapOp != null)
            {
                this.xapOp.Cancel();
                this.xapOp = null;
            }
        }

        /// <summary>
        /// Restores the last profiling choices, replacing ones that cannot be used now. Example: a
        /// saved WebDevServer with no located web dev servers becomes ApplicationPackage; a saved
        /// IIS always becomes ApplicationPackage.
        /// </summary>
        private void Init()
        {
            SilverlightStartType startType = ProfilerHistories.LastSilverlightStartType;
            if (startType == SilverlightStartType.IIS)
                startType = SilverlightStartType.ApplicationPackage;

            if (ProfilerFolders.LocateWebDevServers().Length == 0 && startType == SilverlightStartType.WebDevServer)
                startType = SilverlightStartType.ApplicationPackage;

            bool outOfBrowser = false;

            // For backward compatibility, convert startType StandAlone to WebBrowser + outOfBrowser
            if (startType == SilverlightStartType.OutOfBrowserApplicationPackage)
            {
                startType = SilverlightStartType.ApplicationPackage;
                outOfBrowser = true;
            }

            this.StartType = startType;
            this.OutOfBrowser = outOfBrowser;
            this.Asp.BeginUpdate();
            Asp.WebDevVersion = ProfilerHistories.LastProfiledWebDevVersion;
            Asp.VirtualPath = ProfilerHistories.LastVirtualPath;
            this.Asp.EndUpdate();

            this.XapPaths = ProfilerHistories.XapFilesHistory.GetStrings();
            this.RequestUrls = ProfilerHistories.SilverlightPagesHistory.GetStrings();
            
            // Called directly so panel visibility matches StartType even when the assignment above
            // raised no change.
            this.UpdateStartTypePanels();
            this.UpdateXap();
        }

        /// <summary>
        /// A cancelled dialog (null or empty result) leaves XapPath as it was; a chosen file
        /// triggers OnXapPathChanged and a new check.
        /// </summary>
        public void BrowseXap()
        {
            string file = this.BrowseFile("Select Silverlight Package",
                this.XapPath, "Silverlight package files (*.xap)|*.xap");

            if (!String.IsNullOrEmpty(file))
            {
                this.XapPath = file;
            }
        }

        /// <summary>
        /// Lets a local HTML file stand in as the request URL; the chosen path is stored unchanged.
        /// </summary>
        public void BrowseUrl()
        {
            string file = this.BrowseFile("Select Silverlight Web Page",
                this.RequestUrl, "HTML Files (*.html,*.htm)|*.html;*.htm");

            if (!String.IsNullOrEmpty(file))
            {
                this.RequestUrl = file;
            }
        }

        /// <summary>
        /// Asp's operations count only for the web server modes; the package check is added
        /// whenever one is pending, whatever the start type.
        /// </summary>
        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            if (this.StartType == SilverlightStartType.WebDevServer ||
                this.StartType == SilverlightStartType.IISExpress ||
                this.StartType == SilverlightStartType.IIS)
            {
                IEnumerable<AsyncOp> aspAsyncOps = this.Asp.GetAsyncOps();
                if (aspAsyncOps != null)
                {
                    foreach (var op in aspAsyncOps)
                    {
                        asyncOps.Add(op);
                    }
                }
            }

            if (this.xapOp != null)
            {
                asyncOps.Add(this.xapOp);
            }
        }

        private void UpdateXap()
        {
            if (this.xapOp != null)
            {
                this.xapOp.Cancel();
            }

            // Resetting to null makes validation and CreateStartInfo treat the package as unknown
            // until the new check finishes.
            this.xapPathExists = null;

            var op = new OpInfo();
            
            this.xapOp = new AsyncOp(UpdateXap(op.CancellationToken), op);
            // The field is cleared once the operation reports a result, so AppendAsyncOps stops
            // listing it.
            this.xapOp.GetResult(res =>
            {
                if (res.HasResult)
                {
                    this.xapOp = null;
                }
            });
        }

        /// <summary>
        /// Without an agent connection the check runs locally; with a connection but no connector
        /// it returns null, and UpdateXap then leaves xapPathExists null.
        /// </summary>
        private async Task<IClientSilverlightService> GetSilverlightServiceAsync(CancellationToken cancellationToken)
        {
            if (this.AgentConnection == null)
                return new LocalClientSilverlightService();

            if (this.AgentConnector == null)
                return null;

            return await this.AgentConnector.GetSilverlightServiceAsync(cancellationToken);
        }

        /// <summary>
        /// The token is tested after each await so that a check superseded by a newer UpdateXap or
        /// by Dispose stops before writing any state.
        /// </summary>
        private async Task UpdateXap(CancellationToken token)
        {
            IClientSilverlightService slService = null; 

            // ConfigureAwait(true) resumes on the captured context, so the property writes below
            // happen where the view model's bindings expect them.
            slService = await this.GetSilverlightServiceAsync(token).ConfigureAwait(true);

            token.ThrowIfCancellationRequested();

            if (slService != null)
            {
                bool hasSlLauncher = await slService.GetIsSilverlightInstalled();

                token.ThrowIfCancellationRequested();

                this.m_hasSlLauncher = hasSlLauncher;

                SilverlightPackageInfo packageInfo = null;
                if (!String.IsNullOrEmpty(this.XapPath))
                {
                    packageInfo = await slService.GetSilverlightPackageInfo(this.XapPath);

                    token.ThrowIfCancellationRequested();
                }

                // An empty XapPath skips the query, leaves packageInfo null and so yields false.
                this.xapPathExists = (packageInfo != null);

                // Example: an out-of-browser-enabled package with no launcher gives EnableOob
                // false and forces OutOfBrowser false; with no package info, OutOfBrowser keeps
                // its value.
                this.EnableOob = packageInfo != null && packageInfo.OutOfBrowserEnabled && this.m_hasSlLauncher;
                if (!this.EnableOob && packageInfo != null)
                    this.OutOfBrowser = false;
            }
        }
    }
}
