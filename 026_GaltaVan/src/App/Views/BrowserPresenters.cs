/*
 * Two browser presenters over profiler data. TypeRootPathBrowser follows the root path view of a
 * type browser in summary mode, re-raises that view's selection changes as ContentsChanged, and
 * turns the selected summary into an IgnoreRootPath; its entries come synchronously from the list
 * last passed to SetRootPaths. SortableProfilerBrowser binds a browser view and rebuilds its sort
 * items when display options or sort-related presenter settings change. It builds the active entry
 * list by optionally dropping entries that FilterEntry rejects, then sorting a copy with the
 * comparer from CreateComparer. Both attach handlers to their views in the constructor and detach
 * them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Core;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.UI;
using App.Views;
using D;
using R;

namespace App.Views
{
    internal sealed class TypeRootPathBrowser : ProfilerBrowser<TypeRootPath>
    {
        RootPathView<ManagedType> rootPathSource;
        IList<TypeRootPath> rootPaths;
        public event EventHandler ContentsChanged;

        public TypeRootPathBrowser(
            StdProfilerMainView mainPresenter,
            ItemSource<ManagedType> typeBrowserPresenter)
            : base(mainPresenter, typeBrowserPresenter, null)
        {
            // Forces the shared root path view into summary mode and listens for its selection
            // changes; Dispose removes this handler again.
            rootPathSource = typeBrowserPresenter.RootPathView;
            rootPathSource.Mode = RootPathMode.Summary;
            rootPathSource.SelectedEntryChanged += typeRootPathBrowser_SelectedEntryChanged;
        }

        /// <summary>
        /// Backing field for GetTypeNameOptionDetails, which picks the type name format in
        /// CreateIgnoreRootPath and is also handed to IgnoreRoot.
        /// </summary>
        bool useShortNames;
        internal bool GetTypeNameOptionDetails
        {
            get { return useShortNames; }
            set { useShortNames = value; }
        }

        void typeRootPathBrowser_SelectedEntryChanged(object sender, EventArgs e)
        {
            if (ContentsChanged != null)
            {
                ContentsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the summary is empty. The last summary item is
        /// taken as the root end: if it is a Root item it becomes the IgnoreRoot and is left out of
        /// the entries; otherwise there is no IgnoreRoot and every item becomes an entry.
        /// </summary>
        internal IgnoreRootPath CreateIgnoreRootPath()
        {
            if (SelectedEntry != null)
            {
                RootPathViewItem<ManagedType>[] summary = rootPathSource.GetSummary();

                if( summary.Length > 0 )
                {
                    IgnoreRoot ignoreRoot;
                    int len;

                    RootPathViewItem<ManagedType> first = summary[summary.Length - 1];
                    if ( first.ItemType == RootItemKind.Root)
                    {
                        ignoreRoot = new IgnoreRoot(first.RootReferer, GetTypeNameOptionDetails);
                        len = summary.Length - 1;
                    }
                    else
                    {
                        ignoreRoot = null;
                        len = summary.Length;
                    }

                    // Entries are filled in reverse summary order. Example: a summary of 4 items
                    // whose last is a Root gives len 3, so entries[0] = summary[2], entries[1] =
                    // summary[1], entries[2] = summary[0].
                    IgnoreRootPathEntry[] entries = new IgnoreRootPathEntry[len];
                    for (int i = 0; i < len; i++)
                    {
                        RootPathViewItem<ManagedType> entry = summary[len - i - 1];
                        ManagedType type = entry.Entry.Value;
                        ReadOnlyCollection<StructuredField> fields = entry.Entry.ReferenceFields;

                        // With GetTypeNameOptionDetails true the name uses FullName and
                        // DetailedTypeInfo; otherwise it uses FullName plus the array and generic
                        // argument parts.
                        string typeName = type.ToString(SyntaxLanguage.CSharp,
                            GetTypeNameOptionDetails ? TypeNameOptions.FullName | TypeNameOptions.DetailedTypeInfo
                            : (TypeNameOptions.FullName | TypeNameOptions.Arrays | TypeNameOptions.GenericArguments));

                        // One C# full field name per reference field, kept in the collection's
                        // order.
                        string[] fieldNames = new string[fields.Count];
                        int j = 0;
                        foreach (StructuredField field in fields)
                        {
                            fieldNames[j++] = field.GetFullName(SyntaxLanguage.CSharp);
                        }

                        entries[i] = new IgnoreRootPathEntry(typeName, fieldNames);
                    }

                    return new IgnoreRootPath(entries, ignoreRoot);
                }
            }

            return null;
        }


        /// <summary>
        /// Stores the list and refreshes at once; RetrieveEntries hands this same reference back,
        /// so the list is not copied here.
        /// </summary>
        public void SetRootPaths(IList<TypeRootPath> entries)
        {
            rootPaths = entries;
            RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Clears the stored list after the base reset, so a later retrieve yields null until
        /// SetRootPaths is called again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            rootPaths = null;
        }

        /// <summary>
        /// Retrieval is synchronous because the entries are already held in memory from
        /// SetRootPaths.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

        protected override IList<TypeRootPath> RetrieveEntries()
        {
            return rootPaths;
        }

        public override void Dispose()
        {
            base.Dispose();
            rootPathSource.SelectedEntryChanged -= typeRootPathBrowser_SelectedEntryChanged;
        }
    }
}

namespace GaltaVan.NetMemProfiler.Presenters
{
    public abstract partial class SortableProfilerBrowser<T> : ProfilerBrowser<T>
        where T : class
    {
        /// <summary>
        /// The view must not be null. Sort items are built before the two handlers are attached, so
        /// this first build does not reach them.
        /// </summary>
        protected SortableProfilerBrowser(StdProfilerMainView mainPresenter, 
            ProfilerBrowserView browserView, ProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            ArgumentChecks.CheckNotNull(browserView, "browserView");
            m_browserView = browserView;
            UpdateSortItems();
            
            m_browserView.HideZeroSortStacksChanged += new EventHandler(browserView_HideZeroSortStacksChanged);
            m_browserView.SelectedSortEntryChanged += new EventHandler(browserView_SelectedSortEntryChanged);
        }

        protected DetailsPanel DetailsInfoView
        {
            get { return m_browserView.DetailsInfoView; }
        }

        public ProfilerBrowserView BrowserView
        {
            get { return  m_browserView; }
        }

        bool m_narrowDetailsInfo;
        public bool NarrowDetailsInfo
        {
            get { return m_narrowDetailsInfo; }
            set { m_narrowDetailsInfo = value;  }
        }

        protected override void UpdateEntry(T entry)
        {
            UpdateEntryDetails(entry);
        }

        /// <summary>
        /// Works on a new array and never changes the passed list. With hideZeroSortValues only
        /// entries for which FilterEntry returns true for the sort field are kept; otherwise all
        /// entries are copied. The array is then sorted with the comparer from CreateComparer,
        /// which receives HighlightMemLeakValues as its second argument. Array.Sort is not stable,
        /// so entries that compare equal may come out in any order.
        /// </summary>
        private T[] FilterAndSortEntries(IList<T> entries, bool hideZeroSortValues, string sortFieldId)
        {
            dbgLogger.Debug("FilterAndSortEntries enter, " + entries.Count);

            T[] tmpEntries;
            if (hideZeroSortValues)
            {
                List<T> sortedTypeList = new List<T>();
                for (int i = 0; i < entries.Count; i++)
                {
                    T entry = entries[i];
                    if (FilterEntry(entry, sortFieldId))
                    {
                        sortedTypeList.Add(entry);
                    }
                }

                tmpEntries = sortedTypeList.ToArray();
            }
            else
            {
                tmpEntries = ArrayHelper.CopyToArray(entries);
            }
            IComparer<T> comparer = CreateComparer(sortFieldId, HighlightMemLeakValues);
            Array.Sort(tmpEntries, comparer);

            dbgLogger.Debug("FilterAndSortEntries leave, " + tmpEntries.Length);
            return tmpEntries;
        }

        /// <summary>
        /// The hide flag and the sort field are read from the view on every call, so the result
        /// always reflects the current view state.
        /// </summary>
        protected override IList<T> GetActiveEntries(IList<T> currentEntries)
        {
            return FilterAndSortEntries(currentEntries, HideZeroSortStacks, CurrentSortField);
        }

        static readonly Logger dbgLogger =
          LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.SortableProfilerBrowser<>");

        /// <summary>
        /// After the base handles the change, a change of any of the four names accepted by
        /// IsSortProperty rebuilds the sort items and redraws the details for the current
        /// selection.
        /// </summary>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            if (IsSortProperty(e.PropertyName))
            {
                UpdateSortItems();
                UpdateEntryDetails(SelectedEntry);
            }
        }

        private static bool IsSortProperty(string propertyName)
        {
            switch(propertyName)
            {
                case "AssociateMemory":
                case "FieldSet":
                case "ShowPerSec":
                case "ShowUtilPercent":
                    return true;
                default:
                    return false;
            }
        }

        public bool HideZeroSortStacks
        {
            get { return m_browserView.HideZeroSortStacks; }
            set { m_browserView.HideZeroSortStacks = value; }
        }

        /// <summary>
        /// While m_updatingSortItems is true the change is ignored; otherwise the current entries
        /// are filtered and sorted again.
        /// </summary>
        void browserView_SelectedSortEntryChanged(object sender, EventArgs e)
        {
            if (!m_updatingSortItems)
            {
                UpdateFromCurrentEntries();
            }
        }

        void browserView_HideZeroSortStacksChanged(object sender, EventArgs e)
        {
            UpdateFromCurrentEntries();
        }

        /// <summary>
        /// Each display flag setter rebuilds the sort items only when the value really changes, so
        /// assigning the same value does no work.
        /// </summary>
        bool m_showDispose = false;
        public bool ShowDispose
        {
            get { return m_showDispose; }
            set
            {
                if (value != m_showDispose)
                {
                    m_showDispose = value;
                    UpdateSortItems();
                }
            }
        }

        /// <summary>
        /// Heap utilization starts enabled, while the dispose and memory leak flags start disabled.
        /// </summary>
        bool m_showHeapUtilization = true;
        public bool ShowHeapUtilization
        {
            get { return m_showHeapUtilization; }
            set
            {
                if (value != m_showHeapUtilization)
                {
                    m_showHeapUtilization = value;
                    UpdateSortItems();
                }
            }
        }

        bool m_showMemLeakInformation;
        public bool ShowMemLeakInformation
        {
            get { return m_showMemLeakInformation; }
            set
            {
                if (value != m_showMemLeakInformation)
                {
                    m_showMemLeakInformation = value;
                    UpdateSortItems();
                }
            }
        }

        /// <summary>
        /// Removing a newly built delegate works because delegates for the same method on the same
        /// object compare equal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_browserView.HideZeroSortStacksChanged -= new EventHandler(browserView_HideZeroSortStacksChanged);
            m_browserView.SelectedSortEntryChanged -= new EventHandler(browserView_SelectedSortEntryChanged);
        }
    }
}
