/*
 * Shows a list of type root paths that are supplied from outside through SetRootPaths, retrieves
 * them synchronously, and clears them on Reset. Selection changes in the root path view are
 * forwarded as DataChanged. BuildIgnoreRootPath turns the items currently shown in that view into
 * an IgnoreRootPath.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;

namespace Profiler.Views
{
	internal sealed class RootPathBrowser2 :  ProfilerBrowser<TypeRootPath>
	{
		private IList<TypeRootPath> rootPaths;
		private IRootPathView<ManagedType> rootPathView;
		/// <summary>
		/// Chooses between assembly-qualified and plain full type names in BuildIgnoreRootPath;
		/// exposed as ShowFullTypeNames.
		/// </summary>
		private bool useStructuredNames;

		#region Public interface

		public event EventHandler DataChanged;

		public RootPathBrowser2(MainPresenter mainPresenter, IBrowserView2<ManagedType> browserView)
			: base(mainPresenter, browserView, null)
		{
            // No progress view is passed to the base, and the reference-field option is copied
            // from Settings once, at construction.
            rootPathView = browserView.RootPathView;
            rootPathView.IncludeReferenceFields = Settings.ShowReferenceFields;

            rootPathView.InvokeSelectedEntryChanged += new EventHandler(browserView_SelectedEntryChanged);
        }

        internal bool ShowFullTypeNames
        {
                get { return useStructuredNames; }
                set { useStructuredNames = value; }
        }

        private void browserView_SelectedEntryChanged(object sender, EventArgs e)
        {
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when nothing is selected or the view shows no items. A trailing Root item
        /// becomes the IgnoreRoot and is left out of the entries, and the rest are stored in
        /// reverse view order. Example: items A, B, Root give nextPathIndex 2, with paths B then A.
        /// </summary>
        internal IgnoreRootPath BuildIgnoreRootPath()
        {
            if (SelectedEntry != null)
            {
                RootPathViewItem<ManagedType>[] items = rootPathView.GetRootPathItems();

                if (items.Length > 0)
                {
                    IgnoreRoot root;
                    int nextPathIndex;
                    RootPathViewItem<ManagedType> lastItem = items[items.Length - 1];
                    if (lastItem.ItemType == RootPathItemTypes.Root)
                    {
                        root = new IgnoreRoot(lastItem.RootReferer,
                            useStructuredNames);
                        nextPathIndex = items.Length - 1;
                    }
                    else
                    {
                        root = null;
                        nextPathIndex = items.Length;
                    }

                    IgnoreRootPathEntry[] paths = new IgnoreRootPathEntry[nextPathIndex];

                    for (int i = 0; i < nextPathIndex; i++)
                    {
                        RootPathViewItem<ManagedType> item = items[nextPathIndex - i - 1];
                        ManagedType referer = item.Entry.Value;
                        IList<StructuredField> referenceFields = item.Entry.ReferenceFields;

                        // Each entry keeps the referring type name and the neutral-syntax names of
                        // its reference fields.
                        string fromTypeName = referer.ToString(SyntaxLanguage.Neutral,
                            useStructuredNames ? TypeNameOptions.FullyQualifiedName | TypeNameOptions.IncludeAssemblyName : TypeNameOptions.FullTypeName);

                        string[] refFieldNames = new string[referenceFields.Count];
                        int j = 0;
                        foreach (StructuredField refField in referenceFields)
                        {
                            refFieldNames[j++] = refField.GetFullName(SyntaxLanguage.Neutral);
                        }

                        paths[i] = new IgnoreRootPathEntry(fromTypeName, refFieldNames);
                    }

                    return new IgnoreRootPath(paths, root);
                }

            }

            return null;
        }


	    /// <summary>
	    /// Stores the list and reloads at once; RetrieveEntries hands back exactly this list.
	    /// </summary>
	    public void SetRootPaths(IList<TypeRootPath> entries)
        {
            this.rootPaths = entries;
	        RetrieveAndUpdateEntries();
        }

        public override void Reset()
        {
            base.Reset();
            rootPaths = null;
        }
		#endregion Public interface

        /// <summary>
        /// Retrieval runs synchronously because RetrieveEntries only returns the stored list.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

		/// <summary>
		/// Returns null after Reset until SetRootPaths is called again.
		/// </summary>
		protected override IList<TypeRootPath> RetrieveEntries()
		{
            return rootPaths;
		}

        public override void Dispose()
        {
            base.Dispose();
            // Removing a new EventHandler for the same method detaches the handler added in the
            // constructor.
            rootPathView.InvokeSelectedEntryChanged -= new EventHandler(browserView_SelectedEntryChanged);
        }
	}
}
