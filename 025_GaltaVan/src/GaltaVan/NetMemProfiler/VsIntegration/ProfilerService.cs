using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The profiler service that the package provides to other extensions (IProfilerService): they
    /// create a session whose processes join it through its environment variables, and stop it
    /// when they are done. Sessions are created and stopped by the package's application.
    /// </summary>
    internal sealed class ProfilerService : IProfilerService
    {
        private readonly VsProfilerApplication application;
        private readonly ISessionFileManager sessionFileManager;

        internal ProfilerService(VsProfilerApplication application, ISessionFileManager sessionFileManager)
        {
            this.application = application;
            this.sessionFileManager = sessionFileManager;
        }

        /// <summary>
        /// The profiler can be used once the application has started, which it does only when the
        /// licence check passes.
        /// </summary>
        public bool IsProfilerAvailable => this.application.DoInitialize();

        public bool CanCreateSession => this.IsProfilerAvailable && this.application.CanCreateSession(null);

        /// <summary>
        /// Starts a session named title that waits for the processes started with its environment
        /// variables; the view is made and shown as documentCreateAction says. Throws when no
        /// session can be created, or when it cannot be started.
        /// </summary>
        public async Task<SessionInformation> CreateSessionAsync(string title, SessionCreateAction documentCreateAction)
        {
            if (!this.CanCreateSession)
                throw new InvalidOperationException("A profiler session cannot be created now.");

            var presenter = documentCreateAction == SessionCreateAction.None
                ? null : (ProfilerMainPresenter)this.application.CreateView(documentCreateAction == SessionCreateAction.CreateAndShow);
            var startInfo = new ProfileProcessStartInfo(ProfilingType.TestRunner, title ?? "Profiler session");

            ActiveSession session = this.application.CreateLocalSession(this.application.ActiveProject, startInfo, null, null, null,
                presenter != null ? presenter.Comparison : this.application.CreateComparison(), true);
            try
            {
                if (presenter != null)
                    session.SessionCallbacks = presenter.CreateSessionCallbacks();
                // The session keeps running until the caller stops it.
                session.AutoStop = false;
                await session.StartAsync(TimeSpan.MaxValue, new OpInfo().Token);
                if (presenter != null)
                    await presenter.TaskScheduler.EventInvoker.AwaitPendingActionsAsync();

                var environment = new Dictionary<string, string>();
                IDictionary<string, string> profilerEnvironment = session.GetProfilerEnvironment(session.StartInfo);
                if (profilerEnvironment != null)
                {
                    foreach (KeyValuePair<string, string> variable in profilerEnvironment)
                        environment.Add(variable.Key, variable.Value);
                }

                return new SessionInformation(new GaltaVan.Profiler.VsIntegration.SessionId(session.Id.ToString()),
                    new ReadOnlyDictionary<string, string>(environment));
            }
            finally
            {
                session.Release();
            }
        }

        /// <summary>
        /// Whether the session is still running (not stopped, nor ended by its processes).
        /// </summary>
        public bool IsSessionAvailable(GaltaVan.Profiler.VsIntegration.SessionId sessionId)
        {
            ActiveSession session = this.FindSession(sessionId);
            return session != null && session.State != ActiveSessionState.Stopped;
        }

        /// <summary>
        /// Stops the session, through its view when it has one, and closes the view as
        /// documentCloseAction says: never, when the session has no snapshots, or always. An
        /// unknown session is ignored.
        /// </summary>
        public Task StopSessionAsync(GaltaVan.Profiler.VsIntegration.SessionId sessionId, SessionCloseAction documentCloseAction)
        {
            ActiveSession session = this.FindSession(sessionId);
            return session != null ? this.StopSessionAsync(session, documentCloseAction) : Task.CompletedTask;
        }

        private async Task StopSessionAsync(ActiveSession session, SessionCloseAction documentCloseAction)
        {
            ProfilerMainPresenter presenter = this.application.GetAllPresenters().OfType<ProfilerMainPresenter>()
                .FirstOrDefault(p => p.Session == session);
            // Through the view's scheduler, as its own Stop: after the view's active task, on its thread.
            if (presenter != null)
                await presenter.TaskScheduler.QueueSessionActionIfNecessaryAsync(() => presenter.StopProfilerAsync(ProfilerStop.Default));
            else
                await session.StopAsync().Task;

            bool close = documentCloseAction == SessionCloseAction.Always
                || (documentCloseAction == SessionCloseAction.WhenEmpty && session.SessionFile.GetSnapshotHeaders().Length == 0);
            if (close && presenter != null)
                this.CloseView(presenter);
        }

        private ActiveSession FindSession(GaltaVan.Profiler.VsIntegration.SessionId sessionId)
        {
            return this.sessionFileManager.GetActiveSession(new GaltaVan.Profiler.SessionId(sessionId.ToString()));
        }

        /// <summary>
        /// Closes the document window of the view; the view itself asks whether it may close.
        /// </summary>
        private void CloseView(ProfilerMainPresenter presenter)
        {
            EnvDTE.Documents documents = this.application.Package.DTE.Documents;
            for (int docIx = 1, docCount = documents.Count; docIx <= docCount; docIx++)
            {
                EnvDTE.Document doc = documents.Item(docIx);
                if (doc.ActiveWindow != null && doc.ActiveWindow.Object is EditorPane2 pane && pane.MainPresenter == presenter)
                {
                    doc.Close(EnvDTE.vsSaveChanges.vsSaveChangesNo);
                    return;
                }
            }
        }
    }
}
