/*
 * Presents the types and unmanaged resources of a profiler comparison in a list and keeps alert
 * banners in step with a background issue analysis. Settings, session, mode and filter changes
 * lead to UpdateFieldSet, which picks a field set name and a grouping string and then refreshes
 * the list. StartAnalysis runs the summary and type issue queries on a worker under a read lock on
 * the comparison, then hands the results to the banner states and the results presenter. The issue
 * filter is read from the profiler and narrows the types and resources through CompareFilter.
 * Command handlers turn the current selection into arrays of types, filters or resources.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Drawing;
using GaltaVan.UI;
using GaltaVan.Threading;

using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.ResourceTracker;

using j;


namespace ProfilerUi
{
	#region ComparisonTypesPresenter

	/// <summary>
	/// A presenter for the types and resources of a profiler comparison.
	/// </summary>
	/// <remarks>
	/// <para>The type/resource list can be filtered by an issue filter.
	/// The summary and type issues are analysed in the background and
	/// presented in the alert banners.</para>
	/// </remarks>
	internal sealed partial class ComparisonTypesPresenter : BrowserBase,
		IComparisonView, IBrowserPresenter, IDisposable
	{
		static ComparisonTypesPresenter()
		{
			// Nine display strings for the issue filter choices, built once for the type.
			IssueFilterNames = new string[]
			{
				"All",
				"With additional instances (delta > 0)",
				"With new or removed instances",
				"With allocated instances",
				"With live instances",
				"With live and/or allocated instances",
				"With disposed and/or undisposed instances",
				"With potential memory leak instances",
				"With unreachable instances"
			};
		}

		#region Issue filter handlers

		private void OnIssueFilterChanged(object sender, EventArgs e)
		{
			this.RefreshAlertBanners();
			// The enabled flag is copied on every change, but the view's filter is only
			// overwritten while filtering is enabled, so a disabled filter leaves the view's last
			// selection in place.
			this.view.IssueFilterEnabled = this.Profiler.IsIssueFilterEnabled();
			if (this.Profiler.IsIssueFilterEnabled())
			{
				this.view.IssueFilter = this.Profiler.GetIssueFilter();
			}
		}

		private void OnRefresh(object sender, EventArgs e)
		{
			this.RefreshAlertBanners();
		}

		private void OnClearIssueFilter(object sender, EventArgs e)
		{
			// Resetting to All clears the filter through the profiler rather than through the
			// view.
			this.Profiler.SetIssueFilter(IssueFilter.All);
		}

		private void OnApplyIssueFilter(object sender, EventArgs e)
		{
			if (this.Profiler != null)
			{
				this.Profiler.SetIssueFilter(this.view.IssueFilter);
				// The view is only switched to enabled for a filter other than All; applying All
				// leaves the flag as it was.
				if (this.Profiler.GetIssueFilter() != IssueFilter.All)
				{
					this.view.IssueFilterEnabled = true;
				}
			}
		}

		#endregion

		#region UI command bindings

		private void CreateCommandBindings()
		{
			((IPresenterView)this.view).CommandBindings.Add(new UICommandBinding(
				ProfilerCommands.ShowTypeDetailsCommand,
				new ProcessUICommandEventHandler(this.OnShowTypeDetailsCommand),
				new UpdateUICommandEventHandler(this.OnShowTypeDetailsCommandUpdate)));
			((IPresenterView)this.view).CommandBindings.Add(new UICommandBinding(
				ProfilerCommands.DetectDuplicatesCommand,
				new ProcessUICommandEventHandler(this.OnPotentialDuplicateHintCommand),
				new UpdateUICommandEventHandler(this.OnPotentialDuplicateHintCommandUpdate)));

			// On the instances list the same show-details command is routed to the filter handlers
			// instead of the type details handlers.
			this.InstancesList.CommandBindings.Add(new UICommandBinding(
				ProfilerCommands.ShowTypeDetailsCommand,
				new ProcessUICommandEventHandler(this.OnFilterCommand),
				new UpdateUICommandEventHandler(this.OnFilterCommandUpdate)));
		}

		private void OnPotentialDuplicateHintCommand(object sender,
			ProcessUICommandEventArgs e)
		{

			ComparedInstanceSetInfo[] selectedItems = this.view.GetSelectedComparedInstanceSets();
			List<ManagedType> selectedTypes = new List<ManagedType>();
			for (int i = 0; i < selectedItems.Length; i++)
			{
				ComparedSingleTypeInfo selectedItem =
					selectedItems[i] as ComparedSingleTypeInfo;
				// Only single-type rows count, and only when the comparison reports potential
				// duplicates for that type; resource and filter rows are skipped.
				if (selectedItem != null && this.Snapshot.HasPotentialDuplicates(
					selectedItem.TypeInfo))
				{
					selectedTypes.Add(selectedItem.TypeInfo);
				}
			}
			// With no qualifying type the options are left untouched, but the command is still
			// marked handled.
			if (selectedTypes.Count > 0)
				this.Options.SetPotentialDuplicateStrings(
					selectedTypes);
			e.Handled = true;
		}

		private void OnPotentialDuplicateHintCommandUpdate(object sender,
			UpdateUICommandEventArgs e)
		{
			ComparedInstanceSetInfo[] selectedItems = this.view.GetSelectedComparedInstanceSets();
			foreach (ComparedInstanceSetInfo item in selectedItems)
			{
				ComparedSingleTypeInfo typeItem = item as ComparedSingleTypeInfo;

				if (typeItem != null && this.Snapshot.HasPotentialDuplicates(typeItem.TypeInfo))
				{
					// Enabled is only ever set to true here, so if no selected type qualifies the
					// updater keeps whatever state it already had.
					e.CommandUpdater.Enabled = true;
				}
			}

			e.Handled = true;
		}

		private void OnFilterCommandUpdate(object sender,
			UpdateUICommandEventArgs e)
		{
			e.CommandUpdater.Text = "Show Filter Details";
			// The command is only available while at least one row of the instances list is
			// selected.
			e.CommandUpdater.Enabled = this.InstancesList.SelectedRowsCount > 0;
			e.Handled = true;
		}

		static ManagedType[] GetTypes(object[] objects, bool includeEmpty)
		{
			// The first pass counts matches so the result array can be sized exactly; with
			// includeEmpty false, a single non-type item makes the whole call return null. For
			// example, a type row plus a filter row gives null, or a one-element array when
			// includeEmpty is true. An empty input gives an empty array.
			int count = 0;
			foreach (object item in objects)
			{
				if (item is ComparedSingleTypeInfo)
					count++;
				else if (!includeEmpty)
					return null;
			}

			int i = 0;
			ManagedType[] results = new ManagedType[count];
			foreach (object item in objects)
			{
				ComparedSingleTypeInfo typeItem = item as ComparedSingleTypeInfo;
				if (typeItem != null)
					results[i++] = typeItem.TypeInfo;
			}
			return results;
		}

		static TypeInstancesFilterDefinition[] GetFilters(object[] objects,
			bool includeEmpty)
		{
			// Same two-pass pattern as GetTypes, yielding the definitions of the selected filter
			// rows, or null for a mixed selection when includeEmpty is false.
			int count = 0;
			foreach (object item in objects)
			{
				if (item is ComparedFilterInfo)
					count++;
				else if (!includeEmpty)
					return null;
			}

			int i = 0;
			TypeInstancesFilterDefinition[] results =
				new TypeInstancesFilterDefinition[count];
			foreach (object item in objects)
			{
				ComparedFilterInfo filterItem = item as ComparedFilterInfo;
				if (filterItem != null)
					results[i++] = filterItem.Filter.Definition;
			}
			return results;
		}

		static UnmanagedResource[] GetResources(object[] objects,
			bool includeEmpty)
		{
			// Same two-pass pattern, yielding the resources of the selected resource rows, or null
			// for a mixed selection when includeEmpty is false.
			int count = 0;
			foreach (object item in objects)
			{
				if (item is ComparedResourceInfo)
					count++;
				else if (!includeEmpty)
					return null;
			}

			int i = 0;
			UnmanagedResource[] results = new UnmanagedResource[ count ];
			foreach ( object item in objects )
			{
				ComparedResourceInfo resourceItem = item as ComparedResourceInfo;
				if ( resourceItem != null )
					results[ i++ ] = resourceItem.Resource;
			}
			return results;
		}

		#endregion

		#region BrowserBase overrides

		/// <summary>
		/// Handles changes in the presenter settings.
		/// </summary>
		protected internal override void PresenterSettingsChanged(
			System.ComponentModel.PropertyChangedEventArgs e)
		{
			this.UpdateFieldSet();
			// Banners are only re-analysed when the issue filter in the profiler differs from the
			// one last applied to them.
			if (this.appliedIssueFilter != this.Profiler.GetIssueFilter())
				this.RefreshAlertBanners();
		}

		/// <summary>
		/// Handles changes in the profiler session or comparison.
		/// </summary>
		protected internal override void SessionChanged()
		{
			this.UpdateFieldSet();
		}

		/// <summary>
		/// Updates the field set and refreshes the displayed data.
		/// </summary>
		protected internal override void OnDataRefreshed()
		{
			this.UpdateFieldSet();
			this.RefreshAlertBanners();
			this.InitData();
		}

		/// <summary>
		/// Starts the analysis of the summary and type issues.
		/// </summary>
		protected internal override void StartAnalysis()
		{
			// Cancelling the running analysis and dropping the reference means its completion
			// callback no longer matches analysisOp and its results are discarded.
			if (this.analysisOp != null)
			{
				this.analysisOp.Cancel();
				this.analysisOp = null;
			}

			var profilerSession = this.Options.ProfilerSession;
			FoundAnalysisIssue[] issues = null;
			var typeIssues = false ? profilerSession.GetTypeIssues() : null;

			if (profilerSession != null)
			{
				ProfilerComparison comparison = this.Snapshot;
				this.analysisOp = comparison.ExecuteAsync(
					null,
					delegate(AsyncWorkerBase mainWorker)
					{
						// The summary and type queries run under a read lock on the comparison,
						// released in finally even when the worker is cancelled.
						comparison.EnterRead();
						try
						{
							mainWorker.CheckCancelled();
							// issues and typeIssues are captured locals: the worker writes them
							// and the completion callback reads them.
							issues = profilerSession.GetSummaryIssues(
								alertBannerBehaviors);
							typeIssues = profilerSession.GetTypeIssues();
						}
						finally
						{
							comparison.LeaveRead();
						}
					},
					delegate(GaltaVan.Threading.AsyncOp finishedOp)
					{
						// Only the most recent operation may publish results; an older one that
						// finishes after a restart is ignored.
						if (finishedOp == this.analysisOp)
						{
							this.analysisOp = null;
							if (finishedOp.HasResult)
							{
								this.AlertBannerStates.AssignAlertBannerStates(issues);
								this.resultsPresenter.AssignAnalysisResult(typeIssues);
								this.resultsPresenter.RefreshData();
							}
						}
					});
			}
			else
			{
				// Without a session the banners and results are cleared at once instead of waiting
				// for a worker.
				this.AlertBannerStates.AssignAlertBannerStates(null);
				this.resultsPresenter.AssignAnalysisResult(null);
				this.resultsPresenter.RefreshData();
			}
			// The view receives the session straight away, before any background result arrives.
			this.view.ProfilerSession = profilerSession;
		}

		/// <summary>
		/// Handles changes in the filter by refreshing the alert banners
		/// and the data.
		/// </summary>
		protected internal override void OnFilterChanged()
		{
			this.RefreshAlertBanners();
			this.InitData();
		}

		/// <summary>
		/// Handles changes in any preferences.
		/// </summary>
		protected internal override void PreferencesChanged()
		{
			this.RefreshAlertBanners();
		}
		#endregion

		#region View mode

		/// <summary>
		/// Handles changes in the view mode.
		/// </summary>
		protected internal override void OnModeChanged()
		{
			this.UpdateFieldSet();
		}

		#endregion

		#region Field sets and filtering

		/// <summary>
		/// Gets or sets whether type instances are shown.
		/// </summary>
		public bool ShowTypeInstances
		{
			get { return this.view.ShowTypeInstances; }
			set
			{
				this.view.ShowTypeInstances = value;
			}
		}

		/// <summary>
		/// Updates the field set when a property that has impact on which field set should
		/// be used, has changed (for example view mode or display resources).
		/// </summary>
		private void UpdateFieldSet()
		{
			if (this.DisplayResources)
			{
				this.typeList.FieldSetName = "Types/Resources";
				this.view.Hint = "Show types/resources:";
			}
			else
			{
				this.typeList.FieldSetName = "Types";
				this.view.Hint = "Show types:";
			}

			// The grouping is looked up after the field set name is chosen, and the list is
			// refreshed last so it is drawn with both.
			this.view.DisplayResources = this.DisplayResources;

			string grouping = GetGrouping(this.Profiler.GetFieldSetKind());
			this.typeList.Grouping = grouping;
			this.RefreshData();

		}

		/// <summary>
		/// Returns the name of the grouping to use for specified the snapshot and field set.
		/// </summary>
		/// <param name="filterType">The kind of field set used.</param>
		/// <returns>A string identifying the grouping to use.</returns>
		private string GetGrouping(FieldSetKind filterType)
		{
			// Without a snapshot an empty grouping is returned here, before the check below that
			// throws on an empty result.
			if (this.Snapshot == null)
				return "";

			string result = "";

			ComparisonOptions options = this.Options;

			switch (filterType)
			{
				case FieldSetKind.StandardView:
					// A peak snapshot with nothing to compare against gets its own grouping ahead
					// of every other empty-comparison case.
					if (this.Snapshot.PrimarySnapshot.SnapshotGC == SnapshotCollection.Peak 
						&& this.Snapshot.ComparisonSnapshot.IsEmpty)
						result = "Standard_Peak";
					else if (this.Snapshot.ComparisonSnapshot.IsEmpty)
					{
						if (IsHeapQuery)
						{
							if (options.HasMemLeaks())
								result = "Standard_Empty_Allocs_MemLeak";
							else
								result = "Standard_Empty_Allocs";
						}
						else if (this.Profiler.CanDisplayUnreachable() && this.Snapshot.HasUnreachableInstances)
							result = "Standard_Empty_Unreachable";
						else
							result = "Standard_Empty";
					}
					else
					{
						// The name is built from suffixes; for example, a comparison with
						// allocations and dispose options but no dispose tracking gives
						// "Standard_Allocs_Dispose".
						result = "Standard";
						if (this.Snapshot.HasAllocations)
							result += "_Allocs";

						if (this.Snapshot.HasNewAndRemovedData && !this.Snapshot.ComparisonSnapshot.IsEmpty)
							result += "_NewRemoved";

						if (options.HasDispose() && !options.HasDisposeTracking())
							result += "_Dispose";

						if (options.HasMemLeaks() && !options.HasMemLeakTracking())
							result += "_MemLeak";

						// The unreachable suffix is only added when no other suffix was appended,
						// so the result is "Standard_Unreachable" or a name without it.
						if (this.Profiler.CanDisplayUnreachable() && this.Snapshot.HasUnreachableInstances
							&& result == "Standard")
							result += "_Unreachable";
					}
					break;
				case FieldSetKind.Disposed:
					result = "Disposed";
					break;
				case FieldSetKind.HeapView:
					if (this.RootInfo)
						result = "HeapUtil";
					else if (this.HasNewAndRemovedData)
						result = "HeapUtil_NewRemoved_NoTracking";
					else
						result = "HeapUtil_NoTracking";
					break;
				case FieldSetKind.MemLeaks:
					result = "MemLeaks";
					break;
			}
			// A field set kind not handled by the switch leaves the result empty and ends in the
			// exception.
			if (!String.IsNullOrEmpty(result))
				return result;

			// This should never occur.
			throw new ArgumentException("Invalid fieldSet supplied", "fieldSet");
		}

		private bool IsDisposedView
		{
			get
			{
				return this.Profiler.GetFieldSetKind() == FieldSetKind.Disposed;
			}
		}

		ComparedSingleTypeInfo[] GetDisposedOnlyTypes( ComparedSingleTypeInfo[] types, 
			bool includeGCHandles)
		{
			System.Collections.ArrayList items = 
				new System.Collections.ArrayList();
			
			IssueFilter resultType;
			// With issue filtering disabled every type is compared against All, which lets it
			// pass.
			if (this.Profiler.IsIssueFilterEnabled())
				resultType = this.Profiler.GetIssueFilter();
			else
				resultType = IssueFilter.All;

			for (int i = 0; i < types.Length; i++)
			{
				ComparedSingleTypeInfo typeInfo = types[i];
				
				// In the Disposed field set only disposable types are kept, whatever the issue
				// filter says.
				if ( (this.IsDisposedView)
					&& !typeInfo.TypeInfo.IsDisposable)
					continue;

				if (this.CompareFilter(typeInfo, resultType ) )
				{
					// GC handle pseudo types pass the filter but are dropped unless
					// includeGCHandles is set.
					if ( includeGCHandles || !typeInfo.TypeInfo.IsGCHandlePseudoType)
						items.Add(typeInfo);
				}
			}
			ComparedSingleTypeInfo[] result = new ComparedSingleTypeInfo[items.Count];
			items.CopyTo(result, 0);
			return result;
		}

		/// <summary>
		/// Determines whether an item passes the filter.
		/// </summary>
		/// <param name="comparedInstanceSetInfo">The compared item.</param>
		/// <returns>A boolean indicating whether the item should be included in the result or not.</returns>
		private bool CompareFilter(ComparedResourceInfo comparedInstanceSetInfo,
			 IssueFilter filterType)
		{
			switch (filterType)
			{
				case IssueFilter.All:
					return true;
				case IssueFilter.AdditionalInstances:
					return comparedInstanceSetInfo.DeltaLiveInstancesCount > 0;
				case IssueFilter.NewAndRemovedInstances:
					// For example, a resource with no new instances and three removed ones passes
					// this filter.
					if (comparedInstanceSetInfo.NewLiveInstancesCount > 0
						|| comparedInstanceSetInfo.RemovedLiveInstancesCount > 0)
						return true;
					break;
				case IssueFilter.AllocatedInstances:
					if (comparedInstanceSetInfo.AllocatedInstancesCount > 0)
						return true;
					break;
				case IssueFilter.LiveInstances:
					if (comparedInstanceSetInfo.LiveInstancesCount > 0)
						return true;
					break;
				case IssueFilter.LiveAndAllocatedInstances:
				{
					if ( comparedInstanceSetInfo.LiveInstancesCount > 0
						|| comparedInstanceSetInfo.AllocatedInstancesCount > 0)
						return true;
					break;
				}
				// Resources never pass the disposed or memory-leak filters, and any value the
				// switch does not list also yields false.
				case IssueFilter.DisposedInstances:
				{
					return false;
				}
				case IssueFilter.MemLeaks:
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the resources that pass the current issue filter.
		/// </summary>
		/// <returns>The filtered resources.</returns>
		ComparedResourceInfo[] GetSummaryPrefilters( ComparedResourceInfo[] resources )
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();

			IssueFilter resultType; 
			if (this.Profiler.IsIssueFilterEnabled())
				resultType = this.Profiler.GetIssueFilter();
			else
				resultType = IssueFilter.All;

			for (int i = 0; i < resources.Length; i++)
			{
				ComparedResourceInfo resourceInfo = resources[i];
				// In the Disposed view no resource is kept, so an empty array is returned.
				if (!this.IsDisposedView && CompareFilter(resourceInfo, resultType) )
					items.Add(resourceInfo);
			}
			ComparedResourceInfo[] result = new ComparedResourceInfo[items.Count];
			items.CopyTo(result, 0);
			return result;
		}

		#endregion

		/// <summary>
		/// Gets the single type infos among the currently selected compared instance sets.
		/// </summary>
		/// <returns>An array of compared single type infos.</returns>
		internal ComparedSingleTypeInfo[] GetSingleTypeInfos()
		{
			List<ComparedSingleTypeInfo> results = new List<ComparedSingleTypeInfo>();
			// Resource and filter rows in the selection are skipped; with no single-type rows
			// selected the result is an empty array.
			foreach (ComparedInstanceSetInfo comparedInstanceSetInfo in this.view.GetSelectedComparedInstanceSets())
			{
				ComparedSingleTypeInfo item = comparedInstanceSetInfo as ComparedSingleTypeInfo;
				if (item != null)
				{
					results.Add(item);
				}
			}
			return results.ToArray();
		}
	}
	#endregion

}
