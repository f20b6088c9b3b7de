/*
 * Exposes the session browser's context view, view host and session source, and refreshes the
 * session info after the base handles a session change. It forwards execution-context filter,
 * resource viewer and selected-type changes to their views. Dispose detaches those three handlers
 * after disposing the base.
 */
using System;

namespace Profiler.Views
{
    internal sealed partial class SessionBrowserPresenter : PresenterBase, ISessionBrowserView, IComparisonView, IDisposable
    {
        public ExecutionContextView Context
        {
            get
            {
                return contextView;
            }
        }

        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            UpdateSessionInfo();
        }

        private void profile_ExecutionContextFilterChanged(object sender, EventArgs e)
        {
            // The filter is copied from the model on every change notification.
            contextView.ExecutionContextFilter = profileModel.ExecutionContextFilter;
        }

        public override void Dispose()
        {
            base.Dispose();
            // A newly created delegate still detaches the earlier subscription, because delegate
            // equality compares the target and the method.
            profileModel.ExecutionContextFilterChanged -= new EventHandler(profile_ExecutionContextFilterChanged);
            ResourceViewer.Changed -= new EventHandler(this.resourceViewer_Changed);
            selectedType.Changed -= new EventHandler(selectedType_Changed);
        }

        private void resourceViewer_Changed(object sender, EventArgs e)
        {
            viewUpdater.UpdateResourceViewer(ResourceViewer);
        }

        private void selectedType_Changed(object sender, EventArgs e)
        {
            viewUpdater.UpdateSelectedType(selectedType);
        }

        public IViewHost ViewHost
        {
            get
            {
                return this.viewHost;
            }
        }

        public ISessionSource SessionSource
        {
            get
            {
                return sessionSource;
            }
        }
    }
}
