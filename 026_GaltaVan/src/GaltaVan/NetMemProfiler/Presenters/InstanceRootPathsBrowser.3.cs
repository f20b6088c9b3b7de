/*
 * Shows the root paths of an instance as a list that is filled synchronously, and routes the "show
 * in instance list" command to the snapshot navigator. UpdateRootPaths stores the array it is
 * given and asks the base class to refresh. RetrieveEntries then hands back that stored array. The
 * update handler decides whether the command is enabled. The process handler navigates either to
 * the selected path entry's instance or to a GC handle root's handle instance.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.UI;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan.NetMemProfiler.Presenters;

using Profiler.Views;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class InstanceRootPathsBrowser : ProfilerBrowser<InstanceRootPath>
    {
        public InstanceRootPathsBrowser(
            MainPresenter mainPresenter,
            IBrowserView2<TypeInstanceId> browserView)
            : base(mainPresenter, browserView, null)
        {
            // The item view is kept so that both command handlers can read its current selection.
            m_itemView = browserView.ItemView;

            m_itemView.UpdateUICommand += new UpdateUICommandEventHandler(itemView_UpdateUICommand);
            m_itemView.ProcessUICommand += new ProcessUICommandEventHandler(itemView_ProcessUICommand);
        }

        private void itemView_ProcessUICommand(object source, ProcessUICommandEventArgs e)
        {
            // Other commands, or a missing navigator, leave e.Handled untouched.
            if ( e.Command == RootPathCommands.ShowInInstanceList && this.SnapshotNavigator != null )
            {
                e.Handled = true;

                RootPathViewItem<TypeInstanceId> itemData = m_itemView.SelectedItem;
                if ( itemData != null )
                {
                    // For root items, navigation happens only for GCHandle roots, and it goes to
                    // the handle's own instance; other root types do nothing.
                    if ( itemData.ItemType == RootPathItemTypes.Root )
                    {
                        if ( itemData.RootReferer != null &&
                            itemData.RootReferer.RootType == RootType.GCHandle )
                        {
                            // The cast relies on the RootType check above.
                            GCHandleRootReferrer gcHandle = (GCHandleRootReferrer)itemData.RootReferer;
                            // An empty id means no handle instance is recorded, so nothing is
                            // navigated to.
                            if ( gcHandle.GcHandleInstanceId != TypeInstanceId.Empty )
                            {
                                this.SnapshotNavigator.Navigate(gcHandle.GcHandleInstanceId, true, true);
                            }
                        }
                    }
                    else if ( itemData.ItemType == RootPathItemTypes.RootPathEntry )
                    {
                        // This reads SelectedItem again, which is the same item already held in
                        // itemData.
                        RootPathEntry<TypeInstanceId> pathData = m_itemView.SelectedItem.Entry;
                        if ( pathData != null )
                        {
                            TypeInstanceId itemId = pathData.Value;
                            this.SnapshotNavigator.Navigate(itemId, true, true);
                        }
                    }
                }
            }
        }

        private void itemView_UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            if ( e.Command == RootPathCommands.ShowInInstanceList )
            {
                e.Handled = true;
                // Enabled requires a selection that is either a path entry or has a
                // GCHandleRootReferrer as its root referer.
                e.CommandUpdater.Enabled = m_itemView.SelectedItem != null && (m_itemView.SelectedItem.ItemType == RootPathItemTypes.RootPathEntry || m_itemView.SelectedItem.RootReferer is GCHandleRootReferrer);
                e.CommandUpdater.Text = ProfilerTexts.ShowInInstanceListCommand;
            }
        }

        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();
 
            // The current entry is re-applied after the base class has processed the changed
            // preferences.
            UpdateEntry(SelectedEntry);
        }

        /// <summary>
        /// Only the rootPaths array is kept; the refresh that follows reads it back through
        /// RetrieveEntries.
        /// </summary>
        public void UpdateRootPaths(InstanceRootPath[] rootPaths, InstanceRootPathLevel[] rootPathLevels, TypeInstanceId toInstance)
        {
            m_currentRootPaths = rootPaths;

            RetrieveAndUpdateEntries();
        }

        public override void Reset()
        {
            base.Reset();
            // Once cleared, RetrieveEntries returns null until UpdateRootPaths supplies paths
            // again.
            m_currentRootPaths = null;
        }

        protected override bool UseAsyncRetrieve
        {
            // The paths are already in memory, so retrieval does not need to be asynchronous.
            get { return false; }
        }

        protected override IList<InstanceRootPath> RetrieveEntries()
        {
            // This is null before the first UpdateRootPaths call and after Reset.
            return m_currentRootPaths;
        }
    }
}
