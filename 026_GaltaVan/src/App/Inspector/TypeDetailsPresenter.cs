/*
 * Shows the details of one managed type, or of a type-instances filter, in the memory profiler's
 * inspector, and keeps its three information tabs in step: instances, root paths and call stacks.
 * Whichever tab the user last acted on is held in activeTab, and the SyncFrom… methods push that
 * tab's selection into the others. While code sets a selection itself, selectionUpdater is kept
 * open so the selection-changed handlers see IsUpdating and do not sync again. CreateViewState and
 * RestoreViewState save and restore the shown type or filter together with the browser settings.
 * The nested TypeDetailsFormatter turns a ComparedTypeInfo into the text of each table field.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Framework;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;
using GaltaVan.UI;
using Support;

using Metadata = GaltaVan.Metadata.Managed;

#endregion

namespace App.Inspector
{
	#region TypeDetailsPresenter class

	internal sealed partial class TypeDetailsPresenter : InstanceWrapper, IDetailsPresenter, IEntryBrowserSource, IDisposable
	{
		#region Events

		/// <summary>
		/// Occurs when the displayed type has changed.
		/// </summary>
        public event EventHandler TypeChanged
        {
            // Adds a handler without a lock: it builds the combined delegate from the value it
            // read, then publishes it only if the field still holds that value. If another thread
            // changed the field in between, CompareExchange returns the newer delegate and the
            // loop tries again, so no concurrent subscription is lost.
            add
            {
                EventHandler handler = this.typeChanged;
                EventHandler compare;
                do
                {
                    compare = handler;
                    EventHandler combined = (EventHandler)Delegate.Combine(compare, value);
                    handler = Interlocked.CompareExchange(ref this.typeChanged, combined, compare);
                } while (handler != compare);
            }
            // Removes a handler with the same compare-and-retry loop as add, so a concurrent add
            // or remove is never overwritten by a stale delegate.
            remove
            {
                EventHandler handler = this.typeChanged;
                EventHandler compare;
                do
                {
                    compare = handler;
                    EventHandler removed = (EventHandler)Delegate.Remove(compare, value);
                    handler = Interlocked.CompareExchange(ref this.typeChanged, removed, compare);
                } while (handler != compare);
            }
        }

		/// <summary>
		/// Occurs when the comparison has changed.
		/// </summary>
        public event EventHandler ComparisonChanged
        {
            // Subscribes with the same lock-free compare-and-exchange loop as TypeChanged,
            // retrying until the field still holds the delegate that was read when the new one is
            // written.
            add
            {
                EventHandler handler = this.comparisonChanged;
                EventHandler compare;
                do
                {
                    compare = handler;
                    EventHandler combined = (EventHandler)Delegate.Combine(compare, value);
                    handler = Interlocked.CompareExchange(ref this.comparisonChanged, combined, compare);
                } while (handler != compare);
            }
            // Unsubscribes with the compare-and-exchange loop, retrying whenever another thread
            // changed comparisonChanged between the read and the exchange.
            remove
            {
                EventHandler handler = this.comparisonChanged;
                EventHandler compare;
                do
                {
                    compare = handler;
                    EventHandler removed = (EventHandler)Delegate.Remove(compare, value);
                    handler = Interlocked.CompareExchange(ref this.comparisonChanged, removed, compare);
                } while (handler != compare);
            }
        }

		#endregion Events

		#region Private Methods

        /// <summary>
        /// Syncs the other tabs from the selected root path first, then marks root paths as the
        /// active tab, which also updates which "show instances" buttons are enabled.
        /// </summary>
        private void OnShowRootPathInstances(object sender, EventArgs e)
        {
            this.SyncFromRootPath();
            this.SetActiveTabKind(InformationTabKind.RootPaths);
        }

        /// <summary>
        /// Same pattern as the root path handler: the call stack selection drives the others, then
        /// the tab is recorded as active.
        /// </summary>
        private void OnShowCallStackInstances(object sender, EventArgs e)
        {
            this.SyncFromCallStack(false);
            this.SetActiveTabKind(InformationTabKind.CallStacks);
        }

        /// <summary>
        /// Ignores activation while no instance details pane exists.
        /// </summary>
        private void OnInstanceActivated(object sender, ValueEventArgs<TypeInstanceId> e)
        {
            if (this.instanceDetails != null)
            {
                this.ShowInstance(e);
            }
        }

        /// <summary>
        /// Only links that the link mapper resolves to a managed type are handled here. Any other
        /// link leaves Handled unset, so it can still be processed elsewhere.
        /// </summary>
        private void OnTypeLinkClicked(object sender, UriEventArgs e)
        {
            Metadata::ManagedType type = this.linkMapper.GetLinkFromUri(e.Uri) as Metadata::ManagedType;
            if (type != null)
            {
                this.Profile.ShowType(type, true, true);
                e.Handled = true;
            }
        }

        private void OnTypeChanged()
        {
            this.RaiseEvent(this.typeChanged, EventArgs.Empty);
        }

        /// <summary>
        /// When GC handle identification is turned off while a GC handle pseudo type is shown, the
        /// displayed type is cleared. The resolved types are passed back as the compared types, so
        /// that list is kept.
        /// </summary>
        internal protected override void PreferencesChanged()
        {
            base.PreferencesChanged();

            if (!this.Profile.Settings.GetMemorySettings().EnableGCHandleIdentification && this.type != null)
            {
                if (this.type.IsGCHandlePseudoType)
                {
                    this.SetType(null, this.resolvedTypes);
                }
            }
        }

        internal protected override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

            this.ShowSelectedCallStack();
        }

        /// <summary>
        /// A filter that needs an analysis result is applied again through SetDisplayedFilter with
        /// its last argument true. Otherwise only the selected call stack and root path are shown
        /// again.
        /// </summary>
        internal protected override void LoadState()
        {
            base.LoadState();

            if (this.filter != null && this.filter.RequiresAnalysisResult)
            {
                this.SetDisplayedFilter(this.filter, this.filters, true);
            }
            else
            {
                this.ShowSelectedCallStack();
                this.ShowSelectedRootPath();
            }
        }

        internal protected override void SaveState()
        {
            base.SaveState();
        }

		#endregion

		#region Public Properties

        /// <summary>
        /// Setting this property passes no filter list, so any list set earlier through SetFilter
        /// is replaced.
        /// </summary>
        public TypeInstancesFilterDefinition Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                this.SetFilter(value, null);
            }
        }

		/// <summary>
		/// Gets or sets the displayed type. 
		/// </summary>
		/// <value>The displayed type.</value>
        public Metadata::ManagedType Type
        {
            get
            {
                return this.type;
            }
            // Passes no compared types; use SetType directly to supply them.
            set
            {
                this.SetType(value, null);
            }
        }

        /// <summary>
        /// An explicit filter wins. Without one, the filter definition of the loaded comparison is
        /// used, but only while a type is shown and a comparison exists; otherwise the result is
        /// null.
        /// </summary>
        public TypeInstancesFilterDefinition EffectiveFilter
        {
            get
            {
                if (this.filter != null)
                {
                    return this.filter;
                }
                else if (this.type != null && this.comparedType != null)
                {
                    return this.comparedType.Filter.Definition;
                }
                else
                {
                    return null;
                }
            }
        }

        public AsyncOp SetFilter(TypeInstancesFilterDefinition filter, ICollection<TypeInstancesFilterDefinition> filters)
        {
            return this.SetDisplayedFilter(filter, filters, false);
        }

        public ComparedTypeInfo ComparedType
        {
            get
            {
                return this.comparedType;
            }
        }

        /// <summary>
        /// Cancels each outstanding asynchronous request and clears its field, so a later call
        /// finds nothing pending. A field that is already null is skipped.
        /// </summary>
        private void CancelPendingRequests()
        {
            if (this.asyncFilterInfoOp != null)
            {
                this.asyncFilterInfoOp.Cancel();
                this.asyncFilterInfoOp = null;
            }

            if (this.asyncComparedTypeOp != null)
            {
                this.asyncComparedTypeOp.Cancel();
                this.asyncComparedTypeOp = null;
            }
        }

		/// <summary>
		/// Sets the displayed type and the compared types.
		/// </summary>
		/// <param name="type">The displayed type.</param>
		/// <param name="comparedTypes">The compared types; can be <see langword="null"/>.</param>
        public void SetType(Metadata::ManagedType type, ICollection<Metadata::ManagedType> comparedTypes)
        {
            this.SetDisplayedType(type, comparedTypes, false);
        }

        public ReadOnlyCollection<Metadata::ManagedType> ResolvedTypes
        {
            get
            {
                return this.resolvedTypes;
            }
        }

        public ReadOnlyCollection<TypeInstancesFilterDefinition> Filters
        {
            get
            {
                return this.filters;
            }
        }

        /// <summary>
        /// Resolves each requested type through GetLinkedManagedType. A type is dropped when it
        /// cannot be resolved, or when it is a GC handle pseudo type while GC handle identification
        /// is off. If anything was dropped, the filtered list is returned; if not, the input
        /// collection itself is copied. A null input gives the shared empty collection.
        /// </summary>
        private ReadOnlyCollection<Metadata::ManagedType> CheckedComparedTypes(ICollection<Metadata::ManagedType> types)
        {
            if (types == null)
            {
                return ArrayUtilities<Metadata::ManagedType>.EmptyCollection;
            }

            bool copy = false;
            List<Metadata::ManagedType> typeList = new List<Metadata::ManagedType>(types.Count);
            bool enableGCHandleIdentification = this.Profile.Settings.GetMemorySettings().EnableGCHandleIdentification;
            foreach (Metadata::ManagedType t in types)
            {
                Metadata::ManagedType checkedType = this.GetLinkedManagedType(t);
                if (checkedType != null)
                {
                    if (!enableGCHandleIdentification && checkedType.IsGCHandlePseudoType)
                    {
                        copy = true;
                    }
                    else
                    {
                        typeList.Add(checkedType);
                    }
                }
                else
                {
                    copy = true;
                }
            }

            if (copy)
            {
                return CollectionUtilities.ToReadOnlyCollection<Metadata::ManagedType>(typeList);
            }
            else
            {
                return CollectionUtilities.CopyToReadOnlyCollection<Metadata::ManagedType>(types, false);
            }
        }

        ReadOnlyCollection<TypeInstancesFilterDefinition> CheckedComparedFilters(ICollection<TypeInstancesFilterDefinition> filters)
        {
            return CollectionUtilities.CopyToReadOnlyCollection<TypeInstancesFilterDefinition>(filters, false);
        }

        public IBrowserPresenter Instances
        {
            get { return this.callStacksBrowser; }
        }

        IPresenterContext IDetailsPresenter.Context
        {
            get { return this.host; }
        }

        public TypeDetailsPresenterSettings Settings
        {
            get { return this.settings; }
        }

        internal PresenterHost Host
        {
            get { return this.host; }
        }

        internal TypeRootPathsBrowser RootPathsBrowser
        {
            get { return this.rootPathsBrowser; }
        }

        /// <summary>
        /// Captures the shown type or filter together with the sort, zero-row hiding and selection
        /// state of both browsers, so RestoreViewState can rebuild the same view.
        /// </summary>
        public override PresenterViewState CreateViewState()
        {
            TypeDetailsViewState viewState = new TypeDetailsViewState();

            viewState.Type = this.Type;
            viewState.Types = this.ResolvedTypes;
            viewState.Filter = this.Filter;
            viewState.Filters = this.Filters;

            viewState.SelectedRootPath = this.rootPathsBrowser.SelectedEntry;
            viewState.RootPathSettings = this.rootPathsBrowser.Settings.Clone();
            viewState.HideZeroSortRootPaths = this.rootPathsBrowser.HideZeroSortStacks;
            viewState.RootPathSortField = this.rootPathsBrowser.CurrentSortField;

            viewState.CallStackIndex = this.callStacksBrowser.SelectedIndex;
            viewState.HideZeroSortCallStacks = this.callStacksBrowser.HideZeroSortStacks;
            viewState.CallStackViewMode = this.callStacksBrowser.ViewMode;
            viewState.CallStackSortField = this.callStacksBrowser.CurrentSortField;

            return viewState;
        }

        /// <summary>
        /// The restore order matters: a saved type takes precedence over a saved filter. A type
        /// that no longer resolves through GetLinkedManagedType clears the view instead. Browser
        /// settings are applied only after the type or filter is set.
        /// </summary>
        public override void RestoreViewState(PresenterViewState viewState)
        {
            TypeDetailsViewState typeDetailsViewState = viewState as TypeDetailsViewState;
            if (typeDetailsViewState == null)
            {
                // Only view states created by CreateViewState on this presenter are accepted.
                throw new ArgumentException("Invalid viewState", "viewState");
            }

            if (typeDetailsViewState.Type != null)
            {
                Metadata::ManagedType type = this.GetLinkedManagedType(typeDetailsViewState.Type);
                if (type != null)
                {
                    this.SetType(type, typeDetailsViewState.Types);
                }
                else
                {
                    this.SetType(null, null);
                }
            }
            else if (typeDetailsViewState.Filter != null)
            {
                this.SetFilter(typeDetailsViewState.Filter, typeDetailsViewState.Filters);
            }
            else
            {
                this.SetType(null, null);
            }

            // The root path settings are changed inside a BeginUpdate/EndUpdate pair guarded by
            // finally, so the browser leaves update mode even if assigning a setting throws.
            this.rootPathsBrowser.BeginUpdate();
            try
            {
                this.rootPathsBrowser.Settings.Assign(typeDetailsViewState.RootPathSettings);
                this.rootPathsBrowser.HideZeroSortStacks = typeDetailsViewState.HideZeroSortRootPaths;
                this.rootPathsBrowser.CurrentSortField = typeDetailsViewState.RootPathSortField;
            }
            finally
            {
                this.rootPathsBrowser.EndUpdate();
            }

            this.callStacksBrowser.BeginUpdate();
            this.callStacksBrowser.CurrentSortField = typeDetailsViewState.CallStackSortField;
            this.callStacksBrowser.HideZeroSortStacks = typeDetailsViewState.HideZeroSortCallStacks;
            this.callStacksBrowser.ViewMode = typeDetailsViewState.CallStackViewMode;
            this.callStacksBrowser.EndUpdate();

            // The index is assigned after EndUpdate, once the sort field, zero filter and view
            // mode are all in place.
            this.callStacksBrowser.SelectedIndex = typeDetailsViewState.CallStackIndex;
        }

		#endregion

		#region Private Methods

        /// <summary>
        /// Records the active tab and enables each "show instances" action only for another tab,
        /// and only when that tab's browser has a selection and is not still loading. With root
        /// paths active, for example, only the call stack action can be enabled.
        /// </summary>
        void SetActiveTabKind(InformationTabKind tabKind)
        {
            this.activeTab = tabKind;

            this.view.CallStackInstancesEnabled = tabKind != InformationTabKind.CallStacks && this.callStacksBrowser.SelectedEntry != null && !this.callStacksBrowser.RetrievingEntries;
            this.view.RootPathInstancesEnabled = tabKind != InformationTabKind.RootPaths && this.rootPathsBrowser.SelectedEntry != null && !this.rootPathsBrowser.RetrievingEntries;
        }

		// Selects the root path that holds all the given instances, 
		// and shows a message if no single such root path exists.
        private void SelectRootPath(IEnumerable<TypeInstanceId> instIds)
        {
            TypeRootPathInfo selectedRootPath;
            InstanceSelectionStatus selectionStatus;
            string message;

            // The update handle keeps OnRootPathSelectionChanged from syncing again while the
            // selection is set here.
            using (UpdateHandle handle = this.selectionUpdater.BeginUpdate())
            {
                // While root paths are still loading, no lookup is possible, so the message and
                // the selection are cleared.
                if (this.rootPathsBrowser.RetrievingEntries)
                {
                    this.view.RootPathMessage = null;
                    this.rootPathsBrowser.SelectedEntry = null;
                }
                else
                {
                    selectionStatus = this.FindRootPath(instIds, out selectedRootPath);
                    message = null;

                    switch (selectionStatus)
                    {
                        case InstanceSelectionStatus.NoFound:
                            message = DisplayStrings.NoRootPathWithInstance;
                            break;
                        case InstanceSelectionStatus.MultipleFound:
                            message = DisplayStrings.MultipleRootPathsWithInstances;
                            break;
                        default:
                            message = null;
                            break;
                    }

                    this.view.RootPathMessage = message;

                    // An empty instance set gives Unassigned, and the current selection is then
                    // left unchanged. On NoFound or MultipleFound the selection is cleared,
                    // because FindRootPath returns null for those.
                    if (selectionStatus != InstanceSelectionStatus.Unassigned)
                    {
                        this.rootPathsBrowser.SelectedEntry = selectedRootPath;
                    }
                }
            }
        }

		// Selects the call stack that holds all the given instances, 
		// and shows a message if no single such call stack exists.
        private void SelectCallStack(IEnumerable<TypeInstanceId> instIds)
        {
            ComparedInstanceSetCallStack selectedCallStack;
            InstanceSelectionStatus selectionStatus;

            // Runs inside the update handle so that assigning SelectedEntry does not trigger
            // another sync through OnCallStackSelectionChanged.
            using (UpdateHandle handle = this.selectionUpdater.BeginUpdate())
            {
                selectionStatus = this.FindCallStack(instIds, out selectedCallStack);

                switch (selectionStatus)
                {
                    case InstanceSelectionStatus.Error:
                        this.view.CallStackMessage = DisplayStrings.CallStackNotAvailable;
                        break;
                    case InstanceSelectionStatus.NoFound:
                        this.view.CallStackMessage = DisplayStrings.NoCallStackWithInstance;
                        break;
                    case InstanceSelectionStatus.MultipleFound:
                        this.view.CallStackMessage = DisplayStrings.MultipleCallStacksWithInstances;
                        break;
                    default:
                        this.view.CallStackMessage = null;
                        break;
                }

                // As with root paths, Unassigned leaves the current call stack selection
                // unchanged.
                if (selectionStatus != InstanceSelectionStatus.Unassigned)
                {
                    this.callStacksBrowser.SelectedEntry = selectedCallStack;
                }
            }
        }

		// Finds the root path that ends with all the given instances.
        private InstanceSelectionStatus FindRootPath(IEnumerable<TypeInstanceId> instIds, out TypeRootPathInfo selectedRootPath)
        {
            selectedRootPath = null;

            InstanceSelectionStatus selectedInstanceStatus = InstanceSelectionStatus.Unassigned;

            foreach (TypeInstanceId instId in instIds)
            {
                // The first instance turns Unassigned into Success; later failures overwrite it.
                if (selectedInstanceStatus == InstanceSelectionStatus.Unassigned)
                    selectedInstanceStatus = InstanceSelectionStatus.Success;

                TypeRootPathInfo tempRootPath = this.rootPathsBrowser.FindRootPathWithInstance(instId);

                if (tempRootPath == null)
                {
                    selectedInstanceStatus = InstanceSelectionStatus.NoFound;
                    selectedRootPath = null;
                    break;
                }
                else if (selectedRootPath == null)
                {
                    selectedRootPath = tempRootPath;
                }
                else if (selectedRootPath != tempRootPath)
                {
                    selectedInstanceStatus = InstanceSelectionStatus.MultipleFound;
                    selectedRootPath = null;
                    break;
                }
            }

            return selectedInstanceStatus;
        }

        /// <summary>
        /// Stores the comparison and its filter text before SetViewElements runs, so the view is
        /// built from the new data. ComparisonChanged is raised last, once the view matches it.
        /// </summary>
        private void RegisterType(ComparedTypeInfo ctd, string filterText, ComparisonOptions options)
        {
            this.comparedType = ctd;
            this.comparedFilterText = filterText;
            this.SetViewElements(options);

            this.OnComparisonChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raises the event directly on the field; nothing happens when there are no subscribers.
        /// </summary>
        private void OnComparisonChanged(EventArgs e)
        {
            if (this.comparisonChanged != null)
            {
                this.comparisonChanged(this, e);
            }
        }

        /// <summary>
        /// The type name row is added only when a filter is shown, since then the rows can cover
        /// several types.
        /// </summary>
        private void AddTableRows(ICallStackInfoBuilder table)
        {
            if (this.filter != null)
            {
                table.AddRow("TypeName");
                table.AddSeparator();
            }
            table.AddRow("Assembly");
            table.AddSeparator();
            table.AddRow("Hierarchy");
            table.AddSeparator();
            table.AddSeparator();
        }

        /// <summary>
        /// The four instance count rows go into the first table; all other rows go into tableLeft.
        /// The optional sections are included only when the matching statistics are collected.
        /// </summary>
        private void AddTableRowsWithCounts(ICallStackInfoBuilder table, ICallStackInfoBuilder tableLeft)
        {
            table.AddRow("LiveInstancesCount");
            table.AddRow("DeltaLiveInstancesCount");
            table.AddRow("MemoryLeakInstancesCount");
            table.AddRow("DeltaMemoryLeakInstancesCount");

            this.AddTableRows(tableLeft);

            // New/removed instance counts
            if (this.RetrieveLiveStatistics)
            {
                tableLeft.AddRow("NewLiveInstancesCount");
                tableLeft.AddRow("RemovedLiveInstancesCount");
                tableLeft.AddSeparator();
            }

            tableLeft.AddRow("LiveBytesCount");
            tableLeft.AddRow("DeltaLiveBytesCount");
            tableLeft.AddRow("HeldBytesCount");

            // Accumulated instances
            if (base.RetrieveAccumulatedStatistics)
            {
                tableLeft.AddRow("AllocatedInstancesCount");
                tableLeft.AddRow("AllocatedBytesCount");
                tableLeft.AddSeparator();
            }

            tableLeft.AddRow("HeldInstancesCount");
            tableLeft.AddRow("MaxSize");
            tableLeft.AddRow("MinSize");
            tableLeft.AddSeparator();

            // Disposed/undisposed instances
            if (this.RetrieveSuppressFinalizeStatistics)
            {
                tableLeft.AddRow("DisposedInstancesCount");
                tableLeft.AddRow("DeltaDisposedInstancesCount");
                tableLeft.AddSeparator();
                tableLeft.AddRow("NewDisposedInstancesCount");
                tableLeft.AddRow("RemovedDisposedInstancesCount");
                tableLeft.AddRow("UndisposedInstancesCount");
                tableLeft.AddRow("DeltaUndisposedInstancesCount");
                tableLeft.AddSeparator();
            }

            if (this.CollectGCStatistics)
            {
                tableLeft.AddRow("Gen0AllocsCount");
                // These three rows use the overload that takes an explicit title before the field
                // name; Gen0AllocsCount uses the single-argument form.
                tableLeft.AddRow("Gen #1", "Gen1AllocsCount");
                tableLeft.AddRow("Gen #2", "Gen2AllocsCount");
                tableLeft.AddRow("Large heap", "LargeAllocsCount");

                tableLeft.AddSeparator();

                tableLeft.AddRow("UnreachableInstancesCount");
                tableLeft.AddRow("UnreachableBytesCount");
                tableLeft.AddSeparator();
            }
        }

        /// <summary>
        /// Accumulated counts need the statistics to be collected and, when a comparison is loaded,
        /// allocation info in that comparison. With no comparison yet, only the statistics flag
        /// decides.
        /// </summary>
        private bool ShowAccumulatedCounts
        {
            get
            {
                return base.RetrieveAccumulatedStatistics
                    && (this.comparedType == null || this.comparedType.HasAllocationInfo);
            }
        }

        /// <summary>
        /// Live, modified and memory leak counts share one rule: live statistics must be collected,
        /// and a loaded comparison must carry instance info.
        /// </summary>
        private bool ShowLiveCounts
        {
            get
            {
                return this.RetrieveLiveStatistics
                    && (this.comparedType == null || this.comparedType.HasInstancesInfo);
            }
        }

        private bool ShowModifiedCounts
        {
            get
            {
                return this.RetrieveLiveStatistics
                    && (this.comparedType == null || this.comparedType.HasInstancesInfo);
            }
        }

        private bool ShowMemoryLeakCounts
        {
            get
            {
                return this.RetrieveLiveStatistics
                    && (this.comparedType == null || this.comparedType.HasInstancesInfo);
            }
        }

        /// <summary>
        /// Unlike the other Show properties, this one tests no statistics flag and depends only on
        /// instance info in a loaded comparison.
        /// </summary>
        private bool ShowSuppressFinalizeCounts
        {
            get
            {
                return this.comparedType == null || this.comparedType.HasInstancesInfo;
            }
        }

        /// <summary>
        /// GC generation counts need GC statistics to be collected and allocation info in any
        /// loaded comparison.
        /// </summary>
        private bool ShowGCCounts
        {
            get
            {
                return this.CollectGCStatistics
                    && (this.comparedType == null || this.comparedType.HasAllocationInfo);
            }
        }

        /// <summary>
        /// Disposes the base first, then the selection tracker. It detaches the four view click
        /// handlers attached to this presenter and disposes the details grid and the call stack
        /// browser when they exist.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.selectionTracker.Dispose();

            this.view.ShowRootPathClick -= new EventHandler(this.OnShowRootPath);
            this.view.ShowCallStackClick -= new EventHandler(this.OnShowCallStack);
            this.view.ShowDerivedTypesClick -= new EventHandler(this.OnShowDerivedTypes);
            this.view.ShowFilterClick -= new EventHandler(this.OnShowFilter);

            if (this.detailsGrid != null)
                this.detailsGrid.Dispose();
            if (this.callStacksBrowser != null)
                this.callStacksBrowser.Dispose();
        }

        /// <summary>
        /// Builds a DerivedFromInstancesFilter for the shown type, with true as its second
        /// argument, and asks the profile to select it. Nothing happens while no type is shown.
        /// </summary>
        private void OnShowDerivedTypes(object sender, System.EventArgs e)
        {
            Metadata::ManagedType type = this.Type;
            if (type != null)
            {
                DerivedFromInstancesFilter derivedFilter = new DerivedFromInstancesFilter(type, true);
                this.Profile.SelectFilter(derivedFilter, true, true);
            }
        }

        /// <summary>
        /// Opens the profile's filter editor for the current filter; when a type rather than a
        /// filter is shown, nothing happens.
        /// </summary>
        private void OnShowFilter(object sender, System.EventArgs e)
        {
            if (this.filter != null)
            {
                this.Profile.EditFilter(this.filter);
            }
        }

        /// <summary>
        /// Shows the selected call stack in the browser's current view mode, then runs a full
        /// collection, waits for pending finalizers and collects again.
        /// </summary>
        private void OnShowCallStack(object sender, System.EventArgs e)
        {
            ComparedInstanceSetCallStack callStack = this.callStacksBrowser.SelectedEntry;
            if (callStack != null)
            {
                this.ShowCallStack(callStack.CallStack, this.callStacksBrowser.ViewMode);
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void OnShowRootPath(object sender, System.EventArgs e)
        {
            TypeRootPathInfo rootPath = this.rootPathsBrowser.SelectedEntry;
            if (rootPath != null)
            {
                this.ShowRootPath(rootPath);
            }
        }

        /// <summary>
        /// Instance refreshes resync only while no tab has been chosen yet or the instances tab is
        /// active, so a refresh does not override a selection the user made in another tab.
        /// </summary>
        private void OnInstancesRefreshed(object sender, EventArgs e)
        {
            // Instances are synced when no tab has been chosen yet or when the instances
            // information tab is active.
            if (!this.activeTab.HasValue || this.activeTab == InformationTabKind.InstancesInformation)
            {
                this.SyncSelection();
            }
        }

        /// <summary>
        /// Entry refreshes resync only before any tab has been chosen; after that,
        /// OnCallStacksLoaded and OnRootPathsLoaded handle their own tabs.
        /// </summary>
        private void OnEntriesRefreshed(object sender, EventArgs e)
        {
            if (!this.activeTab.HasValue)
            {
                this.SyncSelection();
            }
        }

        /// <summary>
        /// Only a user-driven change in an active call stack browser drives a sync. Changes made
        /// inside selectionUpdater are ignored here, but the view's "call stack selected" state is
        /// still updated below.
        /// </summary>
        private void OnCallStackSelectionChanged(object sender, EventArgs e)
        {
            if (!this.selectionUpdater.IsUpdating && this.callStacksBrowser.IsActive)
            {
                this.SyncFromCallStack(false);
                this.SetActiveTabKind(InformationTabKind.CallStacks);
            }

            ComparedInstanceSetCallStack callStack = this.callStacksBrowser.SelectedEntry;
            bool hasSelection = (callStack != null);
            this.view.CallStackSelected = hasSelection;
        }

        /// <summary>
        /// The loaded result is selected only when call stacks are the active tab, under the update
        /// handle so the selection handler does not sync. The explicit SyncSelection then
        /// propagates it once.
        /// </summary>
        private void OnCallStacksLoaded(object sender, AsyncCompletionArgs<ComparedInstanceSetCallStack> e)
        {
            using (UpdateHandle handle = this.selectionUpdater.BeginUpdate())
            {
                if (this.activeTab == InformationTabKind.CallStacks)
                {
                    this.callStacksBrowser.SelectedEntry = e.GetResult();
                }
            }

            if (this.activeTab == InformationTabKind.CallStacks)
            {
                this.SyncSelection();
            }
            e.SetHandled(true);
        }

        /// <summary>
        /// Without an active tab, one is chosen from whichever browser is active, checked in this
        /// order: host, root paths, call stacks. If none is active, activeTab stays null and
        /// nothing is synced. Otherwise the chosen tab's selection is propagated and its enabled
        /// states are refreshed.
        /// </summary>
        private void SyncSelection()
        {
            if (!this.activeTab.HasValue)
            {
                if (this.host.IsActive)
                {
                    this.activeTab = InformationTabKind.InstancesInformation;
                }
                else if (this.rootPathsBrowser.IsActive)
                {
                    this.activeTab = InformationTabKind.RootPaths;
                }
                else if (this.callStacksBrowser.IsActive)
                {
                    this.activeTab = InformationTabKind.CallStacks;
                }
            }

            if (this.activeTab.HasValue)
            {
                switch (this.activeTab.Value)
                {
                    case InformationTabKind.CallStacks:
                        this.SyncFromCallStack(false);
                        break;
                    case InformationTabKind.InstancesInformation:
                        this.SyncFromInstances();
                        break;
                    case InformationTabKind.RootPaths:
                        this.SyncFromRootPath();
                        break;
                }

                this.SetActiveTabKind(this.activeTab.Value);
            }
        }

        /// <summary>
        /// Same rule as the call stack handler, except that this one does not also require the root
        /// path browser to be active.
        /// </summary>
        private void OnRootPathSelectionChanged(object sender, EventArgs e)
        {
            if (!this.selectionUpdater.IsUpdating)
            {
                this.SyncFromRootPath();
                this.SetActiveTabKind(InformationTabKind.RootPaths);
            }

            TypeRootPathInfo rootPath = this.rootPathsBrowser.SelectedEntry;
            bool hasSelection = (rootPath != null);
            this.view.RootPathSelected = hasSelection;
        }

        /// <summary>
        /// Mirrors OnCallStacksLoaded for root paths: the result is selected under the update
        /// handle, then one explicit sync follows.
        /// </summary>
        private void OnRootPathsLoaded(object sender, AsyncCompletionArgs<TypeRootPathInfo> e)
        {
            using (UpdateHandle handle = this.selectionUpdater.BeginUpdate())
            {
                if (this.activeTab == InformationTabKind.RootPaths)
                {
                    this.rootPathsBrowser.SelectedEntry = e.GetResult();
                }
            }

            if (this.activeTab == InformationTabKind.RootPaths)
            {
                this.SyncSelection();
            }
            e.SetHandled(true);
        }

        /// <summary>
        /// Returns early while code is setting selections, so syncing from instances cannot feed
        /// back into the other tabs' handlers.
        /// </summary>
        private void OnInstancesSelectionChanged(object sender, EventArgs e)
        {
            if (this.selectionUpdater.IsUpdating)
            {
                return;
            }

            this.SyncFromInstances();
            this.SetActiveTabKind(InformationTabKind.InstancesInformation);
        }

        /// <summary>
        /// Ignores the completion of any operation other than the current issuesOp, so a stale
        /// request never overwrites newer issues. The field is cleared before the result is
        /// applied, and a completion without a result leaves the shown issues unchanged.
        /// </summary>
        private void HandleIssueProviderCompletion(AsyncOp<FoundAnalysisIssue[]> op)
        {
            if (op == this.issuesOp)
            {
                this.issuesOp = null;

                if (op.HasResult)
                {
                    this.issuesPresenter.SetIssues(op.Result);
                }
            }
        }

		#endregion Private Methods

        /// <summary>
        /// Creates the class-wide logger once, before the type is first used.
        /// </summary>
        static TypeDetailsPresenter()
        {
            logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenter");
        }

		#region Nested classes

        /// <summary>
        /// Formats issue text exactly as its base class does.
        /// </summary>
        private sealed class IssueLinkFormatter : AnalysisSource
        {
            internal IssueLinkFormatter(IssueFormatterContext context)
                : base(context)
            {
            }

            public override FormattedIssueText FormatIssueText(IssueDetailsLevel detailsLevel, IssueLink issueLink, bool isPrimary,
                 IFormatProvider formatProvider)
            {
                return base.FormatIssueText(detailsLevel, issueLink, isPrimary, formatProvider);
            }
        }

        internal sealed partial class TypeDetailsFormatter : ICallStackInfoBuilder
        {
            /// <summary>
            /// Keeps the session and link mapper for type, assembly and base-type formatting;
            /// duration and the per-second and relative flags go to the base for the count fields.
            /// </summary>
            public TypeDetailsFormatter(ProfilerSession session, ComparedTypeInfo typeInfo, TimeSpan duration, LinkMapper linkMapper, bool perSecond, bool relativeCounts)
                : base(typeInfo, duration, perSecond, relativeCounts)
            {
                this.session = session;
                this.typeInfo = typeInfo;
                this.linkMapper = linkMapper;
            }

            /// <summary>
            /// Overrides the titles of three fields; every other field keeps the base title.
            /// </summary>
            protected override string GetColumnTitle(string field)
            {
                switch (field)
                {
                    case "Assembly":
                        return "Assembly";
                    case "Hierarchy":
                        return "Derived from";
                    case "ArrayUsage":
                        return "Array usage";
                }

                return base.GetColumnTitle(field);
            }

            /// <summary>
            /// Returns "?" for every field while no type info is loaded.
            /// </summary>
            protected override FormattedText FormatValue(string field, CultureInfo culture)
            {
                if (this.typeInfo == null)
                {
                    return FormattedText.FromPlain("?");
                }

                switch (field)
                {
                    // Shows the single type when every entry in Types is the same type object; any
                    // second distinct type gives "<Multiple>".
                    case "TypeName":
                        {
                            Metadata::ManagedType typeName = null;
                            foreach (Metadata::ManagedType type in this.typeInfo.Types)
                            {
                                if (typeName == null)
                                {
                                    typeName = type;
                                }
                                else if (typeName != type)
                                {
                                    return FormattedText.FromPlain("<Multiple>");
                                }
                            }

                            return TypeFormatter.FormatType(typeName, this.session, this.linkMapper);
                        }
                    // Any type without an assembly ends the loop with NoAssembly; two different
                    // assemblies give MultipleAssemblies. An empty type list also falls through to
                    // NoAssembly.
                    case "Assembly":
                        {
                            Metadata::ManagedAssembly assembly = null;
                            foreach (Metadata::ManagedType type in this.typeInfo.Types)
                            {
                                if (type.Assembly == null)
                                {
                                    return FormattedText.FromPlain(DisplayStrings.NoAssembly);
                                }
                                else if (assembly == null)
                                {
                                    assembly = type.Assembly;
                                }
                                else if (assembly != type.Assembly)
                                {
                                    return FormattedText.FromPlain(DisplayStrings.MultipleAssemblies);
                                }
                            }

                            return FormattedText.FromPlain((assembly != null) ? assembly.FullName : DisplayStrings.NoAssembly);
                        }
                    // Base types are shown only for a single type; a mixed list gives
                    // MultipleTypes.
                    case "Hierarchy":
                        {
                            Metadata::ManagedType hierarchyTypeName = null;
                            foreach (Metadata::ManagedType type in this.typeInfo.Types)
                            {
                                if (hierarchyTypeName == null)
                                {
                                    hierarchyTypeName = type;
                                }
                                else if (hierarchyTypeName != type)
                                {
                                    return FormattedText.FromPlain(DisplayStrings.MultipleTypes);
                                }
                            }

                            return TypeFormatter.FormatBaseTypes(hierarchyTypeName, this.session, this.linkMapper);
                        }
                    // In per-second mode the count is divided by the duration in seconds, and a
                    // null count stays null. Example: 600 allocations over 120 seconds shows 5.00
                    // with format N2.
                    case "AllocatedInstancesCount":
                        if (this.ShowPerSecond)
                        {
                            int? numInstances = this.typeInfo.AllocatedInstancesCount;
                            double seconds = this.Duration.TotalSeconds;

                            double? numInstancesPerSecond = numInstances / seconds;

                            return FormattedText.FromPlain(NumberFormatter.FormatNumber(numInstancesPerSecond, "N2", culture));
                        }
                        else
                        {
                            return FormattedText.FromPlain(NumberFormatter.FormatCount(this.typeInfo.AllocatedInstancesCount, culture));
                        }
                    // Same per-second rule as for instances, with one decimal place. Otherwise the
                    // total is formatted as a size rather than as a count.
                    case "AllocatedBytesCount":
                        if (this.ShowPerSecond)
                        {
                            long? numBytes = this.typeInfo.AllocatedBytesCount;
                            double seconds = this.Duration.TotalSeconds;

                            double? numBytesPerSecond = numBytes / seconds;

                            return FormattedText.FromPlain(NumberFormatter.FormatNumber(numBytesPerSecond, "N1", culture));
                        }
                        else
                        {
                            return FormattedText.FromPlain(NumberFormatter.FormatSize(this.typeInfo.AllocatedBytesCount, culture));
                        }
                    case "Gen0AllocsCount":
                    case "Gen1AllocsCount":
                    case "Gen2AllocsCount":
                    case "LargeAllocsCount":
                        {
                            // Picks the counter for the requested generation; the outer case
                            // labels guarantee that one of the four branches matches.
                            int? numGenAllocs = null;

                            switch (field)
                            {
                                case "Gen0AllocsCount":
                                    numGenAllocs = this.typeInfo.Gen0AllocsCount;
                                    break;
                                case "Gen1AllocsCount":
                                    numGenAllocs = this.typeInfo.Gen1AllocsCount;
                                    break;
                                case "Gen2AllocsCount":
                                    numGenAllocs = this.typeInfo.Gen2AllocsCount;
                                    break;
                                case "LargeAllocsCount":
                                    numGenAllocs = this.typeInfo.LargeAllocsCount;
                                    break;
                            }

                            // Relative mode takes precedence over per-second mode and shows
                            // allocations per allocated instance. Example: 40 gen 0 allocations
                            // for 200 instances gives 0.2. Zero instances give null instead of
                            // dividing, and a null count stays null through the lifted division.
                            if (this.ShowRelativeCounts)
                            {
                                int? numInstances = this.typeInfo.AllocatedInstancesCount;
                                double? numAllocsPerInstance = numInstances == 0 ? null : (double?)numGenAllocs / numInstances;

                                return FormattedText.FromPlain(NumberFormatter.FormatAverage(numAllocsPerInstance, culture));
                            }
                            else if (this.ShowPerSecond)
                            {
                                double seconds = this.Duration.TotalSeconds;
                                double? numAllocsPerSecond = numGenAllocs / seconds;

                                return FormattedText.FromPlain(NumberFormatter.FormatNumber(numAllocsPerSecond, "N1", culture));
                            }
                            else
                            {
                                return FormattedText.FromPlain(NumberFormatter.FormatCount(numGenAllocs, culture));
                            }
                        }
                    // Unknown component counts show "?" and zero or negative counts show
                    // "(empty)". Otherwise the used fraction is shown, e.g. 30 used of 120 slots
                    // is 25.0% (30 of 120 slots in use).
                    case "ArrayUsage":
                        {
                            int? arrayComponents = this.typeInfo.ArrayComponentsCount;
                            if (!arrayComponents.HasValue)
                            {
                                return FormattedText.FromPlain("?");
                            }

                            int components = arrayComponents.Value;
                            if (components <= 0)
                            {
                                return FormattedText.FromPlain("(empty)");
                            }

                            return FormattedText.FromPlain(
                                string.Format(Cultures.Display, "{0:P1} ({1:N0} of {2:N0} slots in use)",
                                    (double)this.typeInfo.UsedArrayComponentsCount.Value / (double)components,
                                    (double)this.typeInfo.UsedArrayComponentsCount.Value,
                                    components));
                        }
                    // Both held fields depend on HeldInstancesCount being known; while it is null,
                    // both show "?" rather than the base formatting.
                    case "HeldInstancesCount":
                    case "HeldBytesCount":
                        if (!this.typeInfo.HeldInstancesCount.HasValue)
                        {
                            return FormattedText.FromPlain("?");
                        }

                        return base.FormatValue(field, culture);
                    default:
                        return base.FormatValue(field, culture);
                }
            }
        }

        private sealed partial class TypeDetailsViewState : PresenterViewState
        {
            /// <summary>
            /// A view state with neither a filter nor a type has nothing to restore.
            /// </summary>
            public override bool IsEmpty
            {
                get { return this.Filter == null && this.Type == null; }
            }

            public TypeDetailsViewState()
            {
            }
        }

		#endregion
	}

	#endregion TypeDetailsPresenter class
}
