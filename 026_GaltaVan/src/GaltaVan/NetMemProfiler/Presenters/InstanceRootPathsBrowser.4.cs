/*
 * Lists the root paths that keep a chosen instance alive and lets the user jump from a row to an
 * instance. UpdateRootPaths keeps the paths in memory and starts a synchronous retrieve, and the
 * base class reads them back through RetrieveEntries. The item view's command hooks, registered in
 * the constructor, enable and run the BrowseItem command. Step rows browse to the instance stored
 * in their entry. Root rows browse only when their root referrer is a GC handle root with a known
 * handle instance id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using GaltaVan;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class InstanceRootPathsBrowser : ProfilerBrowser<InstanceRootPath> 
    {
        /// <summary>
        /// The base gets a null third argument. The command handlers are attached to the item view
        /// here, so the view must already expose ItemsView when the browser is built.
        /// </summary>
        public InstanceRootPathsBrowser(PresenterObjectModel mainPresenter,
            IBrowseInstanceRootPathsView<TypeInstanceId> browserView):
            base(mainPresenter, browserView, null)
        {
            this.m_itemView = browserView.ItemsView;
            m_itemView.AddProcessUICommand(new ProcessUICommandEventHandler(this.itemView_ProcessUICommand));
            m_itemView.AddUpdateUICommand(new UpdateUICommandEventHandler(this.itemView_UpdateUICommand));
        }

        /// <summary>
        /// The BrowseItem command is handled only when a snapshot navigator exists. Without one,
        /// Handled stays false and the command passes on to other handlers.
        /// </summary>
        private void itemView_ProcessUICommand(object source, ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerUICommands.BrowseItem)
            {
                if (this.SnapshotNavigator != null)
                {



                    e.Handled = true;
                    RootPathViewItem<TypeInstanceId> selectedItem = this.m_itemView.SelectedItem;

                    if (selectedItem != null)
                    {
                        if (selectedItem.ItemType == RootPathViewItemType.RootPath)
                        {
                            // Root rows without a referrer have nothing to browse to.
                            if (selectedItem.RootReferer == null)
                                return;

                            // We have no Type instance in the root path for static roots and
                            // hence no id to use to go to the root instance.
                            switch (selectedItem.RootReferer.RootType)
                            {
                                // These handle kinds carry no handle instance. Returning here
                                // leaves the command handled but does nothing, as it also does for
                                // any root type the switch does not list.
                                case RootType.GCHandleRefCounted:
                                case RootType.GCHandleWeakLong:
                                case RootType.GCHandleNormal:
                                case RootType.GCHandleWeakShort:
                                case RootType.GCHandlePinned:
                                    // Ignore - no TypeInstance
                                    return;
                                // Only a GC handle root referrer carries the id of the handle
                                // instance itself. An Empty id means the handle was not
                                // identified, so nothing is browsed.
                                case RootType.GCHandleRoot:

                                    GCHandleRootReferrer referrer =
                                        (GCHandleRootReferrer)(selectedItem.RootReferer);
                                    if (referrer.GcHandleInstanceId != TypeInstanceId.Empty)
                                    {
                                        SnapshotNavigator.BrowseInstance(referrer.GcHandleInstanceId, true, true);
                                    }
                                    return;
                            }
                        }
                        else if (selectedItem.ItemType == RootPathViewItemType.Step)
                        {
                            // For a step row, the entry's Value is the id of the instance at that
                            // point in the path.
                            RootPathEntry<TypeInstanceId> entry = this.m_itemView.SelectedItem.Entry;
                            if (entry != null)
                            {
                                TypeInstanceId instanceId = entry.Value;
                                SnapshotNavigator.BrowseInstance(instanceId, true, true);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// BrowseItem is enabled for any step row and for any row whose root referrer is a
        /// GCHandleRootReferrer, whatever its handle id. The caption always comes from the same
        /// resource string.
        /// </summary>
        private void itemView_UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            if (e.Command == ProfilerUICommands.BrowseItem)
            {
                e.Handled = true;
                e.CommandUpdater.Enabled = this.m_itemView.SelectedItem != null &&
                    (this.m_itemView.SelectedItem.ItemType == RootPathViewItemType.Step ||
                    this.m_itemView.SelectedItem.RootReferer is GCHandleRootReferrer);
                e.CommandUpdater.Text = Resources.LiteralShowBrowserTitleBarCaption;
            }
        }

        private bool GcHandleIdentificationEnabled
        {
            get
            {
                return this.Settings.EnableGCHandleIdentification;
            }
        }

        /// <summary>
        /// The base applies the new preferences first. The selected entry is then redrawn so that
        /// it reflects them.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            
            base.PreferencesChanged();
            UpdateEntry(this.SelectedEntry);
        }
        /// <summary>
        /// Only rootPaths is stored. Because UseAsyncRetrieve is false, RetrieveAndUpdateEntries
        /// gets these paths straight back from RetrieveEntries.
        /// </summary>
        public void UpdateRootPaths(InstanceRootPath[] rootPaths, InstanceRootPathLevel[] rootPathLevels, TypeInstanceId toInstance)
        {
            this.m_currentRootPaths = rootPaths;
            RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Dropping the paths after the base reset makes a later retrieve return null until
        /// UpdateRootPaths is called again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_currentRootPaths = null;
        }

        /// <summary>
        /// The entries are already in memory, so they are retrieved directly instead of through an
        /// async operation.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

        protected override IList<InstanceRootPath> RetrieveEntries()
        {
            return m_currentRootPaths;
        }
    }
}
