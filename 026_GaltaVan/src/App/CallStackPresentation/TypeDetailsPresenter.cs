/*
 * Shows details for either one managed type or one instance filter. Selecting a type clears any
 * stored filter, and selecting a filter clears any stored type. SelectType and SetFilter go
 * through InternalShowInstancesForType and InternalShowInstancesForFilter. These compare the
 * request and its provider collection with the stored ones, cancel pending retrievals, and pass
 * the resulting comparison info to InternalSetTypeInstancesMethod, which stores it, updates the
 * comparison mode and raises StateChanged. A filter with no cached comparison is computed in the
 * background through Profiler.ExecuteAsync, and its progress is exposed to callers as an AsyncOp.
 * Selections in the instances, root paths and call stacks views are kept in step through a
 * nullable sync source and a selection updater that silences selection events the presenter raises
 * itself.
 */
namespace App.CallStackPresentation {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;

    using ProfilerCore;
    using GaltaVan.Collections;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Presenters;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Threading;

    /// <summary>
    /// Presenter for the type details view.
    /// </summary>
    internal sealed partial class TypeDetailsPresenter : PresenterBase, IPresenterHost, IPresenterEvents, IDisposable {

        private static readonly GaltaVan.Diagnostics.ILogger Logger =
            GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenter");

        /// <summary>
        /// Raised through OnAsyncChanged by NotifyChanged after the shown type or filter changes;
        /// StateChanged, in contrast, is raised directly by RaiseChanged.
        /// </summary>
        public event EventHandler Changed;

        public event EventHandler StateChanged;

        /// <summary>
        /// Syncs the other views to the root paths first, then marks root paths as the sync source,
        /// so SetSyncSource disables the root paths sync action and re-evaluates the call stacks
        /// one.
        /// </summary>
        private void OnSyncRootPaths(object sender, EventArgs e) {
            SyncRootPaths();
            SetSyncSource(SyncSource.RootPaths);
        }

        /// <summary>
        /// Passing false to SyncCallStacks is the same argument used by every other caller in this
        /// file; the call stacks view then becomes the sync source.
        /// </summary>
        private void OnSyncCallStacks(object sender, EventArgs e) {
            SyncCallStacks(false);
            SetSyncSource(SyncSource.CallStacks);
        }

        /// <summary>
        /// Instance selections are ignored while m_instancesSource is null, so nothing is shown
        /// before an instances source exists.
        /// </summary>
        private void OnInstancesSelected(object sender, InstancesEventArgs<TypeInstanceId> e) {
            if (m_instancesSource != null) {
                ShowSelectedInstances(e);
            }
        }

        /// <summary>
        /// Only links that resolve to a ManagedType are handled; any other link leaves e.Handled
        /// false so it can be processed elsewhere.
        /// </summary>
        private void OnLinkClicked(object sender, LinkEventArgs e) {
            ManagedType owner = m_detailsBrowser.GetLinkFromUri(e.Uri) as ManagedType;
            if (owner != null) {
                Context.ShowType(owner, true, true);
                e.Handled = true;
            }
        }

