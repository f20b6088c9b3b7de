/*
 * Keeps an instance-filter view in step with the profiler and the current session, and routes
 * edits of collected types and resources into the session's realtime data. The view's
 * execution-context filter is copied from the profiler whenever the session changes and whenever
 * the profiler raises its filter-changed event. The view's realtime data is replaced on each
 * session change, and null is stored when there is no session. Add and remove requests read that
 * data back from the view, so they work only after a session with realtime data has been pushed.
 * Two command handlers hand their command to the main presenter, which shows the collected types
 * or resources.
 */
using System;
using GaltaVan.NetMemProfiler.Core;
using System.Windows.Forms;
using GaltaVan.Profiler.Memory;
using DevExpress.XtraCharts;
using DevExpress.XtraBars;
using GaltaVan.Profiler;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.RealTime;
using DevExpress.XtraEditors.Repository;
using TreeListCustomDrawArgs=DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs;
using TreeListTreeList=DevExpress.XtraTreeList.TreeList;
using GaltaVan.UI;
using GaltaVan.Threading;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal sealed partial class InstanceFilterPresenter : ProfilerPresenter, IInstanceFilterPresenter, ISessionPresenter, IDisposable
    {
        public IInstanceFilterView View
        {
            get { return view; }
        }

        /// <summary>
        /// The base update runs first, so that Session already refers to the new session when
        /// UpdateView copies its realtime data into the view.
        /// </summary>
        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            UpdateView();
        }

        private void Profiler_ExecutionContextFilterChanged(object sender, EventArgs e)
        {
            view.ExecutionContextFilter = Profiler.ExecutionContextFilter;
        }

        /// <summary>
        /// Detaches all three handlers, so the profiler and the two commands stop calling into this
        /// presenter after it is disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Profiler.ExecutionContextFilterChanged -= new EventHandler(Profiler_ExecutionContextFilterChanged);
            collectedTypesCommand.Executed -= new EventHandler(collectedTypesCommand_Executed);
            this.collectedResourcesCommand.Executed -= new EventHandler(collectedResourcesCommand_Executed);
        }

        /// <summary>
        /// With no session, the view receives null realtime data, and every Add/Remove method below
        /// then throws.
        /// </summary>
        private void UpdateView()
        {
            view.ExecutionContextFilter = Profiler.ExecutionContextFilter;
            view.RealTimeData = Session != null ? Session.RealTimeData : null;
        }

        private void collectedTypesCommand_Executed(object sender, EventArgs e)
        {
            mainPresenter.ShowCollectedTypes(collectedTypesCommand);
        }

        private void collectedResourcesCommand_Executed(object sender, EventArgs e)
        {
            mainPresenter.ShowCollectedResources(this.collectedResourcesCommand);
        }

        public IPresenterOwner Owner
        {
            get { return owner; }
        }

        public IProfilerSession CurrentSession
        {
            get { return Session; }
        }

        /// <summary>
        /// The data comes from the view, not from Session, so it matches whatever UpdateView last
        /// pushed; a null value means no session data is present and raises
        /// InvalidOperationException.
        /// </summary>
        internal void AddCollectedType(ManagedType type)
        {
            FullRealTimeData data = view.RealTimeData;
            if (data == null)
                throw new InvalidOperationException("Cannot add a collected type when no realtime data exists");

            data.AddCollectedType(type);
        }

        internal void RemoveCollectedType(ManagedType type)
        {
            FullRealTimeData data = view.RealTimeData;
            if (data == null)
                throw new InvalidOperationException("Cannot remove a collected type when no realtime data exists");

            data.RemoveCollectedType(type);
        }

        internal void AddCollectedResource(UnmanagedResource resource)
        {
            FullRealTimeData data = view.RealTimeData;
            if (data == null)
                throw new InvalidOperationException("Cannot add a collected resource when no realtime data exists");

            data.AddCollectedResource(resource);
        }

        internal void RemoveCollectedResource(UnmanagedResource resource)
        {
            FullRealTimeData data = view.RealTimeData;
            if (data == null)
                throw new InvalidOperationException("Cannot remove a collected resource when no realtime data exists");

            data.RemoveCollectedResource(resource);
        }
    }
}
