/*
 * Gives a profiler browser a choice of sort fields and a zero-value filter, both held by the
 * browser view. It rebuilds the offered fields whenever the analysis type, a sort-related setting
 * or one of the dispose, heap-utilization or leak toggles changes. UpdateSortItems picks one of
 * four Append… methods by AnalysisType, collects configurable and non-configurable field names,
 * and hands them to SetSortItems. Active entries come from FilterAndSortEntries using the current
 * sort field and the hide-zero flag, and view events for those two settings call
 * UpdateFromCurrentEntries. The Include… properties combine each user toggle with what the profile
 * model recorded, and the Append… overrides consult them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Application;
using Profiler.Views;
using K;
using g;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public abstract partial class SortableProfilerBrowser<T> : ProfilerBrowser<T>, IEntryBrowser<T>, IEntryList<T>, IComparisonView, IDisposable
        where T : class
    {
        protected static readonly ILogger dbgLogger
            = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.SortableProfilerBrowser<>");

        #region Public interface

        /// <summary>
        /// The view is stored and the sort items are built before the two view events are
        /// subscribed, so building the initial list triggers no refresh through these handlers.
        /// Heap utilization starts switched on, so the first field list already takes it into
        /// account.
        /// </summary>
        protected SortableProfilerBrowser(MainPresenter mainPresenter, IBrowserView browserView, ProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            m_showHeapUtilization = true;
            Contract.Requires(browserView != null, "browserView");
            this.m_browserView = browserView;

            UpdateSortItems();
            this.m_browserView.InvokeHideZeroSortStacksChanged += new EventHandler(browserView_HideZeroSortStacksChanged);
            this.m_browserView.InvokeSelectedSortEntryChanged += browserView_SelectedSortEntryChanged;
        }


        protected DetailsInfoView DetailsInfoView
        {
            get { return m_browserView.DetailsInfoView; }
        }

        public IBrowserView BrowserView
        {
            get
            {
                return m_browserView;
            }
        }

        public bool NarrowDetailsInfo
        {
            get { return m_narrowDetailsInfo; }
            set { m_narrowDetailsInfo = value; }
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Refreshing an entry here only rebuilds its details panel.
        /// </summary>
        protected override void UpdateEntry(T entry)
        {
            UpdateEntryDetails(entry);
        }

        /// <summary>
        /// Receives the full entry list; the result is filtered by the hide-zero flag and ordered
        /// by CurrentSortField.
        /// </summary>
        protected override IList<T> GetActiveEntries(IList<T> currentEntries)
        {
            return FilterAndSortEntries(currentEntries, HideZeroSortStacks, CurrentSortField);
        }

        /// <summary>
        /// The base handling runs first. Then a change to any property accepted by IsSortProperty
        /// rebuilds the sort field list and the selected entry's details, so both reflect the new
        /// setting.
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
        /// Matches exactly these four property names; any other name, including null, gives false.
        /// </summary>
        private static bool IsSortProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "FieldSet":
                case "AssociateMemory":
                case "ShowPerSec":
                case "ShowUtilPercent":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads and writes the sort field through the view's current sort entry rather than
        /// through a field of its own.
        /// </summary>
        public string CurrentSortField
        {
            get
            {
                if (m_browserView.CurrentSortEntry != null)
                    return m_browserView.CurrentSortEntry.Field;

                // With no current sort entry, sorting falls back to allocated instance counts.
                return "AllocatedInstancesCount";
            }
            // Selects the first sort entry whose Field equals the value; if none matches, the
            // current entry is left unchanged.
            set
            {
                foreach (SortItem entry in m_browserView.SortEntries)
                {
                    if (entry.Field == value)
                    {
                        m_browserView.CurrentSortEntry = entry;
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
        /// Rebuilds the offered sort fields from scratch for the current AnalysisType. Only the
        /// memory-usage mode passes the AssociateUnderMouse setting; the other three modes supply
        /// their own field sets.
        /// </summary>
        protected void UpdateSortItems()
        {
            List<string> configurableFields = new List<string>();
            List<string> nonConfigurableFields = new List<string>();

            switch (AnalysisType)
            {
                case SortMode.MemoryUsage:
                    AppendStandardSortEntries(configurableFields, nonConfigurableFields, AppSettings.AssociateUnderMouse);
                    break;
                case SortMode.Disposables:
                    AppendDisposeSortEntries(configurableFields, nonConfigurableFields);
                    break;
                case SortMode.HeapUtilization:
                    AppendHeapUtilizationSortEntries(configurableFields, nonConfigurableFields);
                    break;
                case SortMode.MemoryLeaks:
                    AppendLeakAssertionSortEntries(configurableFields, nonConfigurableFields);
                    break;
                // An AnalysisType outside the four sort modes throws instead of producing an empty
                // field list.
                default:
                    throw new InvalidOperationException();
            }

            // Both lists are handed over as arrays in one call, so the view receives the
            // configurable and non-configurable fields together.
            SetSortItems(configurableFields.ToArray(), nonConfigurableFields.ToArray());
        }

        /// <summary>
        /// Each of the three Show… toggles rebuilds the sort fields only when its value actually
        /// changes, so assigning the same value again does no work.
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
        /// Reports the instanceCallStacks flag; derived browsers may override it.
        /// </summary>
        public virtual bool HasAllocationInfo
        {
            get { return instanceCallStacks; }
        }

        /// <summary>
        /// Each Include… property needs both the user toggle and the matching profile capability.
        /// For example, with ShowDispose on but no full instance tracking, IncludeDisposeInstances
        /// is false, while IncludeDisposeAllocs is still true if instance call stacks were
        /// recorded.
        /// </summary>
        protected bool IncludeDisposeInstances
        {
            get
            {
                return m_showDispose && profileModel.HasFullInstanceTracking;
            }
        }

        protected bool IncludeDisposeAllocs
        {
            get
            {
                return m_showDispose && profileModel.HasInstanceCallStacks;
            }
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

        /// <summary>
        /// Unlike the dispose and leak checks, this one also requires HasAllocationInfo, so
        /// heap-utilization allocation fields are never offered without allocation data.
        /// </summary>
        protected bool IncludeHeapUtilizationAllocs
        {
            get
            {
                return HasAllocationInfo && m_showHeapUtilization
                    && profileModel.HasInstanceCallStacks;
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

        protected bool IncludeMemLeakInstances
        {
            get
            {
                return m_showMemLeakInformation
                    && profileModel.HasFullInstanceTracking;
            }
        }

        protected bool IncludeMemLeakAllocs
        {
            get
            {
                return m_showMemLeakInformation
                    && profileModel.HasInstanceCallStacks;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sort selection changes are ignored while m_updatingSortItems is set; otherwise the
        /// current entries are re-filtered and re-sorted.
        /// </summary>
        private void browserView_SelectedSortEntryChanged(object sender, EventArgs e)
        {
            if (!m_updatingSortItems)
                UpdateFromCurrentEntries();
        }

        /// <summary>
        /// Toggling the hide-zero option always re-filters the current entries.
        /// </summary>
        private void browserView_HideZeroSortStacksChanged(object sender, EventArgs e)
        {
            UpdateFromCurrentEntries();
        }

        #endregion

        /// <summary>
        /// Handlers are detached after base disposal. Removing a newly constructed EventHandler
        /// works because delegates compare equal by target and method.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            m_browserView.InvokeHideZeroSortStacksChanged -= new EventHandler(browserView_HideZeroSortStacksChanged);
            m_browserView.InvokeSelectedSortEntryChanged -= browserView_SelectedSortEntryChanged;
        }
    }

}
