using System;
using System.Collections.Generic;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Abstract base class for root path and neighbour presenters.
	/// </summary>
	public abstract partial class SortableProfilerBrowser<T> : ProfilerBrowser<T>, j.IBrowserPresenter2<T>, j.IEntryPresenter<T>, j.IBrowserPresenter, IDisposable where T : class
	{

		#region Construction

		/// <summary>
		/// One logger is created for each closed generic type, since static fields in a generic
		/// class are per T.
		/// </summary>
		static SortableProfilerBrowser()
		{
			dbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.SortableProfilerBrowser<>");
		}

		protected SortableProfilerBrowser(ProfilerUi.IMainPresenter mainPresenter, ProfilerUi.IBrowserView2 browserView, ProfilerUi.IProgressView progressView) : base(mainPresenter, browserView, progressView)
		{
			this.m_showHeapUtilization = true;

			global::ProfilerUi.ArgumentChecks.A(browserView, "browserView");
			m_browserView = browserView;

			UpdateSortItems();

			m_browserView.HideZeroSortStacksChanged += new EventHandler(browserView_HideZeroSortStacksChanged);
			m_browserView.SelectedSortEntryChanged += new EventHandler(browserView_SelectedSortEntryChanged);
		}

		protected ProfilerUi.DetailsView DetailsInfoView {
			get {
				return m_browserView.O;
			}
		}

		private void SetSortItems(string[] sortFields, string[] secondarySortFields)
		{
			// The current sort field is kept across rebuilds when the new list still contains it.
			// If it does not, the first item is chosen; with no items at all the selection becomes
			// null.
			string currentSortField = sortFields.Length > 0 ? sortFields[0] : null;
			if (m_browserView.b != null)
				currentSortField = m_browserView.b.L;

			ProfilerUi.SortItem match = null;

			// This flag stops the selection-changed handler from refreshing halfway through the
			// rebuild. A single refresh is done at the end instead.
			m_updatingSortItems = true;
			ProfilerUi.SortItem[] sortItems = new ProfilerUi.SortItem[sortFields.Length + secondarySortFields.Length];
			int i = 0;
			foreach (string entry in sortFields)
			{
				sortItems[i] = new ProfilerUi.SortItem(entry, k, n, false);
				if (entry == currentSortField)
					match = sortItems[i];
				i++;
			}
			foreach (string entry in secondarySortFields)
			{
				// Secondary fields follow the main fields and are created with the final flag set
				// to true.
				sortItems[i] = new ProfilerUi.SortItem(entry, k, n, true);
				if (entry == currentSortField)
					match = sortItems[i];
				i++;
			}

			m_browserView.V = Array.AsReadOnly<ProfilerUi.SortItem>(sortItems);

			if (match == null && sortItems.Length > 0)
				match = sortItems[0];
				
			m_browserView.b = match;

			m_updatingSortItems = false;

            this.UpdateFromCurrentEntries();
		}
		#endregion

		#region Properties

		public ProfilerUi.IBrowserView2 BrowserView { get { return m_browserView; } }

		public bool NarrowDetailsInfo { get { return m_narrowDetailsInfo; } set { m_narrowDetailsInfo = value; } }

		protected override void UpdateEntry(T entry)
		{
			UpdateEntryDetails(entry);
		}
		#endregion

		#region Sort and filter

		/// <summary>
		/// With hideZeroSortValues set, only entries that FilterEntry accepts for the sort field
		/// are kept. Either way a new array is returned, so the caller's list is never reordered by
		/// the sort.
		/// </summary>
		private T[] FilterAndSortEntries(IList<T> entries, bool hideZeroSortValues, string sortFieldId)
		{
			dbgLogger.Debug("FilterAndSortEntries enter, " + entries.Count);
			T[] result;

			if (hideZeroSortValues)
			{
				List<T> hideZeroEntries = new List<T>();
				for (int i = 0; i < entries.Count; i++)
				{
					T entry = entries[i];
					if (FilterEntry(entry, sortFieldId))
						hideZeroEntries.Add(entry);
				}
				result = hideZeroEntries.ToArray();
			}
			else
			{
				// Create new array, needed because we need to sort it
				result = global::Helpers.CollectionHelpers.J(entries);
			}

			IComparer<T> comparer = CreateComparer(sortFieldId, n);

			Array.Sort(result, comparer);

			dbgLogger.Debug("FilterAndSortEntries leave, " + result.Length);
			return result;
		}

		protected override IList<T> GetActiveEntries(IList<T> currentEntries)
		{
			return FilterAndSortEntries(currentEntries, this.HideZeroSortStacks, this.CurrentSortField);
		}

		#endregion

		protected internal override void PresenterSettingsChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.PresenterSettingsChanged(e);

			// A change to any of these settings alters which sort fields are available, so the
			// list is rebuilt and the details are refreshed for the current selection.
			if (IsSortProperty(e.PropertyName))
			{
				// Handles update of entries as well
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
			}
			return false;
		}

        public string CurrentSortField
        {
            get
            {
                if ( m_browserView.b != null)
                    return m_browserView.b.L;
                // This field is the fallback when nothing is selected. The setter ignores names
                // that are not in the list.
                return "AllocatedInstancesCount";
            }
            set
            {
                foreach( ProfilerUi.SortItem item in m_browserView.V)
                {
                    if( item.L == value )
                    {
                        m_browserView.b = item;
                        break;
                    }
                }
            }
        }

		public bool HideZeroSortStacks { 
			get { 
				return m_browserView.o; 
			}
			set
			{
				m_browserView.o = value;
			}
		}

		protected void UpdateSortItems()
		{
			List<string> mainSortEntries = new List<string>();
			List<string> secondarySortEntries = new List<string>();

			switch (r)
			{
				case j.FieldSetKind.Standard:
					AppendStandardSortEntries(mainSortEntries, secondarySortEntries, D.NG());
					break;
				case j.FieldSetKind.MemAllocs:
					AppendDisposeSortEntries(mainSortEntries, secondarySortEntries);
					break;
				case j.FieldSetKind.HeapUtilization:
					AppendHeapUtilizationSortEntries(mainSortEntries, secondarySortEntries);
					break;
				case j.FieldSetKind.AssertLeak:
					AppendLeakAssertionSortEntries(mainSortEntries, secondarySortEntries);
					break;
				default:
					// Each field set kind needs its own sort entries; an unlisted kind is a state
					// this code refuses.
					throw new System.InvalidOperationException();
			}

			SetSortItems(mainSortEntries.ToArray(), secondarySortEntries.ToArray());
		}

		public bool ShowDispose
		{
			get
			{
				return m_showDispose;
			}
			set 
			{
				if (value != m_showDispose)
				{
					m_showDispose = value;
					UpdateSortItems();
				}
			}
		}

		public virtual bool HasAllocationInfo
		{
			get
			{
				return s;
			}
		}

		protected bool IncludeDisposeInstances
		{
			get
			{
				return m_showDispose && N.HasFullInstanceTracking;
			}
		}

		protected bool IncludeDisposeAllocs
		{
			get
			{
				return m_showDispose && N.HasInstanceCallStacks;
			}
		}

		public bool ShowHeapUtilization
		{
			get
			{
				return this.m_showHeapUtilization;
			}
			set
			{
				if (value != this.m_showHeapUtilization)
				{
					this.m_showHeapUtilization = value;
					UpdateSortItems();
				}
			}
		}

		protected bool IncludeHeapUtilizationAllocs
		{
			get
			{
				return this.HasAllocationInfo && this.m_showHeapUtilization && this.N.HasInstanceCallStacks;
			}
		}


		public bool ShowMemLeakInformation
		{
			get
			{
				return m_showMemLeakInformation;
			}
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
				return m_showMemLeakInformation && N.HasFullInstanceTracking;
			}
		}

		protected bool IncludeMemLeakAllocs
		{
			get
			{
				return m_showMemLeakInformation && N.HasInstanceCallStacks;
			}
		}

		private void UpdateEntryDetails(T entry)
		{
			dbgLogger.Debug("UpdateEntryDetails enter");
			T currentEntry = entry;
			// The time between the snapshots is the primary minus the comparison accumulated
			// runtime. It is passed to both info builders.
			TimeSpan snapshotDelta = N.PrimarySnapshot.AccumulatedRuntime - N.ComparisonSnapshot.AccumulatedRuntime;

            ProfilerUi.InfoBuilder infoLeft = CreateInfoBuilder(currentEntry, snapshotDelta, k, n);
            ProfilerUi.InfoBuilder infoRight = CreateInfoBuilder(currentEntry, snapshotDelta, k, n);

			// Unlike UpdateSortItems, an unknown kind here throws nothing and leaves both panes
			// with only their builder contents.
			switch (r)
			{
				case j.FieldSetKind.Standard:
					AppendStandardViewInfo(infoLeft, infoRight, D.NG());
					break;
				case j.FieldSetKind.MemAllocs:
					AppendDisposeViewInfo(infoLeft, infoRight);
					break;
				case j.FieldSetKind.HeapUtilization:
					AppendHeapUtilizationViewInfo(infoLeft, infoRight);
					break;
				case j.FieldSetKind.AssertLeak:
					AppendLeakAssertionViewInfo(infoLeft, infoRight);
					break;
			}

			this.DetailsInfoView.r = infoLeft.X();
			this.DetailsInfoView.P = infoRight.X();

			this.DetailsInfoView.k = infoLeft.q();
			this.DetailsInfoView.H = infoRight.q();

			dbgLogger.Debug("UpdateEntryDetails leave, " + infoLeft.X());
		}

		private void browserView_SelectedSortEntryChanged(object sender, EventArgs e)
		{
			if (!m_updatingSortItems)
				UpdateFromCurrentEntries();
		}

		private void browserView_HideZeroSortStacksChanged(object sender, EventArgs e)
		{
            // Unlike the sort selection handler, this one refreshes even while the sort items are
            // being rebuilt.
            UpdateFromCurrentEntries();
		}

		#region Dispose

		public override void Dispose()
		{
			base.Dispose();
			m_browserView.HideZeroSortStacksChanged -= new EventHandler(browserView_HideZeroSortStacksChanged);
			m_browserView.SelectedSortEntryChanged -= new EventHandler(browserView_SelectedSortEntryChanged);
		}

		#endregion
	}
}
