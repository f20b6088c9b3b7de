/*
 * Attaches the profiler to an existing process or memory dump chosen in an attach-mode
 * ProfileApplicationDialog. For dump files it first confirms that matching debugging tools are
 * available. Only then does it create the session for the target view, under that view's presenter
 * lock.
 */
namespace ProfilerUi
{
    using GaltaVan.Profiler;

    partial class ProfilerApplication
    {
        public override void AttachToProcess(j.ComparisonOptions usedView)
        {

            if ( !CanStartSession(usedView) )
                return; // Already an active session we cannot change

            using (ProfileApplicationDialog ctrl = new ProfileApplicationDialog(ProfilingType.AttachToProcess))
            {
                ctrl.Text = "Attach to Process";
                ctrl.Running = false;
                ctrl.Application = this;
                ctrl.Context = this.HelpProvider;
                if (ctrl.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    ProfileProcessStartInfo tmpStartInfo = ctrl.StartInfo;
                    // The bitness of the selected ProcessId is used for both ValidateAttachTo
                    // flags. With both true on a 64-bit OS the 64-bit tools folder is checked;
                    // with both false only the 32-bit tools are looked up.
                    bool is64Bit = GaltaVan.Diagnostics.ProcessInfo.Is64BitProcess(tmpStartInfo.ProcessId);
                    // Only DumpFile attaches are validated. A false result leaves without creating
                    // a session, and the dialog is still disposed by the using block.
                    if (tmpStartInfo.AttachType == AttachType.DumpFile &&
                            !ValidateAttachTo(is64Bit, is64Bit))
                        return;

                    IMainPresenter result = GetResultView(usedView);
                    ActiveSession session;
                    using (result.Operations.PresenterLock())
                    {
                        // Symbol loading is passed as a literal false here, whereas the other
                        // starters consult GetLoadSymbols.
                        session = CreateSession(
                            ctrl.Project,
                            tmpStartInfo,
                            ctrl.Settings,
                            ctrl.DataCollectionRules,
                            result.Presenter,
                            false);
                    }
                    // The local session reference is released in finally whether or not
                    // NewSessionCreated succeeds.
                    try
                    {
                        result.NewSessionCreated();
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
