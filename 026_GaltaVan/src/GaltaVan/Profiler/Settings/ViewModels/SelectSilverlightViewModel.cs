/*
 * Lets the user choose how a Silverlight application is started for profiling: from a package
 * (optionally out of browser), from a request URL, or through a web server handled by the nested
 * Asp view model. StartType decides which panel is visible, which fields are validated and what
 * CreateStartInfo builds. Init restores the last choices from ProfilerHistories and then starts a
 * background package check. Changing XapPath or the connection state repeats that check. Each
 * check cancels the previous one, is kept in xapOp so AppendAsyncOps can report it, and sets
 * xapPathExists, EnableOob and OutOfBrowser from the package info it gets back.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class SelectSilverlightViewModel : ProcessSelectionViewModel
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("-GaltaVan.Profiler.Settings.ViewModels.SelectSilverlightViewModel");
        /// <summary>
        /// Whether the Silverlight service reported Silverlight as installed. Out-of-browser is
        /// only enabled when this is true and the package allows it.
        /// </summary>
        private bool m_hasSlLauncher;
        /// <summary>
        /// Null before a check finishes, and again whenever a new check starts. True when package
        /// info was found; false when it was not found or XapPath is empty. Stays null if no
        /// Silverlight service could be obtained.
        /// </summary>
        private bool? xapPathExists;
        /// <summary>
        /// The package check that is currently running. It is cancelled when a new check starts and
        /// on Dispose.
        /// </summary>
        private AsyncOp xapOp;

        public SelectSilverlightViewModel( RemoteAgentSelectionViewModel remoteAgentSelector )
            : base( remoteAgentSelector )
        {
            this.Asp = AspViewModel.Create(this.RemoteAgentSelector);
            this.Asp.SetParentViewModel(this);

            // Init must run after Asp exists, because it writes the remembered web server settings
            // into Asp.
            this.Init();
        }

        internal static SelectSilverlightViewModel Create(RemoteAgentSelectionViewModel remoteAgentSelector)
        {
            // Building through ViewModelSource.Factory produces the DevExpress POCO subclass, so
            // the virtual properties raise change notifications and call the matching On...Changed
            // methods.
            return ViewModelSource.Factory((RemoteAgentSelectionViewModel rmp) => new SelectSilverlightViewModel(rmp))(remoteAgentSelector);
        }

        public AspViewModel Asp
        {
            get;
            private set;
        }

        public virtual bool AspPanelVisible
        {
            get;
            protected set;
        }

        public virtual bool XapPanelVisible
        {
            get;
            protected set;
        }

        public virtual bool UrlPanelVisible
        {
            get;
            protected set;
        }

        public virtual string XapPath
        {
            get;
            set;
        }

        public virtual string[] XapPaths
        {
            get;
            protected set;
        }

        public virtual string RequestUrl
        {
            get;
            set;
        }

        public virtual string[] RequestUrls
        {
            get;
            protected set;
        }

        public virtual bool OutOfBrowser
        {
            get;
            set;
        }

        public virtual bool EnableOob
        {
            get;
            set;
        }

        public virtual SilverlightStartType? StartType
        {
            get;
            set;
        }

        [ServicePropertyAttribute(Key = "xapOpenFileDialogService")]
        protected IOpenFileDialogService XapOpenFileDialogService
        {
            get { return null; }
        }

        public void OnStartTypeChanged()
        {
            // Asp.UseWebDev becomes true only for WebDevServer, so choosing IISExpress or IIS
            // switches it off.
            this.UpdateStartTypePanels();
            this.Asp.UseWebDev = this.StartType == SilverlightStartType.WebDevServer;
        }

        protected void OnXapPathChanged()
        {
            // Every path change starts a new existence check and cancels the one still running.
            this.UpdateXap();
        }

        /// <summary>
        /// Exactly one panel is visible for a chosen type. With no StartType, or with IISExpress
        /// or IIS, all three are hidden.
        /// </summary>
        private void UpdateStartTypePanels()
        {
            bool xapVisible = false;
            bool urlVisible = false;
            bool aspVisible = false;
            if( StartType.HasValue )
            {
                switch( StartType.Value )
                {
                    case SilverlightStartType.ApplicationPackage:
                    case SilverlightStartType.OutOfBrowserApplicationPackage:
                        xapVisible = true;
                        break;
                    case SilverlightStartType.RequestUrl:
                        urlVisible = true;
                        break;
                    case SilverlightStartType.WebDevServer:
                        aspVisible = true;
                        break;
                }
            }

            this.XapPanelVisible = xapVisible;
            this.UrlPanelVisible = urlVisible;
            this.AspPanelVisible = aspVisible;
        }

        /// <summary>
        /// Returns null when no type is chosen or the chosen type's input is not ready. Example:
        /// with StartType ApplicationPackage, OutOfBrowser true and a confirmed path, the result
        /// carries OutOfBrowserApplicationPackage.
        /// </summary>
        public override ProfileProcessStartInfo CreateStartInfo()
        {
            if (!this.StartType.HasValue)
                return null;

            ProfileProcessStartInfo startInfo = null;
            switch( this.StartType.Value )
            {
                case SilverlightStartType.ApplicationPackage:
                case SilverlightStartType.OutOfBrowserApplicationPackage:
                    // Compared with true, so a pending check (null) also yields no start info.
                    if (this.xapPathExists == true)
                    {
                        startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, this.XapPath);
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
                    if( !string.IsNullOrEmpty( this.RequestUrl ) )
                    {
                        // The target is given by RequestUrl, so the path argument is left empty.
                        startInfo = new ProfileProcessStartInfo( ProfilingType.Silverlight, "" );
                        startInfo.SilverlightStartType = SilverlightStartType.RequestUrl;
                        startInfo.RequestUrl = this.RequestUrl;
                    }

                    break;
                case SilverlightStartType.IISExpress:
                case SilverlightStartType.WebDevServer:
                case SilverlightStartType.IIS:
                    startInfo = this.Asp.CreateStartInfo(true);
                    break;
                default:
                    // Reached for any enum value not listed above.
                    throw new InvalidOperationException("Unexpected StartType");
            }

            return startInfo;
        }

        public override void InitFromStartInfo(ProfileProcessStartInfo startInfo)
        {
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // Reports an error while no start type is chosen.
            validator.UpdateError("StartType", this.StartType.HasValue, "Must select how Silverlight application should be started.");

            if (this.StartType.HasValue)
            {
                switch (this.StartType.Value)
                {
                    case SilverlightStartType.ApplicationPackage:
                    case SilverlightStartType.OutOfBrowserApplicationPackage:
                        // Two rules share the XapPath key: one requires a path unless IsProject is
                        // set, the other applies only once a check has reported the file as
                        // missing.
                        validator.UpdateError("XapPath",
                            (!string.IsNullOrEmpty(this.XapPath)|| this.IsProject),
                            "Silverlight package must be specified.");

                        validator.UpdateError("XapPath",
                            (string.IsNullOrEmpty(this.XapPath) || this.IsProject || this.xapPathExists != false),
                            "Silverlight package cannot be found.");

                        // Errors on fields that belong to other start types are cleared, so
                        // switching type leaves no stale error behind.
                        validator.UpdateError("RequestUrl", true, null);
                        validator.UpdateError("Asp", true, null);

                        break;
                    case SilverlightStartType.RequestUrl:
                        validator.UpdateError("RequestUrl",
                            !string.IsNullOrEmpty(this.RequestUrl),
                            "Web page must be specified.");

                        validator.UpdateError("XapPath", true, null);
                        validator.UpdateError("Asp", true, null);
                        break;
                    case SilverlightStartType.IISExpress:
                    case SilverlightStartType.WebDevServer:
                    case SilverlightStartType.IIS:
                        validator.UpdateError("Asp",
                            Asp.Validate(validator.IsCommitting, null),
                            "Web server not correctly initialized.");

                        validator.UpdateError("RequestUrl", true, null);
                        validator.UpdateError("XapPath", true, null);
                        break;
                }
            }
        }

        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            // A connection change can switch between the local and the remote Silverlight service,
            // so the package is checked again.
            this.UpdateXap();
        }

        public override void Dispose()
        {
            base.Dispose();
            this.Asp.Dispose();

            // A package check still running is cancelled so it stops before writing its results.
            if( this.xapOp != null )
            {
                this.xapOp.Cancel();
                this.xapOp = null;
            }
        }

        private void Init()
        {
            // The remembered start type is adjusted before use. IIS is never restored
            // directly, and WebDevServer is dropped when no web development server is installed.
            SilverlightStartType startType = ProfilerHistories.LastSilverlightStartType;
            if (startType == SilverlightStartType.IIS)
                startType = SilverlightStartType.ApplicationPackage;

            if (ProfilerFolders.LocateWebDevServers().Length == 0 && startType == SilverlightStartType.WebDevServer)
                startType = SilverlightStartType.ApplicationPackage;

            bool outOfBrowser = false;
            // OutOfBrowserApplicationPackage is not shown as its own choice. It becomes ApplicationPackage with
            // OutOfBrowser set, and CreateStartInfo maps it back the same way.
            if (startType == SilverlightStartType.OutOfBrowserApplicationPackage)
            {
                startType = SilverlightStartType.ApplicationPackage;
                outOfBrowser = true;
            }

            this.StartType = startType;
            this.OutOfBrowser = outOfBrowser;
            this.Asp.BeginUpdate();
            this.Asp.WebDevVersion = ProfilerHistories.LastProfiledWebDevVersion;
            this.Asp.VirtualPath = ProfilerHistories.LastVirtualPath;
            this.Asp.EndUpdate();
            this.XapPaths = ProfilerHistories.XapFilesHistory.GetStrings(false);
            this.RequestUrls = ProfilerHistories.SilverlightPagesHistory.GetStrings(false);
            // Panels and the package check are refreshed here so the initial view matches the
            // restored values.
            this.UpdateStartTypePanels();
            this.UpdateXap();
        }

        public void BrowseXap()
        {
            string path = this.BrowseFile("Select Silverlight Package", this.XapPath, "Silverlight package files (*.xap)|*.xap");

            // A null or empty result leaves the current path as it was.
            if (!string.IsNullOrEmpty(path))
                this.XapPath = path;
        }

        public void BrowseUrl()
        {
            // Browses with the current RequestUrl as the starting value and accepts HTML files.
            string path = this.BrowseFile("Select Silverlight Web Page", this.RequestUrl, "HTML Files (*.html,*.htm)|*.html;*.htm");

            if (!string.IsNullOrEmpty(path))
                this.RequestUrl = path;
        }

        /// <summary>
        /// Asp operations are added only for the three web server start types. A pending package
        /// check is added for every start type.
        /// </summary>
        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            if (this.StartType == SilverlightStartType.WebDevServer
                || this.StartType == SilverlightStartType.IISExpress
                || this.StartType == SilverlightStartType.IIS
                )
            {
                IEnumerable<AsyncOp> aspOps = this.Asp.GetAsyncOps();
                if (aspOps != null)
                {
                    foreach (AsyncOp op in aspOps)
                    {
                        asyncOps.Add(op);
                    }
                }
            }

            if (this.xapOp != null)
                asyncOps.Add(this.xapOp);
        }

        private void UpdateXap()
        {
            if (this.xapOp != null)
            {
                // Cancelling the previous check keeps a result for an older path from overwriting
                // the new one.
                this.xapOp.Cancel();
            }

            // Reset before the new check starts, so CreateStartInfo refuses a package start until
            // the new result arrives.
            this.xapPathExists = null;
            OpInfo asyncOp = new OpInfo();
            var getXapInfoTask = this.xapOp = new AsyncOp(
                this.UpdateXap(asyncOp.CancellationToken), asyncOp);

            // xapOp is cleared only when the operation completes with a result.
            getXapInfoTask.GetResult(res =>
            {
                if (res.HasResult)
                {
                    this.xapOp = null;
                }
            });
        }

        private async Task<IClientSilverlightService> GetSilverlightServiceAsync(CancellationToken cancellationToken)
        {
            // With no agent connection the local service is used. With a connection but no
            // connector, null is returned and the check writes nothing.
            if (this.AgentConnection == null)
                return new LocalClientSilverlightService();

            if (this.AgentConnector == null)
                return null;

            return await this.AgentConnector.GetSilverlightServiceAsync(cancellationToken);
        }

        /// <summary>
        /// After each await the token is checked, so a superseded check stops before touching any
        /// field.
        /// </summary>
        private async Task UpdateXap(CancellationToken token)
        {
            var slService = await this.GetSilverlightServiceAsync(token);

            token.ThrowIfCancellationRequested();
            if (slService != null)
            {
                bool hasLauncher = await slService.GetIsSilverlightInstalled();
                token.ThrowIfCancellationRequested();

                this.m_hasSlLauncher = hasLauncher;

                SilverlightPackageInfo xapInfo = null;
                if (!string.IsNullOrEmpty(this.XapPath))
                {
                    xapInfo = await slService.GetSilverlightPackageInfo(this.XapPath);
                    token.ThrowIfCancellationRequested();
                }

                // An empty XapPath skips the lookup and therefore sets this to false.
                this.xapPathExists = xapInfo != null;

                // Example: a package that allows out-of-browser on a machine without the launcher
                // gives EnableOob false.
                this.EnableOob = xapInfo != null && xapInfo.OutOfBrowserEnabled && this.m_hasSlLauncher;

                // OutOfBrowser is reset only when package info was found and out-of-browser is not
                // possible. A missing package leaves the user's choice as it was.
                if( !this.EnableOob && xapInfo != null )
                {
                    this.OutOfBrowser = false;
                }
            }
        }
    }
}
