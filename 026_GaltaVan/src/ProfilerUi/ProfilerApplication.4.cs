/*
 * Runs the WPF browser-application profiling flow. It uses the same guard, dialog, locked
 * creation, notification and release sequence as the other starters. It also records the folder of
 * the profiled program in AppPaths.WpfBrowserAppDirectory before the view is notified.
 */
using System.Windows.Forms;
using GaltaVan.Profiler;
using System.IO;

namespace ProfilerUi
{
    partial class ProfilerApplication
    {
        /// <summary>
        /// Start the profiling of a WPF Browser application.
        /// </summary>
        public override void ProfileWpfBrowserApp(j.ComparisonOptions usedView)
        {
            if (!CanStartSession(usedView))
                return; // Already an active session we cannot change

            using (ProfileApplicationDialog ctrl = new ProfileApplicationDialog(ProfilingType.WpfBrowserApp))
            {
                ctrl.Text = "Profile WPF Browser Application";
                ctrl.Running = false;
                ctrl.Application = this;
                ctrl.Context = this.HelpProvider;
                if (ctrl.ShowDialog(TopLevelWindow) == DialogResult.OK)
                {
                    IMainPresenter resultView = GetResultView(usedView);
                    SessionSettings settings = ctrl.Settings;
                    ActiveSession session;
                    using (resultView.Operations.PresenterLock())
                    {
                        // settings is the same object as ctrl.Settings; it is read once above and
                        // also passed to GetLoadSymbols.
                        session = CreateSession(
                            ctrl.Project,
                            ctrl.StartInfo,
                            settings,
                            ctrl.DataCollectionRules,
                            resultView.Presenter,
                            GetLoadSymbols(settings));
                    }
                    try
                    {
                        // Any failure while deriving or storing the folder, such as a ProgramPath
                        // that GetDirectoryName rejects, is swallowed. Recording the folder
                        // therefore never prevents the new session from being announced.
                        try
                        {
                            // GetDirectoryName strips the file name, e.g. a ProgramPath of
                            // Apps\Client.exe stores Apps.
                            AppPaths.WpfBrowserAppDirectory = Path.GetDirectoryName(session.StartInfo.ProgramPath);
                        }
                        catch
                        {
                        }
                        resultView.NewSessionCreated();
                    }
                    finally
                    {
                        // Released in finally so the local reference is dropped even if the folder
                        // update or NewSessionCreated throws.
                        session.Release();
                    }
                }
            }
        }
    }
}