        private void NotifyChanged() {
            this.OnAsyncChanged(Changed, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the selection before copying the session's capabilities, so no type or filter
        /// from the previous session stays selected.
        /// </summary>
        protected internal override void SessionChanged() {
            SelectType(null, null);
            m_callStacksView.ShowHeapUtilization = this.ShowHeapUtilization;
            m_actions.HasComparisonCallStacks = this.Profiler.HasComparisonCallStacks;
        }

        protected internal override void PreferencesChanged() {
            base.PreferencesChanged();

            // When GC handle identification is switched off while a handle pseudo type is shown,
            // the type is cleared. The stored provider list is passed back by reference, so the
            // reference check in InternalShowInstancesForType sees no provider change and keeps
            // that list unchanged.
            if (!Context.Preferences.GetProfilerPreferences().EnableGCHandleIdentification
                    && this.m_currentType != null && this.m_currentType.IsGCHandlePseudoType) {
                // m_currentType is a pseudotype and if possible show all types instead.
                SelectType(null, m_lastTypesInstancesProviders);
            }
        }

        protected internal override void PresenterSettingsChanged(
                PropertyChangedEventArgs e) {
            base.PresenterSettingsChanged(e);

            // Presenter settings can change what the history plot retrieves, so its retriever is
            // rebuilt on every settings change.
            InitializeHistoryPlotRetriever();
        }

        protected internal override void RefreshResults() {
            base.RefreshResults();

            if (m_currentFilter != null && m_currentFilter.RequiresAnalysisResult) {
                // Filters may depend on analysis, so need to reload even if filter hasn't changed
                InternalShowInstancesForFilter(m_currentFilter, m_lastInstancesProviders, true);
                // Returning here skips the history plot and analysis issue reload below, leaving
                // the forced filter reload as the only refresh on this path.
                return;
            }

            InitializeHistoryPlotRetriever();
            LoadAnalysisIssues();
        }

        protected internal override void OnDetached() {
            base.OnDetached();
        }

        /// <summary>
        /// Setting the property passes no provider collection; it is then compared as a collection
        /// of zero providers.
        /// </summary>
        public TypeInstancesFilterDefinition Filter {
            get { return m_currentFilter; }
            set { SetFilter(value, null); }
        }

        public ManagedType SelectedType {
            get { return m_currentType; }
            set { SelectType(value, null); }
        }

        /// <summary>
        /// An explicit filter takes precedence. With only a type selected, the filter behind its
        /// comparison info is returned, and null is returned when neither is available.
        /// </summary>
        public TypeInstancesFilterDefinition CurrentFilterDefinition {
            get {
                if (m_currentFilter != null) {
                    return m_currentFilter;
                } else if (m_currentType != null && m_comparedType != null) {
                    return m_comparedType.Filter.Definition;
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns an AsyncOp that finishes once the filter's instances are shown. Provider lists
        /// count as changed only when their counts differ or a stored item is missing from the new
        /// list. For example, stored [A, B] against new [B, A] is unchanged, while [A, C] and [A]
        /// are both changed. A null list against an empty stored list gives zero loop iterations
        /// and no change, so rawProviders is never dereferenced when it is null.
        /// </summary>
        private AsyncOp InternalShowInstancesForFilter(
                TypeInstancesFilterDefinition rawFilterDefintion,
                ICollection<TypeInstancesFilterDefinition> rawProviders,
                bool forceReload) {
            bool providersDiff = false;
            int newProvidersCount = (rawProviders != null) ? rawProviders.Count : 0;
            if (!object.ReferenceEquals(rawProviders, m_lastInstancesProviders)) {
                if (newProvidersCount == m_lastInstancesProviders.Count) {
                    for (int i = 0; i < m_lastInstancesProviders.Count; i++) {
                        if (!rawProviders.Contains(m_lastInstancesProviders[i])) {
                            providersDiff = true;
                            break;
                        }
                    }
                } else {
                    providersDiff = true;
                }
            }

            if (m_currentType != null || m_lastTypesInstancesProviders.Count > 0) {
                // m_currentType is no longer valid
                m_currentType = null;
                m_lastTypesInstancesProviders = ArrayUtilities<ManagedType>.EmptyCollection;
                // Forcing a reload makes a switch from type view to filter view rebuild the
                // display even when the filter reference equals the stored one.
                forceReload = true;
            }

            // The worker's ActiveOperation is what the caller receives; every branch below
            // finishes it, either at once or from the async callback.
            ManualAsyncWorker worker = new ManualAsyncWorker();
            if (!ReferenceEquals(rawFilterDefintion, m_currentFilter) || providersDiff || forceReload) {
                // Retrievals for the previous selection are cancelled before the new filter is
                // stored, so at most one instance retrieval and one loader are pending.
                CancelRetrievers();
                m_currentFilter = rawFilterDefintion;
                if (providersDiff) {
                    m_lastInstancesProviders = NormalizeFilters(rawProviders);
                }

                // Filters that cover a single type use the single type layout; all other filters,
                // including null, use the instances layout.
                ComparisonMode viewMode = ComparisonMode.Instances;
                if (rawFilterDefintion != null && rawFilterDefintion.IsSingleType) {
                    viewMode = ComparisonMode.SingleType;
                }

                // Finishes the caller's operation with success after showing the result, with the
                // operation's error, or with an OperationCanceledException when there is neither a
                // result nor an error.
                AsyncCallback<ComparedFilterInfo> callback = delegate(AsyncOp<ComparedFilterInfo> op) {
                    if (op.HasResult) {
                        this.InternalSetTypeInstancesMethod(op.Result, null, viewMode);
                        worker.NotifyFinished(new AsyncResult());
                    } else if (op.Error != null) {
                        worker.NotifyFinished(new AsyncResult(op.Error));
                    } else {
                        worker.NotifyFinished(new AsyncResult(new OperationCanceledException()));
                    }
                };

                // Asks the profiler for an existing comparison of this filter; null means it has
                // to be computed.
                ComparedFilterInfo filterInfo
                        = (rawFilterDefintion != null) ? this.Profiler.GetComparedFilter(rawFilterDefintion) : null;

                if (filterInfo == null && rawFilterDefintion != null) {
                    // Show empty tab and load instances asynchronously.
                    this.InternalSetTypeInstancesMethod(null, null, ComparisonMode.Instances);
                    m_instancesRetrieverOp = this.Profiler.ExecuteAsync<ComparedFilterInfo>(
                            null,
                            new AsyncWorkerMethodInvoker<ComparedFilterInfo>(delegate(AsyncWorkerBase w) {
                                return this.Profiler.CompareFilter(rawFilterDefintion, w);
                            }),
                            callback);
                    // The analysis actions receive the same operation so their state can follow
                    // the background comparison.
                    m_analysisActions.OpInstances = m_instancesRetrieverOp;
                } else {
                    this.InternalSetTypeInstancesMethod(filterInfo, null, viewMode);
                }

                NotifyChanged();
                // CancelRetrievers set m_instancesRetrieverOp to null at the top of this branch,
                // so it is non-null only when the background path above started a comparison.
                // Otherwise the worker is finished here.
                if (m_instancesRetrieverOp == null) {
                    worker.NotifyFinished(new AsyncResult());
                }
            } else {
                // Nothing differs from what is already shown, so the returned operation completes
                // at once.
                worker.NotifyFinished(new AsyncResult());
            }

            return worker.ActiveOperation;
        }

        public AsyncOp SetFilter(
                TypeInstancesFilterDefinition rawFilterDefintion, ICollection<TypeInstancesFilterDefinition> rawProviders) {
            return InternalShowInstancesForFilter(rawFilterDefintion, rawProviders, false);
        }

        public ComparedTypeInfo TypeInfo {
            get { return m_comparedType; }
        }

        /// <summary>
        /// Cancels and forgets both the instance retrieval and the instance loader operations;
        /// later calls can then test them against null.
        /// </summary>
        private void CancelRetrievers() {
            if (m_instancesRetrieverOp != null) {
                m_instancesRetrieverOp.Cancel();
                m_instancesRetrieverOp = null;
            }

            if (m_instancesLoaderOp != null) {
                m_instancesLoaderOp.Cancel();
                m_instancesLoaderOp = null;
            }
        }

        /// <summary>
        /// Mirrors InternalShowInstancesForFilter for a managed type, with the same provider
        /// comparison rules, but builds the comparison synchronously and returns nothing.
        /// </summary>
        private void InternalShowInstancesForType(
                ManagedType rawType, ICollection<ManagedType> rawProviders, bool forceReload) {
            bool providersDiff = false;
            int newProvidersCount = (rawProviders != null) ? rawProviders.Count : 0;
            if (!object.ReferenceEquals(rawProviders, m_lastTypesInstancesProviders)) {
                if (newProvidersCount == m_lastTypesInstancesProviders.Count) {
                    for (int i = 0; i < m_lastTypesInstancesProviders.Count; i++) {
                        if (!rawProviders.Contains(m_lastTypesInstancesProviders[i])) {
                            providersDiff = true;
                            break;
                        }
                    }
                } else {
                    providersDiff = true;
                }
            }

            if (m_currentFilter != null || m_lastInstancesProviders.Count > 0) {
                // m_currentFilter is no longer valid
                m_currentFilter = null;
                m_lastInstancesProviders = ArrayUtilities<TypeInstancesFilterDefinition>.EmptyCollection;
                // Forcing a reload makes a switch from filter view to type view rebuild the
                // display even when the type reference is unchanged.
                forceReload = true;
            }

            if (!object.ReferenceEquals(rawType, m_currentType) || providersDiff || forceReload) {
                CancelRetrievers();
                m_currentType = rawType;
                if (providersDiff) {
                    m_lastTypesInstancesProviders = NormalizeTypes(rawProviders);
                }

                // rawType may be null here when the selection is cleared; it is passed to
                // CreateComparedType as is.
                ComparedSingleTypeInfo comparedType = this.Profiler.CreateComparedType(rawType);
                ComparisonMode viewMode = ComparisonMode.SingleType;
                // A GC handle pseudo type is checked before the array test, so it always gets the
                // GC handles layout. Arrays get the arrays layout, and anything else, including
                // null, gets the single type layout.
                if (rawType != null) {
                    if (rawType.IsGCHandlePseudoType) {
                        viewMode = ComparisonMode.GCHandles;
                    } else if (rawType.IsArray) {
                        viewMode = ComparisonMode.Arrays;
                    }
                }

                this.InternalSetTypeInstancesMethod(comparedType, null, viewMode);

                NotifyChanged();
            }
        }

        public void SelectType(
                ManagedType rawType, ICollection<ManagedType> rawProviders) {
            InternalShowInstancesForType(rawType, rawProviders, false);
        }

        public ReadOnlyCollection<ManagedType> SelectedTypes {
            get { return m_lastTypesInstancesProviders; }
        }

        public ReadOnlyCollection<TypeInstancesFilterDefinition> SelectedFilters {
            get { return m_lastInstancesProviders; }
        }

        /// <summary>
        /// Resolves each type against the current session through ResolveType. Types that do not
        /// resolve are dropped, as are GC handle pseudo types while handle identification is
        /// disabled. For example, [A, unresolvable X, handle H] with handles disabled gives
        /// [resolved A]. When nothing is dropped, the incoming collection is wrapped instead of the
        /// resolved list, and null becomes the shared empty collection.
        /// </summary>
        private ReadOnlyCollection<ManagedType> NormalizeTypes(ICollection<ManagedType> types) {
            if (types == null) {
                return ArrayUtilities<ManagedType>.EmptyCollection;
            }

            bool modified = false;
            List<ManagedType> resolvedTypes = new List<ManagedType>(types.Count);
            bool gcHandlesEnabled = Context.Preferences.GetProfilerPreferences().EnableGCHandleIdentification;
            foreach (ManagedType type in types) {
                ManagedType resolvedType = ResolveType(type);
                if (resolvedType != null) {
                    if (!gcHandlesEnabled && resolvedType.IsGCHandlePseudoType) {
                        modified = true;
                    } else {
                        resolvedTypes.Add(resolvedType);
                    }
                } else {
                    modified = true;
                }
            }

            if (modified) {
                return ReadOnlyCollections.FromList<ManagedType>(resolvedTypes);
            }

            return ReadOnlyCollections.Create<ManagedType>(types, false);
        }

        /// <summary>
        /// Filters are not resolved or checked; the incoming collection is only wrapped as read
        /// only.
        /// </summary>
        private ReadOnlyCollection<TypeInstancesFilterDefinition> NormalizeFilters(
                ICollection<TypeInstancesFilterDefinition> filters) {
            return ReadOnlyCollections.Create<TypeInstancesFilterDefinition>(filters, false);
        }

        public IDetailsView DetailsView {
            get { return m_callStacksView; }
        }

        IInstanceHost IPresenterHost.GetInstanceView() {
            return m_instancesPresenter;
        }

        public TypeDetailsPresenterSettings Settings {
            get { return m_settings; }
        }

        internal InstancesPresenter InstanceView {
            get { return m_instancesPresenter; }
        }

        internal TypeRootPathsBrowser RootPathsBrowser {
            get { return m_rootPathsBrowser; }
        }

        /// <summary>
        /// Records both the type and the filter sides with their provider lists; RestoreViewState
        /// uses whichever side is set, preferring the type.
        /// </summary>
        public override PresenterViewState CaptureViewState() {
            TypeDetailsViewState state = new TypeDetailsViewState();
            state.Type = SelectedType;
            state.Types = this.SelectedTypes;
            state.Filter = Filter;
            state.Filters = SelectedFilters;
            state.SelectedRootPath = m_rootPathsBrowser.SelectedEntry;
            state.RootPathsSettings = m_rootPathsBrowser.Settings.Clone();
            state.RootPathsHideZeroSortStacks = m_rootPathsBrowser.HideZeroSortStacks;
            state.RootPathsSortField = m_rootPathsBrowser.CurrentSortField;
            state.CallStacksSelectedIndex = m_callStacksView.SelectedIndex;
            state.CallStacksHideZeroSortStacks = m_callStacksView.HideZeroSortStacks;
            state.CallStacksShowAllocations = m_callStacksView.ShowAllocationCallStacks;
            state.CallStacksSortField = m_callStacksView.CurrentSortField;
            return state;
        }

        /// <summary>
        /// Throws ArgumentException for any state that is not a TypeDetailsViewState, including
        /// null. A saved type is resolved against the current session first and the selection is
        /// cleared if it no longer exists; a saved filter is restored only when no type was saved.
        /// </summary>
        public override void RestoreViewState(PresenterViewState viewState) {
            TypeDetailsViewState state = viewState as TypeDetailsViewState;
            if (state == null) {
                throw new ArgumentException("Invalid viewState", "viewState");
            }

            if (state.Type != null) {
                ManagedType type = ResolveType(state.Type);
                if (type != null) {
                    SelectType(type, state.Types);
                } else {
                    SelectType(null, null);
                }
            } else if (state.Filter != null) {
                SetFilter(state.Filter, state.Filters);
            } else {
                SelectType(null, null);
            }

            // The try/finally guarantees EndUpdate runs even when assigning the saved settings
            // throws, so the browser is not left in update mode.
            m_rootPathsBrowser.BeginUpdate();
            try {
                m_rootPathsBrowser.Settings.Assign(state.RootPathsSettings);
                m_rootPathsBrowser.HideZeroSortStacks = state.RootPathsHideZeroSortStacks;
                m_rootPathsBrowser.CurrentSortField = state.RootPathsSortField;
            } finally {
                m_rootPathsBrowser.EndUpdate();
            }

            m_callStacksView.BeginUpdate();
            m_callStacksView.CurrentSortField = state.CallStacksSortField;
            m_callStacksView.HideZeroSortStacks = state.CallStacksHideZeroSortStacks;
            m_callStacksView.ShowAllocationCallStacks = state.CallStacksShowAllocations;
            m_callStacksView.EndUpdate();
            // The selected index is applied only after EndUpdate, once the restored sort field and
            // zero stack setting are in place.
            m_callStacksView.SelectedIndex = state.CallStacksSelectedIndex;
        }

        /// <summary>
        /// Enables the sync action of each view that is not the current source, has a selected
        /// entry and is not retrieving entries. For example, with source RootPaths the root paths
        /// action is disabled and the call stacks action is enabled only if a call stack is
        /// selected and the view is idle.
        /// </summary>
        private void SetSyncSource(SyncSource source) {
            m_syncSource = source;
            m_actions.SyncCallStacksEnabled = source != SyncSource.CallStacks
                    && m_callStacksView.SelectedEntry != null && !m_callStacksView.RetrievingEntries;
            m_actions.SyncRootPathsEnabled = source != SyncSource.RootPaths
                    && m_rootPathsBrowser.SelectedEntry != null && !m_rootPathsBrowser.RetrievingEntries;
        }

        /// <summary>
        /// The selection updater makes the root paths selection change raised here skip syncing.
        /// While entries are still being retrieved, the selection and status are cleared rather
        /// than searched.
        /// </summary>
        private void SelectRootPathForInstances(IEnumerable<TypeInstanceId> instances) {
            using (m_selectionUpdater.BeginUpdate()) {
                if (m_rootPathsBrowser.RetrievingEntries) {
                    m_actions.RootPathStatusText = null;
                    m_rootPathsBrowser.SelectedEntry = null;
                } else {
                    TypeRootPathInfo rootPath;
                    SelectionMatch match = FindRootPath(instances, out rootPath);
                    string statusText = null;
                    switch (match) {
                        case SelectionMatch.NotFound:
                            statusText = Strings.RootPathNotFound;
                            break;
                        case SelectionMatch.Multiple:
                            statusText = Strings.MultipleRootPaths;
                            break;
                        case SelectionMatch.None:
                        case SelectionMatch.Found:
                            statusText = null;
                            break;
                    }

                    m_actions.RootPathStatusText = statusText;
                    // None means the instance set was empty; in that case the current root path
                    // selection is kept as it is.
                    if (match != SelectionMatch.None) {
                        m_rootPathsBrowser.SelectedEntry = rootPath;
                    }
                }
            }
        }

        /// <summary>
        /// Unavailable, NotFound and Multiple each set a status message; every result except None
        /// replaces the call stack selection with the found entry.
        /// </summary>
        private void SelectCallStackForInstances(IEnumerable<TypeInstanceId> instances) {
            using (m_selectionUpdater.BeginUpdate()) {
                ComparedInstanceSetCallStack callStack;
                SelectionMatch match = FindCallStack(instances, out callStack);
                switch (match) {
                    case SelectionMatch.Unavailable:
                        m_actions.CallStackStatusText = Strings.NoCallStacks;
                        break;
                    case SelectionMatch.NotFound:
                        m_actions.CallStackStatusText = Strings.CallStackNotFound;
                        break;
                    case SelectionMatch.Multiple:
                        m_actions.CallStackStatusText = Strings.MultipleCallStacks;
                        break;
                    case SelectionMatch.None:
                    case SelectionMatch.Found:
                        m_actions.CallStackStatusText = null;
                        break;
                }

                if (match != SelectionMatch.None) {
                    m_callStacksView.SelectedEntry = callStack;
                }
            }
        }

        /// <summary>
        /// Returns None for an empty instance set, and Found only when every instance lies on the
        /// same root path object. For example, i1 and i2 both on path P give Found with P; i2 on Q
        /// gives Multiple; i2 on no path gives NotFound. The last two stop early and return a null
        /// path.
        /// </summary>
        private SelectionMatch FindRootPath(IEnumerable<TypeInstanceId> instances, out TypeRootPathInfo rootPath) {
            rootPath = null;
            SelectionMatch match = SelectionMatch.None;
            foreach (TypeInstanceId instanceId in instances) {
                if (match == SelectionMatch.None) {
                    match = SelectionMatch.Found;
                }

                TypeRootPathInfo instanceRootPath = m_rootPathsBrowser.FindRootPathWithInstance(instanceId);
                if (instanceRootPath == null) {
                    match = SelectionMatch.NotFound;
                    rootPath = null;
                    break;
                }

                if (rootPath == null) {
                    rootPath = instanceRootPath;
                } else if (!object.ReferenceEquals(rootPath, instanceRootPath)) {
                    match = SelectionMatch.Multiple;
                    rootPath = null;
                    break;
                }
            }

            return match;
        }

        /// <summary>
        /// Every display change passes through here: it stores the comparison info and status text,
        /// switches the layout for the mode, then raises StateChanged synchronously.
        /// </summary>
        private void InternalSetTypeInstancesMethod(ComparedTypeInfo typeInfo, string statusText, ComparisonMode mode) {
            m_comparedType = typeInfo;
            m_statusText = statusText;
            UpdateComparisonMode(mode);
            RaiseChanged(EventArgs.Empty);
        }

        protected void RaiseChanged(EventArgs e) {
            if (this.StateChanged != null) {
                this.StateChanged(this, e);
            }
        }

        /// <summary>
        /// The TypeName row is added only while a filter is shown. The block ends with two
        /// separators in a row.
        /// </summary>
        private void WriteTypeRows(RowWriter writer) {
            if (m_currentFilter != null) {
                writer.AddRow("TypeName");
                writer.AddSeparator();
            }

            writer.AddRow("Assembly");
            writer.AddSeparator();
            writer.AddRow("Hierarchy");
            writer.AddSeparator();
            writer.AddSeparator();
        }

        /// <summary>
        /// The four summary counts go to summaryWriter and everything else to detailsWriter.
        /// Optional sections depend on ShowInstanceChanges, ShowAllocations, IsDisposeInfoAvailable
        /// and ShowHeapUtilization. The two-argument AddRow calls pass an explicit label ahead of
        /// the property name.
        /// </summary>
        private void WriteSummaryRows(RowWriter summaryWriter, RowWriter detailsWriter) {
            summaryWriter.AddRow("LiveInstancesCount");
            summaryWriter.AddRow("DeltaLiveInstancesCount");
            summaryWriter.AddRow("MemoryLeakInstancesCount");
            summaryWriter.AddRow("DeltaMemoryLeakInstancesCount");
            WriteTypeRows(detailsWriter);
            if (this.ShowInstanceChanges) {
                detailsWriter.AddRow("NewLiveInstancesCount");
                detailsWriter.AddRow("RemovedLiveInstancesCount");
                detailsWriter.AddSeparator();
            }

            detailsWriter.AddRow("LiveBytesCount");
            detailsWriter.AddRow("DeltaLiveBytesCount");
            detailsWriter.AddRow("HeldBytesCount");
            if (this.ShowAllocations) {
                detailsWriter.AddRow("AllocatedInstancesCount");
                detailsWriter.AddRow("AllocatedBytesCount");
                detailsWriter.AddSeparator();
            }

            detailsWriter.AddRow("HeldInstancesCount");
            detailsWriter.AddRow("MaxSize");
            detailsWriter.AddRow("MinSize");
            detailsWriter.AddSeparator();
            if (IsDisposeInfoAvailable) {
                detailsWriter.AddRow("DisposedInstancesCount");
                detailsWriter.AddRow("DeltaDisposedInstancesCount");
                detailsWriter.AddSeparator();
                detailsWriter.AddRow("NewDisposedInstancesCount");
                detailsWriter.AddRow("RemovedDisposedInstancesCount");
                detailsWriter.AddRow("UndisposedInstancesCount");
                detailsWriter.AddRow("DeltaUndisposedInstancesCount");
                detailsWriter.AddSeparator();
            }

            if (this.ShowHeapUtilization) {
                detailsWriter.AddRow("Gen0AllocsCount");
                detailsWriter.AddRow("Gen #1", "Gen1AllocsCount");
                detailsWriter.AddRow("Gen #2", "Gen2AllocsCount");
                detailsWriter.AddRow("Large heap", "LargeAllocsCount");
                detailsWriter.AddSeparator();
                detailsWriter.AddRow("UnreachableInstancesCount");
                detailsWriter.AddRow("UnreachableBytesCount");
                detailsWriter.AddSeparator();
            }
        }

        /// <summary>
        /// Like the availability properties after it, except dispose, a missing comparison counts
        /// as available. A non-null m_comparedType has to be a ComparedInstanceSetInfo, or the cast
        /// throws InvalidCastException.
        /// </summary>
        private bool IsAllocationInfoAvailable {
            get {
                return this.ShowAllocations
                        && (m_comparedType == null || ((ComparedInstanceSetInfo)m_comparedType).HasAllocationInfo);
            }
        }

        private bool IsInstanceChangesAvailable {
            get {
                return this.ShowInstanceChanges
                        && (m_comparedType == null || ((ComparedInstanceSetInfo)m_comparedType).HasInstancesInfo);
            }
        }

        private bool IsHeldInfoAvailable {
            get {
                return this.ShowInstanceChanges
                        && (m_comparedType == null || ((ComparedInstanceSetInfo)m_comparedType).HasInstancesInfo);
            }
        }

        private bool IsSizeInfoAvailable {
            get {
                return this.ShowInstanceChanges
                        && (m_comparedType == null || ((ComparedInstanceSetInfo)m_comparedType).HasInstancesInfo);
            }
        }

        private bool IsInstancesInfoAvailable {
            get {
                return m_comparedType == null || ((ComparedInstanceSetInfo)m_comparedType).HasInstancesInfo;
            }
        }

        /// <summary>
        /// Unlike the other availability checks, a missing comparison makes dispose info
        /// unavailable. It also requires the comparison to carry dispose data, dispose info to be
        /// shown, and dispose tracking to be enabled.
        /// </summary>
        private bool IsDisposeInfoAvailable {
            get {
                return m_comparedType != null && m_comparedType.HasDisposeInfo && ShowDisposeInfo && DisposeTrackingEnabled;
            }
        }

        private bool IsHeapUtilizationAvailable {
            get {
                return this.ShowHeapUtilization
                        && (m_comparedType == null || ((ComparedInstanceSetInfo)m_comparedType).HasAllocationInfo);
            }
        }

        /// <summary>
        /// Cancels any pending issue load and clears the issues view before starting a new one. The
        /// type and filter are copied into locals so the background call uses the selection made
        /// when it started; a selected type takes precedence over the comparison's filter. Nothing
        /// loads without both an analysis result and a comparison.
        /// </summary>
        private void LoadAnalysisIssues() {
            if (m_analysisIssuesOp != null) {
                m_analysisIssuesOp.Cancel();
                m_analysisIssuesOp = null;
            }

            m_issuesView.SetIssues(null);
            var analysisResult = Context.AnalysisResult;
            if (analysisResult != null && m_comparedType != null) {
                ManagedType type = m_currentType;
                var filter = m_comparedType.Filter;
                m_analysisIssuesOp = this.Profiler.ExecuteAsync<FoundAnalysisIssue[]>(
                        null,
                        new AsyncWorkerMethodInvoker<FoundAnalysisIssue[]>(delegate(AsyncWorkerBase w) {
                            if (type != null) {
                                return analysisResult.GetTypeIssues(type);
                            }

                            return analysisResult.GetFilterIssues(filter);
                        }),
                        new AsyncCallback<FoundAnalysisIssue[]>(OnAnalysisIssuesRetrieved));
            }
        }

        /// <summary>
        /// Removes the action handlers and disposes the plot presenter and call stacks view, each
        /// only when it is non-null.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            m_viewSubscriptions.Dispose();
            m_actions.ShowRootPathInstancesClick -= OnShowRootPathInstances;
            m_actions.ShowCallStackInstancesClick -= OnShowCallStackInstances;
            m_actions.ShowDerivedInstancesClick -= OnShowDerivedInstances;
            m_actions.ShowFilterClick -= OnShowFilter;
            if (m_plotPresenter != null) {
                m_plotPresenter.Dispose();
            }

            if (m_callStacksView != null) {
                m_callStacksView.Dispose();
            }
        }

        /// <summary>
        /// Opens a filter for instances derived from the selected type; the true argument is passed
        /// unchanged to DerivedFromInstancesFilter. Nothing happens without a selected type.
        /// </summary>
        private void OnShowDerivedInstances(object sender, EventArgs e) {
            ManagedType type = SelectedType;
            if (type != null) {
                DerivedFromInstancesFilter filter = new DerivedFromInstancesFilter(type, true);
                Context.ShowFilter(filter, true, true);
            }
        }

        private void OnShowFilter(object sender, EventArgs e) {
            if (m_currentFilter != null) {
                Context.OpenFilter(m_currentFilter);
            }
        }

        private void OnShowCallStackInstances(object sender, EventArgs e) {
            ComparedInstanceSetCallStack callStack = m_callStacksView.SelectedEntry;
            if (callStack != null) {
                // The call stacks view's current mode, allocation or other stacks, decides which
                // instances are shown.
                ShowCallStackInstances(callStack.CallStack, m_callStacksView.ShowAllocationCallStacks);
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void OnShowRootPathInstances(object sender, EventArgs e) {
            TypeRootPathInfo rootPath = m_rootPathsBrowser.SelectedEntry;
            if (rootPath != null) {
                ShowRootPathInstances(rootPath);
            }
        }

        /// <summary>
        /// A change in call stack entries triggers a resync only when the call stacks view is the
        /// sync source.
        /// </summary>
        private void OnCallStacksEntriesChanged(object sender, EventArgs e) {
            if (m_syncSource == SyncSource.CallStacks) {
                Resync();
            }
        }

        /// <summary>
        /// Other entry changes trigger a resync only while no sync source is chosen yet; Resync
        /// then picks one from the active views.
        /// </summary>
        private void OnEntriesChanged(object sender, EventArgs e) {
            if (!m_syncSource.HasValue) {
                Resync();
            }
        }

        private void OnCallStackSelectionChanged(object sender, EventArgs e) {
            // Selections made by the presenter itself run inside the selection updater and are
            // skipped here, as are selections while the view is inactive. The selected state is
            // updated in every case.
            if (!m_selectionUpdater.IsUpdating && m_callStacksView.IsActive) {
                SyncCallStacks(false);
                SetSyncSource(SyncSource.CallStacks);
            }

            ComparedInstanceSetCallStack callStack = m_callStacksView.SelectedEntry;
            m_actions.CallStackSelected = callStack != null;
        }

        /// <summary>
        /// The requested entry is selected inside the updater so OnCallStackSelectionChanged does
        /// not sync again; one Resync follows. The request is marked handled even when call stacks
        /// are not the source.
        /// </summary>
        private void OnCallStackRequested(object sender, ICallStackRequestArgs<ComparedInstanceSetCallStack> e) {
            using (m_selectionUpdater.BeginUpdate()) {
                if (m_syncSource == SyncSource.CallStacks) {
                    m_callStacksView.SelectedEntry = e.GetEntry();
                }
            }

            if (m_syncSource == SyncSource.CallStacks) {
                Resync();
            }

            e.SetHandled(true);
        }

        /// <summary>
        /// With no source yet, the first active view in the order instances, root paths, call
        /// stacks becomes the source. When none is active, nothing is synced and the source stays
        /// unset.
        /// </summary>
        private void Resync() {
            if (!m_syncSource.HasValue) {
                if (m_instancesPresenter.IsActive) {
                    m_syncSource = SyncSource.Instances;
                } else if (m_rootPathsBrowser.IsActive) {
                    m_syncSource = SyncSource.RootPaths;
                } else if (m_callStacksView.IsActive) {
                    m_syncSource = SyncSource.CallStacks;
                }
            }

            if (m_syncSource.HasValue) {
                switch (m_syncSource.Value) {
                    case SyncSource.CallStacks:
                        SyncCallStacks(false);
                        break;
                    case SyncSource.Instances:
                        SyncInstances();
                        break;
                    case SyncSource.RootPaths:
                        SyncRootPaths();
                        break;
                }

                SetSyncSource(m_syncSource.Value);
            }
        }

        /// <summary>
        /// Root path selections made inside the selection updater are skipped; the selected state
        /// is updated either way.
        /// </summary>
        private void OnRootPathSelectionChanged(object sender, EventArgs e) {
            if (!m_selectionUpdater.IsUpdating) {
                SyncRootPaths();
                SetSyncSource(SyncSource.RootPaths);
            }

            TypeRootPathInfo rootPath = m_rootPathsBrowser.SelectedEntry;
            m_actions.RootPathSelected = rootPath != null;
        }

        /// <summary>
        /// Same pattern as OnCallStackRequested, for the root paths browser.
        /// </summary>
        private void OnRootPathRequested(object sender, ICallStackRequestArgs<TypeRootPathInfo> e) {
            using (m_selectionUpdater.BeginUpdate()) {
                if (m_syncSource == SyncSource.RootPaths) {
                    m_rootPathsBrowser.SelectedEntry = e.GetEntry();
                }
            }

            if (m_syncSource == SyncSource.RootPaths) {
                Resync();
            }

            e.SetHandled(true);
        }

        /// <summary>
        /// Instance selections made by the presenter itself are ignored; any other selection makes
        /// the instances view the sync source.
        /// </summary>
        private void OnInstanceSelectionChanged(object sender, EventArgs e) {
            if (m_selectionUpdater.IsUpdating) {
                return;
            }

            SyncInstances();
            SetSyncSource(SyncSource.Instances);
        }

        /// <summary>
        /// Results from operations other than the current one are dropped, so a cancelled or
        /// replaced load cannot overwrite newer issues. A finished operation without a result
        /// leaves the view empty.
        /// </summary>
        private void OnAnalysisIssuesRetrieved(AsyncOp<FoundAnalysisIssue[]> op) {
            if (object.ReferenceEquals(op, m_analysisIssuesOp)) {
                m_analysisIssuesOp = null;
                if (op.HasResult) {
                    m_issuesView.SetIssues(op.Result);
                }
            }
        }

        /// <summary>
        /// Passes every formatting request unchanged to IssueFormatterBase.
        /// </summary>
        private sealed class IssueDetailsFormatter : IssueFormatterBase {
            internal IssueDetailsFormatter(IPresenterContext context)
                    : base(context) {
            }

            public override IssueFormatResult FormatIssue(
                    IssueDetailsLevel detailsLevel, IssueLink issueLink,
                    bool filterDerivedFrom, IFormatProvider formatProvider) {
                return base.FormatIssue(detailsLevel, issueLink, filterDerivedFrom, formatProvider);
            }
        }

        /// <summary>
        /// Formats cells of the type details rows for one comparison info. Assembly, TypeName,
        /// Hierarchy, allocation, generation, array usage and held values get special handling; any
        /// other property falls through to RowWriter.
        /// </summary>
        internal sealed class TypeDetailsFormatter : RowWriter {
            public TypeDetailsFormatter(
                    ProfilerSession profilerSession, ComparedTypeInfo displayItem,
                    TimeSpan duration, LinkMapper linkMapper,
                    bool sizeValuesApplicaple, bool hasDisposeInfo)
                    : base(displayItem, duration, sizeValuesApplicaple, hasDisposeInfo) {
                m_profilerSession = profilerSession;
                m_typeInfo = displayItem;
                m_linkMapper = linkMapper;
            }

            /// <summary>
            /// Gives readable labels to the properties this formatter adds; any other name keeps
            /// the base label.
            /// </summary>
            protected override string MapColumnLabel(string propertyName) {
                switch (propertyName) {
                    case "Assembly":
                        return "Assembly";
                    case "Hierarchy":
                        return "Derived from";
                    case "ArrayUsage":
                        return "Array usage";
                }

                return base.MapColumnLabel(propertyName);
            }

            protected override FormattedText FormatCell(
                    string propertyName, CultureInfo formatProvider) {
                // Without comparison info, every cell shows a question mark.
                if (m_typeInfo == null) {
                    return FormattedText.FromPlain("?");
                }

                switch (propertyName) {
                    // A single shared assembly shows its full name. Any type without an assembly
                    // gives the empty collection text, and two differing assemblies give the
                    // multiple values text. For example, types from assemblies X, X, Y give
                    // multiple values, and no types at all give the empty text.
                    case "Assembly":
                        ManagedAssembly assembly = null;
                        foreach (ManagedType type in m_typeInfo.Types) {
                            if (type.Assembly == null) {
                                return FormattedText.FromPlain(Strings.EmptyCollectionText);
                            } else if (assembly == null) {
                                assembly = type.Assembly;
                            } else if (assembly != type.Assembly) {
                                return FormattedText.FromPlain(Strings.MultipleValuesText);
                            }
                        }

                        return FormattedText.FromPlain((assembly != null) ? assembly.FullName : Strings.EmptyCollectionText);
                    // With no types, typeName stays null and is still passed to FormatTypeName;
                    // with differing types the cell shows <Multiple>.
                    case "TypeName":
                        ManagedType typeName = null;
                        foreach (ManagedType curType in m_typeInfo.Types) {
                            if (typeName == null) {
                                typeName = curType;
                            } else if (typeName != curType) {
                                return FormattedText.FromPlain("<Multiple>");
                            }
                        }

                        return TypeLinkFormatter.FormatTypeName(typeName, m_profilerSession, m_linkMapper);
                    case "Hierarchy":
                        ManagedType hierarchy = null;
                        foreach (ManagedType curType in m_typeInfo.Types) {
                            if (hierarchy == null) {
                                hierarchy = curType;
                            } else if (hierarchy != curType) {
                                return FormattedText.FromPlain(Strings.MultipleTypesHierarchy);
                            }
                        }

                        return TypeLinkFormatter.FormatHierarchy(hierarchy, m_profilerSession, m_linkMapper);
                    // In per-value mode the count is divided by the duration in seconds. For
                    // example, 300 instances over 60 s gives 5.00 with two decimals, and a missing
                    // count stays null.
                    case "AllocatedInstancesCount":
                        if (m_isAsValue) {
                            int? instancesCount
                                    = ((ComparedInstanceSetInfo) (m_typeInfo)).AllocatedInstancesCount;
                            TimeSpan allocationPeriod = this.m_duration;
                            double seconds = allocationPeriod.TotalSeconds;
                            double? averageValue =
                                    (instancesCount.HasValue) ? (((double?) ((double) (int) instancesCount))/seconds) : null;

                            return FormattedText.FromPlain(NumberFormat.FormatDouble(
                                    averageValue, "N2", formatProvider));
                        }

                        return FormattedText.FromPlain(NumberFormat.FormatInt32(
                                ((ComparedInstanceSetInfo)(m_typeInfo)).AllocatedInstancesCount, formatProvider));
                    // Same rate calculation for bytes with one decimal. For example, 1,024,000
                    // bytes over 10 s gives 102,400.0.
                    case "AllocatedBytesCount":
                        if (m_isAsValue) {
                            long? sizeCount = ((ComparedInstanceSetInfo) m_typeInfo).AllocatedBytesCount;
                            TimeSpan duration = this.m_duration;
                            double seconds = duration.TotalSeconds;
                            double? averageValue = sizeCount.HasValue ? (double?) (((double) sizeCount.Value) / seconds) : null;

                            return
                                    FormattedText.FromPlain(NumberFormat.FormatDouble(averageValue, "N1", formatProvider));
                        }

                        return FormattedText.FromPlain(NumberFormat.FormatInt64(
                                ((ComparedInstanceSetInfo) (m_typeInfo)).AllocatedBytesCount, formatProvider));
                    case "Gen0AllocsCount":
                    case "Gen1AllocsCount":
                    case "Gen2AllocsCount":
                    case "LargeAllocsCount":

                        // Picks the generation count that matches the requested property; every
                        // outer case that reaches here matches one inner case.
                        int? collectionsCount = null;
                        switch (propertyName) {
                            case "Gen0AllocsCount":
                                collectionsCount = m_typeInfo.Gen0AllocsCount;
                                break;
                            case "Gen1AllocsCount":
                                collectionsCount = m_typeInfo.Gen1AllocsCount;
                                break;
                            case "Gen2AllocsCount":
                                collectionsCount = m_typeInfo.Gen2AllocsCount;
                                break;
                            case "LargeAllocsCount":
                                collectionsCount = m_typeInfo.LargeAllocsCount;
                                break;
                        }

                        // Rate mode is checked before per-value mode and wins when both are set.
                        // It shows the generation count as a share of allocated instances, for
                        // example 25 of 100 gives 0.25 as a percent. Zero allocations give null
                        // instead of a division, and a null count also yields null through lifted
                        // division.
                        if (isAsRate) {
                            int? allocatedCount = ((ComparedInstanceSetInfo) m_typeInfo).AllocatedInstancesCount;
                            double? ratio = (allocatedCount == 0)
                                    ? null
                                    : ((double?) collectionsCount) / allocatedCount;
                            return FormattedText.FromPlain(NumberFormat.FormatPercent(ratio, formatProvider));
                        }

                        if (m_isAsValue) {
                            double seconds = this.m_duration.TotalSeconds;
                            double? averageValue = (collectionsCount.HasValue ? (((double?) collectionsCount)/seconds) : null);

                            return FormattedText.FromPlain(
                                NumberFormat.FormatDouble(averageValue, "N1", formatProvider));
                        }

                        return FormattedText.FromPlain(NumberFormat.FormatInt32(collectionsCount, formatProvider));

                    // Unknown component counts show a question mark and zero components show
                    // (empty). Otherwise the used count is read as known; for example, 750 of 1000
                    // slots gives 75.0 percent, followed by the slot counts.
                    case "ArrayUsage":
                        int? arrayCount = m_typeInfo.ArrayComponentsCount;

                        if (!arrayCount.HasValue) {
                            return FormattedText.FromPlain("?");
                        }
                        int count = arrayCount.Value;
                        if (count > 0) {
                            return FormattedText.FromPlain(String.Format(
                               NumberFormats.Default, "{0:P1} ({1:N0} of {2:N0} slots in use)",
                               (double) m_typeInfo.UsedArrayComponentsCount.Value / (double) count,
                               (double) m_typeInfo.UsedArrayComponentsCount.Value, count));
                        } else {
                            return FormattedText.FromPlain("(empty)");
                        }

                    // Held values show a question mark when the held instance count is null;
                    // otherwise they are formatted by the base class.
                    case "HeldInstancesCount":
                    case "HeldBytesCount":
                        if (m_typeInfo.HeldInstancesCount == null) {
                            return FormattedText.FromPlain("?");
                        }

                        break;
                }

                return base.FormatCell(propertyName, formatProvider);
            }

            private readonly ProfilerSession m_profilerSession;
            private readonly ComparedTypeInfo m_typeInfo;
            private readonly LinkMapper m_linkMapper;
        }

        /// <summary>
        /// Holds the view state of the presenter.
        /// </summary>
        private sealed partial class TypeDetailsViewState : PresenterViewState {
            /// <summary>
            /// A state is empty only when neither a type nor a filter was captured; provider lists
            /// and view settings are not taken into account.
            /// </summary>
            public override bool IsEmpty {
                get { return Filter == null && Type == null; }
            }
        }
    }
}
