/*
 * Shows details for the live instances of one selected managed type, or for the instances matched
 * by a type-instances filter, across an instance list, a root-path browser, a root-path graph and
 * a call-stack grid. Selecting a type and selecting a filter exclude each other: setting one
 * clears the other and forces a new comparison, which calls SetPresentationDataImpl to store the
 * compared info and raise DetailsChanged. A selection in any of the three views becomes the
 * "active view" and drives the others through RefreshLiveInstanceList, RefreshRootPathList or
 * RefreshInstanceSelection. updateHost.BeginUpdate scopes stop the views' own selection events
 * from refreshing the others again while one refresh is running. Filter comparisons and analysis
 * issue lookups run through ExecuteAsync, and each started operation is cancelled before it is
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Presenters;
using GaltaVan.Threading;
using GaltaVan.UI;
using j;

namespace ProfilerUi
{
	/// <summary>Displays a view with details about a number of instances of a given type.</summary>
	internal sealed partial class TypeDetailsPresenter : BrowserBase, IPresenterHost, IBrowserPresenter, IDisposable
	{
		#region Constructor

		/// <summary>
		/// The logger is created once per type, before first use, under a fixed category name.
		/// </summary>
		static TypeDetailsPresenter()
		{
			log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenter");
		}

		#endregion Constructor

		#region Instance members
		#region Events

		/// <summary>
		/// Adds a handler without a lock: the combined delegate is published only if
		/// changedHandlers still holds the value read, otherwise the loop retries with the newer
		/// value, so concurrent adds are not lost.
		/// </summary>
		public void AddChangedHandler(EventHandler handler)
		{
			EventHandler current = changedHandlers;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref changedHandlers, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Lock-free removal with the same compare-and-retry loop as AddChangedHandler; removing a
		/// handler that is not subscribed leaves the delegate unchanged and the loop ends after one
		/// pass.
		/// </summary>
		public void RemoveChangedHandler(EventHandler handler)
		{
			EventHandler current = changedHandlers;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler removed = (EventHandler)Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref changedHandlers, removed, previous);
			}
			while (current != previous);
		}

		public event EventHandler DetailsChanged;
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Refreshes from the selected root path first, then marks root paths as the master view so
		/// the settings presenter flags reflect the other views.
		/// </summary>
		private void tsPathsRefresh_Click(object sender, EventArgs e)
		{
			RefreshRootPathList();
			SetMasterControl(DetailsView.RootPaths);
		}

		/// <summary>
		/// Passing false means the refresh is skipped while an update scope is already open.
		/// </summary>
		private void tsLiveInstancesRefresh_Click(object sender, EventArgs e)
		{
			RefreshLiveInstanceList(false);
			SetMasterControl(DetailsView.CallStacks);
		}

		/// <summary>
		/// Ignored unless RefreshRootPathList recorded a referrer to select once the graph has been
		/// rebuilt.
		/// </summary>
		private void RootPathGraph_GraphUpdated(object sender, Yt<TypeInstanceId> e)
		{
			if ( pendingReferrer != null )
				SelectPendingReferrer(e);
		}

		private void SelectPendingReferrer(Yt<TypeInstanceId> e)
		{
			// The pending referrer is only used if the graph's f value still equals the one
			// captured when it was recorded; any other value means the graph changed since, so the
			// request is dropped.
			if ( pendingReferrerVersion != null && pendingReferrerVersion == ((GraphViewBase<TypeInstanceId>)rootPathGraph).f )
			{
				// Until bit 1 of CollapsedContents is set the request stays pending and is retried
				// on the next GraphUpdated event.
				if ( ((int)e.W.CollapsedContents & 1) != 0 )
				{
					// Both pending fields are cleared before the call to C, even if the referrer
					// has no node in the root graph.
					GraphNode<TypeInstanceId> node = e.W.RootGraph[pendingReferrer];
					pendingReferrerVersion = null;
					pendingReferrer = null;
					if ( node != null )
						rootPathGraph.C(e.M, e.p, e.W, node);
				}
			}
			else
			{
				pendingReferrerVersion = null;
				pendingReferrer = null;
			}
		}

		private void View_OpenLinkOnExternalView(object sender, LinkEventArgs e)
		{
			// Only links that resolve to a ManagedType are handled; setting e.W marks the link as
			// consumed, and other links are left for other handlers.
			ManagedType findType = t.GetLinkFromUri(e.b) as ManagedType;
			if (findType != null)
			{
				base.C.JV(findType, true, true);
				e.W = true;
			}
		}

		private void NotifyProfilerComparisonChanged()
		{
			base.h(changedHandlers, EventArgs.Empty);
		}

		/// <summary>
		/// Re-runs whichever comparison is current, type or filter, with forceUpdate true so the
		/// memory leak setting reaches the regenerated columns even though the selection is the
		/// same.
		/// </summary>
		protected internal override void ApplyMemLeakOptions()
		{
			bool showMemLeaks = false;
			if ( base.M != null )
				showMemLeaks = base.M.HasMemoryLeaks;

			callStackGrid.ShowMemLeakInformation = showMemLeaks;
			rootPathBrowser.ShowMemLeakInformation = showMemLeaks;
			settingsPresenter.N = base.N.HasComparisonCallStacks;
			if ( selectedType != null )
				UpdateTypeFilter(selectedType, selectedTypes, true);
			if ( typeFilter != null )
				UpdateInstancesFilter(typeFilter, typeFilters, true);
		}

		private ManagedType GetMatchingType(ManagedType type)
		{
			// Returns null when base.M is null; callers treat null as "no match" and clear or drop
			// the type.
			if ( base.M == null )
				return null;
			return base.M.GetMatchingType(type, true);
		}

		protected internal override void SessionChanged()
		{
			// A new session invalidates the current type and its collection, so both are cleared
			// before the grid and settings flags are updated.
			SetType(null, null);
			callStackGrid.ShowHeapUtilization = base.l;
			settingsPresenter.N = base.N.HasComparisonCallStacks;
		}

		protected internal override void PreferencesChanged()
		{
			base.PreferencesChanged();
			// When GC handle identification is switched off, a selected GC handle pseudo type
			// cannot stay selected; the current collection is passed by reference, so
			// UpdateTypeFilter sees it as unchanged and keeps it.
			if ( !base.C.l.PD().EnableGCHandleIdentification && selectedType != null && selectedType.IsGCHandlePseudoType )
				SetType(null, selectedTypes);
		}

		protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
		{
			base.PresenterSettingsChanged(e);
			UpdateViewSingleTypePresenter();
		}

		protected internal override void OnAnalysisChanged()
		{
			base.OnAnalysisChanged();
			// Filters that need the analysis result are compared again, and the method returns
			// early, skipping the text and issue updates below.
			if ( typeFilter != null && typeFilter.RequiresAnalysisResult )
			{
				UpdateInstancesFilter(typeFilter, typeFilters, true);
				return;
			}
			UpdateViewSingleTypePresenter();
			UpdateIssues();
		}

		protected internal override void OnRefresh()
		{
			base.OnRefresh();
		}

		/// <summary>
		/// Gets or sets the filter of type instances for which to display information.
		/// </summary>
		public TypeInstancesFilterDefinition TypeFilter
		{
			get { return typeFilter; }
			set { SetTypeFilter(value, null); }
		}

		/// <summary>
		/// Gets or sets the type for which to display instance information.
		/// </summary>
		public ManagedType SelectedType
		{
			get { return this.selectedType; }
			set { SetType(value, null); }
		}

		/// <summary>
		/// Gets the filter of the instances currently shown.
		/// </summary>
		public TypeInstancesFilterDefinition ActiveFilter
		{
			// A filter wins over a type; for a selected type the definition comes from the
			// compared type's filter, and null is returned when neither is set or the type has not
			// been compared.
			get
			{
				if(typeFilter != null)
					return typeFilter;
				else if ( this.selectedType != null && this.comparedType != null )
					return this.comparedType.Filter.Definition;
				else
					return null;
			}
		}

		/// <summary>
		/// Compares a type instance filter, with the current sessions etc.
		/// </summary>
		/// <remarks>
		/// <para>The comparison is normally asynchronous, but may be synchronous if suitable comparison info is found in cache.</para>
		/// </remarks>
		/// <param name="filter">The filter to compare.</param>
		/// <param name="inputFilters">The input filters.</param>
		/// <param name="forceUpdate">If true, the new filter is compared, even if the filter is the same as the current filter.</param>
		private AsyncOp UpdateInstancesFilter(TypeInstancesFilterDefinition filter, ICollection<TypeInstancesFilterDefinition> inputFilters, bool forceUpdate)
		{
			// The collections count as changed when they are different objects and either their
			// counts differ or some current filter is missing from the input. For example, a null
			// input against an empty current list gives counts 0 and 0 and no change.
			bool isFiltersChange = false;
			int count = ( inputFilters != null ? inputFilters.Count : 0 );
			if ( !object.ReferenceEquals(inputFilters, typeFilters) )
			{
				if ( count == typeFilters.Count )
				{
					for ( int i = 0 ; i < typeFilters.Count ; ++i )
					{
						if ( !inputFilters.Contains( typeFilters[i] ) )
						{
							isFiltersChange = true;
							break;
						}
					}
				}
				else
				{
					isFiltersChange = true;
				}

			}
			// A filter replaces any selected type, so type state is cleared and the update is
			// forced even if the filter itself is the same.
			if ( this.selectedType != null || this.selectedTypes.Count > 0 )
			{
				this.selectedType = null;
				this.selectedTypes = ArrayUtilities<ManagedType>.EmptyCollection;
				forceUpdate = true;

			}
			// The returned operation finishes either right away or, when a comparison has to run,
			// from the async callback.
			ManualAsyncWorker worker = new ManualAsyncWorker();

			if ( !object.ReferenceEquals( filter, typeFilter ) || isFiltersChange || forceUpdate )
			{
				// Cancels any running comparison before the state changes, so a late result cannot
				// overwrite the new filter.
				CancellationListener();
				this.typeFilter = filter;

				if ( isFiltersChange )
					typeFilters = ToReadOnly(inputFilters);

				// Single-type filters use the same summary kind as a selected type, and other
				// filters use SummaryKind.j.
				SummaryKind summaryKind = SummaryKind.j;
				if ( filter != null && filter.IsSingleType )
					summaryKind = SummaryKind.V;

				ComparedFilterInfo comparedFilter = filter != null ? base.N.GetComparedFilter( filter ) : null;
				if ( comparedFilter == null && filter != null )
				{
					// Unknown filter, not found in cached results.
					// Do a new comparison.
					SetPresentationDataImpl( null, null, SummaryKind.j );
					this.filterOp = base.N.ExecuteAsync<ComparedFilterInfo>((OperationInfo)null, new AsyncWorkerMethodInvoker<ComparedFilterInfo>( delegate( AsyncWorkerBase asyncBase )
						{
							return base.N.CompareFilter( filter, asyncBase );
						}
					), new AsyncCallback<ComparedFilterInfo>( delegate( AsyncOp<ComparedFilterInfo> asyncOp )
						{
							AsyncResult result;
							// The worker finishes in every case: success shows the result, an
							// error is passed on, and a result that is neither is reported as
							// cancellation.
							if ( asyncOp.HasResult )
							{
								SetPresentationDataImpl( asyncOp.Result, null, summaryKind );
								result = new AsyncResult();
							}
							else if ( asyncOp.Error != null )
							{
								result = new AsyncResult( asyncOp.Error );
							}
							else
							{
								result = new AsyncResult( new OperationCanceledException() );
							}
							worker.NotifyFinished( result );
						}
					));
					// The operation is also stored in aha.V alongside filterOp.
					aha.V = filterOp;
				}
				else
				{
					SetPresentationDataImpl( comparedFilter, null, summaryKind );
				}
				NotifyProfilerComparisonChanged();
				// CancellationListener nulled filterOp above, so it is non-null only when an async
				// comparison was just started, and then the callback finishes the worker.
				if ( filterOp == null )
					worker.NotifyFinished( new AsyncResult() );
			}
			else
			{
				// Nothing changed, so the caller still gets an operation, already finished.
				worker.NotifyFinished( new AsyncResult() );
			}
			return worker.ActiveOperation;
		}

		/// <summary>
		/// Public entry point; an unchanged filter and collection are not compared again.
		/// </summary>
		public AsyncOp SetTypeFilter(TypeInstancesFilterDefinition filter, ICollection<TypeInstancesFilterDefinition> inputFilters)
		{
			return UpdateInstancesFilter(filter, inputFilters, false);
		}

		/// <summary>
		/// Gets the <see cref="ComparedTypeInfo"/> of the type for which data is being displayed.
		/// </summary>
		public ComparedTypeInfo ComparedType
		{
			get { return this.comparedType; }
		}

		/// <summary>
		/// Cancels and forgets both the filter comparison and the pending filter operation;
		/// afterwards both fields are null.
		/// </summary>
		private void CancellationListener()
		{
			if ( filterOp != null )
			{
				this.filterOp.Cancel();
				this.filterOp = null;
			}

			if ( pendingFilterOp != null )
			{
				pendingFilterOp.Cancel();
				pendingFilterOp = null;
			}
		}

		/// <summary>
		/// Compares a specific type, with the current sessions etc.
		/// </summary>
		/// <param name="outputType">Type to compare.</param>
		/// <param name="outputTypes">Types to compare.</param>
		/// <param name="forceUpdate">If true, the new type is compared, even if the type is the same as the current type.</param>
		private void UpdateTypeFilter(ManagedType outputType, ICollection<ManagedType> outputTypes, bool forceUpdate)
		{
			bool isTypesChange = false;
			int count = ( outputTypes != null ? outputTypes.Count : 0 );
			// Same change test as in UpdateInstancesFilter: different objects with unequal counts,
			// or equal counts with some current type missing from the input, count as a change.
			if (!object.ReferenceEquals(this.selectedTypes, outputTypes))
			{
				if ( count == this.selectedTypes.Count )
				{
					for ( int i = 0 ; i < this.selectedTypes.Count ; ++i )
					{
						if ( !outputTypes.Contains( this.selectedTypes[i] ) )
						{
							isTypesChange = true;
							break;
						}
					}
				}
				else
				{
					isTypesChange = true;
				}
			}
			// Selecting a type discards any filter state and forces the update.
			if ( this.typeFilter != null || this.typeFilters.Count > 0 )
			{
				this.typeFilter = null;
				this.typeFilters = ArrayUtilities<TypeInstancesFilterDefinition>.EmptyCollection;
				forceUpdate = true;
			}

			if (!Object.ReferenceEquals(outputType, selectedType) || isTypesChange || forceUpdate)
			{
				CancellationListener();
				this.selectedType = outputType;
				if ( isTypesChange )
					this.selectedTypes = ToReadOnly(outputTypes);

				// Type comparisons are created synchronously here, unlike filter comparisons; a
				// null type is passed through to CreateComparedType as well.
				ComparedSingleTypeInfo comparedInfo = base.N.CreateComparedType( outputType );
				// Sort hint choice: GC handle pseudo types use SummaryKind.e, arrays use
				// SummaryKind.s, and all other types, including null, use SummaryKind.V.
				SummaryKind sortHint = SummaryKind.V;
				if (outputType != null)
				{
					if(outputType.IsGCHandlePseudoType)
						sortHint = SummaryKind.e;
					else if(outputType.IsArray)
						sortHint = SummaryKind.s;
				}
				SetPresentationDataImpl(comparedInfo, null, sortHint);
				
				NotifyProfilerComparisonChanged();
			}
		}

		/// <summary>
		/// Public entry point; passing the same type and collection again does nothing.
		/// </summary>
		public void SetType(ManagedType type, ICollection<ManagedType> types)
		{
			UpdateTypeFilter(type, types, false);
		}

		public ReadOnlyCollection<ManagedType> Types
		{
			get { return selectedTypes; }
		}

		public ReadOnlyCollection<TypeInstancesFilterDefinition> TypeFilters
		{
			get { return typeFilters; }
		}

		/// <summary>
		/// Returns a read only copy of a collection of <see cref="ManagedType"/>s.
		/// </summary>
		/// <param name="outputTypes">The collection to copy.</param>
		/// <returns>Returns a read only copy of outputTypes.</returns>
		private ReadOnlyCollection<ManagedType> ToReadOnly(ICollection<ManagedType> outputTypes)
		{
			// Each type is replaced by its match in the current session. Types without a match,
			// and GC handle pseudo types while identification is disabled, are dropped. For
			// example, of three inputs where one has no match, two are kept and replaced becomes
			// true.
			if (outputTypes == null)
				return ArrayUtilities<ManagedType>.EmptyCollection;

			bool replaced = false;
			List<ManagedType> foundList = new List<ManagedType>( outputTypes.Count );
			bool enableGCHandles = base.C.l.PD().EnableGCHandleIdentification;
			foreach (ManagedType outputType in outputTypes )
			{
				ManagedType findType = GetMatchingType(outputType);
				if (findType != null)
				{
					if (!enableGCHandles && findType.IsGCHandlePseudoType)
						replaced = true;
					else
						foundList.Add(findType);
				}
				else
				{
					replaced = true;
				}
			}

			// Only when something was dropped is a list built from the matches; otherwise the
			// input collection itself is passed to Sx.
			if (replaced)
				return Helpers.CollectionHelpers.W<ManagedType>( foundList );
			else
				return Helpers.CollectionHelpers.Sx<ManagedType>( outputTypes, false );

		}

		/// <summary>
		/// Returns a read only copy of a collection of <see cref="TypeInstancesFilterDefinition"/>s.
		/// </summary>
		/// <param name="inputFilters">The collection to copy.</param>
		/// <returns>Returns a read only copy of inputFilters.</returns>
		private ReadOnlyCollection<TypeInstancesFilterDefinition> ToReadOnly(ICollection<TypeInstancesFilterDefinition> inputFilters)
		{
			return Helpers.CollectionHelpers.Sx<TypeInstancesFilterDefinition>(inputFilters, false);
		}

		public IProfilerBrowser ComparisonSettings
		{
			get { return callStackGrid; }
		}

		CQ IPresenterHost.N()
		{
			return W;
		}

		/// <summary>
		/// Gets the detail options to show in the type details.
		/// </summary>
		public TypeDetailsPresenterSettings DetailsSettings
		{
			get { return detailsSettings; }
		}

		internal TypeInstancesPresenter Instances
		{
			get { return W; }
		}

		internal TypeRootPathsBrowser RootPathsBrowser
		{
			get { return rootPathBrowser; }
		}

		/// <summary>
		/// Saves type and filter together with the root path and call stack grid settings; the root
		/// path settings are cloned so later changes to the browser do not alter the saved state.
		/// </summary>
		public override ViewState SaveViewState()
		{
			TypeDetailsViewState state = new TypeDetailsViewState();
			state.J = SelectedType;
			state.c = Types;
			state.I = TypeFilter;
			state.p = TypeFilters;

			state.O = rootPathBrowser.SelectedEntry;
			state.l = rootPathBrowser.Settings.Clone();
			state.B = rootPathBrowser.HideZeroSortStacks;
			state.n = rootPathBrowser.CurrentSortField;

			state.Q = callStackGrid.SelectedIndex;
			state.ahh = callStackGrid.HideZeroSortStacks;
			state.H = callStackGrid.X;
			state.ahg = callStackGrid.CurrentSortField;
			return state;
		}

		public override void RestoreViewState(ViewState viewState)
		{
			TypeDetailsViewState state = viewState as TypeDetailsViewState;

			if(state == null)
				throw new ArgumentException("Invalid viewState", "viewState" );

			// A saved type takes precedence over a saved filter. It is matched against the current
			// session and cleared if it no longer exists.
			if(state.J != null)
			{
				ManagedType changedType = GetMatchingType(state.J);
				if (changedType != null)
					SetType(changedType, state.c);
				else
					SetType(null, null);

			}
			else if ( state.I != null )
			{
				SetTypeFilter(state.I, state.p);
			}
			else
			{
				SetType( null, null);
			}

			// BeginUpdate and EndUpdate bracket the settings so the browser applies them as one
			// change; the finally block ends the update even if an assignment throws.
			rootPathBrowser.BeginUpdate();
			try
			{
				rootPathBrowser.Settings.Assign(state.l);
				rootPathBrowser.HideZeroSortStacks = state.B;
				rootPathBrowser.CurrentSortField = state.n;
			}
			finally
			{
				rootPathBrowser.EndUpdate();
			}
			callStackGrid.BeginUpdate();
			callStackGrid.CurrentSortField = state.ahg;
			callStackGrid.HideZeroSortStacks = state.ahh;
			callStackGrid.X = state.H;
			callStackGrid.EndUpdate();
			// The selected index is set after the sort field, zero-sort hiding and X have been
			// applied, so it is read against the restored settings.
			callStackGrid.SelectedIndex = state.Q;
		}

		private void RefreshRootPathList()
		{
			// Skipped during an update scope and while the browser is still retrieving entries; MZ
			// is checked again inside the scope before any selection is used.
			if ( base.D.MZ() && !updateHost.IsUpdating && !rootPathBrowser.RetrievingEntries )
			{
				using ( updateHost.BeginUpdate() )
				{
					TypeRootPathInfo rootPath = rootPathBrowser.SelectedEntry;
					if ( base.D.MZ() && rootPath != null )
					{
						// The instances of the selected root path filter the instance list and set
						// the graph's selection. The referrer and the graph's f value are recorded
						// so SelectPendingReferrer can select that node after the graph updates.
						ICollection<TypeInstanceId> instances = rootPath.GetInstances();
						W.FilterByIds(instances);
						if ( rootPathGraph != null )
						{
							rootPathGraph.QH(instances);
							pendingReferrer = ((RootPath<ManagedType>)rootPath.RootPath).RootReferrer;
							pendingReferrerVersion = ((GraphViewBase<TypeInstanceId>)rootPathGraph).f;
						}
						SelectCallStackForInstances(instances);
					}
					// Clears the root path message, since the selection now comes from the root
					// path browser itself.
					settingsPresenter.kI = null;
				}
			}
		}

		private void RefreshInstanceSelection()
		{
			if ( base.D.MZ() && !updateHost.IsUpdating )
			{
				using ( updateHost.BeginUpdate() )
				{
					// The ids selected in the instance list drive the root path, the call stack
					// and the graph selections.
					TypeInstanceId[] selectedIds = W.GetSelectedIds();
					SelectRootPathForInstances(selectedIds);
					SelectCallStackForInstances(selectedIds);
					if ( rootPathGraph != null )
						rootPathGraph.QH(selectedIds);
				}
			}
		}

		private void RefreshLiveInstanceList(bool force)
		{
			// force skips the MZ and update-scope checks, although the inner MZ check still
			// applies; inside, with no call stack selected, the instance list is reset through
			// ShowCallStackInstances(null, 0).
			if ( force || base.D.MZ() && !updateHost.IsUpdating )
			{
				using ( updateHost.BeginUpdate() )
				{
					ComparedInstanceSetCallStack selEntry = callStackGrid.SelectedEntry;
					if ( base.D.MZ() )
					{
						if ( selEntry != null )
						{
							// X is the number of call stack frames used for the comparison, so
							// instances match when their stacks agree over those frames.
							int frameCount = callStackGrid.X;
							InstanceSet instances = GetCallStackInstances(selEntry.CallStack, frameCount);
							W.FilterByIds(instances);
							SelectRootPathForInstances(instances);
							if ( rootPathGraph != null )
								rootPathGraph.QH(instances);
						}
						else
						{
							W.ShowCallStackInstances(null, 0);
						}
					}
					// Clears the call stack message, since the selection now comes from the grid.
					settingsPresenter.st = null;
				}
			}
		}

		private InstanceSet GetCallStackInstances(CallStack callStack, int frameCount)
		{
			ProfilerComparison comparison = base.N;
			InstanceSet instances = comparison.CreateInstanceSet();
			// Only the instances of the current summary are scanned; with no summary, or with a
			// null callStack, the returned set is empty.
			if ( instanceIds != null )
			{
				ProfilerSession session = base.M;
				FunctionVisibilityLevel visibilityLevel = base.D.MO();
				int count = instanceIds.Count;
				for ( int i = 0 ; i < count ; i++ )
				{
					TypeInstanceId instanceId = instanceIds[i];
					TypeInstance instance = comparison.GetTypeInstance(instanceId);
					CallStack instanceCallStack = instance.CallStack;
					if ( instanceCallStack != null && callStack != null && session.CallStacksEquals(callStack, instanceCallStack, frameCount, visibilityLevel) )
						instances.Add(instanceId);
				}
			}
			return instances;
		}

		/// <summary>
		/// Sets the s and A flags on settingsPresenter only when another view is master, the grid
		/// or browser has a selection, and it is not still retrieving entries.
		/// </summary>
		private void SetMasterControl( DetailsView view )
		{
			activeView = view;
			settingsPresenter.s = view != DetailsView.CallStacks && callStackGrid.SelectedEntry != null && !callStackGrid.RetrievingEntries;
			settingsPresenter.A = view != DetailsView.RootPaths && rootPathBrowser.SelectedEntry != null && !rootPathBrowser.RetrievingEntries;
		}

		private void SelectRootPathForInstances(IEnumerable<TypeInstanceId> instances)
		{
			using ( updateHost.BeginUpdate() )
			{
				// While entries are still loading no match can be found, so the selection and
				// message are cleared instead.
				if ( rootPathBrowser.RetrievingEntries )
				{
					settingsPresenter.kI = null;
					rootPathBrowser.SelectedEntry = null;
				}
				else
				{
					TypeRootPathInfo rootPath;
					SelectionStatus status = FindRootPath(instances, out rootPath);
					string message = null;
					switch ( status )
					{
					case SelectionStatus.NotFound:
						message = ButtonImages.ns;
						break;
					case SelectionStatus.Conflicting:
						message = ButtonImages.Fa;
						break;
					case SelectionStatus.Unselected:
					case SelectionStatus.Found:
						message = null;
						break;
					}
					settingsPresenter.kI = message;
					// Unselected means no instances were given, and then the current selection is
					// left alone; every other status sets the selection, to null when nothing
					// matched.
					if ( status != SelectionStatus.Unselected )
						rootPathBrowser.SelectedEntry = rootPath;
				}
			}
		}

		private void SelectCallStackForInstances(IEnumerable<TypeInstanceId> instances)
		{
			using ( updateHost.BeginUpdate() )
			{
				ComparedInstanceSetCallStack entry;
				SelectionStatus status = FindCallStack(instances, out entry);
				switch ( status )
				{
				case SelectionStatus.NoCallStacks:
					settingsPresenter.st = ButtonImages.i;
					break;
				case SelectionStatus.NotFound:
					settingsPresenter.st = ButtonImages.s;
					break;
				case SelectionStatus.Conflicting:
					settingsPresenter.st = ButtonImages.Fv;
					break;
				case SelectionStatus.Unselected:
				case SelectionStatus.Found:
					settingsPresenter.st = null;
					break;
				}
				// As with root paths, an empty instance set keeps the grid's current selection.
				if ( status != SelectionStatus.Unselected )
					callStackGrid.SelectedEntry = entry;
			}
		}

		private SelectionStatus FindCallStack(IEnumerable<TypeInstanceId> instances, out ComparedInstanceSetCallStack entry)
		{
			// Status sequence: an empty input stays Unselected; the first instance makes it Found;
			// an instance that cannot be resolved turns Found into NotFound; two stacks that
			// differ over X frames at level i give Conflicting and stop the scan.
			entry = null;
			if ( !supportsCallStacks )
				return SelectionStatus.NoCallStacks;

			SelectionStatus status = SelectionStatus.Unselected;
			CallStack callStack = null;
			foreach ( TypeInstanceId instanceId in instances )
			{
				if ( status == SelectionStatus.Unselected )
					status = SelectionStatus.Found;

				TypeInstance instance = base.N.GetTypeInstance(instanceId);
				if ( instance == null )
				{
					if ( status == SelectionStatus.Found )
						status = SelectionStatus.NotFound;
				}
				else if ( callStack == null )
				{
					callStack = instance.CallStack;
				}
				else if ( !base.M.CallStacksEquals(callStack, instance.CallStack, callStackGrid.X, callStackGrid.i) )
				{
					status = SelectionStatus.Conflicting;
					callStack = null;
					break;
				}
			}

			// A call stack shared by all resolved instances makes the status Found whenever the
			// grid has a matching entry, even after an unresolved instance.
			if ( callStack != null )
			{
				entry = callStackGrid.td(callStack);
				if ( entry != null )
					status = SelectionStatus.Found;
			}
			return status;
		}

		private SelectionStatus FindRootPath(IEnumerable<TypeInstanceId> instances, out TypeRootPathInfo rootPath)
		{
			rootPath = null;
			SelectionStatus status = SelectionStatus.Unselected;
			// Every instance must resolve to the same root path. The first instance with no root
			// path gives NotFound, and the first one on a different path gives Conflicting; both
			// stop the loop with rootPath null.
			foreach ( TypeInstanceId instanceId in instances )
			{
				if ( status == SelectionStatus.Unselected )
					status = SelectionStatus.Found;

				TypeRootPathInfo foundPath = rootPathBrowser.FindRootPathWithInstance(instanceId);
				if ( foundPath == null )
				{
					status = SelectionStatus.NotFound;
					rootPath = null;
					break;
				}
				if ( rootPath == null )
				{
					rootPath = foundPath;
				}
				else if ( rootPath != foundPath )
				{
					status = SelectionStatus.Conflicting;
					rootPath = null;
					break;
				}
			}
			return status;
		}

		/// <summary>
		/// Updates the displays for the given list of type instances.
		/// </summary>
		/// <param name="instances">The instances for which to display info.</param>
		/// <param name="summaryKind">Determines how the instances are summarized.</param>
		private void UpdateInstancesSummary(IList<TypeInstanceId> instances, SummaryKind summaryKind)
		{
			// instanceIds is read by GetCallStackInstances, so it must be set before the refresh
			// calls below.
			instanceIds = new ReadOnlyCollection<TypeInstanceId>(instances);
			// Turn off all painting...
			using (updateHost.BeginUpdate())
			{
				// The comparison must already be stored, since this reads
				// comparedType.HasDisposeInfo and ActiveFilter.
				rootPathBrowser.BeginUpdate();
				try
				{
					rootPathBrowser.ShowDispose = this.comparedType.HasDisposeInfo;
					rootPathBrowser.SetInstances(this.ActiveFilter, instanceIds);
				}
				finally
				{
					rootPathBrowser.EndUpdate();
				}

				W.SetComparison(this.comparedType, instanceIds, summaryKind);
			}

			// After new data arrives, the active master view is refreshed so the other views
			// follow its current selection; the instance list view needs no refresh here.
			if (base.D.MZ())
			{
				if(activeView == DetailsView.CallStacks)
				{
					RefreshLiveInstanceList(false);
				}
				else if ( activeView == DetailsView.RootPaths )
				{
					RefreshRootPathList();
				}
			}
		}

		private void SetPresentationDataImpl( ComparedTypeInfo comparedInfo, string noTypeMessage, SummaryKind sortHint )
		{
			// A non-null noTypeMessage makes UpdateViewSingleTypePresenter show that text instead
			// of the computed columns.
			this.comparedType = comparedInfo;
			this.fixedMessage = noTypeMessage;
			Rk(sortHint);
			RaiseDetailsChanged(EventArgs.Empty);
		}

		protected void RaiseDetailsChanged( EventArgs e )
		{
			// Handlers are only called when at least one is subscribed.
			if ( DetailsChanged != null )
				DetailsChanged(this, e);
		}


		private void ExpandTypeFilterToCallStackFilter( CallStack tNode, int tFrameIndex )
		{
			if ( tNode != null )
			{
				// Narrows the active filter or type to the instances allocated from the given
				// stack, comparing tFrameIndex frames at level MO, and passes the combined filter
				// to base.C.JW. Nothing happens when no stack or active filter exists.
				TypeInstancesFilterDefinition typeFilter = this.ActiveFilter;
				if ( typeFilter != null )
				{
					CallStackFilterDefinition callFilter = new CallStackFilterDefinition( base.N, tNode, tFrameIndex, base.D.MO() );
					TypeInstancesFilterDefinition newFilter = TypeInstancesFilterDefinition.Combine( callFilter, typeFilter );

					base.C.JW( newFilter, true, true );
				}
			}
		}

		private void AppendLiveGridColumns( InfoBuilder builder, InfoBuilder deltaBuilder )
		{
			// When base.G is set, totals, peaks, collected counts and array usage go to the first
			// builder and the remaining groups to deltaBuilder. Otherwise the first builder gets
			// live counts with optional deltas and allocations, and deltaBuilder gets the rest in
			// a different order.
			if(base.G)
			{
				// Current counts
				builder.u("LiveInstancesCount");
				builder.u("LiveBytesCount");
				builder.u("HeldBytesCount");
				builder.u();
				if(HasPeakCounts)
				{
					// Peak
					builder.u("PeakInstancesCount");
					builder.u("PeakBytesCount");
					// Collected
					builder.u("CollectedInstancesCount");
					builder.u("CollectedBytesCount");
					builder.u();
				}

				if(this.comparedType != null && this.comparedType.HasArrayUsage)
				{
					// Usage
					builder.u("ArrayUsage");
				}					

				// Current instances
				AppendLiveComparedAttribsStandard(deltaBuilder);

				if(LiveInstancesGridHasUnreachableInfo)
				{
					deltaBuilder.u("UnreachableInstancesCount");
					deltaBuilder.u("UnreachableBytesCount");
					deltaBuilder.u();
				}

				if(LiveInstancesGridHasAllocations)
				{
					deltaBuilder.u("AllocatedInstancesCount");
					deltaBuilder.u("AllocatedBytesCount");
					deltaBuilder.u();
				}
				// Current held
				deltaBuilder.u("HeldInstancesCount");
				deltaBuilder.u("MaxSize");
				deltaBuilder.u("MinSize");
				deltaBuilder.u();

				if(HasDisposeInfo)
				{
					// Current disposed
					deltaBuilder.u("DisposedInstancesCount");
					deltaBuilder.u();

					if(LiveInstancesGridHasAllocations)
					{
						// Current undisposed
						deltaBuilder.u("UndisposedInstancesCount");
						deltaBuilder.u();
					}

				}

				if ( this.HasGenAllocs )
				{
					deltaBuilder.u( "Gen0AllocsCount" );
					// The h overload is given a caption together with the field name, while Gen0
					// uses the single-argument u.
					deltaBuilder.h( "Gen #1", "Gen1AllocsCount" );
					deltaBuilder.h( "Gen #2", "Gen2AllocsCount" );
					deltaBuilder.h( "Large heap", "LargeAllocsCount" );
					deltaBuilder.u();
				}

				if ( HasMemoryLeakInfo )
				{
					deltaBuilder.u( "MemoryLeakInstancesCount" );
					if ( this.LiveHasComparisons )
					{
						deltaBuilder.u( "DeltaMemoryLeakInstancesCount" );
					}
				}
			}
			else
			{
				builder.u("LiveInstancesCount");
				if(this.LiveHasComparisons)
					builder.u("DeltaLiveInstancesCount");

				builder.u("LiveBytesCount");
				if(this.LiveHasComparisons)
					builder.u("DeltaLiveBytesCount");

				builder.u("HeldBytesCount");


				// ALLOCATION
				if(LiveInstancesGridHasAllocations)
				{
					builder.u("AllocatedInstancesCount");
					builder.u("AllocatedBytesCount");
				}

				if(this.comparedType != null && this.comparedType.HasArrayUsage)
				{
					builder.u();
					builder.u("ArrayUsage");
				}

				AppendLiveComparedAttribsStandard(deltaBuilder);

				if(LiveInstancesGridHasDeltaColumns)
				{
					deltaBuilder.u("NewLiveInstancesCount");
					if ( this.HasRemovedInstancesInfo )
					{
						deltaBuilder.u("RemovedLiveInstancesCount");
					}
					deltaBuilder.u();
				}

				deltaBuilder.u("HeldInstancesCount");
				deltaBuilder.u("MaxSize");
				deltaBuilder.u("MinSize");
				deltaBuilder.u();


				if(HasDisposeInfo)
				{
					deltaBuilder.u("DisposedInstancesCount");
					deltaBuilder.u("DeltaDisposedInstancesCount");
					deltaBuilder.u();
					if(LiveInstancesGridHasDeltaColumns)
					{
						deltaBuilder.u("NewDisposedInstancesCount");
						if ( this.HasRemovedInstancesInfo )
						{
							deltaBuilder.u("RemovedDisposedInstancesCount");
						}
					}

					if(LiveInstancesGridHasAllocations)
					{
						// Undisposed
						deltaBuilder.u("UndisposedInstancesCount");
						if(this.LiveHasComparisons)
							deltaBuilder.u("DeltaUndisposedInstancesCount");
						deltaBuilder.u();
					}
				}

				if ( this.HasGenAllocs )
				{
					deltaBuilder.u( "Gen0AllocsCount" );
					deltaBuilder.h( "Gen #1", "Gen1AllocsCount" );
					deltaBuilder.h( "Gen #2", "Gen2AllocsCount" );
					deltaBuilder.h( "Large heap", "LargeAllocsCount" );
					deltaBuilder.u();
				}

				if ( this.LiveInstancesGridHasUnreachableInfo )
				{
					deltaBuilder.u( "UnreachableInstancesCount" );
					deltaBuilder.u( "UnreachableBytesCount" );
					deltaBuilder.u();
				}

				if ( HasMemoryLeakInfo )
				{
					deltaBuilder.u( "MemoryLeakInstancesCount" );
					if ( this.LiveHasComparisons )
					{
						deltaBuilder.u( "DeltaMemoryLeakInstancesCount" );
					}
				}

			}
		}

		private void AppendLiveComparedAttribsStandard(InfoBuilder builder)
		{
			// A type name column is added only for filters, since a filter can match several
			// types.
			if ( this.typeFilter != null )
			{
				builder.u("TypeName");
				builder.u();
			}
			builder.u("Assembly");
			builder.u();
			builder.u("Hierarchy");
			builder.u();
			builder.u();
		}

		/// <summary>
		/// Layout for the DualList field set when dispose information exists: live, disposed and
		/// undisposed counts with optional deltas go first, followed by delta, size, allocation,
		/// generation, unreachable and leak groups.
		/// </summary>
		private void AppendDualGridColumns( InfoBuilder builder, InfoBuilder deltaBuilder)
		{
			builder.u("LiveInstancesCount");
			if(this.LiveHasComparisons)
				builder.u("DeltaLiveInstancesCount");


			builder.u("DisposedInstancesCount");
			if(this.LiveHasComparisons)
				builder.u("DeltaDisposedInstancesCount");

			if(this.LiveInstancesGridHasAllocations)
			{
				// Undisposed
				builder.u("UndisposedInstancesCount");
				builder.u("DeltaUndisposedInstancesCount");
			}

			AppendLiveComparedAttribsStandard(deltaBuilder);
			if(base.Q)
			{
				deltaBuilder.u("NewLiveInstancesCount");
				deltaBuilder.u("RemovedLiveInstancesCount");
				deltaBuilder.u();
				deltaBuilder.u("NewDisposedInstancesCount");
				deltaBuilder.u("RemovedDisposedInstancesCount");
				deltaBuilder.u();
			}

			deltaBuilder.u("LiveBytesCount");
			if(this.LiveHasComparisons)
				deltaBuilder.u("DeltaLiveBytesCount");

			deltaBuilder.u("HeldInstancesCount");
			deltaBuilder.u("HeldBytesCount");
			deltaBuilder.u();

			if(this.LiveInstancesGridHasAllocations)
			{
				deltaBuilder.u("AllocatedInstancesCount");
				deltaBuilder.u("AllocatedBytesCount");
				deltaBuilder.u();
			}
			deltaBuilder.u("MaxSize");
			deltaBuilder.u("MinSize");
			deltaBuilder.u();


			if ( this.HasGenAllocs )
			{
				deltaBuilder.u( "Gen0AllocsCount" );
				deltaBuilder.h( "Gen #1", "Gen1AllocsCount" );
				deltaBuilder.h( "Gen #2", "Gen2AllocsCount" );
				deltaBuilder.h( "Large heap", "LargeAllocsCount" );
				deltaBuilder.u();
			}

			if ( this.LiveInstancesGridHasUnreachableInfo )
			{
				deltaBuilder.u( "UnreachableInstancesCount" );
				deltaBuilder.u( "UnreachableBytesCount" );
				deltaBuilder.u();
			}

			if ( HasMemoryLeakInfo )
			{
				deltaBuilder.u( "MemoryLeakInstancesCount" );
				if ( this.LiveHasComparisons )
				{
					deltaBuilder.u( "DeltaMemoryLeakInstancesCount" );
				}
			}
		}

		/// <summary>
		/// With generation data, the allocated count heads the first list next to the generation
		/// breakdown; without it, the allocated count is only added after the live and unreachable
		/// counts.
		/// </summary>
		private void AppendDisposedGridColumns(InfoBuilder builder, InfoBuilder deltaBuilder)
		{
			if ( HasGenAllocs )
			{
				builder.u("AllocatedInstancesCount");
				builder.u("Gen0AllocsCount");
				builder.h("Gen #1", "Gen1AllocsCount");
				builder.h("Gen #2", "Gen2AllocsCount");
				builder.h("Large heap", "LargeAllocsCount");
				builder.u();
			}

			builder.u("LiveInstancesCount");
			if(this.LiveInstancesGridHasUnreachableInfo)
			{
				// Unreachable
				builder.u("UnreachableInstancesCount");
				builder.u("UnreachableBytesCount");
			}

			// Allocated
			if(!HasGenAllocs && this.LiveInstancesGridHasAllocations)
				builder.u("AllocatedInstancesCount");

			// Deltas
			AppendLiveComparedAttribsStandard(deltaBuilder);
			deltaBuilder.u("NewLiveInstancesCount");
			if ( this.HasRemovedInstancesInfo )
			{
				deltaBuilder.u("RemovedLiveInstancesCount");
			}

			if(this.LiveHasComparisons)
				deltaBuilder.u("DeltaLiveInstancesCount");
			deltaBuilder.u();

			deltaBuilder.u("LiveBytesCount");
			if(this.LiveHasComparisons)
				deltaBuilder.u("DeltaLiveBytesCount");

			deltaBuilder.u("HeldBytesCount");
			// Allocated
			if(this.LiveInstancesGridHasAllocations)
				deltaBuilder.u("AllocatedBytesCount");

			deltaBuilder.u();

			// Held
			deltaBuilder.u("HeldInstancesCount");
			deltaBuilder.u("MaxSize");
			deltaBuilder.u("MinSize");
			deltaBuilder.u();

			if(HasDisposeInfo)
			{
				// Disposed
				deltaBuilder.u("DisposedInstancesCount");
				deltaBuilder.u("DeltaDisposedInstancesCount");
				deltaBuilder.u();

				deltaBuilder.u("NewDisposedInstancesCount");
				deltaBuilder.u("RemovedDisposedInstancesCount");
				if(this.LiveInstancesGridHasAllocations)
				{
					deltaBuilder.u("UndisposedInstancesCount");
					deltaBuilder.u("DeltaUndisposedInstancesCount");
				}
				deltaBuilder.u();
			}

			if ( HasMemoryLeakInfo )
			{
				deltaBuilder.u( "MemoryLeakInstancesCount" );
				deltaBuilder.u( "DeltaMemoryLeakInstancesCount" );
			}
		}

		/// <summary>
		/// Shows live and memory leak counts with their deltas without checking LiveHasComparisons,
		/// unlike the other layouts.
		/// </summary>
		private void AppendUndisposedGridColumns(InfoBuilder builder, InfoBuilder deltaBuilder)
		{
			builder.u("LiveInstancesCount");
			builder.u("DeltaLiveInstancesCount");
			builder.u("MemoryLeakInstancesCount");
			builder.u("DeltaMemoryLeakInstancesCount");

			// Deltas
			AppendLiveComparedAttribsStandard(deltaBuilder);
			if(base.Q)
			{
				deltaBuilder.u("NewLiveInstancesCount");
				deltaBuilder.u("RemovedLiveInstancesCount");
				deltaBuilder.u();
			}

			deltaBuilder.u("LiveBytesCount");
			deltaBuilder.u("DeltaLiveBytesCount");

			deltaBuilder.u("HeldBytesCount");
			// Allocated
			if ( base.X )
			{
				deltaBuilder.u( "AllocatedInstancesCount" );
				deltaBuilder.u( "AllocatedBytesCount" );
				deltaBuilder.u();
			}

			deltaBuilder.u("HeldInstancesCount");
			deltaBuilder.u("MaxSize");
			deltaBuilder.u("MinSize");
			deltaBuilder.u();

			if(HasDisposeInfo)
			{
				// Disposed
				deltaBuilder.u("DisposedInstancesCount");
				deltaBuilder.u("DeltaDisposedInstancesCount");
				deltaBuilder.u();
				deltaBuilder.u("NewDisposedInstancesCount");
				deltaBuilder.u("RemovedDisposedInstancesCount");
				deltaBuilder.u("UndisposedInstancesCount");
				deltaBuilder.u("DeltaUndisposedInstancesCount");
				deltaBuilder.u();
			}

			if(base.l)
			{
				deltaBuilder.u("Gen0AllocsCount");
				deltaBuilder.h("Gen #1", "Gen1AllocsCount");
				deltaBuilder.h("Gen #2", "Gen2AllocsCount");
				deltaBuilder.h("Large heap", "LargeAllocsCount");
				deltaBuilder.u();
				deltaBuilder.u("UnreachableInstancesCount");
				deltaBuilder.u("UnreachableBytesCount");
				deltaBuilder.u();
			}
		}

		private bool HasPeakCounts
		{
			get
			{
				// A null comparedType counts as having peak info, so the columns can be laid out
				// before any comparison exists.
				return base.G && ( this.comparedType == null || this.comparedType.HasPeakInfo );
			}
		}

		private bool LiveInstancesGridHasAllocations
		{
			// These properties cast comparedType to ComparedInstanceSetInfo, so every non-null
			// compared type must be one; a null compared type counts as having the information.
			get { return base.X && ( this.comparedType == null || ((ComparedInstanceSetInfo)this.comparedType).HasAllocationInfo ); }
		}

		private bool LiveHasComparisons
		{
			// LiveHasComparisons, LiveInstancesGridHasDeltaColumns and HasRemovedInstancesInfo
			// compute the same condition.
			get { return base.Q && ( this.comparedType == null || ((ComparedInstanceSetInfo)this.comparedType).HasInstancesInfo ); }
		}

		private bool LiveInstancesGridHasDeltaColumns 
		{	
			get{ return base.Q && ( this.comparedType == null || ((ComparedInstanceSetInfo)this.comparedType).HasInstancesInfo ); }
		}

		private bool HasRemovedInstancesInfo
		{
			get { return base.Q && ( this.comparedType == null || ((ComparedInstanceSetInfo)this.comparedType).HasInstancesInfo ); }
		}

		private bool LiveInstancesGridHasUnreachableInfo
		{
			get
			{
				return this.comparedType == null || ((ComparedInstanceSetInfo)this.comparedType).HasInstancesInfo;
			}
		}

		private bool HasDisposeInfo
		{
			get
			{
				// Unlike the other checks, this needs an actual compared type, which must report
				// dispose info, and base.c and U must also be set.
				return this.comparedType != null && this.comparedType.HasDisposeInfo && base.c && U;
			}
		}

		private bool HasGenAllocs
		{
			get { return base.l && ( this.comparedType == null || ((ComparedInstanceSetInfo)this.comparedType).HasAllocationInfo ); }
		}

		private bool HasMemoryLeakInfo
		{
			get
			{
				if ( base.M == null )
					return false;
				else
					return base.M.HasMemoryLeaks;
			}
		}

		#region Analysis

		private void UpdateViewSingleTypePresenter()
		{
			// A fixed message replaces all computed text, and the issue list is emptied.
			if (this.fixedMessage != null)
			{
				analysisTexts.r = FormattedText.FromPlain(this.fixedMessage);
				analysisTexts.P = FormattedText.Empty;
				issueList.R((FoundAnalysisIssue[])null);
			}
			else
			{
				ComparedTypeInfo summary = this.comparedType;
				// The runtime passed to the rows is the difference between the two snapshots; for
				// example 300 seconds accumulated against 120 gives 180 seconds.
				TimeSpan runtime = base.N.PrimarySnapshot.AccumulatedRuntime - base.N.ComparisonSnapshot.AccumulatedRuntime;

				// Two builders with the same inputs: creator fills analysisTexts r and k, and
				// deltaCreator fills P and H.
				ComparedInstanceRows creator = new ComparedInstanceRows( base.M, summary, runtime, t, base.k, n );
				ComparedInstanceRows deltaCreator = new ComparedInstanceRows( base.M, summary, runtime, t, base.k, n );

				switch (base.r)
				{
				case FieldSetKind.SingleList:
					AppendLiveGridColumns(creator, deltaCreator);
					break;
				case FieldSetKind.DualList:
					// The dual layout needs dispose info; without it the single-list layout is
					// used.
					if(HasDisposeInfo)
						AppendDualGridColumns(creator, deltaCreator);
					else
						AppendLiveGridColumns(creator, deltaCreator);

					break;
				case FieldSetKind.DisposedList:
					AppendDisposedGridColumns(creator, deltaCreator);
					break;
				case FieldSetKind.UndisposedList:
					AppendUndisposedGridColumns(creator, deltaCreator);
					break;
				}

				analysisTexts.r = creator.X();
				analysisTexts.P = deltaCreator.X();
				analysisTexts.k = creator.q();
				analysisTexts.H = deltaCreator.q();
			}
		}

		/// <summary>
		/// Updates the list of analysis issues of the shown instances.
		/// </summary>
		private void UpdateIssues()
		{
			// Any running lookup is cancelled and the list is cleared before a new lookup starts.
			if (issueOp != null)
			{
				issueOp.Cancel();
				issueOp = null;
			}
			issueList.R((FoundAnalysisIssue[])null);

			var analysis = base.C.R;
			if ( analysis != null && comparedType != null )
			{
				// The type and filter are copied into locals so the background delegate uses the
				// values from when the lookup started; a selected type is looked up by type,
				// otherwise by the compared filter.
				ManagedType type = selectedType;
				var filter = comparedType.Filter;
				issueOp = base.N.ExecuteAsync<FoundAnalysisIssue[]>(
					(OperationInfo)null,
					new AsyncWorkerMethodInvoker<FoundAnalysisIssue[]>(
						delegate(AsyncWorkerBase async)
						{
							if(type != null)
							{
								return analysis.GetTypeIssues(type);
							}							
							else
							{
								return analysis.GetFilterIssues(filter);
							}
						}
					),
					new AsyncCallback<FoundAnalysisIssue[]>( FetchIssuesTask_Completed));
			}
		}

		private void FetchIssuesTask_Completed(AsyncOp<FoundAnalysisIssue[]> asyncOp)
		{
			// Results from a replaced operation do not match issueOp and are ignored, so only the
			// latest lookup fills the list.
			if(asyncOp == this.issueOp)
			{
				this.issueOp = null;
				if(asyncOp.HasResult)
					this.issueList.R( asyncOp.Result);
			}
		}

		#endregion

		public override void Dispose()
		{
			// Removes the four settings handlers added for this presenter and disposes the
			// subscriptions, the graph and the call stack grid.
			base.Dispose();
			subscriptions.Dispose();
			settingsPresenter.k -= new EventHandler(SettingsPresenter_ShowRootPath);
			settingsPresenter.y -= new EventHandler(SettingsPresenter_ShowCallStackFilter);
			settingsPresenter.t -= new EventHandler(SettingsPresenter_ShowDerivedTypes);
			settingsPresenter.h -= new EventHandler(SettingsPresenter_EditFilter);
			if ( rootPathGraph != null )
				rootPathGraph.Dispose();
			if ( callStackGrid != null )
				callStackGrid.Dispose();
		}

		private void SettingsPresenter_ShowDerivedTypes(object sender, EventArgs e)
		{
			// Shows instances of types derived from the selected type through a
			// DerivedFromInstancesFilter passed to base.C.JW; nothing happens without a selected
			// type.
			ManagedType type = SelectedType;
			if ( type != null )
			{
				DerivedFromInstancesFilter filter = new DerivedFromInstancesFilter(type, true);
				base.C.JW(filter, true, true);
			}
		}

		private void SettingsPresenter_EditFilter(object sender, EventArgs e)
		{
			if ( typeFilter != null )
				base.C.oL(typeFilter);
		}

		private void SettingsPresenter_ShowCallStackFilter(object sender, EventArgs e)
		{
			// The grid's X frame count sets how much of the stack the new filter matches.
			ComparedInstanceSetCallStack selEntry = callStackGrid.SelectedEntry;
			if ( selEntry != null )
				ExpandTypeFilterToCallStackFilter(selEntry.CallStack, callStackGrid.X);

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void SettingsPresenter_ShowRootPath(object sender, EventArgs e)
		{
			TypeRootPathInfo rootPath = rootPathBrowser.SelectedEntry;
			if ( rootPath != null )
				RF(rootPath);
		}

		private void Instances_EntriesChanged(object sender, EventArgs e)
		{
			// Changes to the instance list only matter when it is the master view.
			if ( activeView == DetailsView.AllInstances )
				UpdateActiveView();
		}

		private void Presenter_EntriesChanged(object sender, EventArgs e)
		{
			// Until a view has been chosen, each entries change gives UpdateActiveView another
			// chance to pick one.
			if ( !activeView.HasValue )
				UpdateActiveView();
		}

		private void CallStackGrid_SelectionChanged(object sender, EventArgs e)
		{
			// Ignores selection changes made by this presenter's own refresh code inside an update
			// scope; the Rm flag is updated in every case.
			if ( !updateHost.IsUpdating && callStackGrid.F )
			{
				RefreshLiveInstanceList(false);
				SetMasterControl(DetailsView.CallStacks);
			}
			settingsPresenter.Rm = callStackGrid.SelectedEntry != null;
		}

		private void CallStackGrid_EntriesUpdated(object sender, EntriesUpdatedEventArgs<ComparedInstanceSetCallStack> e)
		{
			using ( updateHost.BeginUpdate() )
			{
				// The entry from e.Sf is set inside an update scope so the selection-changed
				// handler does not start a second refresh.
				if ( activeView == DetailsView.CallStacks )
					callStackGrid.SelectedEntry = e.Sf();
			}

			if ( activeView == DetailsView.CallStacks )
				UpdateActiveView();
			e.ii(true);
		}

		private void UpdateActiveView()
		{
			// Default view choice when none is set: an empty instance list picks AllInstances,
			// otherwise the root path browser and then the call stack grid are tried by their F
			// flag; if neither is set, no view is chosen yet.
			if ( !activeView.HasValue )
			{
				if ( W.IsEmpty )
					activeView = DetailsView.AllInstances;
				else if ( rootPathBrowser.F )
					activeView = DetailsView.RootPaths;
				else if ( callStackGrid.F )
					activeView = DetailsView.CallStacks;
			}

			if ( activeView.HasValue )
			{
				switch ( activeView.Value )
				{
				case DetailsView.CallStacks:
					RefreshLiveInstanceList(false);
					break;
				case DetailsView.AllInstances:
					RefreshInstanceSelection();
					break;
				case DetailsView.RootPaths:
					RefreshRootPathList();
					break;
				}
				SetMasterControl(activeView.Value);
			}
		}

		private void RootPathBrowser_SelectionChanged(object sender, EventArgs e)
		{
			// Same guard as the call stack handler; the xp flag follows whether a root path is
			// selected.
			if ( !updateHost.IsUpdating )
			{
				RefreshRootPathList();
				SetMasterControl(DetailsView.RootPaths);
			}
			settingsPresenter.xp = rootPathBrowser.SelectedEntry != null;
		}

		private void RootPathBrowser_EntriesUpdated(object sender, EntriesUpdatedEventArgs<TypeRootPathInfo> e)
		{
			using ( updateHost.BeginUpdate() )
			{
				if ( activeView == DetailsView.RootPaths )
					rootPathBrowser.SelectedEntry = e.Sf();
			}

			if ( activeView == DetailsView.RootPaths )
				UpdateActiveView();
			e.ii(true);
		}

		private void Instances_SelectionChanged(object sender, EventArgs e)
		{
			// Selection changes made during another view's refresh are ignored, so they do not
			// become the master selection.
			if ( updateHost.IsUpdating )
				return;

			RefreshInstanceSelection();
			SetMasterControl(DetailsView.AllInstances);
		}

		#endregion
		#endregion

		private sealed class IssueLinkFormatter : ResultSource
		{
			internal IssueLinkFormatter(ComparisonOptions options) : base(options) {}

			/// <summary>
			/// Passes all arguments to the base formatter unchanged.
			/// </summary>
			public override fA A( IssueDetailsLevel level, IssueLink link, bool isBold, IFormatProvider provider)
			{
				return base.A(level, link, isBold, provider);
			}
		}

		internal sealed class ComparedInstanceRows : InfoBuilder
		{
			private readonly ProfilerSession session;

			private readonly ComparedTypeInfo typeInfo;

			private readonly LinkMapper linkMapper;

			public ComparedInstanceRows(ProfilerSession session, ComparedTypeInfo typeInfo, TimeSpan runtime, LinkMapper linkMapper, bool showComparisons, bool showPeaks)
				: base(typeInfo, runtime, showComparisons, showPeaks)
			{
				this.session = session;
				this.typeInfo = typeInfo;
				this.linkMapper = linkMapper;
			}

			/// <summary>
			/// Gives captions for the three columns added here and leaves all other names to the
			/// base class.
			/// </summary>
			protected override string LJ(string name)
			{
				switch ( name )
				{
				case "Assembly":
					return "Assembly";
				case "Hierarchy":
					return "Derived from";
				case "ArrayUsage":
					return "Array usage";
				}
				return base.LJ(name);
			}

			protected override FormattedText VS(string name, CultureInfo culture)
			{
				// Without compared info every field shows "?".
				if ( typeInfo == null )
					return FormattedText.FromPlain("?");

				switch ( name )
				{
				case "Assembly":
				{
					ManagedAssembly assembly = null;
					// One assembly is shown only if all types share it; a type without an assembly
					// shows ButtonImages.Jp, and two different assemblies show ButtonImages.Ft.
					foreach ( ManagedType type in typeInfo.Types )
					{
						if ( type.Assembly == null )
							return FormattedText.FromPlain(ButtonImages.Jp);

						if ( assembly == null )
							assembly = type.Assembly;
						else if ( assembly != type.Assembly )
							return FormattedText.FromPlain(ButtonImages.Ft);
					}
					return FormattedText.FromPlain(assembly != null ? assembly.FullName : ButtonImages.Jp);
				}
				case "TypeName":
				{
					ManagedType singleType = null;
					// With no types singleType stays null and that null is passed to the name
					// formatter; more than one distinct type gives "<Multiple>".
					foreach ( ManagedType type in typeInfo.Types )
					{
						if ( singleType == null )
							singleType = type;
						else if ( singleType != type )
							return FormattedText.FromPlain("<Multiple>");
					}
					return NameFormatter.q(singleType, session, linkMapper);
				}
				case "Hierarchy":
				{
					ManagedType singleType = null;
					foreach ( ManagedType type in typeInfo.Types )
					{
						if ( singleType == null )
							singleType = type;
						else if ( singleType != type )
							return FormattedText.FromPlain(ButtonImages.Fm);
					}
					return NameFormatter.f(singleType, session, linkMapper);
				}
				case "AllocatedInstancesCount":
				{
					// When p is set, counts become rates per second of M; for example 600
					// allocations over 120 seconds give 5.00, and a missing count stays null.
					if ( p )
					{
						int? allocated = ((ComparedInstanceSetInfo)typeInfo).AllocatedInstancesCount;
						double seconds = M.TotalSeconds;
						double? rate = allocated.HasValue ? allocated.GetValueOrDefault() / seconds : (double?)null;
						return FormattedText.FromPlain(FieldFormatter.v(rate, "N2", culture));
					}
					return FormattedText.FromPlain(FieldFormatter.h(((ComparedInstanceSetInfo)typeInfo).AllocatedInstancesCount, culture));
				}
				case "AllocatedBytesCount":
				{
					if ( p )
					{
						long? allocated = ((ComparedInstanceSetInfo)typeInfo).AllocatedBytesCount;
						double seconds = M.TotalSeconds;
						double? rate = allocated.HasValue ? allocated.GetValueOrDefault() / seconds : (double?)null;
						return FormattedText.FromPlain(FieldFormatter.v(rate, "N1", culture));
					}
					return FormattedText.FromPlain(FieldFormatter.d(((ComparedInstanceSetInfo)typeInfo).AllocatedBytesCount, culture));
				}
				case "Gen0AllocsCount":
				case "Gen1AllocsCount":
				case "Gen2AllocsCount":
				case "LargeAllocsCount":
				{
					int? count = null;
					switch ( name )
					{
					case "Gen0AllocsCount":
						count = typeInfo.Gen0AllocsCount;
						break;
					case "Gen1AllocsCount":
						count = typeInfo.Gen1AllocsCount;
						break;
					case "Gen2AllocsCount":
						count = typeInfo.Gen2AllocsCount;
						break;
					case "LargeAllocsCount":
						count = typeInfo.LargeAllocsCount;
						break;
					}

					// When Q is set, each generation shows its share of all allocations; for
					// example 30 of 120 gives 0.25. A zero total or a missing count gives null.
					if ( Q )
					{
						int? allocated = ((ComparedInstanceSetInfo)typeInfo).AllocatedInstancesCount;
						double? share = allocated == 0 ? (double?)null : (double?)count / allocated;
						return FormattedText.FromPlain(FieldFormatter.u(share, culture));
					}
					if ( p )
					{
						double seconds = M.TotalSeconds;
						double? rate = count.HasValue ? count.GetValueOrDefault() / seconds : (double?)null;
						return FormattedText.FromPlain(FieldFormatter.v(rate, "N1", culture));
					}
					return FormattedText.FromPlain(FieldFormatter.h(count, culture));
				}
				case "ArrayUsage":
				{
					int? componentsCount = typeInfo.ArrayComponentsCount;
					if ( !componentsCount.HasValue )
						return FormattedText.FromPlain("?");

					// A count of zero or less shows "(empty)"; otherwise usage is the used share,
					// for example 6 of 8 slots gives 0.75, shown as a percentage with one decimal.
					int slots = componentsCount.Value;
					if ( slots <= 0 )
						return FormattedText.FromPlain("(empty)");

					int usedSlots = typeInfo.UsedArrayComponentsCount.Value;
					return FormattedText.FromPlain(string.Format(CultureHelper.FormatCulture, "{0:P1} ({1:N0} of {2:N0} slots in use)", (double)usedSlots / (double)slots, (double)usedSlots, slots));
				}
				case "HeldInstancesCount":
				case "HeldBytesCount":
					// Held values are shown only when the held count is known; otherwise "?".
					if ( typeInfo.HeldInstancesCount.HasValue )
						return base.VS(name, culture);
					return FormattedText.FromPlain("?");
				default:
					return base.VS(name, culture);
				}
			}
		}

		private sealed partial class TypeDetailsViewState : ViewState
		{
			public override bool IsEmpty
			{
				// A state with neither a type nor a filter counts as empty.
				get { return I == null && J == null; }
			}
		}

		private enum DetailsView { AllInstances, RootPaths, CallStacks }

		/// <summary>
		/// Unselected marks an empty instance set, and NoCallStacks marks that call stacks are not
		/// supported.
		/// </summary>
		private enum SelectionStatus { Found, Unselected, NotFound, Conflicting, NoCallStacks }
	}
}
