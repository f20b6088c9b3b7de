/*
 * Shows one pinned heap instance, plus a list of selected instance ids, in a set of child views:
 * text, references, held inspector, properties, call stack and size summary. It also passes that
 * instance to the heap series. SetInstance, the ManagedType setter, a session refresh and a
 * preference change all end in ClearView. ClearView cancels running size calculations, resets
 * cached sizes, hands the instance to the child views and starts two async snapshot calculations,
 * one for held bytes and one for size with children. Their completion handlers store the results,
 * pass the instance sets on and redraw the summary. HandleAsyncViewUpdates replays deferred view
 * updates once the heap series or refresh source finishes updating.
 */
using System;

using System.Collections.Generic;

using GaltaVan.Threading;
using GaltaVan.Presenters;
using GaltaVan.Diagnostics;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;

using j;

namespace ProfilerUi
{
	/// <summary>
	/// Presents the details of a single type instance.
	/// </summary>
	public partial class TypeInstanceDetailsPresenter : BrowserBase, 
		IViewHost, IBrowserPresenter, IDisposable
	{
        /// <summary>
        /// State captured by SaveViewState; it keeps the instance object itself, and
        /// RestoreViewState looks it up again by id in the current snapshot.
        /// </summary>
        private sealed class TypeInstanceDetailsViewState : ViewState
        {
            internal TypeInstance instance;
            internal InstanceIdList instanceIds;
            /// <summary>
            /// Selected index of the text view at save time.
            /// </summary>
            internal int viewType;
            internal ViewState heldInspectorViewState;
            internal ViewState referencesViewPartState;
            /// <summary>
            /// Whether the size plot's series options expanded shared components at save time.
            /// </summary>
            internal bool expandSharedComponents;

            /// <summary>
            /// True when no instance was pinned when the state was saved.
            /// </summary>
            public override bool HasNoInstance
            {
                get { return instance == null; }
            }

            internal TypeInstanceDetailsViewState()
            {
            }
        }

        /// <summary>
        /// Receives the two stopwatch timings that Dispose reports.
        /// </summary>
        private static readonly Logger log = LoggerManager.GetLogger("$Performance.TypeInstanceDetailsPresenter");

        /// <summary>
        /// Raised when the managed type of the presenter is changed.
        /// </summary>
        public event EventHandler ManagedTypeChanged;

        /// <summary>
        /// Raised when the type instance or the selected instance ids change.
        /// </summary>
        public event InstanceChangedHandler InstancesChanged;

        /// <summary>
        /// Resolves the clicked link's URI. A managed type is shown in the visualization; a target
        /// link whose id equals the pinned instance shows a held-instances filter for that
        /// instance. Any other link, or no pinned instance, leaves e.Handled false.
        /// </summary>
        private void OnShowInVisualization(object sender, LinkEventArgs e)
        {
            object obj = this.linkResolver.GetLinkFromUri(e.Uri);

            ManagedType managedType = obj as ManagedType;

            if (managedType != null)
            {
                this.Session.ShowTypeInVisualization(managedType, true, true);
                e.Handled = true;
                return;
            }

            TargetLink targetLink = obj as TargetLink;
            if (targetLink != null && this.pinnedInstance != null)
            {

                // Links pointing at other targets are left unhandled.
                if (targetLink.TargetId == this.InstanceId)
                {
                    HeldInstancesFilterDefinition filter =
                        new HeldInstancesFilterDefinition(pinnedInstance);

                    this.Session.ShowFilterInVisualization(filter, true, true);

                    e.Handled = true;
                }
            }    
        }

	    private void detailsTypeInstanceView_TypeInstanceChanged(object sender, System.EventArgs e)
        {
            UpdateTypeInstanceView();
        }

	    private void UpdateTextView(object sender, System.EventArgs e)
	    {
	        this.UpdateTextView();
	    }

        private void heapSeries_ViewTypeChanged(object sender, EventArgs eventArgs)
	    {
            // The using block closes the timing scope when the text update returns or throws.
            using (StopwatchEx.ActiveStopwatch timing = asyncUpdatesTiming.Start())
            {
                UpdateTextView();
            }
	    }

        private void optionsModifierViewPart_OptionsModified(object sender, ModifierEventArgs e)
        {
            // Only option changes carrying the Details flag trigger a details refresh; all other
            // modifications are ignored here.
            if ((e.Modifiers & OptionModifiers.Details) != 0)
            {
                UpdateDetailsView();
            }
        }

		private void RefreshDetailsView(object sender, EventArgs e)
		{
            UpdateDetailsView();
		}
        	    
		#region Auto-Update View Handling

		/// <summary>
		/// Returns true when views may update now. It returns false while the heap series is
		/// updating or the refresh source needs an auto-update, after subscribing once to the
		/// matching completion event. The flags keep each handler from being subscribed twice. With
		/// no heap series it returns true.
		/// </summary>
		private bool HandleAutoUpdateInstances()
		{
			if (this.heapSeries != null)
			{
				RefreshSource refreshSource = this.heapSeries.RefreshSource;

				if (this.heapSeries.IsUpdating)
				{
					if (!registerdeDocAsyncUpdate)
					{
						this.heapSeries.UpdateCompleted += this.History_UpdateCompleted;

						this.registerdeDocAsyncUpdate = true;
					}

					return false;
				}
				else if (refreshSource.AutoUpdateNeeded())
				{
					if (!autoUpdateRegistered)
					{
						refreshSource.RegisterAutoUpdateCompleted(this.HandleOnDocumentUpdateCompleted);

						autoUpdateRegistered = true;
					}

					return false;

				}
			}
			
			return true;
		}

        /// <summary>
        /// The &amp;&amp; short-circuits, so presenter.IsValid is only called when an instance is
        /// pinned and a heap series exists.
        /// </summary>
        private bool CheckPresenterIsValid(IBrowserPresenter presenter)
        {
            return this.pinnedInstance != null &&
                heapSeries != null && presenter.IsValid();
        }

		/// <summary>
		/// One-shot handler: it clears the flag and unsubscribes before replaying, so a later
		/// HandleAutoUpdateInstances call can register again.
		/// </summary>
		private void HandleOnDocumentUpdateCompleted(object sender, EventArgs e)
		{
			autoUpdateRegistered = false;
            heapSeries.RefreshSource.UnregisterAutoUpdateCompleted(
                this.HandleOnDocumentUpdateCompleted);
            
            HandleAsyncViewUpdates();
		}

		/// <summary>
		/// One-shot counterpart for the heap series UpdateCompleted event, with the same
		/// clear-then-replay order.
		/// </summary>
		private void History_UpdateCompleted(object sender, EventArgs e)
		{
			this.registerdeDocAsyncUpdate = false;
			this.heapSeries.UpdateCompleted -= this.History_UpdateCompleted;

            HandleAsyncViewUpdates();
		}

        /// <summary>
        /// Replays deferred work. Text and type-instance updates run only when the pending instance
        /// is still the pinned one. For example, if A was pending and B is now pinned, nothing runs
        /// and the marker stays. A null marker also matches a null pinned instance.
        /// </summary>
        private void HandleAsyncViewUpdates()
        {
            if (detailsUpdateNeeded)
            {
                detailsUpdateNeeded = false;
                UpdateDetailsView();
            }

            if (pendingTextViewInstance == pinnedInstance)
            {
                pendingTextViewInstance = null;
                UpdateTextView();
            }

            if (pendingTypeInstanceViewInstance == pinnedInstance)
            {
                pendingTypeInstanceViewInstance = null;
                UpdateTypeInstanceView();
            }
        }

		#endregion

        /// <summary>
        /// The held inspector and references part save their own states; this object only bundles
        /// them.
        /// </summary>
        public override ViewState SaveViewState()
        {
            TypeInstanceDetailsViewState viewState = new TypeInstanceDetailsViewState();

            viewState.instance = this.Instance;
            viewState.instanceIds = SelectedInstanceIds;
            viewState.viewType = textView.SelectedIndex;
            viewState.heldInspectorViewState = heldInspectorView.SaveViewState();
            viewState.referencesViewPartState = referencesViewPart.SaveViewState();
            viewState.expandSharedComponents = sizePlotView.Plot.SeriesOptions.GetExpandSharedComponents();

            return viewState;
        }
		
        public override void RestoreViewState(ViewState viewState)
        {
            // Only this presenter's own state type is accepted; any other ViewState throws.
            TypeInstanceDetailsViewState state = viewState as TypeInstanceDetailsViewState;

            if (state == null)
            {
                throw new InvalidOperationException("Invalid viewstate");
            }
            
            // The lookup is by id in the current snapshot, since the saved object may belong to an
            // earlier one; a null saved instance maps to the Empty id.
            TypeInstance instance = Snapshot.GetTypeInstance((state.instance != null) ? 
                state.instance.InstanceId : TypeInstanceId.Empty);

            if (instance != null)
            {
                SetInstance( instance , state.instanceIds);
            }
            else
            {
                // If the saved instance no longer exists, the saved instance ids are dropped as
                // well.
                SetInstance(null, null);
            }

            // Child states are restored after SetInstance, whose ClearView hands the instance to
            // these same views, so the restored state lands on top of the new instance.
            sizePlotView.Plot.SeriesOptions.SetExpandSharedComponents(state.expandSharedComponents);

            heldInspectorView.RestoreViewState(state.heldInspectorViewState);
            referencesViewPart.RestoreViewState(state.referencesViewPartState);
        }

        private void OnInstancesChanged(InstanceChangedEventArgs e)
        {
            if (InstancesChanged != null)
            {
                InstancesChanged(this, e);
            }
        }

		/// <summary>
		/// Clears the view and starts calculating the sizes of the current instance.
		/// </summary>
		void ClearView()
		{
		    // Every view below receives this same captured instance.
		    TypeInstance instance = this.pinnedInstance;

            // Cancel active calcs FIRST - before invalidating viewed type
            CancelInstanceCalculations();
            // Drops a pending auto-update subscription so no replay runs against state that is
            // being reset.
            if (autoUpdateRegistered)
            {
                heapSeries.RefreshSource.UnregisterAutoUpdateCompleted(this.HandleOnDocumentUpdateCompleted);
                autoUpdateRegistered = false;
            }

            // Resets the deferred markers and both cached sizes, so UpdateSizeView below shows no
            // held or reachable figures from the previous instance.
            pendingTextViewInstance = null;
            pendingTypeInstanceViewInstance = null;
            detailsUpdateNeeded = false;
            dominatedSize = null;
            reachableSize = null;

            if (heapSeries != null)
            {
                // The holding id is cleared first and set again below only when an instance is
                // pinned.
                heapSeries.HoldingInstanceId = TypeInstanceId.Empty;
            }

            UpdateSizeView();

            textView.InstanceId = instance != null ? instance.InstanceId : TypeInstanceId.Empty;

            referencesViewPart.SetInstance(instance);
            heldInspectorView.SetInstance(instance, false);
            instancePropertiesView.Instance = instance;

            callStackView.CallStack = (instance != null) ? instance.CallStack : null;

            if ( (heapSeries != null) && (pinnedInstance != null) )
            {
                heapSeries.HoldingInstanceId = pinnedInstance.InstanceId;
            }

            if (pinnedInstance != null)
            {
                TypeInstanceId[] typeInstances =
                    new TypeInstanceId[] { pinnedInstance.InstanceId };

                // GC-handle pseudo types skip the held-bytes calculation, so dominatedSize stays
                // null and the references view receives no held set for them.
                if (!managedType.IsGCHandlePseudoType)
                {
                    // Calculate held data
                    dominatingInstances = Snapshot.CreateInstanceSet();

                    // dominatingInstances is passed for both of the last two arguments.
                    calcHeldOp = Snapshot.CalculateHeldBytesAsync(typeInstances,
                        dominatingInstances, dominatingInstances);
                    calcHeldOp.Completed += this.CalculateHeldBytes_CompletedEvent;
                }

                // The reachable-size calculation runs for every pinned instance, pseudo type or
                // not.
                filteredReachableInstances = Snapshot.CreateInstanceSet();
                
                calcSizeOp = Snapshot.CalculateSizeWithChildrenAsync(typeInstances, null,
                    filteredReachableInstances, null);
                calcSizeOp.Completed += this.CalculateSizeWithChildren_CompletedEvent;
                // The local copy makes the lambda capture this run's set, so a cancelled run
                // disposes its own set even after ClearView has stored a new one in the field.
                var sizeSet = filteredReachableInstances;
                calcSizeOp.Completed += (s, args) => { if (!args.HasResult) sizeSet.Dispose(); };
            }
		}

        /// <summary>
        /// Only a successful result is used. For pinned id P, the entry for P in the result gives
        /// reachableSize, and the reachable set goes to the heap series. A run without a result is
        /// ignored here; the lambda added in ClearView disposes its set.
        /// </summary>
        private void CalculateSizeWithChildren_CompletedEvent(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (e.HasResult)
            {
                calcSizeOp = null;
                reachableSize = e.Result[pinnedInstance.InstanceId];
                if (heapSeries != null)
                {
                    heapSeries.SetReachableIds(pinnedInstance.InstanceId, filteredReachableInstances);
                }
                UpdateSizeView();
            }
        }
         
        /// <summary>
        /// On success the held set goes to the references view and heap series, and the held size
        /// is read from Snapshot.HeldInstances for the pinned id. On failure or cancel, any
        /// InstanceSet carried in UserState is disposed.
        /// </summary>
        private void CalculateHeldBytes_CompletedEvent(object sender, OperationCompletedEventArgs e)
        {
            if (e.HasResult)
            {
                referencesViewPart.SetHeldInstances(pinnedInstance, dominatingInstances);
                if (heapSeries != null)
                {
                    heapSeries.SetHeldIds(pinnedInstance.InstanceId, dominatingInstances);
                }

                this.dominatedSize = Snapshot.HeldInstances[pinnedInstance.InstanceId];

                UpdateSizeView();

                // The operation reference is cleared only after the views have been updated.
                calcHeldOp = null;
            }
            else
            {
                InstanceSet set = e.UserState as InstanceSet;
                if (set != null)
                {
                    set.Dispose();
                }
            }
        }

        /// <summary>
        /// Ownership rule: a running operation is cancelled and its completion path disposes the
        /// set; only a set whose operation has finished (field null) is disposed here. Both fields
        /// end null either way.
        /// </summary>
        private void CancelInstanceCalculations()
		{
            if (calcHeldOp != null)
            {
                calcHeldOp.Cancel();
                calcHeldOp = null;
            } 
            else if (dominatingInstances != null)
            {
                dominatingInstances.Dispose();
            }
            dominatingInstances = null;
            
            if (calcSizeOp != null)
            {
                calcSizeOp.Cancel();
                calcSizeOp = null;
            }
            else if (filteredReachableInstances != null)
            {
                filteredReachableInstances.Dispose();
            }
            filteredReachableInstances = null;
		}

        private void OnManagedTypeChanged(EventArgs e)
        {
            if (ManagedTypeChanged != null)
            {
                ManagedTypeChanged(this, e);
            }
        }

        /// <summary>
        /// After a refresh the pinned instance is looked up again by id. It is always reported as
        /// changed, even if it still exists, so ClearView restarts the calculations on the new
        /// snapshot. If it is gone, the type is kept only when TypeMatcher maps it to itself.
        /// </summary>
        protected internal override void OnSessionRefreshed()
        {
            bool typeChanged = false;
            bool instanceChanged = false;
            // Runs first so that removing stale selected ids counts as a change.
            bool instanceIdsChanged = UpdateSelectedInstanceIds();

            if (pinnedInstance != null)
            {
                instanceChanged = true;
                TypeInstance instance = Snapshot.GetTypeInstance(pinnedInstance.InstanceId);
                if (instance != null)
                {
                    pinnedInstance = instance;
                }
                else
                {
                    pinnedInstance = null;
                    if (managedType != null && (TypeMatcher == null || TypeMatcher.GetMatchingType(managedType, true) != managedType))
                    {
                        typeChanged = true;
                        managedType = null;
                    }
                }
            }
            else if (managedType != null)
            {
                if (TypeMatcher == null || TypeMatcher.GetMatchingType(managedType, true) != managedType)
                {
                    typeChanged = true;
                    managedType = null;
                }
            }

            // The type event is raised before the instance event, the same order SetInstance uses.
            if (typeChanged)
            {
                RaiseEvent(ManagedTypeChanged, EventArgs.Empty);
            }

            if (instanceChanged || instanceIdsChanged)
            {
                ClearView();
                RaiseEvent(InstancesChanged, new InstanceChangedEventArgs(instanceIdsChanged));
            }
        }

        /// <summary>
        /// State changes here only when GC-handle identification is off while a GC-handle pseudo
        /// type is shown. In that case the type, the pinned instance and the selected ids are all
        /// cleared.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();

            bool enableGCHandleIdentification = Session.Host.GetPreferences().EnableGCHandleIdentification;
            bool typeChanged = false;
            bool instanceChanged = false;
            bool instanceIdsChanged = false;

            if (!enableGCHandleIdentification && managedType != null && managedType.IsGCHandlePseudoType)
            {
                managedType = null;
                typeChanged = true;

                if (pinnedInstance != null)
                {
                    instanceChanged = true;
                    pinnedInstance = null;
                }

                if (selectedInstanceIds != null && selectedInstanceIds.Count > 0)
                {
                    instanceIdsChanged = true;
                    selectedInstanceIds = InstanceIdList.Empty;
                }
            }

            if (typeChanged)
            {
                RaiseEvent(ManagedTypeChanged, EventArgs.Empty);
            }

            if (instanceChanged || instanceIdsChanged)
            {
                ClearView();
                RaiseEvent(InstancesChanged, new InstanceChangedEventArgs(instanceIdsChanged));
            }
        }

