/*
 * Starts an asynchronous snapshot collection with a caller-supplied description and collection
 * options. The operation is bound to a progress scope from the presenter's operations, and the
 * scope is disposed once binding is done.
 */
using System;
using GaltaVan.Profiler;

namespace ProfilerUi
{
    public abstract partial class ProfilerApplication
    {
        protected void CollectSnapshotFor(IMainPresenter activePresenter, string operationDescription,
            GaltaVan.Profiler.SnapshotCollection snapshotOptions,
            SnapshotKind kind)
        {
            ArgumentChecks.NotNull( activePresenter, "activePresenter" );
            ActiveSession session = activePresenter.Session as ActiveSession;
            // Unlike CollectPeakSnapshotFor, a non-active session counts as a caller error and
            // throws. The session's running state is not checked here, so callers filter on it
            // first.
            if (session == null)
                throw new InvalidOperationException("Can only collect a snapshot for an active session");
            using (SnapshotProgressScope scope = activePresenter.Operations.CreateAsyncOperationBinding(kind))
            {
                GaltaVan.Threading.AsyncOp asyncOp = session.CollectSnapshotAsync(
                    operationDescription,
                    snapshotOptions);
                scope.Bind(asyncOp, SnapshotPriority.Normal);
            }
        }
    }
}
