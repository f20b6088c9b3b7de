/*
 * Browses the root paths of an instance that are already computed, and lets the user jump to an
 * instance from the item view. UpdateRootPaths stores the paths and starts a synchronous retrieve
 * that returns them, and Reset drops them. The constructor hooks the item view's command handlers.
 * FocusForward is enabled for entries and for items whose root referrer is a GC handle. Running it
 * asks the snapshot navigator to show either the entry's instance or, on a GC handle section
 * header, the handle's own instance.
 */
using System.Collections.Generic;

using GaltaVan.UI;
using GaltaVan.Profiler.Memory;
using App.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class InstanceRootPathsBrowser : ProfilerBrowser<InstanceRootPath>
    {
        public InstanceRootPathsBrowser(MainPresenter mainPresenter, RootPathsView<TypeInstanceId> browserView) : 
            base(mainPresenter, browserView, null)
        {
            m_itemView = browserView.ItemView;
            m_itemView.AddProcessUICommandHandler(new ProcessUICommandEventHandler(itemView_ProcessUICommand));
            m_itemView.AddUpdateUICommandHandler(new UpdateUICommandEventHandler(itemView_UpdateUICommand));
        }

        private void itemView_ProcessUICommand(object source, ProcessUICommandEventArgs e)
        {
            // The command is marked handled as soon as a navigator exists, even when nothing ends
            // up being shown.
            if( e.Command == CommandIds.FocusForward && SnapshotNavigator != null )
            {
                e.Handled = true;

                RootPathViewItem<TypeInstanceId> item = m_itemView.SelectedItem;
                if( item == null )
                    return;

                if( item.ItemType == RootPathItemKind.SectionHeader )
                {
                    if( item.RootReferer != null && item.RootReferer.RootType == RootType.GCHandle )
                    {
                        GCHandleRootReferrer gcHandle = (GCHandleRootReferrer) item.RootReferer;
                        // An empty id means no handle instance is known, so nothing is shown.
                        if( gcHandle.GcHandleInstanceId != TypeInstanceId.Empty )
                            SnapshotNavigator.ShowInstance(gcHandle.GcHandleInstanceId, true, true);
                    }
                    return;
                }

                if( item.ItemType == RootPathItemKind.Entry )
                {
                    RootPathEntry<TypeInstanceId> entry = m_itemView.SelectedItem.Entry;
                    if( entry != null )
                    {
                        TypeInstanceId instanceId = entry.Value;
                        SnapshotNavigator.ShowInstance(instanceId, true, true);
                    }
                }
            }
        }

        private void itemView_UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            if( e.Command == CommandIds.FocusForward )
            {
                e.Handled = true;
                e.CommandUpdater.Enabled = m_itemView.SelectedItem != null &&
                    (m_itemView.SelectedItem.ItemType == RootPathItemKind.Entry || m_itemView.SelectedItem.RootReferer is GCHandleRootReferrer);
                e.CommandUpdater.Text = Labels.ShowInstanceCommand;
            }
        }

        private bool GcHandleIdentificationEnabled
        {
            get {
                return Preferences.EnableGCHandleIdentification;
            }
        }

        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();
            // After a preferences change, the selected entry is updated again so that it reflects
            // the new preferences.
            UpdateEntry(SelectedEntry);
        }

        public void UpdateRootPaths(InstanceRootPath[] rootPaths, InstanceRootPathLevel[] rootPathLevels, TypeInstanceId toInstance)
        {
            // Only rootPaths is stored; the levels and the target instance are not used here.
            m_currentRootPaths = rootPaths;
            RetrieveAndUpdateEntries();
        }

        public override void Reset()
        {
            base.Reset();
            m_currentRootPaths = null;
        }

        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the stored array as is, which is null before UpdateRootPaths and after Reset.
        /// </summary>
        protected override IList<InstanceRootPath> RetrieveEntries()
        {
            return m_currentRootPaths;
        }
    }
}
