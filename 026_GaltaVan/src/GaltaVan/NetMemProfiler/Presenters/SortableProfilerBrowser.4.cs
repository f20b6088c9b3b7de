/*
 * Adds sort field selection, optional hiding of entries with a zero sort value, and sorting on top
 * of ProfilerBrowser. UpdateSortItems asks the subclass's view-kind hook for primary and secondary
 * field ids. SetSortItems turns them into SortFieldItem lists on the view and keeps the selected
 * field when it is still offered. GetActiveEntries then filters through FilterEntry and sorts with
 * the comparer from CreateComparer. View events for the selected sort field and the zero-hiding
 * flag re-run that path, and m_updatingSortItems suppresses the selection event while the list
 * itself is being replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using App.Memory.Presenters;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public abstract partial class SortableProfilerBrowser<T> : ProfilerBrowser<T>, IEntryBrowser<T>, IEntryCollection<T>, IBrowserSettings, IDisposable
        where T : class
    {
        /// <summary>
        /// m_showHeapUtilization is set before UpdateSortItems so that the first list is built with
        /// it, and the view is checked for null before its first use here. Because UpdateSortItems
        /// runs from this constructor, subclass overrides of the sort hooks execute before the
        /// subclass constructor body does.
        /// </summary>
        protected SortableProfilerBrowser(MainPresenter mainPresenter, ISortableBrowserView browserView, IProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            m_showHeapUtilization = true;
            Guard.ArgNotNull(browserView, "browserView");
            m_browserView = browserView;
            UpdateSortItems();
            m_browserView.HideZeroSortStacksChanged += new EventHandler(browserView_HideZeroSortStacksChanged);
            m_browserView.SelectedSortEntryChanged += new EventHandler(browserView_SelectedSortEntryChanged);
        }

        protected IDetailsInfoView DetailsInfoView
        {
            get { return m_browserView.DetailsInfoView; }
        }

        /// <summary>
        /// The previously selected field id is kept if it appears in either new list; otherwise the
        /// first item is selected, or null when both lists are empty. For example, if
        /// LiveBytesCount was selected and moves to the secondary list, it stays selected. If the
        /// new view kind drops it, the first primary field is chosen. Without any current
        /// selection, the first primary field is the candidate.
        /// </summary>
        private void SetSortItems(string[] sortFields, string[] secondarySortFields)
        {
            string currentField = sortFields.Length > 0 ? sortFields[0] : null;
            if (m_browserView.SelectedSortItem != null)
            {
                currentField = m_browserView.SelectedSortItem.FieldId;
            }

            SortFieldItem selectedItem = null;
            // While this flag is true, the view's selection event is ignored, so assigning
            // SortItems and SelectedSortItem causes one refresh at the end instead of several.
            m_updatingSortItems = true;
            SortFieldItem[] items = new SortFieldItem[sortFields.Length + secondarySortFields.Length];
            int index = 0;
            foreach (string field in sortFields)
            {
                items[index] = new SortFieldItem(field, FieldSet, AssociateMemory, false);
                if (field == currentField)
                {
                    selectedItem = items[index];
                }
                index++;
            }

            foreach (string field in secondarySortFields)
            {
                items[index] = new SortFieldItem(field, FieldSet, AssociateMemory, true);
                if (field == currentField)
                {
                    selectedItem = items[index];
                }
                index++;
            }

            m_browserView.SortItems = Array.AsReadOnly(items);
            if (selectedItem == null && items.Length > 0)
            {
                selectedItem = items[0];
            }

            m_browserView.SelectedSortItem = selectedItem;
            m_updatingSortItems = false;
            UpdateFromCurrentEntries();
        }

        public ISortableBrowserView BrowserView
        {
            get { return m_browserView; }
        }

        public bool NarrowDetailsInfo
        {
            get { return m_narrowDetailsInfo; }
            set { m_narrowDetailsInfo = value; }
        }

        protected override void UpdateEntry(T entry)
        {
            UpdateEntryDetails(entry);
        }

        /// <summary>
        /// Filtering runs only when zero values are hidden. The filtered entries, or all entries
        /// through CollectionCopier, go into an array that Array.Sort orders in place with a fresh
        /// comparer. Array.Sort is not stable, so entries with equal sort values may come out in
        /// any order.
        /// </summary>
        private T[] FilterAndSortEntries(IList<T> entries, bool hideZeroSortValues, string sortFieldId)
        {
            dbgLogger.Debug("FilterAndSortEntries enter, " + entries.Count);

            T[] sortedEntries;
            if (hideZeroSortValues)
            {
                List<T> filteredEntries = new List<T>();
                for (int i = 0; i < entries.Count; i++)
                {
                    T entry = entries[i];
                    if (FilterEntry(entry, sortFieldId))
                    {
                        filteredEntries.Add(entry);
                    }
                }

                sortedEntries = filteredEntries.ToArray();
            }
            else
            {
                sortedEntries = CollectionCopier.ToArray<T>(entries);
            }

            IComparer<T> comparer = CreateComparer(sortFieldId, AssociateMemory);
            Array.Sort<T>(sortedEntries, comparer);

            dbgLogger.Debug("FilterAndSortEntries leave, " + sortedEntries.Length);
            return sortedEntries;
        }

        protected override IList<T> GetActiveEntries(IList<T> currentEntries)
        {
            return FilterAndSortEntries(currentEntries, HideZeroSortStacks, CurrentSortField);
        }

        /// <summary>
        /// After the base handling, a change to one of the sort-related settings rebuilds the sort
        /// items and refreshes the details of the selected entry.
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

        /// <summary>
        /// A null property name counts as not sort related.
        /// </summary>
        private static bool IsSortProperty(string propertyName)
        {
            if (propertyName != null)
            {
                if (propertyName == "AssociateMemory" || propertyName == "FieldSet" ||
                    propertyName == "ShowPerSec" || propertyName == "ShowUtilPercent")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With nothing selected, the getter falls back to AllocatedInstancesCount. The setter
        /// selects the first item with a matching id and leaves the selection unchanged for an id
        /// that is not in SortItems.
        /// </summary>
        public string CurrentSortField
        {
            get
            {
                if (m_browserView.SelectedSortItem != null)
                {
                    return m_browserView.SelectedSortItem.FieldId;
                }

                return "AllocatedInstancesCount";
            }
            set
            {
                foreach (SortFieldItem item in m_browserView.SortItems)
                {
                    if (item.FieldId == value)
                    {
                        m_browserView.SelectedSortItem = item;
                        break;
                    }
                }
            }
        }

        public bool HideZeroSortStacks
        {
            get { return m_browserView.HideZeroSortStacks; }
            set { m_browserView.HideZeroSortStacks = value; }
        }

        /// <summary>
        /// The sort list depends on CurrentViewKind. The standard case asks SettingsPresenter
        /// whether a single field set is in use, and an unknown view kind throws
        /// InvalidOperationException.
        /// </summary>
        protected void UpdateSortItems()
        {
            List<string> sortFields = new List<string>();
            List<string> secondarySortFields = new List<string>();

            switch (this.CurrentViewKind)
            {
                case ViewKind.Standard:
                    AppendStandardSortEntries(sortFields, secondarySortFields, this.SettingsPresenter.IsSingleFieldSet());
                    break;
                case ViewKind.Dispose:
                    AppendDisposeSortEntries(sortFields, secondarySortFields);
                    break;
                case ViewKind.HeapUtilization:
                    AppendHeapUtilizationSortEntries(sortFields, secondarySortFields);
                    break;
                case ViewKind.LeakAssertion:
                    AppendLeakAssertionSortEntries(sortFields, secondarySortFields);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            SetSortItems(sortFields.ToArray(), secondarySortFields.ToArray());
        }

        /// <summary>
        /// This setter and the other Show setters rebuild the sort list only when the value
        /// actually changes.
        /// </summary>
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
        /// Defaults to IsAllocationInfoAvailable; subclasses can override it.
        /// </summary>
        public virtual bool HasAllocationInfo
        {
            get { return IsAllocationInfoAvailable; }
        }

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
        /// Ignored while SetSortItems replaces the list, because SetSortItems refreshes once on its
        /// own.
        /// </summary>
        private void browserView_SelectedSortEntryChanged(object sender, EventArgs e)
        {
            if (!m_updatingSortItems)
            {
                UpdateFromCurrentEntries();
            }
        }

        private void browserView_HideZeroSortStacksChanged(object sender, EventArgs e)
        {
            UpdateFromCurrentEntries();
        }

        /// <summary>
        /// Base disposal runs first. The handlers are then removed with new delegates, which match
        /// the ones added in the constructor because delegate equality compares target and method.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_browserView.HideZeroSortStacksChanged -= new EventHandler(browserView_HideZeroSortStacksChanged);
            m_browserView.SelectedSortEntryChanged -= new EventHandler(browserView_SelectedSortEntryChanged);
        }

        /// <summary>
        /// Runs once per closed generic type, and each run requests the logger under the same name.
        /// </summary>
        static SortableProfilerBrowser()
        {
            dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.SortableProfilerBrowser<>");
        }
    }
}