        /// <summary>
        /// Removes the selected instance ids that no longer exist in the snapshot.
        /// </summary>
        /// <returns>true if any instance id was removed.</returns>
        private bool UpdateSelectedInstanceIds()
        {
            // Example: ids [A,B,C] with B missing from the snapshot become [A,C] and true is
            // returned. If no id survives, the shared Empty list is used.
            bool changed = false;
            List<TypeInstanceId> existingIds = new List<TypeInstanceId>(selectedInstanceIds.Count);

            for (int index = 0; index < selectedInstanceIds.Count; index++)
            {
                if (Snapshot.GetTypeInstance(selectedInstanceIds[index]) != null)
                {
                    existingIds.Add(selectedInstanceIds[index]);
                }
                else
                {
                    changed = true;
                }
            }

            if (changed)
            {
                if (existingIds.Count == 0)
                {
                    selectedInstanceIds = InstanceIdList.Empty;
                }
                else
                {
                    selectedInstanceIds = new InstanceIdList(existingIds);
                }
            }

            return changed;
        }

        /// <summary>
        /// Updates the size view.
        /// </summary>
        void UpdateSizeView()
        {
            // dominatedSize and reachableSize may still be null while their calculations run.
            TypeInstance instance = this.pinnedInstance;

            if (instance != null)
            {
                // Display the results
                SizeSummary summary = NameFormatter.CreateSizeSummary(
                    instance, dominatedSize, reachableSize, Snapshot, linkResolver);

                sizeDetailsView.Summary.SizeText = summary.SizeText;
                sizeDetailsView.Summary.CountText = summary.CountText;
                return;
            }

            // Placeholder text shown when no instance is pinned.
            sizeDetailsView.Summary.SizeText = FormattedText.FromPlain("Instance bytes: ?; Held bytes: ?; Reachable bytes: ?");
            sizeDetailsView.Summary.CountText = FormattedText.FromPlain("Held instances: ?; Reachable instances: ?");
        }

