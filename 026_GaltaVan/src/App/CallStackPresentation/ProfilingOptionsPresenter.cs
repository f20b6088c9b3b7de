/*
 * Connects the profiling start page's view model to the profiler service. The constructor
 * subscribes to the view model's profile, file and update events and to the global edition-change
 * event, disables profiling types the current environment cannot support, and fills the
 * recent-files list. Profile requests are dispatched by profiling type to the matching service
 * call, and a selected file is opened or, for an empty path, replaced by a browse dialog. Edition
 * changes are posted through the service's sync invoker before the options are updated. Session
 * state is refreshed on construction, on activation and on session change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using ProfilerCore;

namespace App.CallStackPresentation
{
    internal sealed partial class ProfilingOptionsPresenter : PresenterBase
    {
        internal ProfilingOptionsPresenter(PresenterContext context, ProfilingViewModel viewModel)
            : base(context, viewModel.View)
        {
            m_viewModel = viewModel;
            m_viewModel.ProfileRequested += new EventHandler<ProfilingEventArgs>(OnProfileRequested);
            m_viewModel.FileSelected += new EventHandler<ProfilingPathEventArgs>(OnFileSelected);
            m_viewModel.ProfilingUpdated += new EventHandler<ProfilingUpdateEventArgs>(OnProfilingUpdated);
            // The event is static, so this presenter stays referenced until Dispose removes the
            // handler.
            ProfilerSettings.EditionChanged += new EventHandler(OnEditionChanged);
            // The event reports only later changes, so the current edition is applied once here.
            UpdateEditionOptions();

            // Browser-hosted WPF profiling is offered only when a presentation host is found; a
            // null or empty result disables it.
            if (string.IsNullOrEmpty(Service.RetrieveWpfPresentationHost()))
                m_viewModel.SetProfilingTypeEnabled(ProfilingType.WpfBrowserApplication, false);

            // The next two profiling types depend on capability flags of the context's service
            // rather than on the edition.
            if (!context.Service.CanProfileSilverlight)
                m_viewModel.SetProfilingTypeEnabled(ProfilingType.Silverlight, false);

            if (!context.Service.CanProfileWinStore)
                m_viewModel.SetProfilingTypeEnabled(ProfilingType.WindowsStoreApp, false);

            m_viewModel.IsVisualStudio = Service.IsVisualStudio;
            LoadRecentFiles();
            m_viewModel.SetEnvironment(AppEnvironment.GetCurrent());
            UpdateSessionState();
        }

        private void LoadRecentFiles()
        {
            string[] fileNames = RecentFiles.Default.GetStrings(false);
            List<RecentFileItem> items = new List<RecentFileItem>();
            foreach (string fileName in fileNames)
            {
                // Path parsing can throw on a malformed stored name; non-fatal exceptions just
                // skip that entry, fatal ones are rethrown.
                try
                {
                    string name = Path.GetFileNameWithoutExtension(fileName);
                    // An entry with no file-name part, such as a path ending in a separator, is
                    // dropped and does not count toward the limit.
                    if (name.Length > 0)
                        items.Add(new RecentFileItem(name, fileName));

                    // The check runs after adding, so at most three recent files are listed; e.g.
                    // with five valid entries only the first three are kept.
                    if (items.Count >= 3)
                        break;
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }

            // This trailing entry's empty path is what OnFileSelected treats as a browse request.
            items.Add(new RecentFileItem("Browse...", ""));
            m_viewModel.SetRecentFiles(items.ToArray());
        }

        private void OnEditionChanged(object sender, EventArgs e)
        {
            // Posted asynchronously, so the view model is updated on the invoker's thread and not
            // on the thread that raised the event.
            Service.SyncInvoker.BeginInvoke(new MethodInvoker(UpdateEditionOptions), null);
        }

        private void UpdateEditionOptions()
        {
            // Standard edition turns off memory dump import and attach-to-process and changes the
            // caption; every other edition turns them back on.
            if (ProfilerSettings.Edition == ProfilerEdition.Standard)
            {
                m_viewModel.SetProfilingTypeEnabled(ProfilingType.ImportMemoryDump, false);
                m_viewModel.SetProfilingTypeEnabled(ProfilingType.AttachToProcess, false);
                m_viewModel.ProductionProfilingCaption = "Production code profiling (Professional edition only)";
                return;
            }

            m_viewModel.SetProfilingTypeEnabled(ProfilingType.ImportMemoryDump, true);
            m_viewModel.SetProfilingTypeEnabled(ProfilingType.AttachToProcess, true);
            m_viewModel.ProductionProfilingCaption = "Production code profiling";
        }

        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            UpdateSessionState();
        }

        protected internal override void OnActivated()
        {
            base.OnActivated();
            UpdateSessionState();
        }

        public override void Dispose()
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            ProfilerSettings.EditionChanged -= new EventHandler(OnEditionChanged);
            base.Dispose();
        }

        private void OnFileSelected(object sender, ProfilingPathEventArgs e)
        {
            // An empty path comes from the trailing browse entry built in LoadRecentFiles.
            if (string.IsNullOrEmpty(e.Path))
            {
                Service.BrowseForFile(Context);
                return;
            }

            Service.OpenFile(Context, e.Path);
        }

        private void OnProfileRequested(object sender, ProfilingEventArgs e)
        {
            PresenterContext context = Context;
            ProfilerService service = context.Service;
            // A profiling type with no case here falls through and the request is ignored.
            switch (e.ProfilingType)
            {
                case ProfilingType.Application:
                    service.ProfileApplication(context);
                    return;
                // All three ASP.NET variants go to the same service call.
                case ProfilingType.AspNet:
                case ProfilingType.AspNetIis:
                case ProfilingType.AspNetIisExpress:
                    service.ProfileAspNet(Context);
                    return;
                case ProfilingType.Silverlight:
                    service.ProfileSilverlight(Context);
                    return;
                case ProfilingType.WpfBrowserApplication:
                    service.ProfileWpfBrowserApplication(Context);
                    return;
                case ProfilingType.AttachToProcess:
                    service.AttachToProcess(context);
                    return;
                case ProfilingType.ImportMemoryDump:
                    service.ImportMemoryDump(Context, true);
                    return;
                case ProfilingType.WindowsStoreApp:
                    service.ProfileWindowsStoreApp(Context);
                    return;
                case ProfilingType.VisualStudioProject:
                    service.StartProfiling(Context, ProfilingType.VisualStudioProject, "Profile Visual Studio StartUp Project");
                    return;
            }
        }

        private void OnProfilingUpdated(object sender, ProfilingUpdateEventArgs e)
        {
            PresenterContext context = Context;
            ProfilerService service = context.Service;
            service.ApplyProfilingUpdate(context, e.Options);
        }
    }
}
