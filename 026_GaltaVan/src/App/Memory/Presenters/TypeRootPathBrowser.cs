/*
 * Shows root paths that a caller hands in through SetRootPaths. The list is stored and returned
 * synchronously by RetrieveEntries whenever the base browser reloads. The details tree's
 * DetailsUpdated event is relayed as ItemsChanged; the handler is subscribed in the constructor
 * and removed in Dispose. BuildIgnoreRootPath turns the path currently shown in the details tree
 * into an IgnoreRootPath made of type names and field names in F# syntax.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace App.Memory.Presenters
{
    /// <summary>
    /// Browses the root paths of a type, i.e. the paths from the roots to the instances of the type.
    /// </summary>
    internal sealed partial class TypeRootPathBrowser : ProfilerBrowser<TypeRootPath>
    {
        /// <summary>
        /// Raised when the tree list details has been updated with new data.
        /// </summary>
        public event EventHandler ItemsChanged;

        public TypeRootPathBrowser(MainPresenter mainPresenter, RootPathsView<ManagedType> detailsView)
            : base(mainPresenter, detailsView, null)
        {
            this.detailsTree = detailsView.DetailsTree;
            this.detailsTree.MemberInfoStyle = GaltaVan.Profiler.Memory.Analysis.MemberInfoStyle.ClosestToLeaf;
            this.detailsTree.DetailsUpdated += new EventHandler(detailsTree_DetailsUpdated);
        }

        internal bool UseFullTypeNames
        {
            get { return this.useFullTypeNames; }
            set { this.useFullTypeNames = value; }
        }

        /// <summary>
        /// Performs the details updated logic.
        /// </summary>
        private void detailsTree_DetailsUpdated(object sender, EventArgs e)
        {
            if (this.ItemsChanged != null)
                this.ItemsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when nothing is selected or the tree shows no items. A trailing scan-end
        /// item becomes the IgnoreRoot and is left out of the path, and the remaining items are
        /// copied in reverse. For items A, B, C and End the path is C, B, A with End as the root.
        /// Without a scan end, all items are reversed and the root is null.
        /// </summary>
        internal IgnoreRootPath BuildIgnoreRootPath()
        {
            if (this.SelectedEntry != null)
            {
                RootPathViewItem<ManagedType>[] viewItems = this.detailsTree.GetRootPathViewItems();

                if (viewItems.Length > 0)
                {
                    IgnoreRoot ignoreRoot;
                    int pathIndex;
                    
                    RootPathViewItem<ManagedType> rootPathScanEnd = viewItems[viewItems.Length - 1];
                    if (rootPathScanEnd.ItemType == RootPathItemKind.RootPathScanEnd)
                    {
                        ignoreRoot = new IgnoreRoot(rootPathScanEnd.RootReferer, this.UseFullTypeNames);
                        pathIndex = viewItems.Length - 1;
                    }
                    else
                    {
                        ignoreRoot = null;
                        pathIndex = viewItems.Length;
                    }

                    IgnoreRootPathEntry[] ignorepath = new IgnoreRootPathEntry[pathIndex];
                    for (int i = 0; i < pathIndex; i++)
                    {
                        RootPathViewItem<ManagedType> pathViewItem = viewItems[pathIndex - i - 1];
                        ManagedType entryType = pathViewItem.Entry.Value;

                        ReadOnlyCollection<StructuredField> fieldItems = pathViewItem.Entry.ReferenceFields;

                        // Full names use scoped member and full scoped type names; otherwise short
                        // names with type pattern matching are used. UseFullTypeNames must
                        // therefore be set before building.
                        string entryName = entryType.ToString(SyntaxLanguage.FSharp,
                            this.UseFullTypeNames ? TypeNameOptions.ScopeMemberName | TypeNameOptions.FullScopedTypeName :
                            TypeNameOptions.ShortTypeName | TypeNameOptions.TypePatternMatching);
                        string[] fields = new string[fieldItems.Count];
                        int entryFieldIndex = 0;
                        foreach (StructuredField formatter in fieldItems)
                        {
                            fields[entryFieldIndex++] = formatter.GetFullName(SyntaxLanguage.FSharp);
                        }

                        ignorepath[i] = new IgnoreRootPathEntry(entryName, fields);
                    }

                    return new IgnoreRootPath(ignorepath, ignoreRoot);
                }
            }

            return null;
        }

        /// <summary>
        /// The list is stored before the reload because RetrieveEntries returns that field.
        /// </summary>
        public void SetRootPaths(IList<TypeRootPath> rootPaths)
        {
            this.rootPaths = rootPaths;
            RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Clears the list
        /// </summary>
        public override void Reset()
        {
            // The base reset runs before the stored list is dropped, so a later reload retrieves
            // null until SetRootPaths is called again.
            base.Reset();

            this.rootPaths = null;
        }

        /// <summary>
        /// Retrieval is synchronous, and RetrieveEntries only hands back the stored list.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

        protected override IList<TypeRootPath> RetrieveEntries()
        {
            return this.rootPaths;
        }

        /// <summary>
        /// Disposes the browser: un-register the DetailsUpdated event
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.detailsTree.DetailsUpdated -= new EventHandler(detailsTree_DetailsUpdated);
        }
    }
}
