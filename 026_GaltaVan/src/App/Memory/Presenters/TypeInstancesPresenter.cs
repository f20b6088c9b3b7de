/*
 * Shows the instances of a compared type, either grouped in m_instancesTracer or as a flat list in
 * m_basicTracer, depending on IsGroupedMode. SetComparedType is the entry point: it cancels
 * pending work, resets every per-type cache, clears both lists and then starts grouping or
 * requests a refresh. Background operations for grouping, reachable sizes, held instances and
 * filtered group results report through completion and progress handlers. These handlers compare
 * the sender with the stored operation field, so results from a replaced or cancelled operation
 * are dropped. Filters, selection and commands are routed to whichever list is currently active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Threading;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler.Presenters;

using Diag = GaltaVan.Diagnostics;

namespace App.Memory.Presenters
{
	internal sealed partial class TypeInstancesPresenter : ControllerBase, t.IPresenter, t.IBrowserSettings, IDisposable
	{
		/// <summary>
		/// Progress-driven refreshes are throttled to at most one per 100 ms.
		/// </summary>
		static TypeInstancesPresenter()
		{
			logger = Diag.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter");
			progressInterval = TimeSpan.FromMilliseconds(100d);
		}

		public event EventHandler Changed
		{
			add
			{
				EventHandler eventHandler = this.changedHandler;

				EventHandler eventHandler2, eventHandler3;
				// Lock-free subscription: builds the combined delegate from a snapshot and
				// publishes it with CompareExchange. If another thread changed the field
				// meanwhile, the loop retries with the newer value, so no concurrent add or remove
				// is lost.
				do
				{
					eventHandler2 = eventHandler;
					eventHandler3 = (EventHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, eventHandler3, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler eventHandler = this.changedHandler;

				EventHandler eventHandler2, eventHandler3;
				do
				{
					eventHandler2 = eventHandler;
					eventHandler3 = (EventHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, eventHandler3, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void AddCompleted(EventHandler value)
		{
			EventHandler eventHandler = this.completedHandler;

			EventHandler eventHandler2, eventHandler3;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler3 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.completedHandler, eventHandler3, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void RemoveCompleted(EventHandler value)
		{
			EventHandler eventHandler = this.completedHandler;

			EventHandler eventHandler2, eventHandler3;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler3 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.completedHandler, eventHandler3, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		private void InitializeApplicationCommandBindings(InstanceListPresenter listPresenter)
		{
			DetailsCommandHandler detailsHandler = new DetailsCommandHandler();
			detailsHandler.ListPresenter = listPresenter;
			detailsHandler.Owner = this;
			detailsHandler.ListPresenter.ApplicationCommandBindings.Add(new UICommandBinding(CommandIds.ExportGraph, new ProcessUICommandEventHandler(ExportSingleGraph_Executed), new UpdateUICommandEventHandler(ExportSingleGraph_Update)));
			detailsHandler.ListPresenter.ApplicationCommandBindings.Add(new UICommandBinding(CommandIds.ViewType, new ProcessUICommandEventHandler(ShowType_Executed), new UpdateUICommandEventHandler(ShowType_Update)));
			detailsHandler.ListPresenter.ApplicationCommandBindings.Add(new UICommandBinding(CommandIds.ViewInstance, new ProcessUICommandEventHandler(detailsHandler.ShowDetails), new UpdateUICommandEventHandler(detailsHandler.UpdateDetailsCommand)));
		}

		private void m_tableMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any settings property change re-evaluates which list is visible and reloads if the
			// mode flipped.
			UpdateInstancesList();
		}

		private void m_tablePresenter_OverrideTypeDetailsChanged(object sender, EventArgs e)
		{
			RequestRefreshComponent(false);
		}

		private void InitializeCommonCommands(UpdateUICommandEventArgs e)
		{
			// Commands that act on one instance are enabled only when exactly one entry is
			// selected.
			e.CommandUpdater.Enabled = GetSelectedEntries().Length == 1;
			e.Handled = true;
		}

		public void ApplyInstanceFilter(Predicate<TypeInstanceId> filter)
		{
			// The filter goes only to the active list; the hidden list keeps its previous filter.
			if (IsGroupedMode)
			{
				m_instancesTracer.ApplyFilter(filter);
				return;
			}
			m_basicTracer.ApplyFilter(filter);
		}

		public TypeInstanceId FocusedInstanceId
		{
			get
			{
				// Always reads the flat list, even in grouped mode. Returns TypeInstanceId.Empty
				// when nothing is focused.
				InstanceEntry focusedEntry = this.m_basicTracer.FocusedEntry;
				if (focusedEntry != null)
					return focusedEntry.InstanceId;
				else
					return TypeInstanceId.Empty;
			}
		}

		internal InstanceEntry[] GetSelectedEntries()
		{
			if (IsGroupedMode)
				return m_instancesTracer.GetSelectedInstances();
			else
				return this.m_basicTracer.GetSelectedInstances();
		}

		public TypeInstanceId[] GetSelectedInstanceIds()
		{
			InstanceEntry[] instances = GetSelectedEntries();

			// The converter is created on first use and reused afterwards.
			if (instanceIdConverter == null)
				instanceIdConverter = new Converter<InstanceEntry, TypeInstanceId>(GetInstanceId);
			return Array.ConvertAll(instances, instanceIdConverter);
		}

		public override void OnInitialize()
		{
		}

		public override bool IsReadOnly
		{
			get { return true; }
		}

		public Boolean? IsDescending
		{
			// Sort direction is forwarded to the flat list only.
			get { return m_basicTracer.IsDescending; }
			set { m_basicTracer.IsDescending = value; }
		}

		public void FilterByFunctions(FunctionBase[] methods, bool expand,
			IncludeAllocations include,
			FunctionVisibilityLevel minSourceLevel,
			FunctionVisibilityLevel minTargetLevel)
		{
			ApplyInstanceFilter(delegate(TypeInstance typeInstance)
			{
				ProfilerSession session = typeInstance.ProfilerSession;
				CallStack cs = typeInstance.CallStack;
				// Instances without a recorded call stack never match a function filter.
				if (cs != null)
				{
					return session.CallStacksEquals(methods, cs, expand, minSourceLevel, minTargetLevel);
				}
				return false;
			});
		}

		public void FilterByRootPath(TypeRootPathInfo summary)
		{
			RootPathMatcher matcher = new RootPathMatcher(summary);
			ApplyInstanceFilter(new Predicate<TypeInstance>(matcher.MatchesRootPath));
		}

		public void FilterByInstanceIds(TypeInstanceId[] instances)
		{
			InstanceIdMatcher matcher = new InstanceIdMatcher(instances);
			ApplyInstanceFilter(new Predicate<TypeInstanceId>(matcher.ContainsInstanceId));
		}

		private void UpdateInstancesList()
		{
			bool isGroupedMode = this.IsGroupedMode;

			m_instancesTracer.Visible = isGroupedMode;
			m_basicTracer.Visible = !isGroupedMode;

			// m_componentHasData records the mode the data was loaded for. Example: data loaded
			// flat (false), then group-by-type is switched on, so IsGroupedMode becomes true and
			// differs from the recorded mode. The type is then reloaded with the current type, ids
			// and mode.
			if (m_componentHasData != isGroupedMode)
			{
				SetComparedType(m_comparedType, comparedInstanceIds, groupingMode);
			}
		}

		private bool IsGroupedMode
		{
			// Both conditions are needed: the settings' GroupByType and a ByType grouping mode.
			get { return m_contentManager.GroupByType && groupingMode == GroupingMode.ByType; }
		}

		internal void SetComparedType(ComparedTypeInfo comparedType, ReadOnlyCollection<TypeInstanceId> instanceIds, GroupingMode mode)
		{
			// Cancels everything before touching state, so a late result from the previous type
			// cannot land in the new one.
			CancelOperations(true);
			m_comparedType = comparedType;
			// A single managed type is remembered only when the comparison covers exactly one
			// type.
			if (comparedType != null && comparedType.Types.Count == 1)
				m_comparedManagedType = comparedType.Types[0];
			else
				m_comparedManagedType = null;
			comparedInstanceIds = instanceIds;
			groupedItems = null;
			m_filterGroups = null;
			m_retrievedInstances = RetrievedInstances.None;
			analysisIssues = null;
			typeAnalysisIssues = null;
			reachableSizes = new Dictionary<TypeInstanceId, ExtendedSize>();
			m_analysisError = null;
			m_referencedSizesComplete = false;
			m_heldInstancesComplete = false;
			groupingMode = mode;
			// Set before UpdateInstancesList so that its mode check sees equal values and does not
			// call back into SetComparedType.
			m_componentHasData = IsGroupedMode;
			UpdateInstancesList();

			// Each list gets its own fresh flags object, initialized for that list, and is cleared
			// with null data.
			InstancesSummaryFlags flags = new InstancesSummaryFlags();
			InitializeGroupedFlags(flags);
			m_instancesTracer.SetGroups(null, flags);
			flags = new InstancesSummaryFlags();
			InitializeInstanceFlags(flags);
			m_basicTracer.SetInstances(null, flags);
			m_basicTracer.GroupingMode = groupingMode;

			// Grouped mode fills the list asynchronously through m_groupingOp. Flat mode only
			// needs a refresh.
			if (m_componentHasData)
				StartGrouping();
			else
				RequestRefreshComponent(false);
			UpdateProgramMenusEverywhere();
			UpdateGridErrorText();
		}

		private void CancelOperations(bool cancelAll)
		{
			// With cancelAll false, only the filter and filtered-group-results operations stop.
			// True also cancels size calculations, analysis levels and grouping. Each cancelled
			// field is nulled, so its completion callback no longer matches.
			if (cancelAll)
			{
				CancelInstancesCalculations();
				CancelAnalysisLevelsOp();
			}
			if (m_filterOp != null)
			{
				m_filterOp.Cancel();
				m_filterOp = null;
			}
			if (m_filteredTypesResultsOp != null)
			{
				m_filteredTypesResultsOp.Cancel();
				m_filteredTypesResultsOp = null;
			}
			if (cancelAll)
			{
				if (m_groupingOp != null)
				{
					m_groupingOp.Cancel();
					m_groupingOp = null;
				}
				if (m_analysisLevelsOp != null)
				{
					m_analysisLevelsOp.Cancel();
					m_analysisLevelsOp = null;
				}
			}
		}

		private GroupedInstances[] GetGroupedInstances()
		{
			// Grouped mode yields one GroupedInstances per group. Flat mode yields a single entry
			// with a null group holding every compared id and the retrieval state.
			if (IsGroupedMode)
			{
				GroupedInstancesItem[] groups = m_instancesTracer.GetGroups();
				if (groupedItemConverter == null)
					groupedItemConverter = new Converter<GroupedInstancesItem, GroupedInstances>(CreateGroupedInstances);
				return Array.ConvertAll(groups, groupedItemConverter);
			}
			GroupedInstances[] allInstances = new GroupedInstances[1];
			allInstances[0] = new GroupedInstances(null, comparedInstanceIds, m_retrievedInstances);
			return allInstances;
		}

		private InstanceListPresenter CurrentListPresenter
		{
			get
			{
				if (!IsGroupedMode)
					return m_basicTracer;
				return m_instancesTracer;
			}
		}

		private void AssignGroupedItems()
		{
			InstancesSummaryFlags flags = new InstancesSummaryFlags();
			InitializeGroupedFlags(flags);
			// HasAllArrayUsage starts true only when groups exist; any group without an array
			// count clears it. Example: counts [5, none] give Any true and All false, while no
			// groups leave both false.
			if (groupedItems.Length > 0)
				flags.HasAllArrayUsage = true;

			foreach (GroupedInstancesItem group in groupedItems)
			{
				if (group.ArrayComponentsCount.HasValue)
					flags.HasAnyArrayUsage = true;
				else
					flags.HasAllArrayUsage = false;

				if (group.MemoryLeakInstancesCount > 0)
					flags.HasMemLeak = true;
			}
			m_instancesTracer.SetGroups(groupedItems, flags);
			RequestRefreshComponent(false);
		}

		private static List<InstanceEntry> CreateInstanceEntries(IList<TypeInstanceId> instanceIds, RetrievedInstances retrieved, ComparedTypeInfo comparedType, ReferencesOption referencesOption, InstanceFieldsRetriever retriever, ProfilerComparison comparison, AnalysisResult analysisResult)
		{
			List<InstanceEntry> entries = new List<InstanceEntry>();
			// Entries are built only for a non-null compared type. The truncation marker below is
			// appended regardless, with false for Partial and true for PartialSorted.
			if (comparedType != null)
			{
				for (int i = 0; i < instanceIds.Count; i++)
				{
					TypeInstance instance = comparison.GetTypeInstance(instanceIds[i]);
					InstanceEntry entry = CreateInstanceEntry(instance, comparedType, referencesOption, retriever, comparison);
					entries.Add(entry);
				}
			}
			if (retrieved == RetrievedInstances.Partial)
				entries.Add(new InstanceEntry(false));
			else if (retrieved == RetrievedInstances.PartialSorted)
				entries.Add(new InstanceEntry(true));
			return entries;
		}

		private static InstanceEntry CreateInstanceEntry(TypeInstance instance, ComparedTypeInfo comparedType, ReferencesOption referencesOption, InstanceFieldsRetriever retriever, ProfilerComparison comparison)
		{
			bool isNew = instance.IsNew;
			// The referrer count is the references under the chosen option plus the identified
			// root referrers.
			int referrersCount = instance.GetReferrersCount(referencesOption);
			referrersCount += instance.IdentifiedRootReferrersCount;
			AnalysisInfoLevel? issueLevel = retriever.GetAnalysisIssue(instance.InstanceId);
			// Age is measured against the GC count of the instance's own runtime.
			int gcCount = comparison.GetGcCount(instance.Runtime);
			ManagedType type = instance.ManagedType;
			string valueString = null;
			if (type.IsPrimitive || type.IsValueType)
				valueString = retriever.FormatValue(instance);

			InstanceEntry entry = new InstanceEntry(isNew, instance.IsDisposed, instance.IsMemoryLeak, instance.InstanceId, valueString, instance.ManagedType, referrersCount, instance.Size, retriever.GetReachableInstances(instance.InstanceId), retriever.GetHeldInstances(instance.InstanceId), instance.GetAge(gcCount), issueLevel);
			// Arrays carry usage data. GC-handle pseudo types carry a root kind, which is Unknown
			// when the comparison finds no root for the handle.
			if (type.IsArray)
			{
				entry.m_arrayUsage = instance.GetArrayUsage();
			}
			else if (type.IsGCHandlePseudoType)
			{
				GCHandleRootReferrer handleRoot = comparison.GetRootFromGCHandle(instance.InstanceId);
				RootFlags rootFlags;
				if (handleRoot != null)
					rootFlags = handleRoot.RootFlags;
				else
					rootFlags = RootFlags.Unknown;
				entry.m_rootKind = new RootKindViewModel(rootFlags);
			}
			return entry;
		}

		/// <summary>
		/// Returns the highest issue level by the enum's ordering, or null when the map is null or
		/// the id has no issues. Example: Info and Warning give the greater of the two.
		/// </summary>
		private static AnalysisInfoLevel? GetMaxIssueLevel(TypeInstanceId instanceId, IDictionary<TypeInstanceId, CompactList<FoundAnalysisIssue>> issues)
		{
			CompactList<FoundAnalysisIssue> instanceIssues;
			AnalysisInfoLevel? maxLevel = null;
			if (issues != null && issues.TryGetValue(instanceId, out instanceIssues))
			{
				foreach (FoundAnalysisIssue issue in instanceIssues)
				{
					if (!maxLevel.HasValue || maxLevel.Value < issue.Level)
						maxLevel = issue.Level;
				}
			}
			return maxLevel;
		}

		private void UpdateGridErrorText()
		{
			// Status text appears only in flat mode with a compared type, and only when the list
			// is truncated or an analysis error exists. The two messages are joined by a newline,
			// and every other case clears the text.
			if (!IsGroupedMode)
			{
				if ((m_retrievedInstances != RetrievedInstances.All) || (m_analysisError != null))
				{
					if (m_comparedType != null)
					{
						StringBuilder errorText = new StringBuilder();

						if (m_retrievedInstances != RetrievedInstances.All)
						{
							errorText.AppendFormat(FormatSettings.Culture,
								"Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.",
								2000, m_filteredInstancesTotal);
						}
						if (m_analysisError != null)
						{
							if (errorText.Length > 0)
								errorText.Append(Environment.NewLine);

							errorText.Append(m_analysisError);
						}
						m_basicTracer.statusText = errorText.ToString();
						return;
					}
				}
			}

			m_basicTracer.statusText = null;
		}

		protected internal override void ResetAnalysis()
		{
			// Base state is reset first, then the cached issue maps, and the menus are refreshed
			// to match.
			base.ResetAnalysis();
			this.analysisIssues = null;
			this.typeAnalysisIssues = null;
			UpdateProgramMenusEverywhere();
		}

		private bool CancelInstancesCalculations()
		{
			if (m_referencedSizesOp != null)
			{
				// Cancels while holding the map's lock, so cancellation cannot interleave with
				// code that locks the same map. Returns true only when an operation was running.
				lock (reachableSizes)
				{
					m_referencedSizesOp.Cancel();
				}

				m_referencedSizesOp = null;
				return true;
			}
			return false;
		}

		private void UpdateCalculationsStatus()
		{
			// The reachable-size operation takes priority in the progress text, with wording
			// chosen by m_calculateAllSizes. With neither operation running, the text is left
			// unchanged.
			if (m_referencedSizesOp != null)
			{
				if (!m_calculateAllSizes)
				{
					m_basicTracer.ProgressText = "Investigating reachable instances for included instances...";
					return;
				}
				m_basicTracer.ProgressText = "Investigating reachable instances for all instances...";
				return;
			}
			if (m_heldInstancesOp != null)
			{
				m_basicTracer.ProgressText = "Investigating held instances...";
			}
		}

		private void m_instancesSizesCalculator_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
		{
			// Stale senders and progress without a pending result are ignored. Example: at ticks
			// of 30 ms, 80 ms and 110 ms after the last refresh, only the 110 ms tick refreshes.
			if (m_referencedSizesOp == sender && m_referencedSizesOp.HasPendingResult)
			{
				Diag.TickCount now = Diag.TickCount.Now;
				if (now - lastReachableProgress >= progressInterval)
				{
					RefreshReachableSizes();
					lastReachableProgress = Diag.TickCount.Now;
				}
			}
		}

		private void InstancesSizesProcessed()
		{
			m_referencedSizesComplete = true;

			// Example: 500 compared ids but only 498 sizes records the error. The error is set
			// once and does not overwrite an earlier one.
			if (reachableSizes.Count < comparedInstanceIds.Count && m_analysisError == null)
			{
				m_analysisError = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
				UpdateGridErrorText();
			}
		}

		private void m_instancesSizesCalculator_Completed(object sender, OperationCompletedEventArgs e)
		{
			// Only a completion with a result clears m_heldInstancesOp and marks held sizes
			// complete. The status text is recomputed either way.
			if (e.HasResult)
			{
				m_heldInstancesOp = null;
				m_heldInstancesComplete = true;
				RefreshInstanceDetailPresenter();
			}
			UpdateCalculationsStatus();
		}

		private void m_heldInstancesCalculator_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
		{
			if (sender == m_heldInstancesOp && m_heldInstancesOp.HasPendingResult)
			{
				Diag.TickCount now = Diag.TickCount.Now;
				if (now - lastHeldProgress >= progressInterval)
				{
					RefreshInstanceDetailPresenter();
					lastHeldProgress = Diag.TickCount.Now;
				}
			}
		}

		private void RefreshAnalysisResults()
		{
			// Runs only in grouped mode. A group gets null issues when no type map exists or its
			// type is absent. BulkChangeComplete is raised once after all groups are updated.
			if (IsGroupedMode)
			{
				foreach (GroupedInstancesItem group in this.m_instancesTracer.AllGroups)
				{
					FoundAnalysisIssue[] issues = null;
					if (this.typeAnalysisIssues != null)
						this.typeAnalysisIssues.TryGetValue(group.Type, out issues);

					group.AssignAnalysisIssues(issues);
				}

				this.m_instancesTracer.AllGroups.BulkChangeComplete();
			}
		}

		private void AssignAnalysisLevels()
		{
			AnalysisInfoLevel level;
			// analysisIssues must be set before this runs, since every entry is looked up in it.
			// Entries missing from the map have their level cleared.
			foreach (InstanceCollection<InstanceEntry> viewData in GetAllViewsDatas())
			{
				foreach (InstanceEntry entry in viewData)
				{
					if (analysisIssues.TryGetValue(entry.InstanceId, out level))
						entry.SetAnalysisIssue(level);
					else
						entry.SetAnalysisIssue(null);
				}
				viewData.BulkChangeComplete();
			}
		}

		void m_allObjectsGridData_ListChanged(object sender, EventArgs e)
		{
			// List changes raised while instanceListUpdater is updating do not request a refresh.
			if (!instanceListUpdater.IsUpdating)
				RequestRefreshComponent(true);
		}

		void m_typeDetails_MetadataChange(object sender, EventArgs e)
		{
			// Forwards metadata changes of either list as this presenter's Changed event.
			if (changedHandler != null)
				changedHandler(this, EventArgs.Empty);
		}

		private void m_fuzzyTimer_Tick(object sender, EventArgs e)
		{
			RefreshComponentData();
			UpdateTableRefreshNow();
		}

		public override t.ViewStateBase GetPresentation()
		{
			return base.GetPresentation();
		}

		#region IDisposable Members

		public override void Dispose()
		{
			// Operations are cancelled before unsubscribing. Each removal builds a new delegate to
			// the same method, which Delegate.Remove treats as equal to the subscribed one.
			base.Dispose();
			CancelAnalysisLevelsOp();
			CancelInstancesCalculations();
			m_basicTracer.DataChanged -= new EventHandler(m_allObjectsGridData_ListChanged);
			m_basicTracer.MetadataChange -= new EventHandler(m_typeDetails_MetadataChange);
			m_basicTracer.RefreshTick -= new EventHandler(m_fuzzyTimer_Tick);
			m_instancesTracer.OverrideTypeDetailsChanged -= new EventHandler(m_tablePresenter_OverrideTypeDetailsChanged);
			m_instancesTracer.MetadataChange -= new EventHandler(m_typeDetails_MetadataChange);
			((t.IObservableSettings)this.m_contentManager).PropertyChanged -= new PropertyChangedEventHandler(m_tableMgr_PropertyChanged);
		}

		#endregion

		void ExportSingleGraph_Update(object sender, UpdateUICommandEventArgs e)
		{
			InitializeCommonCommands(e);
		}

		void ShowType_Update(object sender, UpdateUICommandEventArgs e)
		{
			// The command appears only for filter comparisons and needs exactly one selected
			// entry; otherwise it is hidden.
			if (m_comparedType is ComparedFilterInfo)
			{
				InstanceEntry[] entries = this.GetSelectedEntries();
				e.CommandUpdater.Enabled = entries.Length == 1;
				e.CommandUpdater.Text = "Show Type details";
			}
			else
				e.CommandUpdater.Visible = false;
			e.Handled = true;
		}

		private static TypeInstanceId GetInstanceId(InstanceEntry convertEntry)
		{
			return convertEntry.InstanceId;
		}

		private void m_groupingOp_Completed(AsyncOp<GroupedInstancesItem[]> op)
		{
			// Results from a grouping that was replaced or cancelled are dropped. The table and
			// data are refreshed before the groups are assigned, and analysis issues are applied
			// last onto AllGroups.
			if (m_groupingOp == op)
			{
				m_groupingOp = null;
				if (op.HasResult)
				{
					groupedItems = op.Result;
					UpdateTableRefreshNow();
					RefreshComponentData();
					AssignGroupedItems();
					RefreshAnalysisResults();
				}
			}
		}

		private static GroupedInstances CreateGroupedInstances(GroupedInstancesItem group)
		{
			return new GroupedInstances(group, group.InstanceIds, group.RetrievedInstances);
		}

		private static InstanceCollection<InstanceEntry> GetGroupInstances(GroupedInstancesItem group)
		{
			return group.Instances;
		}

		private void m_filteredTypesAnalyzer_CompletedOrCanceled(AsyncOp<List<GroupResult>> op)
		{
			// A cancelled operation leaves m_filteredTypesResultsOp in place; only a result clears
			// it. The list is notified only when at least one group's held or reachable value
			// actually changed.
			if (op.HasResult)
			{
				m_filteredTypesResultsOp = null;
				bool changed = false;

				foreach (GroupResult analysisInfo in op.Result)
				{
					GroupedInstancesItem group = analysisInfo.Group;

					if (analysisInfo.HeldInstances.HasValue && group.AssignHeld(analysisInfo.HeldInstances.Value))
						changed = true;
					if (analysisInfo.ReachableInstances.HasValue && group.AssignReachable(analysisInfo.ReachableInstances.Value))
						changed = true;
				}
				m_allReferredSizesComplete = false;
				m_allHeldSizesComplete = false;
				if (changed)
					this.m_instancesTracer.AllGroups.BulkChangeComplete();
			}
		}
	}
}
