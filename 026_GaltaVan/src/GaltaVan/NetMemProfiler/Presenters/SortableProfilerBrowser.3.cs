/*
 * Adds filtering and sorting of entries to the profiler browser, using the sort selection and
 * hide-zero flag held in an IMemoryStatBrowserView. The constructor builds the sort items and
 * subscribes to the view's two change events, and either event re-runs UpdateFromCurrentEntries.
 * GetActiveEntries supplies the filtered and sorted array from the view's current settings.
 * Changes to the display flags, or to the sort-related presenter settings, rebuild the sort items.
 * Dispose removes the event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Rpc;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public abstract class SortableProfilerBrowser<T> : GaltaVan.NetMemProfiler.Presenters.ProfilerBrowser<T>
        where T : class
    {
        private static readonly Logger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.SortableProfilerBrowser<>");

        private readonly IMemoryStatBrowserView browserView;

        private bool narrowDetailsInfo;

        private bool showDispose;

        /// <summary>
        /// Heap utilization is shown by default; the other display flags start off.
        /// </summary>
        private bool showHeapUtilization = true;

        private bool showMemLeakInformation;

        protected SortableProfilerBrowser(HeapObserverPresenter mainPresenter, 
            IMemoryStatBrowserView browserView,
            IProgressControlView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            // The view is required, because every sort and filter setting is read from it.
            ArgumentMustBeAssigned.NotNull(browserView, "browserView");
            this.browserView = browserView;

            // Sort items are built before the handlers are attached, so events raised while
            // filling them reach no handler of this browser.
            this.UpdateSortItems();
            this.browserView.HideZeroSortStacksChanged += new EventHandler(browserView_HideZeroSortStacksChanged);
            this.browserView.SelectedSortEntryChanged += new EventHandler(browserView_SelectedSortEntryChanged);
        }

        protected IDetailsInfoView DetailsInfoView
        {
            get { return browserView.DetailsInfo; }
        }

        public IMemoryStatBrowserView BrowserView
        {
            get { return browserView; }
        }

        public bool NarrowDetailsInfo
        {
            get
            {
                return narrowDetailsInfo;
            }
            set
            {
                narrowDetailsInfo = value;
            }
        }


        /// <summary>
        /// Refreshing an entry only rebuilds its details text.
        /// </summary>
        protected override void UpdateEntry(T entry)
        {
            UpdateEntryDetails(entry);
        }


        /// <summary>
        /// Always returns a new array. With hideZeroSortValues set, only entries that FilterEntry
        /// accepts for the sort field are kept, and if none pass the result is empty; otherwise all
        /// entries are taken. The array is then sorted with the comparer built from the sort field
        /// and ShowPerSec.
        /// </summary>
        T[] FilterAndSortEntries(IList<T> entries, bool hideZeroSortValues, string sortFieldId)
        {
            dbgLogger.Debug("FilterAndSortEntries enter, " + entries.Count);

            T[] sortedSiteStats;

            if (hideZeroSortValues)
            {
                var includedSiteStacks = new List<T>();

                for (int i = 0; i < entries.Count; i++)
                {
                    var en = entries[i];
                    if (FilterEntry(en, sortFieldId))
                    {
                        includedSiteStacks.Add(en);
                    }
                }
                sortedSiteStats = includedSiteStacks.ToArray();
            }
            else
            {
                sortedSiteStats = CollectionUtils.CopyToArray<T>(entries);
            }

            var comparer = CreateComparer(sortFieldId, ShowPerSec);
            Array.Sort(sortedSiteStats, comparer);

            dbgLogger.Debug("FilterAndSortEntries leave, "+ sortedSiteStats.Length);
            return sortedSiteStats;
        }

        /// <summary>
        /// Reads the hide flag and sort field from the view on every call, so the result follows
        /// the current UI state.
        /// </summary>
        protected override IList<T> GetActiveEntries(IList<T> currentEntries)
        {
            return FilterAndSortEntries(currentEntries, HideZeroSortStacks, CurrentSortField);
        }


        /// <summary>
        /// Base handling runs first. Only the four property names listed in IsSortProperty rebuild
        /// the sort items and redraw the selected entry's details.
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
            switch (propertyName)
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


        /// <summary>
        /// The setter selects the first sort item whose Id matches, and an unknown id leaves the
        /// selection unchanged. The getter falls back to "AllocatedInstancesCount" when nothing is
        /// selected.
        /// </summary>
        public string CurrentSortField
        {
            set
            {
                foreach (var item in browserView.SortItems)
                {
                    if (item.Id == value)
                    {
                        browserView.SelectedSortEntry = item;
                        break;
                    }
                }
            }
            get
            {
                if (browserView.SelectedSortEntry != null)
                {
                    return browserView.SelectedSortEntry.Id;
                }
                return "AllocatedInstancesCount";
            }
        }

        /// <summary>
        /// Kept only in the view; the browser holds no copy of the flag.
        /// </summary>
        public bool HideZeroSortStacks
        {
            set
            {
                browserView.HideZeroSortStacks = value;
            }
            get
            {
                return browserView.HideZeroSortStacks;
            }
        }


        /// <summary>
        /// Each display flag setter rebuilds the sort items only when the value actually changes,
        /// so assigning the same value again does nothing.
        /// </summary>
        public bool ShowDispose
        {
            set
            {
                if (value != showDispose)
                {
                    showDispose = value;
                    UpdateSortItems();
                }
            }
            get { return showDispose; }
        }

        /// <summary>
        /// Reports the base's instanceStatisticsCalculated flag; overrides may answer from other
        /// data.
        /// </summary>
        public virtual bool HasAllocationInfo
        {
            get { return instanceStatisticsCalculated; }
        }

        public bool ShowHeapUtilization
        {
            set
            {
                if (value != showHeapUtilization)
                {
                    showHeapUtilization = value;
                    UpdateSortItems();
                }
            }
            get { return showHeapUtilization; }

        }

        public bool ShowMemLeakInformation
        {
            set
            {
                if (value != showMemLeakInformation)
                {
                    showMemLeakInformation = value;
                    UpdateSortItems();
                }
            }
            get { return showMemLeakInformation; }

        }



        /// <summary>
        /// Selection changes that happen while m_updatingSortItems is set do not refresh the
        /// entries.
        /// </summary>
        void browserView_SelectedSortEntryChanged(object sender, EventArgs e)
        {
            if (!m_updatingSortItems)
                UpdateFromCurrentEntries();
        }

        /// <summary>
        /// Unlike the sort selection handler, this one always refreshes.
        /// </summary>
        void browserView_HideZeroSortStacksChanged(object sender, EventArgs e)
        {
            UpdateFromCurrentEntries();
        }

        /// <summary>
        /// Handlers are removed by building new delegates, which match the added ones because
        /// delegate equality compares target and method.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.browserView.HideZeroSortStacksChanged -= new EventHandler(browserView_HideZeroSortStacksChanged);
            this.browserView.SelectedSortEntryChanged -= new EventHandler(browserView_SelectedSortEntryChanged);
        }
    }
}
