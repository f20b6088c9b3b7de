/*
 * Shows a single type root path as a list of view items and turns the user's selection of that
 * list into an IgnoreRootPath. UpdateRootPaths stores the paths supplied by the caller, and the
 * synchronous RetrieveEntries hands them back to the base browser. The base browser then calls
 * UpdateEntry for the selected path. UpdateEntry lays the path entries out in reverse order, with
 * the root referrer item always in the last slot. GetIgnoreRootPath reads the selected items back
 * in reverse to restore path order, and treats a trailing root item as the ignore root. Selection
 * changes are forwarded as SelectionChanged events until Dispose unsubscribes.
 */
namespace GaltaVan.NetMemProfiler.Presenters {
    using Metadata;
    using Profiler.Memory;
    using Profiler.Memory.Analysis;
    using Profiler.Memory.Presenters;
    using Profiler.Presenters;
    using GaltaVan.Metadata.Managed;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    internal class IgnoreRootPathEntrySelector : ProfilerBrowser<TypeRootPath> {
        /// <summary>Raised when the selection has changed.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// This also controls the type names: when true, generic arguments are part of the
        /// canonical name and of the displayed item texts.
        /// </summary>
        internal bool IncludeAllInstantiations { get; set; }

        public IgnoreRootPathEntrySelector(ProfilerMainPresenter mainPresenter, RootPathsBrowserViewModel<ManagedType> browserView)
            : base(mainPresenter, browserView) {
            m_itemView = browserView.ItemView;
            m_itemView.SelectionStyle = ConsecutiveSelectionStyle.TopConsecutive;
            // This subscription is undone in Dispose. The item view must therefore still be the
            // same object when Dispose runs.
            m_itemView.SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (this.SelectionChanged != null) {
                this.SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null when there is no selected path or no selected items.
        /// </summary>
        internal IgnoreRootPath GetIgnoreRootPath() {
            TypeRootPath entry = this.SelectedEntry;
            if (entry != null) {
                IList<RootPathViewItem<ManagedType>> items = m_itemView.SelectedItems;
                if (items.Count > 0) {
                    IgnoreRoot root;
                    int entryCount;
                    RootPathViewItem<ManagedType> lastItem = items[items.Count - 1];
                    // Only the last selected item is checked for a root. If it is one, it becomes
                    // the IgnoreRoot and is left out of the entries. For example, four selected
                    // items ending in the root produce three entries plus a root.
                    if (lastItem.ItemType == RootPathViewItemType.Root) {
                        root = new IgnoreRoot(lastItem.RootReferer, this.IncludeAllInstantiations);
                        entryCount = items.Count - 1;
                    } else {
                        root = null;
                        entryCount = items.Count;
                    }

                    IgnoreRootPathEntry[] entries = new IgnoreRootPathEntry[entryCount];
                    for (int i = 0; i < entryCount; ++i) {
                        // Selected items are copied in reverse, so entries[0] comes from
                        // items[entryCount - 1]. This undoes the reversed display order that
                        // UpdateEntry builds.
                        RootPathViewItem<ManagedType> item = items[entryCount - i - 1];
                        ManagedType type = item.Entry.Value;
                        IReadOnlyList<StructuredField> fields = item.Entry.ReferenceFields;

                        // With IncludeAllInstantiations false, generic arguments are dropped, so
                        // every instantiation of a generic type gets the same canonical name.
                        string canonicalName = type.ToString(SyntaxLanguage.CSharp, this.IncludeAllInstantiations ? TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments : TypeNameOptions.IncludeNamespaceAndName);

                        string[] fieldNames = new string[fields.Count];
                        int j = 0;
                        // The field names keep the order of ReferenceFields, and j indexes the
                        // array in step with the enumeration.
                        foreach (StructuredField field in fields) {
                            fieldNames[j++] = field.GetFullName(SyntaxLanguage.CSharp);
                        }

                        entries[i] = new IgnoreRootPathEntry(canonicalName, fieldNames);
                    }

                    return new IgnoreRootPath(entries,  root);
                }
            }

            return null;
        }

        public void UpdateRootPaths(IList<TypeRootPath> rootPaths) {
            // The list is kept by reference, not copied, and is only read when RetrieveEntries
            // runs.
            m_currentRootPaths = rootPaths;
            RetrieveAndUpdateEntries();
        }

        public override void Reset() {
            base.Reset();

            // The base reset runs first, and then the stored paths are cleared so a later retrieve
            // returns null.
            m_currentRootPaths = null;
        }

        /// <summary>
        /// Returning false makes the base browser use the synchronous RetrieveEntries, which only
        /// returns the stored list.
        /// </summary>
        protected override bool UseAsyncRetrieve {
            get { return false; }
        }

        protected override IList<TypeRootPath> RetrieveEntries() {
            return m_currentRootPaths;
        }

        protected override void UpdateEntry(TypeRootPath entry) {
            // The item view is only assigned in the constructor, so this return covers the case
            // where the view model had no item view.
            if (m_itemView == null) {
                return;
            }

            RootPathViewItem<ManagedType>[] rootItems;
            if (entry != null) {
                IReadOnlyList<RootPathEntry<ManagedType>> rootPathEntries = entry.Entries;
                // Each path always gets one extra slot for the root. For example, three entries
                // make four items: entry 0 goes to index 2, entry 2 to index 0, and the root to
                // index 3.
                int rootItemsCount = rootPathEntries.Count + 1;
                int idx = rootItemsCount - 2;
                rootItems = new RootPathViewItem<ManagedType>[rootItemsCount];
                for (int i = 0; i < rootPathEntries.Count; ++i) {
                    RootPathEntry<ManagedType> pathEntry = rootPathEntries[i];
                    rootItems[idx] = new RootPathViewItem<ManagedType>(pathEntry, PresentersCommon.GetRootPathItemTexts(NameProvider, pathEntry, !IncludeAllInstantiations));
                    --idx;
                }

                if (entry.RootReferrer != null) {
                    rootItems[rootItemsCount - 1] = new RootPathViewItem<ManagedType>(entry.RootReferrer, PresentersCommon.GetRootPathItemTexts(NameProvider, entry.RootReferrer, Comparison, true));
                } else {
                    // When there is no root referrer, the last slot still holds a placeholder item
                    // with empty texts. This keeps the item count equal to the entry count plus
                    // one.
                    rootItems[rootItemsCount - 1] = new RootPathViewItem<ManagedType>((RootReferrer)null, new RootPathItemTexts());
                }
            } else {
                // A null path clears the view with an empty array rather than null.
                rootItems = new RootPathViewItem<ManagedType>[0];
            }

            m_itemView.RootPathItems = rootItems;
        }

        public override void Dispose() {
            base.Dispose();
            m_itemView.SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
        }


        IList<TypeRootPath> m_currentRootPaths;
        RootPathItemViewModel<ManagedType> m_itemView;
    }
}
