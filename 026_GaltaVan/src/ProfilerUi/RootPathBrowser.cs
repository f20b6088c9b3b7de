/*
 * Shows one type-level root path in a tree view and converts it back into an ignore rule. Root
 * paths are supplied by SetRootPaths and retrieved synchronously. UpdateEntry turns the selected
 * TypeRootPath into view items with its path entries in reverse order and a root referrer slot
 * last. CreateIgnoreRootPath reads those items back from the tree view to build an IgnoreRootPath.
 * Selection changes in the tree view are passed on as ContentChanged, and the handler is removed
 * in Dispose.
 */
using System;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;
using System.Collections.Generic;
using GaltaVan;

namespace ProfilerUi
{
	internal sealed partial class RootPathBrowser : ProfilerBrowser<TypeRootPath>
	{
        /// <summary>
        /// Raised whenever the tree view reports a new selected root path.
        /// </summary>
        public event EventHandler ContentChanged;

		private IList<TypeRootPath> m_RootPathEntries;
		private bool m_ShowFullName;

		#region Constructors/Destructor
		public RootPathBrowser( IMainPresenter mainPresenter, IBrowserView<ManagedType> rootPathView ) : base( mainPresenter, rootPathView, null )
		{
			m_TreeView = rootPathView.J;
			m_TreeView.C = PathMode.Type;
			// Subscribed here and removed in Dispose.
			m_TreeView.SelectedRootPathChanged += new EventHandler(m_TreeView_SelectedRootPathChanged);
		}

		#endregion

        internal bool ShowFullTypeNames {
			get { return m_ShowFullName; }
			set { m_ShowFullName = value; }
		}

		private void m_TreeView_SelectedRootPathChanged(object sender, EventArgs e)
		{
            // Skipped when nothing is subscribed.
            if (ContentChanged != null)
            {
                this.ContentChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns null when nothing is selected or the tree shows no items. If the last item is a
		/// root referrer, it becomes the IgnoreRoot and is left out of the entries. The rest are
		/// read back to front; for example, items [A, B, Root] give entries [B, A].
		/// </summary>
		internal GaltaVan.Profiler.Memory.Analysis.IgnoreRootPath CreateIgnoreRootPath() {
            if (base.SelectedEntry != null) {
				RootPathViewItem<ManagedType>[] entries = m_TreeView.QU();
				if (entries.Length > 0)
				{
					IgnoreRoot ignoreRoot;
					int entryCount;
					RootPathViewItem<ManagedType> lastEntry = entries[entries.Length-1];
					if (lastEntry.ItemType == RootPathItemType.RootReferrer)
					{
						ignoreRoot = new IgnoreRoot(lastEntry.RootReferer, this.ShowFullTypeNames);
						entryCount = entries.Length - 1;
					}
					else
					{
						ignoreRoot = null;
						entryCount = entries.Length;
					}

					IgnoreRootPathEntry[] ignoreEntries = new IgnoreRootPathEntry[entryCount];

					for (int i = 0; i < entryCount; i++)
					{
						RootPathViewItem<ManagedType> entry = entries[entryCount-i-1];
						ManagedType managedType = entry.Entry.Value;
                        var referenceFields = entry.Entry.ReferenceFields;

                        // The name options depend on ShowFullTypeNames; the source fields below
                        // are always written with their full names.
                        string name = managedType.ToString((GaltaVan.Metadata.SyntaxLanguage)5, ShowFullTypeNames ? (TypeNameOptions)15 : (TypeNameOptions)1679);
						string[] sourceFields = new string[referenceFields.Count];
						int j = 0;
						foreach (StructuredField field in referenceFields)
						{
                            sourceFields[j++] = field.GetFullName((GaltaVan.Metadata.SyntaxLanguage)5);
						}

						ignoreEntries[i] = new IgnoreRootPathEntry(name, sourceFields);
					}
					return new IgnoreRootPath(ignoreEntries, ignoreRoot);
				}
			}
			return null;
		}

		#region Retrieve abstract methods

        /// <summary>
        /// Stores the paths and retrieves them at once; RetrieveEntries only returns the stored
        /// list.
        /// </summary>
        public void SetRootPaths( IList<TypeRootPath> entries ) {
			m_RootPathEntries = entries;
			RetrieveAndUpdateEntries();
		}

		/// <summary>
		/// Drops the stored paths so a later retrieve returns null.
		/// </summary>
		public override void Reset()
		{
			base.Reset ();
            m_RootPathEntries = null;
        }

		/// <summary>
		/// Retrieval only returns an in-memory list, so it runs synchronously.
		/// </summary>
		protected override bool UseAsyncRetrieve
		{
			get
			{
				return false;
			}
		}

		protected override IList<TypeRootPath> RetrieveEntries()
		{
			return m_RootPathEntries;
		}

		/// <summary>
		/// Builds count + 1 items: path entries fill indexes count−1 down to 0, which reverses the
		/// collection order, and the last slot holds the root referrer, or an empty item when there
		/// is none. For example, e1, e2, e3 become [e3, e2, e1, root]. A null entry gives an empty
		/// array.
		/// </summary>
		protected override void UpdateEntry( TypeRootPath entry )
		{
			if (m_TreeView == null)
				return;

			RootPathViewItem<ManagedType>[] entries;
			if (entry != null)
			{
				ICollection<RootPathEntry<ManagedType>> entriesCollection = entry.Entries;
				Int32 entryCount = entriesCollection.Count;
				int totalEntryCount = entryCount+1;
                int index = totalEntryCount-2;

                entries = new RootPathViewItem<ManagedType>[totalEntryCount];
                
                foreach( RootPathEntry<ManagedType> pathEntry in entriesCollection ) {
                    // Short type names are used unless m_ShowFullName is set.
                    entries[index] = new RootPathViewItem<ManagedType>( pathEntry, NameFormatter.h( e, pathEntry, !m_ShowFullName ) );
					index--;
				}
				if (entry.RootReferrer != null)
                {
					entries[totalEntryCount-1] = new RootPathViewItem<ManagedType>(entry.RootReferrer, NameFormatter.N(e, entry.RootReferrer, base.N, true ));
				}
				else
				{
                    entries[totalEntryCount-1] = new RootPathViewItem<ManagedType> ((RootReferrer)null, new RootPathItemInfo());
				}
			}
			else
			{
				entries = new RootPathViewItem<ManagedType>[0];
			}

			m_TreeView.Yt(entries);

		}

		#endregion

		#region Dispose

		/// <summary>
		/// Removes the handler added in the constructor so the tree view no longer calls this
		/// browser.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose ();
			m_TreeView.SelectedRootPathChanged -= new EventHandler(m_TreeView_SelectedRootPathChanged);
		}

		#endregion

	}
}