        /// <summary>
        /// Child views and the heap series are disposed before the calculations are cancelled; the
        /// timing reports go to the log last.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            instancePropertiesView.Dispose();
            callStackView.Dispose();

            if (heapSeries != null)
            {
                heapSeries.Dispose();
            }

            referencesViewPart.Dispose();
            heldInspectorView.Dispose();
            CancelInstanceCalculations();
            dominatedBytesTiming.Report(log);
            asyncUpdatesTiming.Report(log);
        }

		#region Public Properties

		public TypeInstance Instance
		{
			get
			{
                return pinnedInstance;
			}
			set
			{
                // Setting Instance passes null ids, so the selection is cleared.
                SetInstance(value, null);
			}
		}

		public TypeInstanceId InstanceId
		{
			get
			{
                // Returns Empty when nothing is pinned.
                return (pinnedInstance != null) ?
                       pinnedInstance.InstanceId : TypeInstanceId.Empty;
			}
		}

        /// <summary>
        /// Does nothing when both the instance id and the selected ids are unchanged. Otherwise it
        /// looks the instance up in the snapshot (ArgumentException if missing) and adopts its
        /// type. With a null instance, the type is kept only if TypeMatcher returns the same type;
        /// otherwise it becomes the match result, possibly null.
        /// </summary>
        public void SetInstance(TypeInstance instance, InstanceIdList instanceIds)
        {
            bool instanceIdsChanged = false;

            int instanceIdsCount = (instanceIds != null) ? instanceIds.Count : 0;
            // A null list counts as zero ids. Example: current [A,B] and new [A,C] have equal
            // counts, so index 1 differs and the ids changed; new [A] differs in count.
            if (instanceIds != this.selectedInstanceIds)
            {
                if (instanceIdsCount == this.selectedInstanceIds.Count)
                {
                    for (int index = 0; index < this.selectedInstanceIds.Count; index++)
                    {
                        if (instanceIds[index] != this.selectedInstanceIds[index])
                        {
                            instanceIdsChanged = true;
                        }
                    }
                }
                else
                {
                    instanceIdsChanged = true;
                }
            }

            TypeInstanceId instanceId = instance != null ?
                instance.InstanceId : TypeInstanceId.Empty;

            if (instanceId != InstanceId || instanceIdsChanged)
            {               
                bool typeChanged = false;

                if (instance != null)
                {
                    // The caller's object is replaced by the snapshot's own object for that id.
                    instance = Snapshot.GetTypeInstance(instance.InstanceId);

                    if (instance == null)
                    {
                        throw new ArgumentException("The specified type instance does not exists " +
                            "in the current model.", "value");
                    }
                    if (instance.ManagedType != this.managedType)
                    {
                        this.managedType = instance.ManagedType;
                        typeChanged = true;
                    }
                }
                else if (this.managedType != null)
                {
                    // If the type has been stored it must be verified that
                    // it is available in the current model

                    ManagedType mt = (TypeMatcher != null) ?
                        TypeMatcher.GetMatchingType(this.managedType, true) : null;

                    if (mt != this.managedType)
                    {
                        typeChanged = true;
                    }

                    this.managedType = mt;
                }

                this.pinnedInstance = instance;

                if (instanceIdsChanged)
                {
                    if (instanceIds != null && instanceIds.Count > 0)
                    {
                        // The list is cloned so later changes by the caller don't reach the
                        // presenter; it is then filtered against the snapshot.
                        this.selectedInstanceIds = instanceIds.Clone();
                    }
                    else
                    {
                        this.selectedInstanceIds = InstanceIdList.Empty;
                    }

                    UpdateSelectedInstanceIds();
                }

                
                // ClearView runs before the events, so handlers see refreshed views and newly
                // started calculations.
                ClearView();

                if (typeChanged)
                {
                    OnManagedTypeChanged(EventArgs.Empty);
                }                

                // Raised on every effective change; the argument tells whether the selected ids
                // changed.
                OnInstancesChanged(new InstanceChangedEventArgs(instanceIdsChanged));
            }
        }

        public InstanceIdList SelectedInstanceIds
        {
            get
            {
                return selectedInstanceIds;
            }
        }

        /// <summary>
        /// The setter accepts only null or a type that TypeMatcher maps to itself. Any change drops
        /// the pinned instance and the selected ids. InstancesChanged is raised only if an instance
        /// was pinned, so clearing ids alone raises no instance event.
        /// </summary>
        public ManagedType ManagedType
        {
            get
            {
                return managedType;
            }
            set
            {
                if (value != managedType)
                {
                    if (value != null)
                    {
                        if (TypeMatcher == null || TypeMatcher.GetMatchingType(value, true) != value)
                        {
                            throw new ArgumentException("The specified type does not exist in the current session.");
                        }
                    }

                    bool hadInstance = pinnedInstance != null;
                    bool hadInstanceIds = selectedInstanceIds.Count != 0;

                    managedType = value;
                    pinnedInstance = null;
                    selectedInstanceIds = InstanceIdList.Empty;

                    ClearView();
                    OnManagedTypeChanged(EventArgs.Empty);

                    if (hadInstance)
                    {
                        OnInstancesChanged(new InstanceChangedEventArgs(hadInstanceIds));
                    }
                }
            }
        }
        
		#endregion

		#region Private Data Members and Events

        private ManagedType managedType;

        /// <summary>
        /// Running reachable-size operation; null when idle or after a successful result.
        /// </summary>
        private AsyncOp<IDictionary<TypeInstanceId, ExtendedSize>> calcSizeOp;
        /// <summary>
        /// Running held-bytes operation; null when idle, skipped for pseudo types, or after a
        /// successful result.
        /// </summary>
        private AsyncOp calcHeldOp;

        /// <summary>
        /// Instance shown by every child view; null when none.
        /// </summary>
        private TypeInstance pinnedInstance;
        /// <summary>
        /// Code here assigns InstanceIdList.Empty rather than null for no ids and reads Count
        /// without a null check.
        /// </summary>
        private InstanceIdList selectedInstanceIds;

        /// <summary>
        /// Deferred text-view and type-instance updates, replayed by HandleAsyncViewUpdates.
        /// </summary>
        private TypeInstance pendingTextViewInstance;
        private TypeInstance pendingTypeInstanceViewInstance;
        /// <summary>
        /// Set when a details refresh was deferred; cleared on replay or by ClearView.
        /// </summary>
        private bool detailsUpdateNeeded;

        /// <summary>
        /// True while subscribed to the heap series UpdateCompleted event.
        /// </summary>
        private bool registerdeDocAsyncUpdate;
        /// <summary>
        /// True while subscribed to the refresh source's auto-update completion.
        /// </summary>
        private bool autoUpdateRegistered;

        private StopwatchEx dominatedBytesTiming;
        private StopwatchEx asyncUpdatesTiming;

        /// <summary>
        /// May be null; most uses check for it first.
        /// </summary>
        private HeapSeries heapSeries;
        private LinkResolver linkResolver;
        private InstanceTextView textView;
        private HeldInstancesPresenter heldInspectorView;
        private ReferencesViewPart referencesViewPart;
        private SizePlotView sizePlotView;
        private InstancePropertiesView instancePropertiesView;
        private CallStackView callStackView;
        private SizeDetailsView sizeDetailsView;

        /// <summary>
        /// Sets filled by the running calculations, owned here until CancelInstanceCalculations or
        /// a completion handler disposes them.
        /// </summary>
        InstanceSet filteredReachableInstances;
        InstanceSet dominatingInstances;
        /// <summary>
        /// Null until the matching calculation succeeds; reset by ClearView.
        /// </summary>
        ExtendedSize? reachableSize;
        ExtendedSize? dominatedSize;

	    #endregion 
    }
}
