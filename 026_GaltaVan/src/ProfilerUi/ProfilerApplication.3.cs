/*
 * Runs the Silverlight profiling flow. Once CanStartSession passes, a ProfileApplicationDialog
 * preset for Silverlight collects the project, start info, settings and data-collection rules. On
 * OK, a session is created under the target presenter's lock, the view is told about it, and the
 * local session reference is then released.
 */
using GaltaVan.Profiler;
using System.Windows.Forms;

namespace ProfilerUi
{
    partial class ProfilerApplication
    {
        /// <summary>
        /// Start the profiling of a Silverlight application.
        /// </summary>
        public override void ProfileSilverlightApp(j.ComparisonOptions usedView)
        {
            if (!CanStartSession(usedView))
                return; // Already an active session we cannot change

            // The dialog is disposed when this block ends, so every value it supplies is read
            // before then.
            using (ProfileApplicationDialog ctrl = new ProfileApplicationDialog(ProfilingType.Silverlight))
            {
                ctrl.Text = "Profile Silverlight Application";
                ctrl.Running = false;
                ctrl.Application = this;
                ctrl.Context = this.HelpProvider;
                if (ctrl.ShowDialog(TopLevelWindow) == DialogResult.OK)
                {
                    // GetResultView runs only after OK and throws InvalidOperationException if the
                    // resolved view cannot take a new primary session.
                    IMainPresenter resultView = GetResultView(usedView);
                    SessionSettings settings = ctrl.Settings;
                    ActiveSession session;
                    // The session is created while the presenter lock is held; NewSessionCreated
                    // runs only after the lock is released.
                    using (resultView.Operations.PresenterLock())
                    {
                        session = CreateSession(
                            ctrl.Project,
                            ctrl.StartInfo,
                            ctrl.Settings,
                            ctrl.DataCollectionRules,
                            resultView.Presenter,
                            GetLoadSymbols(settings));
                    }

                    // Release sits in finally, so the reference returned by CreateSession is
                    // dropped even when NewSessionCreated throws.
                    try
                    {
                        resultView.NewSessionCreated();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }
    }
}
