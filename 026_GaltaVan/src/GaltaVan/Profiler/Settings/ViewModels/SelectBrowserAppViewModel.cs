using System.Collections.Generic;
using System.Runtime.Serialization;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan;
using GaltaVan.ComponentModel;
#if !SILVERLIGHT
using GaltaVan.Diagnostics;
#endif
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    [DataContract(IsReference = true)]
    public class SelectBrowserAppViewModel : ProcessSelectionViewModel
    {
        protected SelectBrowserAppViewModel(RemoteAgentSelectionViewModel remoteAgentSelector)
            : base(remoteAgentSelector)
        {
            var history = ProfilerHistories.WpfBrowserAppsHistory;
            this.BrowserAppPathItems = history.GetStrings(false);

            if (!this.IsProject && !history.MostRecentIsEmpty)
                this.BrowserAppPath = this.BrowserAppPathItems[0];
        }

        internal static SelectBrowserAppViewModel Create(RemoteAgentSelectionViewModel remoteAgentSelector)
        {
            return ViewModelSource.Factory(
                (RemoteAgentSelectionViewModel rmp) => new SelectBrowserAppViewModel(rmp))(remoteAgentSelector);
        }

        [DataMember]
        public virtual string BrowserAppPath { get; set; }

        public virtual string[] BrowserAppPathItems { get; protected set;}

        public override ProfileProcessStartInfo CreateStartInfo()
        {
            if (string.IsNullOrEmpty(this.BrowserAppPath))
                return null;

            return new ProfileProcessStartInfo(ProfilingType.WpfBrowserApplication, this.BrowserAppPath);
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);
            validator.UpdateError("BrowserAppPath", !string.IsNullOrEmpty(this.BrowserAppPath), "Path to XAML browser app must be specified.");
        }

        public void BrowseBrowserApp()
        {
            string path = this.BrowseFile("Select WPF Browser App", this.BrowserAppPath, "WPF browser app (*.xbap)|*.xbap");

            if (!string.IsNullOrEmpty(path))
            {
                this.BrowserAppPath = path;
            }
        }

        public bool CanBrowseExecutable()
        {
            if (this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector?.FileBrowserService != null;
            }
            else
            {
                return this.OpenFileDialogService != null;
            }
        }

        protected void OnExecutablePathChanged()
        {
            this.UpdateFileExists(false);
        }

        private AsyncOp<bool?> fileExistsOp;
        private bool? fileExists;

        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            if (this.fileExistsOp != null)
                asyncOps.Add(this.fileExistsOp);
        }

        private void UpdateFileExists(bool clearIfNotExists)
        {
            if (this.fileExistsOp != null)
                this.fileExistsOp.Cancel();

            this.fileExists = null;
            this.fileExistsOp = this.FileExists(this.BrowserAppPath);
            this.fileExistsOp.GetResult((res) =>
            {
                if (res.HasResult)
                {
                    this.fileExistsOp = null;
                    this.fileExists = res.Result;

                    if (clearIfNotExists && res.Result == false)
                    {
                        this.BrowserAppPath = string.Empty;
                    }
                }
            });
        }

        public override void InitFromStartInfo(ProfileProcessStartInfo startInfo)
        {
            if (startInfo.ProfilingType == ProfilingType.WpfBrowserApplication)
            {
                this.BrowserAppPath = startInfo.ProgramPath;
            }
        }
    }
}
