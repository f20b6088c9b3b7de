/*
 * Extends ProfilerBrowser with a sortable, filterable entry list and a two-part details panel for
 * root path and neighbour presenters. The sort field list comes from PresenterSettings.FieldSet
 * through the Append*SortEntries hooks, and SetSortItems puts it into the view model while keeping
 * the current selection when it can. Changing the sort item or the hide-zero flag in the view
 * model triggers UpdateFromCurrentEntries, and the base class gets its displayed list through
 * GetActiveEntries, which filters and sorts a copy. Details text is built by subclass InfoBuilders
 * into two reused FormattedTextBuilders, one for the header and one for the contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Abstract base class for root path and neighbour presenters.
	/// </summary>
	public abstract partial class SortableProfilerBrowser<T> : ProfilerBrowser<T>, ISortableProfilerBrowser<T>, IDisposable where T : class
	{
		/// <summary>
		/// Static fields of a generic class exist once per closed type, so each T has its own
		/// field, and each is obtained under the same logger name in the static constructor.
		/// </summary>
		private static readonly ILogger dbgLogger;

		private readonly SortableProfilerBrowserViewModel m_browserView;
		/// <summary>
		/// The header and contents builders are created once and passed to CreateInfoBuilder on
		/// every details update, so the two builders are reused rather than recreated.
		/// </summary>
		private readonly FormattedTextBuilder m_headerBuilder = new FormattedTextBuilder();
		private readonly FormattedTextBuilder m_contentsBuilder = new FormattedTextBuilder();
		/// <summary>
		/// Set only while SetSortItems replaces the list and selection, so
		/// OnViewModelPropertyChanged skips the refresh for that intermediate SelectedSortItem
		/// change; SetSortItems refreshes once after clearing it.
		/// </summary>
		private bool m_updatingSortItems;
		private bool m_narrowDetailsInfo;
		private bool m_showDispose;
		private bool m_showHeapUtilization;
		private bool m_showMemLeakInformation;


		#region Construction

		static SortableProfilerBrowser()
		{
			dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.SortableProfilerBrowser<>");
		}

		protected SortableProfilerBrowser(ProfilerMainPresenter mainPresenter, SortableProfilerBrowserViewModel browserView) : base(mainPresenter, browserView)
		{
			// Heap utilization is on by default. The field is set directly because the
			// ShowHeapUtilization setter calls UpdateSortItems, which needs m_browserView, and
			// that is only assigned below.
			this.m_showHeapUtilization = true;

			m_browserView = browserView;

			// Builds the first sort list so the view model has a selected sort item as soon as
			// construction ends.
			UpdateSortItems();
		}

		protected new SortableProfilerBrowserViewModel ViewModel {
			get {
				return m_browserView;
			}
		}

		/// <summary>
		/// Rebuilds the sort items and keeps the selected field id when it still exists. Example:
		/// sortFields ["A","B"], secondary ["C"], selected "C" gives items A, B, C with C, marked
		/// secondary, still selected; if the selected id was "D", selection falls back to A. With
		/// both arrays empty the selection becomes null.
		/// </summary>
		private void SetSortItems(string[] sortFields, string[] secondarySortFields)
		{
			// With nothing selected yet, the first main field is preferred; with no main fields a
			// secondary item can only be chosen by the fallback to index zero below.
			string currentSortField = sortFields.Length > 0 ? sortFields[0] : null;
			if (m_browserView.SelectedSortItem != null)
				currentSortField = m_browserView.SelectedSortItem.FieldId;

			BrowserSortItem match = null;

			m_updatingSortItems = true;
			// Main items come first and secondary items after them; the last constructor argument
			// marks which group an item belongs to.
			BrowserSortItem[] sortItems = new BrowserSortItem[sortFields.Length + secondarySortFields.Length];
			int i = 0;
			foreach (string entry in sortFields)
			{
				sortItems[i] = new BrowserSortItem(entry, ShowPerSec, ShowUtilPercent, false);
				if (entry == currentSortField)
					match = sortItems[i];
				i++;
			}
			foreach (string entry in secondarySortFields)
			{
				sortItems[i] = new BrowserSortItem(entry, ShowPerSec, ShowUtilPercent, true);
				if (entry == currentSortField)
					match = sortItems[i];
				i++;
			}

			m_browserView.SortItems = Array.AsReadOnly<BrowserSortItem>(sortItems);

			if (match == null && sortItems.Length > 0)
				match = sortItems[0];
				
			m_browserView.SelectedSortItem = match;

			m_updatingSortItems = false;

            // Runs once, after the flag is cleared, so a rebuild refreshes the entries a single
            // time.
            this.UpdateFromCurrentEntries();
		}
		#endregion

		#region Properties

		public SortableProfilerBrowserViewModel BrowserView { get { return m_browserView; } }

		protected bool ShowPerSec { get { return this.PresenterSettings.ShowPerSec; } }

		protected bool ShowUtilPercent { get { return this.PresenterSettings.ShowUtilPercent; } }

		public bool NarrowDetailsInfo { get { return m_narrowDetailsInfo; } set { m_narrowDetailsInfo = value; } }

		/// <summary>
		/// Refreshing an entry only rebuilds the details panel text for it.
		/// </summary>
		protected override void UpdateEntry(T entry)
		{
			UpdateEntryDetails(entry);
		}
		#endregion

		#region Sort and filter

		/// <summary>
		/// Always returns a new array, so the caller's list is never reordered. With
		/// hideZeroSortValues, only entries for which FilterEntry returns true are kept; an empty
		/// input gives an empty array. Array.Sort is not stable, so entries that compare equal may
		/// come out in any order.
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
				result = new T[entries.Count];
				entries.CopyTo(result, 0);
			}

			IComparer<T> comparer = CreateComparer(sortFieldId, ShowUtilPercent);

			Array.Sort(result, comparer);

			dbgLogger.Debug("FilterAndSortEntries leave, " + result.Length);
			return result;
		}

		/// <summary>
		/// Uses the current hide-zero flag and sort field from the view model, so every refresh
		/// reflects the latest selection.
		/// </summary>
		protected override IList<T> GetActiveEntries(IList<T> currentEntries)
		{
			return FilterAndSortEntries(currentEntries, this.HideZeroSortStacks, this.CurrentSortField);
		}

		#endregion

		/// <summary>
		/// Only settings named by IsSortProperty rebuild the sort list and details; every other
		/// setting is left to the base handling.
		/// </summary>
		protected internal override void PresenterSettingsChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.PresenterSettingsChanged(e);

			if (IsSortProperty(e.PropertyName))
			{
				// Handles update of entries as well
				UpdateSortItems();
				// The details must be rebuilt too, since the field set and the per-second and
				// percent flags are passed into CreateInfoBuilder.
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

        /// <summary>
        /// With no selected item, the getter reports "AllocatedInstancesCount". The setter selects
        /// the first item with that id; an id not in the list leaves the selection unchanged.
        /// </summary>
        public string CurrentSortField
        {
            get
            {
                if ( m_browserView.SelectedSortItem != null)
                    return m_browserView.SelectedSortItem.FieldId;
                return "AllocatedInstancesCount";
            }
            set
            {
                foreach( BrowserSortItem item in m_browserView.SortItems)
                {
                    if( item.FieldId == value )
                    {
                        m_browserView.SelectedSortItem = item;
                        break;
                    }
                }
            }
        }

		/// <summary>
		/// Stored in the view model; a change there raises HideZeroSortEntries and
		/// OnViewModelPropertyChanged refreshes the entries.
		/// </summary>
		public bool HideZeroSortStacks { 
			get { 
				return m_browserView.HideZeroSortEntries; 
			}
			set
			{
				m_browserView.HideZeroSortEntries = value;
			}
		}

		/// <summary>
		/// Only the Standard field set passes IsSingleFieldSet to its hook. Any FieldSet value not
		/// listed throws InvalidOperationException, unlike AppendViewInfo, which ignores it.
		/// </summary>
		protected void UpdateSortItems()
		{
			List<string> mainSortEntries = new List<string>();
			List<string> secondarySortEntries = new List<string>();

			switch (PresenterSettings.FieldSet)
			{
				case FieldSet.Standard:
					AppendStandardSortEntries(mainSortEntries, secondarySortEntries, PresenterSettings.IsSingleFieldSet);
					break;
				case FieldSet.Dispose:
					AppendDisposeSortEntries(mainSortEntries, secondarySortEntries);
					break;
				case FieldSet.HeapUtilization:
					AppendHeapUtilizationSortEntries(mainSortEntries, secondarySortEntries);
					break;
				case FieldSet.LeakAssertion:
					AppendLeakAssertionSortEntries(mainSortEntries, secondarySortEntries);
					break;
				default:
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
				// The sort list is rebuilt only when the value actually changes, as in the other
				// Show* setters.
				if (value != m_showDispose)
				{
					m_showDispose = value;
					UpdateSortItems();
				}
			}
		}

		/// <summary>
		/// Defaults to HasInstanceCallStacks; subclasses may override it.
		/// </summary>
		public virtual bool HasAllocationInfo
		{
			get
			{
				return HasInstanceCallStacks;
			}
		}

		/// <summary>
		/// Dispose data is included only when it is requested and the matching tracking data is
		/// available.
		/// </summary>
		protected bool IncludeDisposeInstances
		{
			get
			{
				return m_showDispose && HasFullInstanceTracking;
			}
		}

		protected bool IncludeDisposeAllocs
		{
			get
			{
				return m_showDispose && HasInstanceCallStacks;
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
				// With the default HasAllocationInfo this reduces to the flag plus
				// HasInstanceCallStacks; an override of HasAllocationInfo can narrow it further.
				return this.HasAllocationInfo && this.m_showHeapUtilization && HasInstanceCallStacks;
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
				return m_showMemLeakInformation && HasFullInstanceTracking;
			}
		}

		protected bool IncludeMemLeakAllocs
		{
			get
			{
				return m_showMemLeakInformation && HasInstanceCallStacks;
			}
		}

		/// <summary>
		/// The time span is the primary snapshot's accumulated runtime minus the comparison
		/// snapshot's, for example 90 s − 30 s = 60 s, and is passed to both builders for
		/// per-second values. The left builder writes into the header builder and the right into
		/// the contents builder.
		/// </summary>
		private void UpdateEntryDetails(T entry)
		{
			dbgLogger.Debug("UpdateEntryDetails enter");
			T currentEntry = entry;
			TimeSpan snapshotDelta = Comparison.PrimarySnapshot.AccumulatedRuntime - Comparison.ComparisonSnapshot.AccumulatedRuntime;

            InfoBuilder infoLeft = CreateInfoBuilder(currentEntry, snapshotDelta, ShowPerSec, ShowUtilPercent, m_headerBuilder);
            InfoBuilder infoRight = CreateInfoBuilder(currentEntry, snapshotDelta, ShowPerSec, ShowUtilPercent, m_contentsBuilder);

			AppendViewInfo(infoLeft, infoRight);

			m_browserView.DetailsInfoHeader = infoLeft.ToFormattedText();
			m_browserView.DetailsInfoContents = infoRight.ToFormattedText();

			dbgLogger.Debug("UpdateEntryDetails leave, " + infoLeft.IsEmpty);
		}

		/// <summary>
		/// A FieldSet value not listed here appends nothing.
		/// </summary>
		protected virtual void AppendViewInfo(InfoBuilder infoLeft, InfoBuilder infoRight)
		{
			switch (PresenterSettings.FieldSet)
			{
				case FieldSet.Standard:
					AppendStandardViewInfo(infoLeft, infoRight, PresenterSettings.IsSingleFieldSet);
					break;
				case FieldSet.Dispose:
					AppendDisposeViewInfo(infoLeft, infoRight);
					break;
				case FieldSet.HeapUtilization:
					AppendHeapUtilizationViewInfo(infoLeft, infoRight);
					break;
				case FieldSet.LeakAssertion:
					AppendLeakAssertionViewInfo(infoLeft, infoRight);
					break;
			}
		}

		#region Entry specific members

		/// <summary>
		/// Tells whether the entry is kept when zero sort values are hidden.
		/// </summary>
		protected abstract bool FilterEntry(T entry, string sortFieldId);

		protected abstract IComparer<T> CreateComparer(string sortFieldId, bool showUtilPercent);

		protected abstract InfoBuilder CreateInfoBuilder(T entry, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent, FormattedTextBuilder contentsBuilder);

		protected abstract void AppendStandardSortEntries(List<string> sortEntries, List<string> secondaryEntries, bool isSingleFieldSet);

		/// <summary>
		/// By default the non-standard field sets reuse the standard sort fields, always with
		/// isSingleFieldSet false.
		/// </summary>
		protected virtual void AppendDisposeSortEntries(List<string> sortEntries, List<string> secondaryEntries)
		{
			AppendStandardSortEntries(sortEntries, secondaryEntries, false);
		}

		protected virtual void AppendHeapUtilizationSortEntries(List<string> sortEntries, List<string> secondaryEntries)
		{
			AppendStandardSortEntries(sortEntries, secondaryEntries, false);
		}

		protected virtual void AppendLeakAssertionSortEntries(List<string> sortEntries, List<string> secondaryEntries)
		{
			AppendStandardSortEntries(sortEntries, secondaryEntries, false);
		}

		/// <summary>
		/// Appends nothing by default, so the details panel stays empty unless a subclass overrides
		/// this.
		/// </summary>
		protected virtual void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
		{
		}

		protected virtual void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
		{
			AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
		}

		protected virtual void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
		{
			AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
		}

		protected virtual void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
		{
			AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
		}

		#endregion

		/// <summary>
		/// A SelectedSortItem change refreshes unless SetSortItems is rebuilding the list; a
		/// HideZeroSortEntries change always refreshes.
		/// </summary>
		protected override void OnViewModelPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnViewModelPropertyChanged(e);

			if (e.PropertyName == nameof(SortableProfilerBrowserViewModel.SelectedSortItem))
			{
				if (!m_updatingSortItems)
					UpdateFromCurrentEntries();
			}
			else if (e.PropertyName == nameof(SortableProfilerBrowserViewModel.HideZeroSortEntries))
			{
				UpdateFromCurrentEntries();
			}
		}
	}
}
