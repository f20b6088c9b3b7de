/*
 * Shows the instances of a compared type, either as a flat list in presenter o or grouped by
 * managed type in presenter V; IsGrouped picks the mode. SetComparison resets all cached state and
 * then starts either the grouping operation K or the filtering in UpdateInstances. UpdateInstances
 * does nothing while K is pending, so grouping always finishes before filtering begins. Reachable
 * sizes (operation aic, values in aib) and held sizes (operation A, values in N.HeldInstances) are
 * computed asynchronously. Their progress is pushed into visible entries at most every T, and
 * group totals are recomputed through aig. Analysis issues load separately through aih into aij
 * and aii.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using GaltaVan.Profiler.Memory;
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory.Analysis;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Metadata;
using System.Text;
using System.Threading;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using GaltaVan.Profiler;
using ContainerControl = System.Windows.Forms.ContainerControl;

namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter : BrowserBase, j.CQ, j.IBrowserPresenter, IDisposable
	{
		/// <summary>
		/// Raised by OnSelectionChanged when either child presenter's selection changes. Add and
		/// remove are lock-free: each combines with the current delegate and uses CompareExchange
		/// to store it in ail. If another thread swapped ail in between, the returned value differs
		/// and the loop retries, so no concurrent subscription is lost.
		/// </summary>
		public event EventHandler Changed
		{
            add
            {
                EventHandler nmmEventHandler;
                EventHandler eventHandler = this.ail;
                do
                {
                    nmmEventHandler = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(nmmEventHandler, value);
                    eventHandler = Interlocked.CompareExchange(ref this.ail, value2, nmmEventHandler);
                }
                while (eventHandler != nmmEventHandler);
            }
            remove
            {
                EventHandler nmmEventHandler;
                EventHandler eventHandler = this.ail;
                do
                {
                    nmmEventHandler = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(nmmEventHandler, value);
                    eventHandler = Interlocked.CompareExchange(ref this.ail, value2, nmmEventHandler);
                }
                while (eventHandler != nmmEventHandler);
            }
		}

		/// <summary>
		/// Raised at the end of ShowFilteredInstances; subscription uses the same compare-exchange
		/// retry as Changed, on aim.
		/// </summary>
		public event EventHandler Refreshed
		{
            add
            {
                EventHandler nmmEventHandler;
                EventHandler eventHandler = this.aim;
                do
                {
                    nmmEventHandler = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(nmmEventHandler, value);
                    eventHandler = Interlocked.CompareExchange(ref this.aim, value2, nmmEventHandler);
                }
                while (eventHandler != nmmEventHandler);
            }
            remove
            {
                EventHandler nmmEventHandler;
                EventHandler eventHandler = this.aim;
                do
                {
                    nmmEventHandler = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(nmmEventHandler, value);
                    eventHandler = Interlocked.CompareExchange(ref this.aim, value2, nmmEventHandler);
                }
                while (eventHandler != nmmEventHandler);
            }
		}

		/// <summary>
		/// Both child presenters feed the same filter, selection and column handlers, while only V
		/// reports grouped-item changes; Dispose detaches each of these subscriptions. The
		/// settings' PropertyChanged reruns UpdateGrouping. UpdateGrouping runs here, after the
		/// event wiring, so the correct child is marked active from the start.
		/// </summary>
		internal TypeInstancesPresenter(TypeDetailsPresenter C, tP p, xk groupedControl, j.ContextArgs updateState, RootPathsLoader parent, UpdatingState updating)
			: base(C.C, updateState)
		{
			this.ain = C.DetailsSettings;
			this.o = p;
			this.V = groupedControl;
			this.G = updating;
			this.aik = new RootPathsLoader(p.K, false);
			this.o.P += new EventHandler(this.OnInstancesFilterChanged);
			this.o.V += new EventHandler(this.OnSelectionChanged);
			this.o.gh += new EventHandler(this.OnColumnsChanged);
			this.V.y += new EventHandler(this.OnGroupedItemsChanged);
			this.V.V += new EventHandler(this.OnSelectionChanged);
			this.V.P += new EventHandler(this.OnInstancesFilterChanged);
			this.V.gh += new EventHandler(this.OnColumnsChanged);
			this.V.b = base.D;
			((j.Ci)this.ain).PropertyChanged += new PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
			this.x = parent;
			this.UpdateGrouping();
			this.RegisterCommands(p);
			this.RegisterCommands(groupedControl);
		}

		/// <summary>
		/// Each child presenter gets its own SingleTypeCommandHandler bound to it, so show-details
		/// acts on the presenter whose command fired. The held-instances and type-details commands
		/// go to this presenter, which reads its selection through GetSelectedEntries.
		/// </summary>
		private void RegisterCommands(xx presenter)
		{
            SingleTypeCommandHandler handler = new SingleTypeCommandHandler();
            handler.j = presenter;
            handler.i = this;
            handler.j.s.Add(new UICommandBinding(ProfilerCommands.ShowHeldInstancesCommand,
                new ProcessUICommandEventHandler(this.ExecuteShowHeldInstances),
                new UpdateUICommandEventHandler(this.UpdateShowHeldInstances)));
            handler.j.s.Add(new UICommandBinding(ProfilerCommands.ShowTypeDetailsCommand,
                new ProcessUICommandEventHandler(this.ExecuteShowTypeDetails),
                new UpdateUICommandEventHandler(this.UpdateShowTypeDetails)));
            handler.j.s.Add(new UICommandBinding(ProfilerCommands.ShowDetailsCommand,
                new ProcessUICommandEventHandler(handler.ExecuteShowDetails),
                new UpdateUICommandEventHandler(handler.UpdateShowDetails)));
		}

		/// <summary>
		/// Only entries with a non-empty id count. With exactly one, that id becomes the main id,
		/// and the shown ids are the non-empty ids from presenter.t(). With several, they are the
		/// shown ids, and the main id is presenter.Y when it has an id, else the first selected.
		/// For example, if A and B are selected and Y is B, B is the main id and the list is [A,
		/// B]. Nothing is shown when no id remains.
		/// </summary>
		private void ShowDetails(xx presenter, GaltaVan.NetMemProfiler.Presenters.InstanceEntry[] selectedEntries)
		{
            var ids = new List<TypeInstanceId>();
            foreach (var entry in selectedEntries)
            {
                if (entry.InstanceId != TypeInstanceId.Empty)
                {
                    ids.Add(entry.InstanceId);
                }
            }

            TypeInstanceId mainId;
            TypeInstanceId[] showIds;
            if (ids.Count > 0)
            {
                if (ids.Count == 1)
                {
                    var childIds = new List<TypeInstanceId>();
                    var children = presenter.t();
                    foreach (var child in children)
                    {
                        if (child.InstanceId != TypeInstanceId.Empty)
                        {
                            childIds.Add(child.InstanceId);
                        }
                    }
                    mainId = ids[0];
                    showIds = childIds.ToArray();
                }
                else
                {
                    showIds = ids.ToArray();
                    var mainChild = presenter.Y;
                    if (mainChild != null && mainChild.InstanceId != TypeInstanceId.Empty)
                    {
                        mainId = mainChild.InstanceId;
                    }
                    else
                    {
                        mainId = showIds[0];
                    }
                }
                base.C.c(mainId, new j.InstanceIdList(showIds), true, true);
            }
        }

        private void OnSettingsPropertyChanged(object b, PropertyChangedEventArgs g)
        {
            UpdateGrouping();
        }


        /// <summary>
        /// Passing false re-filters only settings whose instances are not all retrieved yet.
        /// </summary>
        private void OnGroupedItemsChanged(object b, EventArgs g)
        {
            UpdateInstances(false);
        }

        /// <summary>
        /// Enables the command only for exactly one selected entry; the event is always marked
        /// handled.
        /// </summary>
        private void UpdateSelectionCommand(UpdateUICommandEventArgs g)
        {
            var selectedItems = this.GetSelectedEntries();
            g.CommandUpdater.Enabled = selectedItems.Length == 1;
            g.Handled = true;
        }

        /// <summary>
        /// An instance predicate is turned into an id predicate that resolves ids through base.N;
        /// the result goes to whichever child presenter is active.
        /// </summary>
        public void FilterInstances(Predicate<TypeInstance> commonPredicate)
        {
            InstancePredicate predicate = new InstancePredicate();
            predicate.Y = commonPredicate;
            predicate.Q = base.N;
            if (this.IsGrouped)
            {
                this.V.o(new Predicate<TypeInstanceId>(predicate.Matches));
            }
            else
            {
                this.o.o(new Predicate<TypeInstanceId>(predicate.MatchesInstance));
            }
        }

        public void ApplyIdFilter(Predicate<TypeInstanceId> predicate)
        {
            if (this.IsGrouped)
            {
                this.V.o(predicate);
            }
            else
            {
                this.o.o(predicate);
            }
        }

        /// <summary>
        /// Always reads the flat presenter o's current entry, even in grouped mode;
        /// TypeInstanceId.Empty when nothing is current.
        /// </summary>
        public TypeInstanceId SelectedInstanceId
        {
            get
            {
                GaltaVan.NetMemProfiler.Presenters.InstanceEntry instanceEntry = this.o.Y;
                if (instanceEntry != null)
                {
                    return instanceEntry.InstanceId;
                }
                return TypeInstanceId.Empty;
            }
        }

        /// <summary>
        /// Falls back to a when no details settings are present.
        /// </summary>
        private int MaxInstances
        {
            get
            {
                if (this.ain != null)
                {
                    return this.ain.MaxInstances;
                }
                return a;
            }
        }

        /// <summary>
        /// In grouped mode, the entries come from V.J().
        /// </summary>
        internal GaltaVan.NetMemProfiler.Presenters.InstanceEntry[] GetSelectedEntries()
        {
            if (this.IsGrouped)
            {
                this.V.E();
                return this.V.J();
            }
            return this.o.J();
        }

        /// <summary>
        /// When grouped and V.U holds, returns all instance ids of every selected group,
        /// concatenated in selection order. For example, groups of 3 and 2 instances give 5 ids.
        /// Otherwise returns the ids of the selected entries.
        /// </summary>
        public GaltaVan.Profiler.Memory.TypeInstanceId[] GetSelectedIds()
        {
            if (this.IsGrouped && this.V.U)
            {
                var instanceIds = new List<GaltaVan.Profiler.Memory.TypeInstanceId>();
                GroupedInstancesItem[] selectedItems;
                selectedItems = this.V.E();
                foreach (var selectedItem in selectedItems)
                {
                    instanceIds.AddRange(selectedItem.InstanceIds);
                }
                return instanceIds.ToArray();
            }
            var instances = this.GetSelectedEntries();
            return Array.ConvertAll<InstanceEntry, TypeInstanceId>(instances, GetInstanceId);
        }

        public override void OnInitialize()
        {

        }

        public override bool IsEmpty
        {
            get
            {
                return base.IsEmpty;
            }
        }

        public bool? HeldInstancesVisible
        {
            get
            {
                return this.o.J;
            }
            set
            {
                this.o.J = value;
            }
        }

        /// <summary>
        /// Does nothing unless both base.M and base.D are set; the visibility level for the
        /// comparison comes from D.MO().
        /// </summary>
        public void ShowCallStackInstances(GaltaVan.Profiler.CallStack callStack, int depth)
        {
            if (base.M != null && base.D != null)
            {
                FunctionVisibilityLevel functionLevel = base.D.MO();
                CallStackMatcher matcher = new CallStackMatcher(base.M, callStack, depth, functionLevel);
                this.FilterInstances(new Predicate<TypeInstance>(matcher.MatchesCallStack));
            }
        }

        public void ShowFunctionInstances(FunctionBase[] functions, bool types, IncludeAllocations allocations, FunctionVisibilityLevel minFunctionVisibilityLevel, FunctionVisibilityLevel maxFunctionVisibilityLevel)
        {
            StackFunctionMatcher matcher = new StackFunctionMatcher();
            matcher.T = functions;
            matcher.n = types;
            matcher.J = allocations;
            matcher.c = minFunctionVisibilityLevel;
            matcher.a = maxFunctionVisibilityLevel;
            matcher.b = this;
            this.FilterInstances(new Predicate<TypeInstance>(matcher.MatchesStack));
        }

        public void ShowRootPathInstances(GaltaVan.Profiler.Memory.TypeRootPathInfo pathInfo)
        {
            RootPathMatcher matcher = new RootPathMatcher(pathInfo);
            this.FilterInstances(new Predicate<TypeInstance>(matcher.MatchesRootPath));
        }

        /// <summary>
        /// In grouped mode, V also gets a type predicate built from the managed types of the given
        /// ids that resolve to an instance; ids with no instance add no type.
        /// </summary>
        public void FilterByIds(ICollection<TypeInstanceId> instanceIds)
        {
            InstanceIdFilter idFilter = new InstanceIdFilter(instanceIds);
            this.ApplyIdFilter(new Predicate<TypeInstanceId>(idFilter.Contains));

            if (this.IsGrouped)
            {
                var cmp = base.N;
                ManagedTypeFilter typeFilter = new ManagedTypeFilter();
                typeFilter.I = new f.UniqueFilter<ManagedType>();
                foreach (var id in instanceIds)
                {
                    var instance = cmp.GetTypeInstance(id);
                    if (instance != null)
                        typeFilter.I.R(instance.ManagedType);
                }
                this.V.U(new Predicate<ManagedType>(typeFilter.Contains));
            }
        }

        /// <summary>
        /// Sets Q so exactly one child presenter is flagged: V when grouped, o otherwise. When the
        /// mode no longer matches M, the mode the current data was loaded for, SetComparison reruns
        /// with the same data. SetComparison sets M before calling back here, so this check then
        /// fails and there is no recursion.
        /// </summary>
        private void UpdateGrouping()
        {
            bool isGrouped = this.IsGrouped;
            this.V.Q = isGrouped;
            this.o.Q = !isGrouped;
            if (this.M != isGrouped)
            {
                this.SetComparison(this.f, this.d, this.ahx);
            }
        }

        /// <summary>
        /// True only when the GroupByType setting is on and the display mode ahx equals
        /// SummaryKind.j.
        /// </summary>
        private bool IsGrouped
        {
            get
            {
                return this.ain.GroupByType && this.ahx == SummaryKind.j;
            }
        }

        /// <summary>
        /// Everything running is cancelled first, including the size calculations. W is set only
        /// when the comparison covers exactly one type. aib is replaced with a new dictionary
        /// rather than cleared, and l and aif are reset so both size calculations may start again.
        /// M must be assigned before UpdateGrouping, or the mode check there would call back into
        /// this method. Both children are cleared with empty flags before grouping or filtering
        /// starts. Because aij and aii were nulled, the issue retrieval at the end always has work
        /// to do.
        /// </summary>
        internal void SetComparison(ComparedTypeInfo comparedTypeInfo, ReadOnlyCollection<TypeInstanceId> instanceIds, SummaryKind displayMode)
        {
            this.CancelOperations(true);
            this.f = comparedTypeInfo;
            if (comparedTypeInfo != null && comparedTypeInfo.Types.Count == 1)
            {
                W = comparedTypeInfo.Types[0];
            }
            else
            {
                W = null;
            }

            this.d = instanceIds;
            this.aia = null;
            this.O = null;
            this.ahy = RetrievedInstances.None;
            this.aij = null;
            this.aii = null;
            this.aib = new Dictionary<TypeInstanceId, ExtendedSize>();
            this.ahz = null;
            this.l = false;
            this.aif = false;

            this.ahx = displayMode;
            this.M = this.IsGrouped;

            this.UpdateGrouping();

            InstancesSummaryFlags flags = new InstancesSummaryFlags();
            this.InitGroupedSummaryFlags(flags);

            this.V.F(null, flags);

            flags = new InstancesSummaryFlags();
            this.InitInstancesSummaryFlags(flags);
            
            this.o.d(null, flags);
            this.o.H = displayMode;


            if (this.M)
            {
                this.StartGrouping();
            }
            else
            {
                this.UpdateInstances(false);
            }

            this.RetrieveAnalysisIssues();
            this.UpdateInfoText();
        }

        /// <summary>
        /// Any pending issue load is cancelled and replaced. The loader receives the current aii
        /// and aij so LoadIssues computes only the missing parts. It is started only when base.C.R,
        /// f and d are all set and at least one of the two caches is missing.
        /// </summary>
        private void RetrieveAnalysisIssues()
        {
            AnalysisIssueLoader loader = new AnalysisIssueLoader();
            loader.n = this;
            if (this.aih != null)
            {
                this.aih.Cancel();
                this.aih = null;
            }

            loader.p = base.C.R;
            loader.O = this.aii;
            loader.C = this.aij;

            var singleType = this.f as GaltaVan.Profiler.Memory.ComparedSingleTypeInfo;
            loader.l = null;
            if (singleType != null)
            {
                loader.l = singleType.TypeInfo;
            }

            loader.B = this.f;

            // Only generate new if not already done
            if (loader.p != null && loader.B != null && this.d != null)
            {
                if (loader.C == null || loader.O == null)
                {
                    this.aih = base.N.ExecuteAsync(
                        new OperationInfo("Retrieving analysis issues"),
                        new AsyncWorkerMethodInvoker(loader.LoadIssues),
                        new GaltaVan.Threading.AsyncCallback(loader.OnIssuesLoaded));

                    // x.V is given the new operation, as it is for the grouping and filtering
                    // operations.
                    this.x.V = this.aih;
                }
            }
        }

        /// <summary>
        /// With false, used when re-filtering, only the filter operation H and the grouped-size
        /// update aig are stopped. Grouping K, the issue load aih and both size calculations keep
        /// running. With true, used by SetComparison, they are stopped as well.
        /// </summary>
        private void CancelOperations(bool clearInstance)
        {
            if (clearInstance)
            {
                this.CancelReachableCalculation();
                this.CancelHeldCalculation();
            }
            if (this.H != null)
            {
                this.H.Cancel();
                this.H = null;
            }
            if (this.aig != null)
            {
                this.aig.Cancel();
                this.aig = null;
            }
            if (clearInstance)
            {
                if (this.K != null)
                {
                    this.K.Cancel();
                    this.K = null;
                }
                if (this.aih != null)
                {
                    this.aih.Cancel();
                    this.aih = null;
                }
            }
        }

        /// <summary>
        /// Disposed-instance data is flagged only when the compared type info is disposable and U
        /// is set; IsEmptyComparison is set only for the grouped view.
        /// </summary>
        private void InitGroupedSummaryFlags(InstancesSummaryFlags flags)
        {
            flags.HasNewRemoved = base.Q;
            flags.IsEmptyComparison = base.P.IsEmpty;
            flags.HasAge = this.c && base.X;
            if (this.f != null && this.f.IsDisposable && this.U)
            {
                flags.HasDisposed = true;
            }
        }

        /// <summary>
        /// Relies on W, so the disposed and root-kind flags can only be set when the comparison
        /// covers exactly one type. HasRootKind matches CreateInstanceEntry, which sets m_rootKind
        /// only for GC-handle pseudo types.
        /// </summary>
        private void InitInstancesSummaryFlags(InstancesSummaryFlags flags)
        {
            flags.HasNewRemoved = base.Q;
            flags.HasAge = this.c && base.X;

            if (this.W != null)
            {
                if (this.W.IsDisposable && this.U)
                {
                    flags.HasDisposed = true;
                }

                if (this.W.IsGCHandlePseudoType)
                {
                    flags.HasRootKind = true;
                }
            }
        }

        /// <summary>
        /// Does nothing without instance ids. The operation is stored in K, so UpdateInstances
        /// waits until OnGroupingCompleted clears it.
        /// </summary>
        private void StartGrouping()
        {
            if (this.d != null)
            {
                GroupingWorker worker = new GroupingWorker();
                worker.H = this;
                worker.b = base.N;
                worker.k = base.M;
                worker.o = new InstanceFieldsRetriever(worker.b, base.e, this.aib, worker.b.HeldInstances, this.aij, false);
                this.K = base.N.ExecuteAsync<GroupedInstancesItem[]>(
                    new OperationInfo("Grouping instances"),
                    new AsyncWorkerMethodInvoker<GroupedInstancesItem[]>(worker.GroupInstances),
                    new AsyncCallback<GroupedInstancesItem[]>(this.OnGroupingCompleted));

                this.x.V = this.K;
            }
        }

        /// <summary>
        /// Returns at once while grouping runs; OnGroupingCompleted later calls ShowGroupedItems,
        /// which calls this with false. One tD is built per filter setting. With
        /// updateFilterBeforeList false, settings whose instances are all retrieved are skipped.
        /// For example, with three groups where two are fully retrieved, false re-filters one group
        /// and true re-filters all three.
        /// </summary>
        private void UpdateInstances(bool updateFilterBeforeList)
        {
            FilterCompletionHandler completion = new FilterCompletionHandler();
            completion.o = this;
            if (this.K != null)
            {
                return;
            }
            xx presenter = this.ActivePresenter;

            var filterSettings = this.GetFilterSettings();
            completion.W = new List<tD>();
            bool hasItems = false;

            foreach (var filterSetting in filterSettings)
            {
                if (filterSetting.b == RetrievedInstances.All && !updateFilterBeforeList)
                {
                    continue;
                }

                var item = new tD(filterSetting);
                completion.W.Add(item);

                hasItems = true;
            }

            if (completion.W.Count > 0)
            {
                // Starting a new filter cancels the previous filter operation and any grouped-size
                // update.
                this.CancelOperations(false);

                if (hasItems)
                {
                    FilterWorker worker = new FilterWorker();
                    worker.F = completion;
                    worker.a = presenter.x();
                    worker.c = base.N;
                    worker.g = this.aib;
                    worker.air = this.aij;
                    worker.D = this.f;
                    worker.v = base.C.R;
                    worker.t = base.e;
                    worker.E = base.D.Mq();
                    // The worker's result is delivered to completion.OnFilterCompleted, which
                    // starts the size calculations and shows the entries.
                    this.H = base.N.ExecuteAsync(
                        new OperationInfo("Filtering instances"),
                        new AsyncWorkerMethodInvoker(worker.FilterInstances),
                        new GaltaVan.Threading.AsyncCallback(completion.OnFilterCompleted));

                    if (x != null && this.H != null)
                        this.x.V = this.H;
                }
                else
                {
                    this.StartReachableCalculation();
                    this.StartHeldCalculation();
                    this.ShowFilteredInstances(completion.W);
                }
            }
        }

        /// <summary>
        /// Grouped mode gives one setting per item in V.t(), built from the item, its ids and its
        /// retrieved state. Flat mode gives a single setting with no item, all ids in d, and the
        /// current retrieved state ahy.
        /// </summary>
        private tr[] GetFilterSettings()
        {
            if (this.IsGrouped)
            {
                return Array.ConvertAll<GroupedInstancesItem, tr>(this.V.t(), CreateFilterSetting);
            }
            else
            {
                return new tr[] { new tr(null, this.d, this.ahy) };
            }
        }

        /// <summary>
        /// Matches GetFilterSettings: the list of each grouped item, or o's single list in flat
        /// mode.
        /// </summary>
        private TypedList<GaltaVan.NetMemProfiler.Presenters.InstanceEntry>[] GetInstanceLists()
        {
            if (this.IsGrouped)
            {
                return Array.ConvertAll<GroupedInstancesItem, TypedList<InstanceEntry>>(this.V.t(), GetItemInstances);
            }
            else
            {
                return new TypedList<GaltaVan.NetMemProfiler.Presenters.InstanceEntry>[] {this.o.U};
            }
        }

        private xx ActivePresenter
        {
            get
            {
                if (!this.IsGrouped)
                {
                    return this.o;
                }
                return this.V;
            }
        }

        /// <summary>
        /// HasAllArrayUsage starts true only when there is at least one item and is cleared by any
        /// item without array components; HasAnyArrayUsage is set by any item with them. For
        /// example, an array group plus a non-array group gives Any true and All false. The batch
        /// update makes OnInstancesFilterChanged ignore events raised by V.F, so filtering runs
        /// once, through the explicit call.
        /// </summary>
        private void ShowGroupedItems()
        {
            using (UpdateHandle update = this.G.BeginUpdate())
            {
                InstancesSummaryFlags flags = new InstancesSummaryFlags();
                this.InitGroupedSummaryFlags(flags);

                if (this.aia.Length > 0)
                {
                    flags.HasAllArrayUsage = true;
                }

                foreach (GaltaVan.NetMemProfiler.Presenters.GroupedInstancesItem items in this.aia)
                {
                    if (items.ArrayComponentsCount != null)
                        flags.HasAnyArrayUsage = true;
                    else
                        flags.HasAllArrayUsage = false;

                    // Any group with leaked instances sets the memory-leak flag.
                    if (items.MemoryLeakInstancesCount > 0 && items.MemoryLeakInstancesCount != null)
                        flags.HasMemLeak = true;
                }

                this.V.F(this.aia, flags);
                this.UpdateInstances(false);
            }
        }

        /// <summary>
        /// In grouped mode, each setting's V.Y is the GroupedInstancesItem given to
        /// CreateFilterSetting, and group totals are refreshed afterwards. In flat mode,
        /// GetFilterSettings produced a single setting, so only index 0 is read. Its o, i and j go
        /// to O, ahy and v. v is the total in UpdateInfoText's truncation message, and
        /// OnReachableCompleted compares O with d. Refreshed is raised in both modes.
        /// </summary>
        private void ShowFilteredInstances(IList<tD> filterSettings)
        {
            if (this.IsGrouped)
            {
                this.V.H = base.C.R;
                foreach (var filterSetting in filterSettings)
                {
                    var item = (GroupedInstancesItem)filterSetting.V.Y;
                    var instances = this.GetInstanceEntries(filterSetting);
                    this.V.n(item, instances, filterSetting.Q);
                }
                this.UpdateGroupedItems();
            }
            else
            {
                var filterSetting = filterSettings[0];
                this.o.H = base.C.R;
                this.O = filterSetting.o;
                this.ahy = filterSetting.i;
                this.v = filterSetting.j;
                var instances = this.GetInstanceEntries(filterSetting);
                using (UpdateHandle update = this.G.BeginUpdate())
                {
                    this.o.d(instances, filterSetting.Q);
                }
            }

            this.UpdateInfoText();

            if (this.aim != null)
                this.aim(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses the entries FilterWorker prebuilt on the setting; when none are there, it builds
        /// them here with a fresh retriever over the current aib, held sizes and issue levels.
        /// </summary>
        private List<InstanceEntry> GetInstanceEntries(tD filterSetting)
        {
            List<InstanceEntry> instances = filterSetting.X;
            if (instances == null)
            {
                var heldInstances = new InstanceFieldsRetriever(base.N, base.e, this.aib, base.N.HeldInstances, this.aij, false);
                var refOption = base.D.Mq();
                instances = TypeInstancesPresenter.CreateInstanceEntries(filterSetting.o, filterSetting.i, this.f, refOption, heldInstances, base.N, base.C.R, base.e);
            }
            return instances;
        }

        /// <summary>
        /// Without type info, no real entries are created. A trailing placeholder marks a truncated
        /// list: InstanceEntry(false) for SubsetSelected and InstanceEntry(true) for
        /// SubsetTopInstances. For example, three ids in the SubsetTopInstances state yield four
        /// entries.
        /// </summary>
        private static List<InstanceEntry> CreateInstanceEntries(IList<TypeInstanceId> instanceIds, RetrievedInstances retrievedState, ComparedTypeInfo typeInfo, ReferencesOption referencesOption, InstanceFieldsRetriever m_filterOptions, ProfilerComparison cmp, AnalysisResult analysisIssues, NameProvider nameProvider)
        {
            var typedInstances = new List<InstanceEntry>();

            if (typeInfo != null)
            {
                for (int i = 0; i < instanceIds.Count; ++i)
                {
                    var instance = cmp.GetTypeInstance(instanceIds[i]);

                    var listItem = CreateInstanceEntry(instance, typeInfo, referencesOption, m_filterOptions, cmp, nameProvider);
                    typedInstances.Add(listItem);
                }
            }

            if (retrievedState == RetrievedInstances.SubsetSelected)
            {
                typedInstances.Add(new InstanceEntry(false));
            }
            else if (retrievedState == RetrievedInstances.SubsetTopInstances)
            {
                typedInstances.Add(new InstanceEntry(true));
            }

            return typedInstances;
        }

        /// <summary>
        /// The referrer count adds identified root referrers to the references counted for the
        /// option; for example, 2 references plus 1 root referrer gives 3. Reachable and held sizes
        /// are read once here and may be null; the update methods patch them later. Arrays get
        /// array usage. GC-handle pseudo types get the root kind of their handle's referrer, or
        /// RootTypeUnknown when none is found.
        /// </summary>
        private static InstanceEntry CreateInstanceEntry(TypeInstance instance, ComparedTypeInfo typeInfo,
                    ReferencesOption referencesOption, InstanceFieldsRetriever m_filterOptions, ProfilerComparison cmp, NameProvider nameProvider)
        {
            bool isNew = instance.IsNew;
            int referrersCount = instance.GetReferrersCount(referencesOption);
            referrersCount += instance.IdentifiedRootReferrersCount;

            var analysisIssue = m_filterOptions.GetAnalysisIssue(instance.InstanceId);
            var gcCount = cmp.GetGcCount(instance.Runtime);
            var managedType = instance.ManagedType;

            string stringValue = null;
            if (managedType.IsPrimitive || managedType.IsValueType)
            {
                stringValue = m_filterOptions.FormatValue(instance);
            }

            var listItem = new InstanceEntry(nameProvider, isNew, instance.IsDisposed, instance.IsMemoryLeak, instance.InstanceId, 
                stringValue, instance.ManagedType,
                referrersCount, instance.Size, m_filterOptions.GetReachableInstances(instance.InstanceId), 
                m_filterOptions.GetHeldInstances(instance.InstanceId), instance.GetAge(gcCount), 
                analysisIssue, instance.InstanceAddress);

            if (managedType.IsArray)
            {
                listItem.m_arrayUsage = instance.GetArrayUsage();
            }
            else if (managedType.IsGCHandlePseudoType)
            {
                var handleReferrer = cmp.GetRootFromGCHandle(instance.InstanceId);
                RootFlags flags;
                if (handleReferrer != null)
                {
                    flags = handleReferrer.RootFlags;
                }
                else
                {
                    flags = RootFlags.RootTypeUnknown;
                }

                listItem.m_rootKind = new ObjectRootKind(flags);
            }
            return listItem;
        }

        /// <summary>
        /// Only the flat view with type info shows text, and only when the list is truncated or an
        /// error text is pending. For example, with MaxInstances 1000 and v 25000, the message
        /// reads top 1,000 of 25,000 in the format culture. An error goes on its own line after it.
        /// In every other case o.p is cleared.
        /// </summary>
        private void UpdateInfoText()
        {
            if (!this.IsGrouped)
            {
                if (this.ahy != RetrievedInstances.All || this.ahz != null)
                {
                    if (this.f != null)
                    {
                        StringBuilder builder = new StringBuilder();
                        if (this.ahy != RetrievedInstances.All)
                        {
                            builder.AppendFormat(CultureHelper.FormatCulture, "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.", this.MaxInstances, this.v);
                        }
                        if (this.ahz != null)
                        {
                            if (builder.Length > 0)
                            {
                                builder.Append(Environment.NewLine);
                            }
                            builder.Append(this.ahz);
                        }
                        this.o.p = builder.ToString();
                        return;
                    }
                }
            }
            this.o.p = null;
        }

        /// <summary>
        /// Both issue caches are nulled first, so RetrieveAnalysisIssues reloads everything.
        /// </summary>
        protected internal override void OnReset()
        {
            base.OnReset();

            this.aij = null;
            this.aii = null;

            this.RetrieveAnalysisIssues();
        }

        /// <summary>
        /// Starts only when the active presenter's x flag is set, no earlier run has completed (l),
        /// none is running, and there are instance ids; when x is off, a running calculation is
        /// cancelled. Setting aid means the run covers all of d, which UpdateStatusText reports.
        /// The progress throttle starts from w.
        /// </summary>
        private void StartReachableCalculation()
        {
            if (this.ActivePresenter.x)
            {
                if (!this.l && this.aic == null && this.d != null)
                {
                    this.aid = true;
                    this.w = TickCount.Now;

                    this.aic = base.N.CalculateSizeWithChildrenAsync(this.d, this.aib, null, null);

                    // The new operation is passed to aik.st, as the held calculation also is.
                    this.aik.st(this.aic);

                    this.aic.ProgressChanged += new ProfilerProgressChangedEventHandler(this.OnReachableProgress);

                    this.aic.Completed += new OperationCompletedEventHandler<IDictionary<TypeInstanceId, ExtendedSize>>(this.OnReachableCompleted);
                }
            }
            else
            {
                this.CancelReachableCalculation();
            }
            this.UpdateStatusText();
        }

        /// <summary>
        /// Cancels under the lock on aib, the same lock the readers take around each lookup;
        /// returns whether a calculation was running.
        /// </summary>
        private bool CancelReachableCalculation()
        {
            if (this.aic != null)
            {
                lock (this.aib)
                {
                    this.aic.Cancel();
                }
                this.aic = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The reachable message takes precedence over the held one; when neither calculation runs,
        /// o.b is not changed.
        /// </summary>
        private void UpdateStatusText()
        {
            if (this.aic != null)
            {
                if (!this.aid)
                {
                    this.o.b = "Investigating reachable instances for included instances...";
                    return;
                }
                this.o.b = "Investigating reachable instances for all instances...";
                return;
            }
            if (this.A != null)
            {
                this.o.b = "Investigating held instances...";
            }
        }

        /// <summary>
        /// Progress from a replaced calculation is ignored. Visible values refresh at most once per
        /// T (100 ms). For example, a report 40 ms after the last refresh is skipped, while one at
        /// 120 ms refreshes and restarts the interval.
        /// </summary>
        private void OnReachableProgress(object sender, ProfilerProgressChangedEventArgs e)
        {
            if (this.aic == sender && this.aic.HasPendingResult)
            {
                TickCount now = TickCount.Now;
                if (now - this.w >= T)
                {
                    this.UpdateReachableInstances();
                    this.w = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Events from a replaced calculation are ignored. A run over all instances (aid) finishes
        /// and re-filters with the final values. A run over the displayed subset pushes its values
        /// and then starts a second run over all of d when the displayed ids O are a different
        /// collection object than d. A cancelled run, with neither result nor error, only refreshes
        /// the status text.
        /// </summary>
        private void OnReachableCompleted(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (sender == this.aic)
            {
                this.aic = null;
                if (e.HasResult)
                {
                    bool calculatedSelection = !this.aid;
                    this.ahz = null;

                    if (calculatedSelection)
                    {
                        this.UpdateReachableInstances();
                        if (this.O != this.d)
                        {
                            this.aid = true;
                            this.w = TickCount.Now;

                            this.aic = base.N.CalculateSizeWithChildrenAsync(this.d, this.aib, null, null);

                            this.aik.st(this.aic);

                            this.aic.ProgressChanged += new ProfilerProgressChangedEventHandler(this.OnReachableProgress);

                            this.aic.Completed += new OperationCompletedEventHandler<IDictionary<TypeInstanceId, ExtendedSize>>(this.OnReachableCompleted);
                        }
                        else
                        {
                            this.CompleteReachableCalculation();
                        }
                    }
                    else
                    {
                        this.CompleteReachableCalculation();
                        this.UpdateInstances(true);
                    }
                }
                else if (e.Error != null)
                {
                    // Out-of-memory gets its own message; any other failure gets a generic one.
                    if (e.Error is OutOfMemoryException)
                    {
                        this.ahz = "ERROR! Not enough memory to calculate \"Size (with children)\"";
                    }
                    else
                    {
                        this.ahz = "ERROR! Failed to calculate \"Size (with children)\"";
                    }

                    this.UpdateInfoText();
                }
                this.UpdateStatusText();
            }
        }

        /// <summary>
        /// Setting l stops StartReachableCalculation from running again until SetComparison. When
        /// aib holds fewer sizes than there are instance ids, at least one failed; for example, 498
        /// sizes for 500 ids sets the error text, unless an error is already shown.
        /// </summary>
        private void CompleteReachableCalculation()
        {
            this.l = true;
            if (this.aib.Count < this.d.Count && this.ahz == null)
            {
                this.ahz = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
                this.UpdateInfoText();
            }
        }

        /// <summary>
        /// Q marks grouped reachable totals as stale for UpdateGroupedItems; OnGroupedItemsUpdated
        /// clears it. When the active presenter's n flag is set, the whole view is re-filtered.
        /// Otherwise each visible entry whose value changed is patched in place, and a list's u()
        /// is called only if one of its entries changed.
        /// </summary>
        private void UpdateReachableInstances()
        {
            if (this.aib != null)
            {
                this.Q = true;

                if (this.ActivePresenter.n)
                {
                    this.UpdateInstances(true);
                }
                else
                {
                    var instanceLists = this.GetInstanceLists();
                    foreach (var instances in instanceLists)
                    {
                        bool hasChanges = false;

                        foreach (var instance in instances)
                        {
                            lock (this.aib)
                            {
                                ExtendedSize reachable;
                                if (this.aib.TryGetValue(instance.InstanceId, out reachable))
                                {
                                    if (instance.ReachableInstances == null || 
                                        instance.ReachableInstances.Value != reachable)
                                    {
                                        instance.ReachableInstances = reachable;
                                        hasChanges = true;
                                    }
                                }
                            }
                        }
                        if (hasChanges)
                            instances.u();
                    }
                }

                if (this.IsGrouped)
                {
                    this.UpdateGroupedItems();
                }
            }
        }

        /// <summary>
        /// Same pattern as the reachable calculation, but it also needs type info and uses aif and
        /// aie. Its sizes are read back from N.HeldInstances.
        /// </summary>
        private void StartHeldCalculation()
        {
            if (this.ActivePresenter.I)
            {
                if (!this.aif && this.A == null && this.d != null && this.f != null)
                {
                    this.aie = TickCount.Now;

                    this.A = base.N.CalculateHeldBytesAsync(this.d, null, null);

                    this.aik.st(this.A);

                    this.A.ProgressChanged += new ProfilerProgressChangedEventHandler(this.OnHeldProgress);

                    this.A.Completed += new OperationCompletedEventHandler(this.OnHeldCompleted);
                }
            }
            else
            {
                this.CancelHeldCalculation();
            }
            this.UpdateStatusText();
        }

        /// <summary>
        /// Writes to the held dictionary are suspended around the cancel, as in FilterWorker, and
        /// resumed even if Cancel throws.
        /// </summary>
        private bool CancelHeldCalculation()
        {
            if (this.A != null)
            {
                base.N.HeldInstances.SuspendWrite();
                try
                {
                    this.A.Cancel();
                }
                finally
                {
                    base.N.HeldInstances.ResumeWrite();
                }
                this.A = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A stale sender is ignored; a failed run clears A and leaves aif false.
        /// </summary>
        private void OnHeldCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == this.A)
            {
                this.A = null;
                if (e.HasResult)
                {
                    this.aif = true;
                    this.UpdateHeldInstances();
                }
            }
            this.UpdateStatusText();
        }

        private void OnHeldProgress(object sender, ProfilerProgressChangedEventArgs e)
        {
            if (sender == this.A && this.A.HasPendingResult)
            {
                TickCount now = TickCount.Now;
                if (now - this.aie >= T)
                {
                    this.UpdateHeldInstances();

                    this.aie = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// aio marks grouped held totals as stale, as Q does for reachable totals. The local named
        /// reachable holds a held size.
        /// </summary>
        private void UpdateHeldInstances()
        {
            var heldInstances = base.N.HeldInstances;
            if (heldInstances != null)
            {
                this.aio = true;
                if (this.ActivePresenter.W)
                {
                    this.UpdateInstances(true);
                }
                else
                {
                    var instancesForItems = this.GetInstanceLists();

                    foreach (var instances in instancesForItems)
                    {
                        bool hasChanges = false;
                        foreach (var instance in instances)
                        {
                            lock (heldInstances)
                            {
                                ExtendedSize reachable;
                                if (heldInstances.TryGetValue(instance.InstanceId, out reachable))
                                {
                                    if (instance.HeldInstances == null || 
                                        instance.HeldInstances.Value != reachable)
                                    {
                                        instance.HeldInstances = reachable;
                                        hasChanges = true;
                                    }
                                }
                            }
                        }
                        if (hasChanges)
                            instances.u();
                    }
                }

                if (this.IsGrouped)
                {
                    this.UpdateGroupedItems();
                }
            }
        }

        /// <summary>
        /// Items missing a held maximum are queued when held totals are stale; otherwise items
        /// missing a reachable maximum are queued when reachable totals are stale. The else-if
        /// queues each item at most once. Any earlier update is cancelled before the new one
        /// starts.
        /// </summary>
        private void UpdateGroupedItems()
        {
            ReachableSizeWorker worker = new ReachableSizeWorker();
            worker.Q = this;

            bool updateGroupedReachable = this.V.x && this.Q;

            bool updateGroupedHeld = this.V.I && this.aio;

            worker.X = new List<GroupedInstancesItem>();
            foreach (var item in this.V.K)
            {
                if (updateGroupedHeld && item.MaxHeldBytesCount == null)
                    worker.X.Add(item);
                else if (updateGroupedReachable && item.MaxReachableInstancesCount == null) 
                    worker.X.Add(item);
            }
            if (worker.X.Count > 0)
            {
                if (this.aig != null)
                    this.aig.Cancel();
                this.aig = base.N.ExecuteAsync<List<GroupedInstanceResult>>(
                    new OperationInfo("Updating grouped items"),
                    new AsyncWorkerMethodInvoker<List<GroupedInstanceResult>>(worker.ComputeReachableSizes),
                    new AsyncCallback<List<GroupedInstanceResult>>(this.OnGroupedItemsUpdated));
            }
        }

        /// <summary>
        /// Group totals are maxima, not sums, taken separately for count and bytes. For example,
        /// instances with held sizes (3, 120) and (5, 80) give Held (5, 120), with the two parts
        /// from different instances. A side is reported only when every instance has a value, and
        /// the scan stops once both sides lack one. Null means neither side is complete.
        /// </summary>
        private GroupedInstanceResult ComputeGroupedSizes(GroupedInstancesItem item, AsyncWorkerBase task)
        {
            int heldCount = 0;
            long heldBytes = 0;

            bool allHeldEqual = true;
            int reachableCount = 0;
            long reachableBytes = 0;
            bool allReachableEqual = true;

            CachedCountDictionary heldInfo = base.N.HeldInstances;

            ExtendedSize heldSize;
            ExtendedSize reachableSize;

            foreach (var instanceId in item.InstanceIds)
            {
                task.CheckCancelled();
                if (allHeldEqual)
                {
                    lock (heldInfo)
                    {
                        if (heldInfo.TryGetValue(instanceId, out heldSize))
                        {
                            heldCount = Math.Max(heldSize.InstancesCount, heldCount);
                            heldBytes = Math.Max(heldSize.BytesCount, heldBytes);
                        }
                        else
                        {
                            allHeldEqual = false;
                        }
                    }
                }

                if (allReachableEqual)
                {
                    lock (this.aib)
                    {
                        if (this.aib.TryGetValue(instanceId, out reachableSize))
                        {
                            reachableCount = Math.Max(reachableSize.InstancesCount, reachableCount);
                            reachableBytes = Math.Max(reachableSize.BytesCount, reachableBytes);
                        }
                        else
                        {
                            allReachableEqual = false;
                        }
                    }
                }

                if (!allHeldEqual && !allReachableEqual)
                    break;
            }
            if (allHeldEqual || allReachableEqual)
            {
                return new GroupedInstanceResult
                    {
                        Item = item,
                        Held = allHeldEqual ? new ExtendedSize(heldCount, heldBytes) : (ExtendedSize?)null,
                        Reachable = allReachableEqual ? new ExtendedSize(reachableCount, reachableBytes) : (ExtendedSize?)null,
                    };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Every item gets its issues reassigned, or null when none exist, so issues from an
        /// earlier comparison do not remain; the list is refreshed once at the end.
        /// </summary>
        private void AssignGroupedIssues()
        {
            if (this.IsGrouped)
            {
                using (var updating = this.G.BeginUpdate())
                {
                    foreach (var itemWrapper in this.V.K)
                    {
                        FoundAnalysisIssue[] issues = null;
                        if (this.aii != null)
                        {
                            this.aii.TryGetValue(itemWrapper.Type, out issues);
                        }

                        itemWrapper.AssignAnalysisIssues(issues);
                    }
                    this.V.K.u();
                }
            }
        }

        /// <summary>
        /// Ignored during a batch update, because the code holding the update (ShowGroupedItems,
        /// OnIssuesLoaded) re-filters itself.
        /// </summary>
        private void OnInstancesFilterChanged(object sender, EventArgs e)
        {
            if (!this.G.IsUpdating)
            {
                this.UpdateInstances(true);
            }
        }

        /// <summary>
        /// Forwards either child's selection change as Changed, with this presenter as the sender.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (this.ail != null)
                this.ail(this, EventArgs.Empty);
        }

        private void OnColumnsChanged(object sender, EventArgs e)
        {
            this.StartHeldCalculation();
            this.StartReachableCalculation();
        }

        public override j.ViewState GetPresenterState()
        {
            return base.GetPresenterState();
        }

        #region IDispose Members
		/// <summary>
		/// Only the size calculations are cancelled here. Unsubscribing with new delegate instances
		/// works because delegates compare equal by target and method.
		/// </summary>
		public override void Dispose()
		{
            base.Dispose();

            CancelHeldCalculation();
            CancelReachableCalculation();

            this.o.P -= new EventHandler(this.OnInstancesFilterChanged);
            this.o.V -= new EventHandler(this.OnSelectionChanged);
            this.o.gh -= new EventHandler(this.OnColumnsChanged);

            this.V.y -= new EventHandler(this.OnGroupedItemsChanged);
            this.V.V -= new EventHandler(this.OnSelectionChanged);
            this.V.P -= new EventHandler(this.OnInstancesFilterChanged);
            this.V.gh -= new EventHandler(this.OnColumnsChanged);
            ((j.Ci)this.ain).PropertyChanged -= new PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
		}
		#endregion

        /// <summary>
        /// Acts only on exactly one selected entry; the command is marked handled in every case.
        /// </summary>
        private void ExecuteShowHeldInstances(object sender, ProcessUICommandEventArgs args)
        {
            InstanceEntry[] list = this.GetSelectedEntries();
            if (list.Length == 1)
            {
                HeldInstancesFilterDefinition filterDefinition =
                    new HeldInstancesFilterDefinition(base.N, list[0].InstanceId);
                base.C.JW(filterDefinition, true, true);
            }

            args.Handled = true;
        }

        private void UpdateShowHeldInstances(object sender, UpdateUICommandEventArgs args)
        {
            this.UpdateSelectionCommand(args);
        }

        /// <summary>
        /// GetTypeInstance may return null; nothing is shown in that case.
        /// </summary>
        private void ExecuteShowTypeDetails(object sender, ProcessUICommandEventArgs args)
        {
            InstanceEntry[] list = this.GetSelectedEntries();
            if (list.Length == 1)
            {
                TypeInstance instance = base.N.GetTypeInstance(list[0].InstanceId);
                if (instance != null)
                    base.C.JV(instance.ManagedType, true, true);
            }

            args.Handled = true;
        }

        /// <summary>
        /// The command is shown only when the compared info is a ComparedFilterInfo and is then
        /// enabled for a single selection.
        /// </summary>
        private void UpdateShowTypeDetails(object sender, UpdateUICommandEventArgs args)
        {
            if (this.f is ComparedFilterInfo)
            {
                InstanceEntry[] list = this.GetSelectedEntries();
                args.CommandUpdater.Enabled = list.Length == 1;
                args.CommandUpdater.Text = "Show Type details";
            }
            else
            {
                args.CommandUpdater.Visible = false;
            }

            args.Handled = true;
        }

        /// <summary>
        /// Converter used with Array.ConvertAll in GetSelectedIds.
        /// </summary>
        private static TypeInstanceId GetInstanceId(InstanceEntry item)
        {
            return item.InstanceId;
        }

        /// <summary>
        /// A replaced or cancelled grouping operation is ignored. K is cleared before the calls
        /// below, so the UpdateInstances inside ShowGroupedItems is not blocked. The groups are
        /// stored in aia before the size calculations start and before issues are assigned to the
        /// newly shown items.
        /// </summary>
        private void OnGroupingCompleted(AsyncOp<GroupedInstancesItem[]> op)
        {
            if (this.K == op)
            {
                this.K = null;
                if (op.HasResult)
                {
                    this.aia = op.Result;
                    this.StartReachableCalculation();
                    this.StartHeldCalculation();
                    this.ShowGroupedItems();
                    this.AssignGroupedIssues();
                }
            }
        }

        /// <summary>
        /// Converter for GetFilterSettings; the item itself is carried along so
        /// ShowFilteredInstances can map results back to it.
        /// </summary>
        private static tr CreateFilterSetting(GroupedInstancesItem p)
        {
            return new tr(p, p.InstanceIds, p.RetrievedInstances);
        }

        private static TypedList<InstanceEntry> GetItemInstances(GroupedInstancesItem p)
        {
            return p.Instances;
        }

        /// <summary>
        /// Only a successful update clears aig and the stale flags Q and aio; after a cancel or
        /// failure they stay set, so the next UpdateGroupedItems queues the same items. The list is
        /// refreshed only when AssignHeld or AssignReachable reports a change.
        /// </summary>
        private void OnGroupedItemsUpdated(AsyncOp<List<GroupedInstanceResult>> op)
        {
            if (op.HasResult)
            {
                this.aig = null;

                var changedItems = op.Result;
                bool hasChanged = false;
                foreach (var entry in changedItems)
                {
                    var item = entry.Item;
                    if (entry.Held != null && item.AssignHeld(entry.Held.Value))
                        hasChanged = true;

                    if (entry.Reachable != null && item.AssignReachable(entry.Reachable.Value))
                        hasChanged = true;
                }

                this.aio = false;
                this.Q = false;

                if (hasChanged)
                {
                    this.V.K.u();
                }
            }
        }

        static TypeInstancesPresenter()
        {
            ahw = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter");
            // T is the minimum interval between progress-driven refreshes of reachable and held
            // values.
            T = TimeSpan.FromMilliseconds(100d);
        }
    }
}
