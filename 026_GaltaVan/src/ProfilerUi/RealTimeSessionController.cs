/*
 * Keeps dataView in step with the current session's real-time data and with the execution context
 * filter from Settings, and forwards type-set and connection-closed events to host. A session
 * change refreshes both values, while a filter change event refreshes only the filter. The add and
 * remove methods for collected types and resources act on dataView.OverallData, which holds
 * whatever the last UpdateViewData set. Dispose detaches the three event handlers.
 */
using System;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.Memory;
using GaltaVan.Util;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

namespace ProfilerUi
{
    /// <summary>
    /// Keeps the real-time view context in sync with the current session and its execution context filter.
    /// </summary>
    internal sealed partial class RealTimeSessionController : BrowserBase, IViewHost2, IBrowserPresenter, IDisposable
    {
        public ViewContext2 Context
        {
            get { return dataView; }
        }

        protected internal override void SessionChanged()
        {
             // The base handler runs first, so UpdateViewData reads CurrentSession only after the
             // base class has processed the change.
             base.SessionChanged();
             UpdateViewData();
        }
        private void Settings_ExecutionContextFilterChanged(Object sender, EventArgs e)
        {
            dataView.ExecutionContextFilter = Settings.ExecutionContextFilter;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Removing a freshly created delegate still detaches the handler, because delegate
            // equality compares the target and the method.
            Settings.ExecutionContextFilterChanged -= new EventHandler(Settings_ExecutionContextFilterChanged);
            typeSetSource.TypeSetChanged -= new EventHandler(Services_TypeSetUpdated);
            connection.Closed -= new EventHandler(ConnectionClosed);
        }


        private void UpdateViewData()
        {
            dataView.ExecutionContextFilter = Settings.ExecutionContextFilter;
            // With no current session, OverallData becomes null, and from then on the collected
            // type and resource methods throw until a session is set.
            dataView.OverallData = CurrentSession != null ? CurrentSession.RealTimeData : null;
        }

        private void Services_TypeSetUpdated(Object sender, EventArgs e)
        {
            // Forwards the stored typeSetSource instead of the event sender.
            host.OnTypeSetUpdated(typeSetSource);
        }

        private void ConnectionClosed(Object sender, EventArgs e)
        {
            // Forwards the stored connection instead of the event sender.
            host.OnConnectionClosed(connection);
        }


        public IChildPresenter Presenter
        {
            get { return childPresenter; }
        }

        public IChildModel Data
        {
            get { return childModel; }
        }


        internal void AddCollectedType(ManagedType type)
        {
            // Reads OverallData on each call, so it follows the session captured by the most
            // recent UpdateViewData.
            FullRealTimeData rtData = dataView.OverallData;
            if (rtData == null)
                throw new InvalidOperationException("Cannot add a collected type when no realtime data exists");

            rtData.AddCollectedType(type);
        }

        internal void RemoveCollectedType(ManagedType type)
        {
            FullRealTimeData rtData = dataView.OverallData;
            if (rtData == null)
                throw new InvalidOperationException("Cannot remove a collected type when no realtime data exists");

            rtData.RemoveCollectedType(type);
        }

        /// <summary>
        /// Needs realtime data just as the type methods do, and throws InvalidOperationException
        /// when none is present.
        /// </summary>
        internal void AddCollectedResource(UnmanagedResource resource)
        {
            FullRealTimeData rtData = dataView.OverallData;
            if (rtData == null)
                throw new InvalidOperationException("Cannot add a collected resource when no realtime data exists");

            rtData.AddCollectedResource(resource);
        }

        internal void RemoveCollectedResource(UnmanagedResource resource)
        {
            FullRealTimeData rtData = dataView.OverallData;
            if (rtData == null)
                throw new InvalidOperationException("Cannot remove a collected resource when no realtime data exists");

            rtData.RemoveCollectedResource(resource);
        }
    }
}
