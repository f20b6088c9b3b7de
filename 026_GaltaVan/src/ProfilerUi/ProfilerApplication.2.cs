/*
 * Starts asynchronous peak-snapshot collection for a presenter's session and attaches the
 * resulting operation to a progress scope taken from the presenter's operations.
 */
using GaltaVan.Profiler;

namespace ProfilerUi
{
    public partial class ProfilerApplication
    {
        protected void CollectPeakSnapshotFor(
            IMainPresenter activePresenter,
            SnapshotKind kind)
        {
            ArgumentChecks.NotNull( activePresenter, "activePresenter" );
            ActiveSession session = activePresenter.Session as ActiveSession;
            // A missing, non-active or non-running session returns quietly instead of throwing.
            if (session == null || session.State != ActiveSessionState.Running)
                return;
            // Bind runs inside the using block, so the scope is disposed only after the operation
            // has been attached to it.
            using (SnapshotProgressScope scope = activePresenter.Operations.CreateAsyncOperationBinding(
                kind ) )
            {
                GaltaVan.Threading.AsyncOp asyncOp = session.CollectPendingPeakSnapshotAsync();
                scope.Bind(asyncOp, SnapshotPriority.Normal);
            }
        }
    }
}
