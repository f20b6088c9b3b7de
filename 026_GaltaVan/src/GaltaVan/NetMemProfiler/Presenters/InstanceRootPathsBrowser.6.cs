/*
 * Lists the root paths of a profiled instance and lets the user jump from a selected path item to
 * the related instance. The root paths come in through UpdateRootPaths and are read back
 * synchronously by RetrieveEntries, because async retrieval is turned off. The constructor
 * attaches command handlers to the root path view. The GotoPrevious command then activates either
 * a GC handle's instance or the entry's own instance through SnapshotNavigator.
 */
using System.Collections.Generic;

using App.Views;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class InstanceRootPathsBrowser : ProfilerBrowser<InstanceRootPath>
    {
        /// <overloads>
        /// Creates a new instance of this class.
        /// </overloads>
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public InstanceRootPathsBrowser(StdProfilerMainView mainPresenter,
            ItemSource<TypeInstanceId> browserView) : base(mainPresenter, browserView, null)
        {
            // The root path view is taken from the item source, and both handlers are attached to
            // it, not to the browser.
            m_itemView = browserView.RootPathView;
            m_itemView.AddProcessUICommandHandler(new ProcessUICommandEventHandler(itemView_ProcessUICommand));
            m_itemView.AddUpdateUICommandHandler(new UpdateUICommandEventHandler(itemView_UpdateUICommand));
        }

        void itemView_ProcessUICommand(object source, ProcessUICommandEventArgs e)
        {
            // The command is marked handled whenever a navigator exists, even if no item is
            // selected or nothing gets activated.
            if (e.Command == ItemCommands.GotoPrevious && SnapshotNavigator != null)
            {
                e.Handled = true;
                RootPathViewItem<TypeInstanceId> item = m_itemView.SelectedRootPathItem;
                if (item != null)
                {
                    if (item.ItemType == RootItemKind.RootPathEntry)
                    {
                        if (item.RootReferer != null)
                        {
                            // Among root types, only GC handles lead anywhere, and an Empty handle
                            // id is skipped.
                            switch (item.RootReferer.RootType)
                            {
                                case RootType.GCHandle:
                                    GCHandleRootReferrer gcHdlRoot = (GCHandleRootReferrer)item.RootReferer;
                                    if (gcHdlRoot.GcHandleInstanceId != TypeInstanceId.Empty)
                                        SnapshotNavigator.ActivateInstance(gcHdlRoot.GcHandleInstanceId, true, true);
                                    break;
                            }
                        }
                    }
                    else if (item.ItemType == RootItemKind.RootEntry)
                    {
                        var rootPathEntry = m_itemView.SelectedRootPathItem.Entry;
                        if (rootPathEntry != null)
                        {
                            TypeInstanceId instanceId = rootPathEntry.Value;
                            SnapshotNavigator.ActivateInstance(instanceId, true, true);
                        }
                    }
                }
            }
        }

        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();

            // The selected entry is redrawn so that the new preferences take effect on it.
            this.UpdateEntry(SelectedEntry);
        }

        public void UpdateRootPaths(InstanceRootPath[] rootPaths, InstanceRootPathLevel[] rootPathLevels,
            TypeInstanceId toInstance)
        {
            // Only the paths are stored; RetrieveAndUpdateEntries then reads them back through
            // RetrieveEntries.
            m_currentRootPaths = rootPaths;
            RetrieveAndUpdateEntries();
        }

        public override void Reset()
        {
            base.Reset();

            // After a reset, RetrieveEntries returns null until UpdateRootPaths is called again.
            m_currentRootPaths = null;
        }

        protected override bool UseAsyncRetrieve
        {
            // Retrieval stays synchronous because the entries are already in memory and need no
            // background work.
            get { return false; }
        }

        protected override IList<InstanceRootPath> RetrieveEntries()
        {
            return m_currentRootPaths;
        }
    }
}
