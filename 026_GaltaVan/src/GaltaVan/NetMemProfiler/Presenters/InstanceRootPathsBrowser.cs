/*
 * Shows the reference paths that keep one instance alive. UpdateRootPaths stores an array of
 * paths, then re-runs the inherited retrieval, which reads that array back through
 * RetrieveEntries. Because UseAsyncRetrieve is false, this retrieval is not asynchronous.
 * UpdateEntry turns one path into rows for the item view, with the path steps in reverse order and
 * the root row last. The item view's ShowDetails command is enabled and handled here: entry rows
 * and GC-handle roots open the instance details through the snapshot navigator.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Diagnostics;
using GaltaVan.NetMemProfiler.Properties;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Core;
using System.Collections;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class InstanceRootPathsBrowser : ProfilerBrowser<InstanceRootPath>
    {
        /// <summary>
        /// Set only by UpdateRootPaths and cleared by Reset. RetrieveEntries hands it back
        /// unchanged, so it stays null until the first update.
        /// </summary>
        private InstanceRootPath[] m_currentRootPaths;
        private IRootPathItemView<TypeInstanceId> m_itemView;

        public InstanceRootPathsBrowser(ProfilerMainPresenter mainPresenter, IRootPathsBrowserView<TypeInstanceId> browserView) :
            base(mainPresenter, null, browserView, null)
        {
            // The item view lists the rows of the selected path, and its command events are wired
            // to the two handlers below.
            m_itemView = browserView.ItemView;
            m_itemView.ProcessUICommand += itemView_ProcessUICommand;
            m_itemView.UpdateUICommand += itemView_UpdateUICommand;
        }

        void itemView_ProcessUICommand(object source, ProcessUICommandEventArgs e)
        {
            // Only ShowDetails is handled, and only when a navigator exists. Other commands keep
            // Handled unchanged.
            if (e.Command == ProfilerUICmd.ShowDetails && this.SnapshotNavigator != null)
            {
                e.Handled = true;
                RootPathViewItem<TypeInstanceId> rootPathItem = this.m_itemView.SelectedItem;
                if (rootPathItem != null)
                {
                    // Root rows open details only for GC-handle roots. For every other root type
                    // the command is still marked handled but nothing happens.
                    if (rootPathItem.ItemType == RootPathViewItemType.Root)
                    {
                        if(rootPathItem.RootReferer != null)
                        {
                            switch (rootPathItem.RootReferer.RootType)
                            {
                                case RootType.UnknownRoot:
                                case RootType.LocalVar:
                                case RootType.StaticVar:
                                case RootType.WithFinalizer:
                                case RootType.TypeReference:
                                    break;
                                case RootType.GCHandle:
                                    // The cast relies on a GCHandle root type always coming with a
                                    // GCHandleRootReferrer.
                                    GCHandleRootReferrer gcHandle = (GCHandleRootReferrer)rootPathItem.RootReferer;

                                    // An empty id means no handle instance is known, so no details
                                    // are opened.
                                    if (gcHandle.GcHandleInstanceId != TypeInstanceId.Empty)
                                        this.SnapshotNavigator.ShowTypeInstanceDetails(gcHandle.GcHandleInstanceId, true, true);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else if (rootPathItem.ItemType == RootPathViewItemType.Entry)
                    {
                        // Entry rows open the instance that this step of the path refers to.
                        RootPathEntry<TypeInstanceId> rootPathEntry = this.m_itemView.SelectedItem.Entry;
                        if (rootPathEntry != null)
                        {
                            TypeInstanceId typeOrInst = rootPathEntry.Value;

                            this.SnapshotNavigator.ShowTypeInstanceDetails(typeOrInst, true, true);

                        }
                    }
                }
            }
        }

        void itemView_UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            if (e.Command == ProfilerUICmd.ShowDetails)
            {
                e.Handled = true;
                // Follows the same cases as ProcessUICommand. The command is enabled for entry
                // rows, or for rows whose referrer is a GC handle; a null selection disables it.
                e.CommandUpdater.Enabled = this.m_itemView.SelectedItem != null &&
                    ((this.m_itemView.SelectedItem.ItemType == RootPathViewItemType.Entry) ||
                     this.m_itemView.SelectedItem.RootReferer is GCHandleRootReferrer);

                e.CommandUpdater.Text = Resources.ShowInstanceDetails;
            }
        }

        /// <summary>
        /// Passed only when building root-row texts, so GC-handle identification appears according
        /// to the current preference.
        /// </summary>
        private bool GcHandleIdentificationEnabled
        {
            get { return this.Preferences.EnableGCHandleIdentification; }
        }

        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();
            // Re-renders the selected path so that texts depending on preferences, such as
            // GC-handle identification, are rebuilt.
            UpdateEntry(SelectedEntry);
        }

        public void UpdateRootPaths(InstanceRootPath[] rootPaths, InstanceRootPathLevel[] rootPathLevels, TypeInstanceId toInstance)
        {
            // Only the paths array is kept here, and it replaces any earlier one before retrieval
            // runs again.
            this.m_currentRootPaths = rootPaths;

            RetrieveAndUpdateEntries();
        }

        public override void Reset()
        {
            base.Reset();
            // Runs after the base reset so that a later retrieval returns null instead of stale
            // paths.
            m_currentRootPaths = null;
        }


        protected override bool UseAsyncRetrieve => false;

        /// <summary>
        /// Returns the stored array, or null before UpdateRootPaths or after Reset.
        /// </summary>
        protected override IList<InstanceRootPath> RetrieveEntries()
        {
            return m_currentRootPaths;
        }


        #region AbstractProfilerBrowserClasses members

        /// <summary>
        /// Builds one row per path entry plus one root row. Entries are written back to front, so
        /// the root row ends up last. Example with 3 entries: nItems is 4 and i starts at 2, so
        /// entries[0] goes to slot 2, entries[1] to slot 1, entries[2] to slot 0, and the root goes
        /// to slot 3. A null entry gives an empty array, which clears the view.
        /// </summary>
        protected override void UpdateEntry(InstanceRootPath entry)
        {
            // The guard returns early if there is no item view, so no rows are pushed.
            if (m_itemView == null)
                return;

            RootPathViewItem<TypeInstanceId>[] viewItems;

            if (entry != null)
            {
                IReadOnlyList<RootPathEntry<TypeInstanceId>> entries = entry.Entries;
                int nItems = entries.Count + 1;
                int i = nItems - 2;

                viewItems = new RootPathViewItem<TypeInstanceId>[nItems];
                for(int entryIx = 0;entryIx < entries.Count;entryIx++)
                {
                    RootPathEntry<TypeInstanceId> rootPathEntry = entries[entryIx];
                    viewItems[i] = new RootPathViewItem<TypeInstanceId>(rootPathEntry, PresentersCommon.GetRootPathItemTexts(NameProvider, rootPathEntry, Comparison));
                    i--;
                }

                if (entry.RootReferrer != null)
                {
                    viewItems[nItems - 1] = new RootPathViewItem<TypeInstanceId>(entry.RootReferrer, PresentersCommon.GetRootPathItemTexts(NameProvider, entry.RootReferrer, Comparison, GcHandleIdentificationEnabled));
                } 
                else
                {
                    // Without a referrer the root slot still gets a row with empty texts, so the
                    // array passed to the view never contains a null slot.
                    viewItems[nItems - 1] = new RootPathViewItem<TypeInstanceId>(null, new RootPathItemTexts());
                }
            } 
            else
            {
                viewItems = new RootPathViewItem<TypeInstanceId>[0];
            }

            this.m_itemView.SetRootPathItems(viewItems);

        }
        #endregion
    }
}
