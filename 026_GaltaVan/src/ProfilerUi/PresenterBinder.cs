/*
 * Keeps a descriptor list over the session context's collected items and hands it to a real-time
 * data adapter. Session changes and restarts rebuild the list, and data changes are forwarded to
 * the adapter together with the current collected items.
 */
namespace ProfilerUi
{
    using System;

    /// <summary>
    /// Binds the collected types and resources of a real-time session to a data adapter.
    /// </summary>
    internal sealed partial class PresenterBinder : BrowserBase, j.IChildModel, j.IBrowserPresenter, IDisposable
    {
        internal PresenterBinder(RealTimeSessionController controller, IRealTimeDataAdapter adapter, ProcessingHost.DetailsSource detailsSource)
            : base(((BrowserBase)controller).Host, detailsSource)
        {
            this.sessionContext = controller.Context;
            this.adapter = adapter;
            this.descriptor = new ProfiledObjectDescriptor(controller);
            // The list is filled before the adapter gets the descriptor, so the adapter first sees
            // populated data.
            UpdateList();
            this.adapter.DataSource = this.descriptor;
            this.sessionContext.SessionRestarted += new EventHandler(OnSessionRestarted);
            this.sessionContext.DataChanged += new DataChangedEventHandler(OnDataChanged);
            this.sessionContext.SessionChanged += new EventHandler(OnSessionChanged);
        }

        private void OnSessionChanged(object sender, EventArgs e)
        {
            UpdateList();
        }

        private void OnDataChanged(object sender, DataChangedEventArgs e)
        {
            this.adapter.NotifyChanges(this.sessionContext.CollectedItems, e.Changes);
        }

        private void OnSessionRestarted(object sender, EventArgs e)
        {
            UpdateList();
        }

        /// <summary>
        /// Base disposal runs first; only then are the three session-context handlers detached.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.sessionContext.SessionRestarted -= new EventHandler(OnSessionRestarted);
            this.sessionContext.DataChanged -= new DataChangedEventHandler(OnDataChanged);
            this.sessionContext.SessionChanged -= new EventHandler(OnSessionChanged);
        }

        private void UpdateList()
        {
            this.descriptor.SetList(this.sessionContext.CollectedItems);
        }
    }
}
