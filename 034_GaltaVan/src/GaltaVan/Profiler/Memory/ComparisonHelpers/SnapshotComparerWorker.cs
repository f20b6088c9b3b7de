/*
 * Computes how a newer top snapshot differs from an older one and adds the results to a
 * ProfilerComparison: per-type totals, per-resource totals, per-filter totals, and statistics
 * keyed by type or resource plus call stack. CheckForConflictingOperations registers the child
 * progress ops in advance, using the same conditions the later phases test. GetComparedFilters
 * then chooses and creates the filters and runs InvestigateCallStacks. That method runs a fixed
 * sequence of passes over partial call-stack maps, heap-utilization levels, raw instances,
 * resources, peak instances and stack usage. The passes share mutable dictionaries that are frozen
 * through a value cache, stored on the comparison and then set to null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;


namespace GaltaVan.Profiler.Memory.ComparisonHelpers
{
    /// <summary>
    /// Holds references taken from the comparison when the worker is built, plus mutable
    /// accumulators keyed by call stack. A compare-all-types run sets those accumulators to null,
    /// so one instance supports only one such run.
    /// </summary>
    internal class SnapshotComparerWorker
    {        
        /// <summary>
        /// Copies the comparison's primary session, process, both top snapshots, the filters and
        /// the first resource and raw snapshots into fields, so the passes do not have to go back
        /// through the comparison for them.
        /// </summary>
        internal SnapshotComparerWorker(GaltaVan.Profiler.Memory.ProfilerComparison comparison, OpInfoToken opData)
        {
            this.comparison = comparison;
            session = comparison.PrimarySession;
            process = comparison.PrimaryProcess;
            top1 = comparison.TopSnapshot1;
            top2 = comparison.TopSnapshot2;
            executionContextFilter = comparison.ExecutionContextFilter;
            typeInstancesFilter = comparison.ComparisonTypeInstancesFilter;
            resources1 = comparison.ResourceSnapshot1;
            raw1 = comparison.RawSnapshot1;
            // Per-instance view of the comparison. UpdateComparedTypes and both UpdateFilters
            // paths walk it, either in parallel callbacks or in a sequential enumeration.
            comparedRawSet = new CompareItemSet(comparison);

            // Keyed by managed type plus call stack. UpdateHeapUtilization,
            // InvestigatePartialCallStacks, UpdatePeakInstances and AppendInfoAndTypesState all
            // write to it before InvestigateCallStacks freezes it into
            // StackAndTypeUsageCallStacks.
            typeCallStackPartialInstanceCounts = new Dictionary<TypeCallStackKey, CompactComparedInfo>(1000);
            // Receives ResourceCount/ResourceBytes deltas and the main per-instance counts for
            // each resource and call stack. It is published as StackAndResourceUsageCallStacks.
            resourceCallStackPartialInstanceCounts = new Dictionary<ResourceCallStackKey, CompactComparedInfo>(1000);
            // Receives the secondary ResourceCount2/ResourceBytes2 deltas. Memory instances that
            // have an outer instance are not added here. Only entries that differ from the first
            // dictionary are published.
            resourceCallStackPartialInstanceCounts2 = new Dictionary<ResourceCallStackKey, CompactComparedInfo>(1000);
            // Parent progress token. Each phase starts its child op under it, using the OpIds that
            // CheckForConflictingOperations registered.
            this.opData = opData;
        }


        GaltaVan.Profiler.Memory.ProfilerComparison comparison;
        GaltaVan.Profiler.ProfilerSession session;
        GaltaVan.Profiler.ProfiledProcess process;
        TopSnapshot top1;
        TopSnapshot top2;
        ManagedExecutionContextFilter executionContextFilter;
        ITypeInstancesFilter typeInstancesFilter;
        IReadonlyResourceTopSnapshot resources1;
        IReadonlyRawSnapshot raw1;
        OpInfoToken opData;

        /// <summary>
        /// Taken by AppendInfoAndTypesState, so merge callbacks from ForEachInstance write
        /// typeCallStackPartialInstanceCounts one at a time.
        /// </summary>
        readonly object addToSnapshotLock = new object();

        CompareItemSet comparedRawSet;

		Dictionary<TypeCallStackKey, CompactComparedInfo> typeCallStackPartialInstanceCounts;
		Dictionary<ResourceCallStackKey, CompactComparedInfo> resourceCallStackPartialInstanceCounts;
		Dictionary<ResourceCallStackKey, CompactComparedInfo> resourceCallStackPartialInstanceCounts2;

        /// <summary>
        /// Equal infos (by CompactComparedInfo.ValueComparer) are looked up through this cache
        /// before they are stored. Equal values therefore come out as one shared instance, and
        /// StoreResourceCallStackStatistics relies on that when it compares by reference. It is
        /// cleared at the end of the call-stack pass.
        /// </summary>
        ValueCache<CompactComparedInfo> compactInfoCache = new ValueCache<CompactComparedInfo>(CompactComparedInfo.ValueComparer);

        private static readonly ILogger logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Memory.ComparisonHelpers.SnapshotComparer");

        private const int secondReportInterval = 10000;

        private static readonly ConvertingValueCache<CompactComparedInfo> partialInfoCache = new ConvertingValueCache<CompactComparedInfo>(info => info.CreatePartialInfo());

        /// <summary>
        /// These ids tie the child ops registered in CheckForConflictingOperations to the ops that
        /// each phase later starts under the same id.
        /// </summary>
        private static readonly OpId callStacksOpId = new OpId("CallStacksOpId");
        private static readonly OpId comparedTypesOpId = new OpId("ComparedTypesOpId");
        private static readonly OpId typesHeldBytesOpId = new OpId("TypesHeldBytesOpId");
        private static readonly OpId heapUtilizationOpId = new OpId("HeapUtilizationOpId");
        private static readonly OpId filterWithHeldBytesOpId = new OpId("FilterWithHeldBytesOpId");
        private static readonly OpId filterOpId = new OpId("FilterOpId");
        private static readonly OpId filtersOpId = new OpId("FiltersOpId");
        private static readonly OpId resourcesOpId = new OpId("ResourcesOpId");
        private static readonly OpId analyzeOpId = new OpId("AnalyzeOpId");
        private static readonly OpId peakInstancesOpId = new OpId("PeakInstancesOpId");

        /// <summary>
        /// Declares which child ops the coming comparison will run, so progress can be planned.
        /// Each condition repeats the one that guards the matching phase in GetComparedFilters or
        /// InvestigateCallStacks.
        /// </summary>
        internal void CheckForConflictingOperations(
            bool compareAllTypes, 
            IList<TypeInstancesFilterDefinition> filters, 
            bool addResults)
        {
            // The call-stack pass always runs, so its op is always registered.
            opData.AddChildOp(callStacksOpId);

            // This is the same guard UpdateHeapUtilization uses. Heap utilization is only read for
            // a live (not attached), single-session run whose newer snapshot has at least one
            // level.
            if (session.TrackHeapUtilization && !session.IsAttached && !comparison.DualSessions && this.top1.MaxLevel > 0)
                opData.AddChildOp(heapUtilizationOpId);

            if (compareAllTypes)
            {
                opData.AddChildOp(comparedTypesOpId);

                if( addResults)
                    opData.AddChildOp(typesHeldBytesOpId);
            }

            // GetComparedFilter reads shared comparison state, so the selection runs under the
            // comparison's SyncRoot, as it does in GetComparedFilters.
            lock(comparison.SyncRoot)
            {
                bool addedFilterOp = false;
                for (int i = 0; i < filters.Count; i++)
                {
                    var filterDef = filters[i];
                    var existingFilter = comparison.GetComparedFilter(filterDef);
                    // A filter qualifies under the same rule GetComparedFilters applies. It must
                    // be new (or all types are being compared), it must be allowed in top1's
                    // snapshot, and it must either not need an analysis result or one must be
                    // active.
                    if (compareAllTypes || existingFilter == null)
                    {
                        if (filterDef.AllowInSnapshot(top1.SnapshotInfo))
                        {
                            if (!filterDef.RequiresAnalysisResult || comparison.ActiveAnalysisResult != null)
                            {
                                // With addResults, every qualifying filter adds its own pair of
                                // ops, which matches the two ops UpdateFilters starts per filter.
                                // Without it, the first qualifying filter is enough, because one
                                // shared "filters" op covers them all.
                                if (addResults)
                                {
                                    opData.AddChildOp(filterOpId);

                                    opData.AddChildOp(filterWithHeldBytesOpId);
                                }
                                else
                                {
                                    addedFilterOp = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if(addedFilterOp)
                    opData.AddChildOp(filtersOpId);
            }

            // Mirrors the early return in UpdatePeakInstances.
            if( resources1.PeakInstances.Count > 0)
                opData.AddChildOp(peakInstancesOpId);

            // Resource counts are registered when all types are compared and there are resource
            // instances, or whenever old resources exist.
            if ((compareAllTypes && raw1.ResourceInstances.Count > 0) || raw1.OldResources.Count > 0)
                opData.AddChildOp(resourcesOpId);

            // The analysis op is always registered.
            opData.AddChildOp(analyzeOpId);
        }

        /// <summary>
        /// Returns an array aligned with filters. Each entry is the info already stored in the
        /// comparison, a freshly computed one, or null when the filter did not qualify and none is
        /// stored. The steps are: choose under lock, create filters outside the lock, run
        /// InvestigateCallStacks once for all new filters, then publish under lock.
        /// </summary>
        internal ComparedFilterInfo[] GetComparedFilters(bool compareAllTypes, bool addResults,
                                                         IList<TypeInstancesFilterDefinition> filters)
        {
            ComparedFilterInfo[] filterInfo = new ComparedFilterInfo[filters.Count];
            if (compareAllTypes)
            {
                // Need to clear the types before comparing all types
                comparison.ClearComparedItems();
            }


            // Against the empty top snapshot nothing is computed. Entries stay null, because the
            // array is only seeded inside this block.
            if (this.top1 != TopSnapshot.EmptyTopSnapshot)
            {
                var filtersToCompare = new List<int>();
                var existingFilters = new List<ComparedFilterInfo>();
                // Get or create the compare filter info
                lock (comparison.SyncRoot)
                {
                    // First pass: remember which indices need computing and seed every entry with
                    // the existing stored info. With compareAllTypes, even filters that already
                    // have stored infos are recomputed.
                    for (int i = 0; i < filters.Count; i++)
                    {
                        var filterDef = filters[i];
                        var existingFilter = 
                        comparison.GetComparedFilter(filterDef);
                        if (compareAllTypes || existingFilter == null)
                        {
                            if (filterDef.AllowInSnapshot(top1.SnapshotInfo))
                            {
                                if (!filterDef.RequiresAnalysisResult || comparison.ActiveAnalysisResult != null)
                                {
                                    filtersToCompare.Add(i);
                                }
                            }
                        }
                        filterInfo[i] = existingFilter;
                    }
                }

                // Filters are created outside the lock, each under its own "Creating filter" child
                // op.
                foreach (int filterIndex in filtersToCompare)
                {
                    var filterDef = filters[filterIndex];
                    var filter = filterDef.CreateFilter(comparison, this.opData.StartChildOp("Creating filter", ProgressType.Unknown));
                    var existingFilter = comparison.GetComparedFilter(filterDef);

                    // If CreateFilter returns null, the entry keeps whatever the first pass seeded
                    // and the filter is left out of the call-stack pass.
                    if (filter != null)
                    {
                        // The data flag is derived from the filter before the new
                        // ComparedFilterInfo is built around it.
                        var dataToReturn = comparison.EvaluateDataFlag(filter, true, true);
                        existingFilter = new ComparedFilterInfo(
                                    filterDef, filter, filterDef.Name, dataToReturn);
                        existingFilters.Add(existingFilter);
                        filterInfo[filterIndex] = existingFilter;
                    }
                }

                // The call-stack pass is needed either to fill type totals or to fill new filters.
                // With neither there is nothing to compute.
                if (compareAllTypes || existingFilters.Count > 0)
                {
                    this.InvestigateCallStacks(compareAllTypes, addResults, existingFilters.ToArray());
                }

                foreach (var newFilterInfo in existingFilters)
                {
                    // Composite filters receive their finished info so they can update themselves
                    // from it.
                    var tf = newFilterInfo.Filter as CompositeTypeFilter;
                    if (tf != null)
                        tf.UpdateComparedFilterInfo(newFilterInfo);
                }

                this.CheckCancelled();
                // Second lock: an info already stored in the comparison takes precedence over the
                // one computed here, and the array entry is replaced by it. Otherwise a non-null
                // local result is stored.
                lock (comparison.SyncRoot)
                {
                    for (int i = 0; i < filters.Count; i++)
                    {
                        var filterDef = filters[i];

                        var existingFilter = comparison.GetComparedFilter(filterDef);
                        if (existingFilter != null)
                        {
                            filterInfo[i] = existingFilter;
                        }
                        else if (filterInfo[i] != null)
                        { 
                            // Store the newly compared filter in the comparison
                            comparison.SetComparedFilter(filterDef, filterInfo[i]);
                        }
                    }
                }
            }

            return filterInfo;
        }

        /// <summary>
        /// Runs the comparison passes in a fixed order. Every writer of
        /// typeCallStackPartialInstanceCounts runs before it is frozen, and both resource passes
        /// run before the resource dictionaries are stored. With compareAllTypes the type, resource
        /// and analysis steps also run. The filter steps run in every case.
        /// </summary>
        private void InvestigateCallStacks(bool compareAllTypes, bool addResults, ComparedFilterInfo[] filters)
        {
            // Without a session the whole pass is skipped. The analysis below still runs when all
            // types are compared.
            if (session != null)
            {
                // Every BeginFiltering is paired with an EndFiltering in the finally block, so
                // filters are ended even when a pass throws or is cancelled.
                this.typeInstancesFilter?.BeginFiltering();

                foreach (var f in filters)
                    f.Filter.BeginFiltering();

                try
                {
                    Dictionary<PartialCallStackKey, PartialHeapUtilizationItemInfo> hu1;

                    // Each key of top1's partial call-stack map is compared against the matching
                    // entry in top2 by InvestigatePartialCallStacks.
                    hu1 = this.top1.InstancesByCallStackMap;

                   
                    var opData = this.opData.StartChildOp(callStacksOpId, "Investigating call stacks...", ProgressType.Known);
                    // The expected total equals the number of entries the two investigations step
                    // through. Both call IncreaseProgress once per map entry.
                    opData.AddToExpectedTotalProgress(hu1.Count);

                    if (compareAllTypes)
                        opData.AddToExpectedTotalProgress(this.top1.ResourceInstancesByCallStacks.Count);

                    this.InvestigatePartialCallStacks(filters, compareAllTypes, hu1, opData);

                    if (compareAllTypes)
                    {
                        this.InvestigateResourceCallStacks(this.top1.ResourceInstancesByCallStacks, opData);
                    }

                    // compareAllTypes is passed as isFirst, so the type-level totals are only
                    // written when all types are compared.
                    this.UpdateHeapUtilization(filters, compareAllTypes);

                    if (compareAllTypes)
                    {
                        this.UpdateComparedTypes();

                        if(addResults)
                            this.CalculateHeldBytes();
                    }

                    this.UpdatePeakInstances(filters, compareAllTypes);
                    this.UpdateStackUsage(filters, compareAllTypes);

	                if (compareAllTypes)
	                {
		                // Frozen through the value cache and then dropped. This must come after
		                // every phase that writes type call-stack entries, because
		                // GetExistingInfo(TypeCallStackKey) reads this field.
		                comparison.StackAndTypeUsageCallStacks = this.ConvertToReadonlyTypeCallStackStatistics(this.typeCallStackPartialInstanceCounts);
		                this.typeCallStackPartialInstanceCounts = null;
	                }

                    // Filters are updated last among the per-instance passes, whether or not all
                    // types are compared.
                    this.UpdateFilters(filters, addResults);

                    if (compareAllTypes)
                    {
                        this.UpdateComparedResources();
                        // The resource dictionaries are stored before they are set to null, once
                        // InvestigateResourceCallStacks and UpdateComparedResources have filled
                        // them.
                        this.StoreResourceCallStackStatistics();

                        this.resourceCallStackPartialInstanceCounts = null;
                        this.resourceCallStackPartialInstanceCounts2 = null;

                    }
                    // Cleared once the stored dictionaries hold their shared instances.
                    this.compactInfoCache.Clear();
                }
                finally
                {
                    foreach (var f in filters)
                        f.Filter.EndFiltering();

                    this.typeInstancesFilter?.EndFiltering();
                }
            }
	        

            if (compareAllTypes)
            {
                // The static analysis percentage is reset before each new analysis op starts.
                OpProgress.lastAnalysisPercentage = null;
                var analyzeOpData = this.opData.StartChildOp(analyzeOpId, "Analyzing comparison...", ProgressType.Unknown);

                try
                {
                    // The analyzer gets no filters and null optional inputs, and looks for every
                    // issue kind in SnapshotComparer.AllIssues.
                    ComparisonAnalyzerWorker analyser = new ComparisonAnalyzerWorker(this.comparison, ArrayUtilities<ComparedFilterInfo>.Empty, null, null, null, analyzeOpData);

                    analyser.AnalyzeComparison(SnapshotComparer.AllIssues);
                }
                catch (Exception ex)
                {
                    // Fatal exceptions are rethrown. Any other failure is logged, so a failed
                    // analysis leaves the rest of the comparison in place and the op is still
                    // finished.
                    if (ExceptionManager.IsFatalException(ex)) throw;
                    logger.Error("Failed to analyse comparison issues", ex);
                }

                analyzeOpData.Finish(null);
            }
        }

		/// <summary>
		/// Publishes the two resource call-stack dictionaries. The first gets every key of the main
		/// dictionary. The second gets a key only when its cached info is a different instance from
		/// the first one's. When both hold equal values, the cache returns the same instance and
		/// the key is left out of the second dictionary. Only keys of the main dictionary are
		/// visited.
		/// </summary>
		private void StoreResourceCallStackStatistics()
		{
			Dictionary<ResourceCallStackKey, CompactComparedInfo> readonlyDict = new Dictionary<ResourceCallStackKey, CompactComparedInfo>(this.resourceCallStackPartialInstanceCounts.Count);
			Dictionary<ResourceCallStackKey, CompactComparedInfo> readonlyDict2 = new Dictionary<ResourceCallStackKey, CompactComparedInfo>();

			foreach (var pair in this.resourceCallStackPartialInstanceCounts)
			{
				var cc = this.compactInfoCache[pair.Value];
				readonlyDict[pair.Key] = cc;

				// A key missing from the secondary dictionary is looked up as
				// CompactComparedInfo.Empty, which also goes through the cache.
				var cc2 = this.compactInfoCache[GetExistingInfo(this.resourceCallStackPartialInstanceCounts2, pair.Key)];

				if (!(object.ReferenceEquals(cc, cc2)))
					readonlyDict2[pair.Key] = cc2;
			}

			this.comparison.StackAndResourceUsageCallStacks = readonlyDict;
			this.comparison.StackAndResourceUsageCallStacks2 = readonlyDict2;
		}

		/// <summary>
		/// Copies the dictionary with every value replaced by its shared instance from
		/// compactInfoCache. Callers set their mutable dictionary to null afterwards.
		/// </summary>
		private Dictionary<K, CompactComparedInfo> ConvertToReadonlyTypeCallStackStatistics<K>(Dictionary<K, CompactComparedInfo> mutableDict)
        {
            Dictionary<K, CompactComparedInfo> readonlyDict = new Dictionary<K, CompactComparedInfo>(mutableDict.Count);
            foreach (var pair in mutableDict)
            {
                readonlyDict[pair.Key] = this.compactInfoCache[pair.Value];
            }

            return readonlyDict; 
        }

        private void CalculateHeldBytes()
        {
            // Marks the held-bytes phase. The returned token is not kept, and SurvivorCounter
            // reports under the parent opData.
            opData.StartChildOp(typesHeldBytesOpId, "Calculating held bytes...", ProgressType.Unknown);

            // Surviving instances are grouped by the managed type id that GetSnapshotTypeId gives
            // each instance.
            var survivorCounter = new SurvivorCounter<ManagedTypeId>(this.comparison, this.opData, GetSnapshotTypeId);
            IDictionary<ManagedTypeId, ExtendedSize> survivedCounts = survivorCounter.GetSurvivingInstancesCounts();

            foreach(var type in comparison.GetComparedTypes())
            {
                ExtendedSize curInfo;
                // When a type has no entry, curInfo keeps its default value, and that is what is
                // stored.
                survivedCounts.TryGetValue(type.TypeInfo.Id, out curInfo);
                type.StoreHeldBytes(curInfo.InstancesCount, curInfo.BytesCount);
            }
        }

        /// <summary>
        /// Adds allocation counts by generation from the heap-utilization levels recorded after the
        /// older snapshot. The loop goes from top1.MaxLevel down to, but not including,
        /// top2.MaxLevel. For example, MaxLevel 5 versus 3 visits levels 5 and 4. isFirst controls
        /// the type totals. Filters are updated in every case.
        /// </summary>
        private void UpdateHeapUtilization(ComparedFilterInfo[] filters, bool isFirst)
        {
            ITypeInstancesFilter[] filterArray = filters != null ? Array.ConvertAll(filters, f => f.Filter) : null;

            if (session.TrackHeapUtilization && !session.IsAttached && !comparison.DualSessions && this.top1.MaxLevel > 0)
            {
                opData.StartChildOp(heapUtilizationOpId, "Updating heap utilization...", ProgressType.Unknown);

                GaltaVan.Profiler.ProfiledProcess process = this.process;
                HeapUtilizationItem[][] heapUtilization = process.GetHeapUtilization();
                // The guard above says heap utilization is tracked, so a null result here is
                // treated as an invalid state.
                if (heapUtilization == null)
                    throw new InvalidOperationException("heapUtilization should not be null when updating classes and callstacks.");

                // One scratch info and one CallStack are reused for every item. They are only
                // filled when some filter will read them.
                MutableCompactComparedInfo methodCache = new MutableCompactComparedInfo();
                CallStack callStack = new CallStack(process);
                int lowerLevel = top2.MaxLevel;
                ITypeInstancesFilter typeInstancesFilter = this.typeInstancesFilter;

                for (int level = this.top1.MaxLevel; level > lowerLevel; level--)
                {
                    HeapUtilizationItem[] items = heapUtilization[level];
                    if (items != null)
                    {
                        for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
                        {
                            HeapUtilizationItem item = items[itemIndex];
                            uint itemThreadId = item.RuntimeThreadId;
                            // Every item's thread is marked modified, even when the context filter
                            // then excludes it.
                            this.comparison.AddToModified(itemThreadId);

                            // Items whose snapshot index is at or below the older snapshot's level
                            // are skipped even inside a newer level.
                            if (item.SnapshotIndex > lowerLevel && this.executionContextFilter.IsIncluded(itemThreadId))
                            {
                                RuntimeType runtimeType = process.GetRuntimeType(item.RuntimeTypeId);
                                if (this.executionContextFilter.IsIncluded(runtimeType.Runtime))
                                {
                                    int gen0Allocs = item.Gen0Allocs;
                                    int gen1Allocs = item.Gen1Allocs;
                                    int gen2Allocs = item.Gen2Allocs;
                                    int largeAllocs = item.LargeAllocs;
                                    ManagedType type = runtimeType.ManagedType;

                                    if (filterArray != null || typeInstancesFilter != null)
                                    {
                                        callStack.SetCallStackId(item.CallStackId);
                                        methodCache.Gen0Allocs = gen0Allocs;
                                        methodCache.Gen1Allocs = gen1Allocs;
                                        methodCache.Gen2Allocs = gen2Allocs;
                                        methodCache.LargeAllocs = largeAllocs;
                                    }

                                    // Without a type filter every allocation counts (All). With
                                    // one, its flags limit which generation counts this item
                                    // contributes.
                                    PartialTypeCallStackFlags hasAllocations = typeInstancesFilter != null ? typeInstancesFilter.IsAllocationIncluded(type, callStack, methodCache) : PartialTypeCallStackFlags.All;
                                    if (hasAllocations != PartialTypeCallStackFlags.None)
                                    {
                                        // First update the info for the type or totals
                                        if (isFirst)
                                        {
                                            // Type totals are added directly. The call-stack entry
                                            // is replaced only when AddGenerationAllocs returns a
                                            // different instance from the stored one (Empty when
                                            // the key is new).
                                            this.comparison.GetComparedType(type.Id, type).AddGenerationAllocs(gen0Allocs, gen1Allocs, gen2Allocs, largeAllocs);

                                            TypeCallStackKey typePartialCSKey = new TypeCallStackKey(type.Id, item.CallStackId);
                                            var cc = GetExistingInfo(typePartialCSKey);
                                            var newCC = cc.AddGenerationAllocs(gen0Allocs, gen1Allocs, gen2Allocs, largeAllocs);

                                            if (!object.ReferenceEquals(newCC, cc))
                                                SetExistingInfo(typePartialCSKey, newCC);
                                        }

                                        // Then update the filters
                                        if (filterArray != null)
                                        {
                                            for (int i = 0; i < filterArray.Length; i++)
                                            {
                                                // A filter's flags are ANDed with the type filter's
                                                // flags, so a filter never counts more than the type
                                                // filter allowed.
                                                PartialTypeCallStackFlags singleInfo = filterArray[i].IsAllocationIncluded(type, callStack, methodCache) & hasAllocations;
                                                if (singleInfo != PartialTypeCallStackFlags.None)
                                                {
                                                    ComparedFilterInfo filter = filters[i];
                                                    // Full inclusion adds the type and all four counts.
                                                    // Partial inclusion adds only the flagged
                                                    // generations and their sum. For example, Gen0 and
                                                    // Large flagged with 3 and 1 allocations gives
                                                    // AddToGen0Allocs(3), AddToLargeAllocs(1) and
                                                    // AddToAllocs(4), without AddType.
                                                    if (singleInfo == PartialTypeCallStackFlags.All)
                                                    {
                                                        filter.AddType(type);
                                                        filter.AddGenerationAllocs(gen0Allocs, gen1Allocs, gen2Allocs, largeAllocs);
                                                    }
                                                    else
                                                    {
                                                        int count = 0;
                                                        if ((singleInfo & PartialTypeCallStackFlags.Gen0AllocsCount) != 0)
                                                        {
                                                            count += gen0Allocs;
                                                            filter.AddToGen0Allocs(gen0Allocs);
                                                        }

                                                        if ((singleInfo & PartialTypeCallStackFlags.Gen1AllocsCount) != 0)
                                                        {
                                                            count += gen1Allocs;
                                                            filter.AddToGen1Allocs(gen1Allocs);
                                                        }

                                                        if ((singleInfo & PartialTypeCallStackFlags.Gen2AllocsCount) != 0)
                                                        {
                                                            count += gen2Allocs;
                                                            filter.AddToGen2Allocs(gen2Allocs);
                                                        }

                                                        if ((singleInfo & PartialTypeCallStackFlags.LargeAllocsCount) != 0)
                                                        {
                                                            count += largeAllocs;
                                                            filter.AddToLargeAllocs(largeAllocs);
                                                        }

                                                        filter.AddToAllocs(count);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Cancellation is checked once per level, not once per item.
                    this.opData.CheckCancelled();
                }
            }
        }

        /// <summary>
        /// Adds the raw snapshot's live resource instances and old-resource summaries to the
        /// compared resources. Live instances also update both resource call-stack dictionaries.
        /// Progress counts both collections.
        /// </summary>
        private void UpdateComparedResources()
        {
            if (this.raw1.ResourceInstances.Count > 0 || this.raw1.OldResources.Count > 0)
            {
                var resourcesOpData = this.opData.StartChildOp(resourcesOpId, "Updating compared resources information...", ProgressType.Known);
                resourcesOpData.SetExpectedTotalProgress(this.raw1.ResourceInstances.Count + this.raw1.OldResources.Count);

                Dictionary<ResourceCallStackKey, CompactComparedInfo> resourceCounts = this.resourceCallStackPartialInstanceCounts;
                Dictionary<ResourceCallStackKey, CompactComparedInfo> resourceCounts2 = this.resourceCallStackPartialInstanceCounts2;

                foreach (ResourceInstanceBase resourceInstance in this.raw1.ResourceInstances)
                {
                    resourcesOpData.IncreaseProgress();
                    this.opData.CheckCancelled();

                    uint threadId = resourceInstance.AppDomainThreadId;
                    this.comparison.AddToModified(threadId);
                    if (this.executionContextFilter.IsIncluded(threadId))
                    {
                        bool hasOuterInstance = false;
                        MemoryResourceInstance memoryInstance = resourceInstance as MemoryResourceInstance;
                        if (memoryInstance != null)
                        {
                            // Nested memory instances are skipped completely, so their size is not
                            // counted a second time.
                            if (memoryInstance.IsNestedMemory)
                                continue;

                            hasOuterInstance = resourceInstance.OuterInstanceId != ResourceInstanceId.Empty;
                        }

                        uint resourceId = resourceInstance.Resource.Id;
                        bool isNew = resourceInstance.IsNew;
                        // New instances are recorded as New and Reachable. Existing ones are
                        // recorded as Reachable only.
                        InstanceState instanceState = isNew ? InstanceState.New | InstanceState.Reachable : InstanceState.Reachable;
                        ComparedResourceInfo resourceInfo = this.comparison.GetComparedResource(resourceId);

                        ResourceCallStackKey key = new ResourceCallStackKey(resourceId, resourceInstance.CallStackId);
                        CompactComparedInfo ccx = GetExistingInfo(resourceCounts, key);
                        CompactComparedInfo ccx2 = GetExistingInfo(resourceCounts2, key);
                        CompactComparedInfo newCCX, newCCX2;
                        long size = resourceInstance.Size;

                        // A memory instance counts its size in the main totals. It adds to the
                        // associated totals and the secondary dictionary only when it has no outer
                        // instance. For example, 100 bytes with no outer instance adds 100 to both
                        // dictionaries, while with an outer instance the secondary entry stays as
                        // it was.
                        if (memoryInstance != null)
                        {
                            resourceInfo.AddInstance(isNew, size, true);
                            newCCX = ccx.AddInstance(instanceState, size);
                            if (!hasOuterInstance)
                            {
                                resourceInfo.AddAssociatedInstance(isNew, size);
                                newCCX2 = ccx2.AddInstance(instanceState, size);
                            }
                            else
                            {
                                newCCX2 = ccx2;
                            }
                        }
                        else
                        {
                            // Other resources add a count only, with zero bytes, to the main
                            // dictionary. Their size goes to the associated totals and the
                            // secondary dictionary.
                            resourceInfo.AddInstance(isNew);
                            newCCX = ccx.AddInstance(instanceState, 0L);
                            if (size > 0L)
                                resourceInfo.AddAssociatedInstance(isNew, size);
                            else
                                resourceInfo.AddAssociatedInstance(isNew);

                            newCCX2 = ccx2.AddInstance(instanceState, size);
                        }

                        // Written back only when the returned info is a different instance, so
                        // unchanged keys are not added.
                        if (!object.ReferenceEquals(ccx, newCCX))
                            resourceCounts[key] = newCCX;

                        if (!object.ReferenceEquals(ccx2, newCCX2))
                            resourceCounts2[key] = newCCX2;
                    }
                }

                // Old resources only add aggregate counts to their compared resource. They create
                // no call-stack entries.
                foreach (OldResourceInfo oldResource in this.raw1.OldResources)
                {
                    resourcesOpData.IncreaseProgress();
                    this.opData.CheckCancelled();

                    uint threadId = oldResource.AppDomainThreadId;
                    this.comparison.AddToModified(threadId);
                    if (this.executionContextFilter.IsIncluded(threadId))
                    {
                        this.comparison.GetComparedResource(oldResource.ResourceId, oldResource.Resource).AddOldResources(
                            oldResource.InstancesCount, oldResource.TotalSize,
                            oldResource.AssociatedLiveInstancesCount, oldResource.AssociatedSize);
                    }
                }
            }
        }

        /// <summary>
        /// Returns CompactComparedInfo.Empty for a missing key, so callers can always call Add* on
        /// the result.
        /// </summary>
        private static CompactComparedInfo GetExistingInfo(Dictionary<ResourceCallStackKey, CompactComparedInfo> dict,
            ResourceCallStackKey key)
        {
            CompactComparedInfo existingInfo;
            if (!dict.TryGetValue(key, out existingInfo))
                existingInfo = CompactComparedInfo.Empty;
            return existingInfo;
        }

        /// <summary>
        /// For each resource and call-stack entry of top1, works out the change since top2. If top2
        /// has a matching entry, its counts are subtracted; otherwise the full counts are taken.
        /// For example, ResourceCount 7 against 4 gives 3.
        /// </summary>
        private void InvestigateResourceCallStacks(IDictionary<PartialResourceCallStackKey, UsageTotalsStruct> hu1,
            OpInfoToken opData)
        {
            foreach (var t in hu1)
            {
                UsageTotalsStruct counts = t.Value;
                var oldResourceId = t.Key.ResourceId;
                CallStackId csIndex1 = t.Key.CallStackId;
                var oldResourceAndId = t.Key.ResourceAppDomainThreadId;

                UsageTotalsStruct oldCounts = this.top2.GetPartialResourceCallStackCount(oldResourceId, csIndex1, oldResourceAndId);
                // When top2 has no entry or the runtime thread changed, the key's thread id is
                // marked modified and used for filtering. Otherwise the current entry's
                // AppDomainThreadId is used.
                if (oldCounts == null || oldCounts.RuntimeThreadId != counts.RuntimeThreadId)
                {
                    this.comparison.AddToModified(oldResourceAndId);
                }
                else
                    oldResourceAndId = counts.AppDomainThreadId;

                if (this.executionContextFilter.IsIncluded(oldResourceAndId))
                {
                    var resourceInfo = this.comparison.GetComparedResource(
                        oldResourceId, null);

                    int resourceCountInc;
                    long resourceByteCountInc;
                    int count2Inc;
                    long count2ByteCountInc;

                    if (oldCounts != null)
                    {
                        resourceCountInc = counts.ResourceCount - oldCounts.ResourceCount;
                        resourceByteCountInc = counts.ResourceBytes - oldCounts.ResourceBytes;
                        count2Inc = counts.ResourceCount2 - oldCounts.ResourceCount2;
                        count2ByteCountInc = counts.ResourceBytes2 - oldCounts.ResourceBytes2;
                    }
                    else
                    {
                        resourceCountInc = counts.ResourceCount;
                        resourceByteCountInc = counts.ResourceBytes;
                        count2Inc = counts.ResourceCount2;
                        count2ByteCountInc = counts.ResourceBytes2;
                    }

                    // Totals receive every delta, negative ones included.
                    resourceInfo.AddToResourceInstanceCount(resourceCountInc, resourceByteCountInc, count2Inc,
                        count2ByteCountInc);

                    // Call-stack entries only change when at least one delta is positive. For
                    // example, 4 against 6 gives -2 and is left out of both dictionaries.
                    if (resourceCountInc > 0 || resourceByteCountInc > 0 || count2Inc > 0 || count2ByteCountInc > 0)
                    {
                        ResourceCallStackKey key = new ResourceCallStackKey(oldResourceId, csIndex1);

                        var ccx = GetExistingInfo(resourceCallStackPartialInstanceCounts, key);
                        CompactComparedInfo newCCX = ccx.AddCounts(resourceCountInc, resourceByteCountInc);

                        if (!object.ReferenceEquals(ccx, newCCX))
                            resourceCallStackPartialInstanceCounts[key] = newCCX;


                        var ccx2 = GetExistingInfo(resourceCallStackPartialInstanceCounts2, key);
                        CompactComparedInfo newCCX2 = ccx2.AddCounts(count2Inc, count2ByteCountInc);

                        if (!object.ReferenceEquals(ccx2, newCCX2))
                            resourceCallStackPartialInstanceCounts2[key] = newCCX2;
                    }
                }

                // Progress advances for every entry, including excluded ones, to match the total
                // set in InvestigateCallStacks.
                opData.CheckCancelled();
                opData.IncreaseProgress();
            }
        }

		/// <summary>
		/// For each type and call-stack entry of top1, builds scratch counts against top2.
		/// Allocations become deltas. Instance counts and bytes keep the current value plus a
		/// separate delta. For example, 10 instances against 6 gives InstancesCount 10 and
		/// InstancesCountDelta 4. Without an older entry the delta is 10.
		/// </summary>
		private void InvestigatePartialCallStacks(ComparedFilterInfo[] comparedFilters, bool isFirst, IDictionary<PartialCallStackKey, PartialHeapUtilizationItemInfo> hu1, OpInfoToken opData)
		{
			ITypeInstancesFilter[] filterArray = comparedFilters != null ? Array.ConvertAll(comparedFilters, f => f.Filter) : null;
			MutableCompactComparedInfo methodCache = new MutableCompactComparedInfo();
			CallStack callStack = new CallStack(process);

			ITypeInstancesFilter typeInstancesFilter = this.typeInstancesFilter;
			foreach (KeyValuePair<PartialCallStackKey, PartialHeapUtilizationItemInfo> pair in hu1)
			{
				RuntimeTypeId itemTypeId = pair.Key.RuntimeTypeId;
				CallStackId callStackId = pair.Key.CallStackId;
				var itemResourceAndApp = pair.Key.RuntimeThreadId;
				var hi = pair.Value;

                PartialHeapUtilizationItemInfo oldPartial = this.top2.GetPartialHeapUtilization(itemTypeId, callStackId, itemResourceAndApp);
				// A missing older entry or a changed runtime thread marks the thread modified.
				// Filtering still uses the key's thread id.
				if (oldPartial == null || oldPartial.RuntimeThreadId != hi.RuntimeThreadId)
				{
					this.comparison.AddToModified(itemResourceAndApp);
				}

                if (this.executionContextFilter.IsIncluded(itemResourceAndApp))
				{
                    var p2RuntimeType = process.GetRuntimeType(itemTypeId);

					if (this.executionContextFilter.IsIncluded(p2RuntimeType.Runtime))
					{
                        ManagedType type = p2RuntimeType.ManagedType;

                        // The call stack is only resolved when some filter will inspect it.
                        if (typeInstancesFilter != null || filterArray != null)
						{
							callStack.SetCallStackId(callStackId);
						}

						if (oldPartial != null)
						{
							methodCache.AllocsCount = hi.AllocsCount - oldPartial.AllocsCount;
							methodCache.AllocsBytes = hi.AllocsBytes - oldPartial.AllocsBytes;
							methodCache.InstancesCount = hi.InstancesCount;
							methodCache.InstancesCountDelta = hi.InstancesCount - oldPartial.InstancesCount;
							methodCache.InstancesBytes = hi.InstancesBytes;
							methodCache.InstancesBytesDelta = hi.InstancesBytes - oldPartial.InstancesBytes;
						}
						else
						{
							methodCache.AllocsCount = hi.AllocsCount;
							methodCache.AllocsBytes = hi.AllocsBytes;
							methodCache.InstancesCount = methodCache.InstancesCountDelta = hi.InstancesCount;
							methodCache.InstancesBytes = methodCache.InstancesBytesDelta = hi.InstancesBytes;
						}

						PartialTypeCallStackFlags hasAllocations = typeInstancesFilter != null ? typeInstancesFilter.IsAllocationIncluded(type, callStack, methodCache) : PartialTypeCallStackFlags.All;
						if (hasAllocations!=PartialTypeCallStackFlags.None)
						{
							// First update the info for the type or totals
							if (isFirst)
							{
								// Add to types
								this.comparison.GetComparedType(type.Id, type).AddCounts(
									methodCache.AllocsCount, methodCache.AllocsBytes,
									methodCache.InstancesCount, methodCache.InstancesCountDelta,
									methodCache.InstancesBytes, methodCache.InstancesBytesDelta);

								// Type totals always receive the counts. A call-stack entry is
								// only touched when something current is positive, so purely
								// negative deltas create no entry.
								if (methodCache.AllocsCount > 0 || methodCache.InstancesCount > 0 || methodCache.InstancesBytes > 0)
								{
									// Find the partial call stack
									var csId = this.process.GetCallStackId(callStackId);

									// The key uses the id returned by process.GetCallStackId, not
									// the raw id from the map key.
									TypeCallStackKey typePartialCSKey = new TypeCallStackKey(type.Id, csId);
									var cc = GetExistingInfo(typePartialCSKey);
									var newCC = cc.AddCounts(
										methodCache.AllocsCount, methodCache.AllocsBytes,
										methodCache.InstancesCount, methodCache.InstancesCountDelta,
										methodCache.InstancesBytes, methodCache.InstancesBytesDelta);

									if (!object.ReferenceEquals(newCC, cc))
										SetExistingInfo(typePartialCSKey, newCC);
								}
							}

							// Then update the filters
							if (filterArray != null)
							{
								for (int i = 0; i < filterArray.Length; i++)
								{
									// The filter's flags are ANDed with the type filter's flags
									// and passed to AddCounts, which decides which counts apply.
									PartialTypeCallStackFlags singleInfo = filterArray[i].IsAllocationIncluded(type, callStack,
										methodCache) & hasAllocations;

									if (singleInfo != PartialTypeCallStackFlags.None)
									{
										ComparedFilterInfo filter = comparedFilters[i];
										filter.AddType(type);
										filter.AddCounts(
											methodCache.AllocsCount, methodCache.AllocsBytes,
											methodCache.InstancesCount, methodCache.InstancesCountDelta,
											methodCache.InstancesBytes, methodCache.InstancesBytesDelta, singleInfo);
									}
								}
							}
						}
					}
				}

				opData.CheckCancelled();
				opData.IncreaseProgress();
			}
		}

        /// <summary>
        /// Adds peak-instance snapshots to type totals (when all types are compared) and to every
        /// filter that includes the type. The type filter is checked by type only, not by
        /// allocation flags.
        /// </summary>
        private void UpdatePeakInstances(ComparedFilterInfo[] filters, bool compareAllTypes)
        {
            if (resources1.PeakInstances.Count == 0)
                return;

            var opData = this.opData.StartChildOp(peakInstancesOpId, "Updating peak instances information...", ProgressType.Known);
            opData.SetExpectedTotalProgress(this.resources1.PeakInstances.Count);

            ITypeInstancesFilter[] filterArray = filters != null ? Array.ConvertAll(filters, f => f.Filter) : null;

            foreach(PeakInstanceInfo peakInstance in resources1.PeakInstances)
            {
	            uint peakInstanceOldResourceId = peakInstance.RuntimeThreadId;
				this.comparison.AddToModified(peakInstanceOldResourceId);
				
                var peakRuntimeTypeId = peakInstance.RuntimeTypeId;
                var peakRuntimeType = process.GetRuntimeType(peakRuntimeTypeId);
				// A peak whose runtime type cannot be resolved is logged and skipped.
				if (peakRuntimeType == null)
				{
					logger.Error(string.Format("Type ({0}) of instance is not available when updating peak instances",peakRuntimeTypeId));
					continue;
				}

	            // The runtime and the thread are checked together in one call to the context
	            // filter.
	            if (executionContextFilter.IsIncluded(peakRuntimeType.Runtime,
		            peakInstanceOldResourceId))
	            {
		            var mType = peakRuntimeType.ManagedType;

		            if (this.typeInstancesFilter == null || this.typeInstancesFilter.IsTypeIncluded(mType))
		            {
			            if (compareAllTypes)
			            {
				            this.comparison.GetComparedType(mType.Id, mType).AddToPeakInstances(peakInstance.PeakSnapshot);

				            // Find the partial call stack
				            TypeCallStackKey typePartialCSKey = new TypeCallStackKey(mType.Id, peakInstance.CallStackId);
				            var cc = GetExistingInfo(typePartialCSKey);
				            var newCC = cc.UpdatePeakInstances(peakInstance.PeakSnapshot);
					            
							if(!object.ReferenceEquals(newCC, cc))
				                SetExistingInfo(typePartialCSKey, newCC);               
                        }

			            if (filterArray != null)
			            {
				            // Filters receive peaks whether or not all types are compared.
				            for (int i = 0; i < filterArray.Length; i++)
				            {
					            if (filterArray[i].IsTypeIncluded(mType))
					            {
						            filters[i].AddToPeakInstances(peakInstance.PeakSnapshot);
					            }
				            }
			            }
		            }
	            }

	            opData.IncreaseProgress();
	            opData.CheckCancelled();
            }
        }

		/// <summary>
		/// Reads the shared type call-stack dictionary and returns Empty for a missing key. It must
		/// not run after InvestigateCallStacks sets that field to null.
		/// </summary>
		private CompactComparedInfo GetExistingInfo(TypeCallStackKey key)
		{
			CompactComparedInfo existingInfo;
			if (this.typeCallStackPartialInstanceCounts.TryGetValue(key, out existingInfo))
				return existingInfo;

			return CompactComparedInfo.Empty;
		}


		/// <summary>
		/// Overload for the per-worker dictionaries that UpdateComparedTypes fills.
		/// </summary>
		private static CompactComparedInfo GetExistingInfo(Dictionary<TypeCallStackKey, CompactComparedInfo> dict, TypeCallStackKey key)
		{
			CompactComparedInfo existingInfo;
			if (dict.TryGetValue(key, out existingInfo))
				return existingInfo;

			return CompactComparedInfo.Empty;
        }

        private static void SetExistingInfo(Dictionary<TypeCallStackKey, CompactComparedInfo> dict, TypeCallStackKey key, CompactComparedInfo info)
        {
	        dict[key] = info;            
        }

		private void SetExistingInfo(TypeCallStackKey key, CompactComparedInfo info)
		{
		    this.typeCallStackPartialInstanceCounts[key] = info;
		}

        /// <summary>
        /// Walks every compared instance with ForEachInstance. Each worker state has its own type
        /// and call-stack dictionaries, so the per-item callback takes no lock. The finish callback
        /// merges type infos under the comparison's SyncRoot and call-stack infos under
        /// addToSnapshotLock.
        /// </summary>
        private void UpdateComparedTypes()
        {
            var backTrackFromCallStackId = opData.StartChildOp(comparedTypesOpId, "Updating compared type information...", ProgressType.Known);

            // Live-instance accounting is only used with full instance tracking. New-instance
            // generations are only recorded when heap utilization is tracked.
            bool useLive = session.InstanceTracking == InstanceTracking.Full;
            bool updateConstantHeld = session.TrackHeapUtilization;

            try
            {
                this.comparedRawSet.ForEachInstance<AppendRuntimeTypeStateInfo>(
                    null,
                    false,
                    true, updateConstantHeld, () => new AppendRuntimeTypeStateInfo(),
                    (item, stateInfo) =>
                    {
                        ManagedType type = item.RuntimeType.ManagedType;
                        ComparedSingleTypeInfo value2;
                        // Per-type infos are created lazily inside each worker state and merged
                        // into the comparison's compared types when the state finishes.
                        if (!stateInfo.RavenTypeToTypeInfo.TryGetValue(type.Id, out value2))
                        {
                            value2 = new ComparedSingleTypeInfo(type);
                            stateInfo.RavenTypeToTypeInfo.Add(type.Id, value2);
                        }

                        InstanceState instanceState = item.State;
                        value2.AddInstance(instanceState, item.Size, useLive);
                        if (item.HasExtraSize)
                            value2.AddExtraSize(item.ExtraSize);

                        // Per-instance counts for the type and call stack go into the worker's
                        // dictionary. AppendInfoAndTypesState merges them later.
                        TypeCallStackKey key = new TypeCallStackKey(type.Id, item.CallStackId);
		                var tccc = GetExistingInfo(stateInfo.TypeCallstackToInfo, key);
		                var newTccc = tccc.AddInstance(instanceState, item.Size);

                        if (updateConstantHeld && ((instanceState & InstanceState.New)!=0))
                        {
                            value2.AddNewInstanceGeneration(item.Generation);
                            newTccc = newTccc.AddNewInstanceGeneration(item.Generation);
                        }

		                if (!object.ReferenceEquals(newTccc, tccc))
		                    SetExistingInfo(stateInfo.TypeCallstackToInfo, key, newTccc);

                        return stateInfo;
                    }, stateInfo =>
                    {
                        lock (this.comparison.SyncRoot)
                        {
                            foreach (var typePair in stateInfo.RavenTypeToTypeInfo)
                            {
                                ManagedType type = typePair.Value.TypeInfo;
                                this.comparison.GetComparedType(type.Id, type).Merge(typePair.Value);
                            }
                        }

                        this.AppendInfoAndTypesState(stateInfo.TypeCallstackToInfo);
                    }, backTrackFromCallStackId);
            }
            catch
            {
                this.CheckCancelled();
                throw;
            }
        }

        /// <summary>
        /// Merges one worker's dictionary into the shared one. Keys that already exist are combined
        /// through AddToNew. New keys take the worker's info as it is.
        /// </summary>
        private void AppendInfoAndTypesState(Dictionary<TypeCallStackKey, CompactComparedInfo> tempTypeCallStackPartialInstanceCounts)
        {
            lock(addToSnapshotLock)
            {
                foreach (var typeCallStackPair in tempTypeCallStackPartialInstanceCounts)
                {
                    CompactComparedInfo mergedPair;

                    CompactComparedInfo existing;
                    if (this.typeCallStackPartialInstanceCounts.TryGetValue(typeCallStackPair.Key, out existing))
                        mergedPair = existing.AddToNew(typeCallStackPair.Value);
                    else
                        mergedPair = typeCallStackPair.Value;

                    this.typeCallStackPartialInstanceCounts[typeCallStackPair.Key] = mergedPair;
                }
            }
        }

        /// <summary>
        /// With addResults, filters are processed one at a time. UpdateFilter gathers each filter's
        /// reachable instances, then the held instances are computed and their sizes summed from
        /// ResourceSnapshot1. Without addResults, one parallel pass updates all filters at once.
        /// </summary>
        private void UpdateFilters(ComparedFilterInfo[] filters, bool addResults)
        {
            IReadonlyResourceTopSnapshot snapshot = this.comparison.ResourceSnapshot1;

            if (addResults)
            {
                HeldInstancesCalculator heldInstancesCalculator = new HeldInstancesCalculator(this.comparison, this.opData);
                InstanceSet filterInstances = addResults ? this.comparison.CreateInstanceSet() : null;
                InstanceSet heldInstances = this.comparison.CreateInstanceSet();

                foreach (ComparedFilterInfo filterInfo in filters)
                {
                    var filterOpData = this.opData.StartChildOp(filterOpId, string.Format(CultureInfo.InvariantCulture, "Updating information for filter '{0}'...", filterInfo.FullName), ProgressType.Unknown);
                    this.UpdateFilter(filterInfo, filterInstances, filterOpData);

                    if (addResults)
                    {
                        this.opData.StartChildOp(filterWithHeldBytesOpId, string.Format(CultureInfo.InvariantCulture, "Calculating held bytes for filter '{0}'...", filterInfo.FullName), ProgressType.Unknown);
                        heldInstancesCalculator.CalculateHeldInstances(filterInstances, heldInstances);

                        // Held count and bytes come from the held set. Each instance's size is
                        // read through a TypeInstanceAccessor over the first resource snapshot.
                        int heldCount = heldInstances.Count;
                        long heldBytes = 0L;
                        foreach (TypeInstanceId instanceId in heldInstances)
                        {
                            TypeInstanceAccessor accessor = new TypeInstanceAccessor(snapshot, instanceId.ToValue());
                            heldBytes += accessor.Size;
                        }

                        filterInfo.StoreHeldBytes(heldCount, heldBytes);
                    }
                }
                return;
            }

            var filtersOpData = this.opData.StartChildOp(filterOpId, "Updating information for filters...", ProgressType.Unknown);
            this.UpdateFilters(filters, filtersOpData);
        }

        /// <summary>
        /// Parallel variant of UpdateFilter. Each worker state gets private copies of the filter
        /// infos from CreateState. Per-item updates go into those copies, and the finish callback
        /// merges them by index into the shared infos under a lock local to this call.
        /// </summary>
        private void UpdateFilters(ComparedFilterInfo[] filters, OpInfoToken filtersOpData)
        {
            GaltaVan.Profiler.ProfiledProcess process = this.process;
            bool useLive = session.InstanceTracking == InstanceTracking.Full;
            bool updateConstantHeld = session.TrackHeapUtilization;
            object mergeLock = new object();

            try
            {
                this.comparedRawSet.ForEachInstance<PartialProcessorState>(
                    null, false, false, true,
                    () => CreateState(process, filters),
                    (item, state) =>
                    {
                        CallStack callStack = state.CallStack;
                        callStack.SetCallStackId(item.CallStackId);
                        ManagedType type = item.RuntimeType.ManagedType;
                        TypeInstanceId instanceId = new TypeInstanceId(item.InstanceId);

                        for (int i = 0; i < filters.Length; i++)
                        {
                            ComparedFilterInfo filterInfo = state.FilterInfo[i];
                            ITypeInstancesFilter filter = filterInfo.Filter;

                            if (filter.IsInstanceIncluded(instanceId, type, callStack, item.Generation))
                            {
                                filterInfo.AddType(type);
                                InstanceState instanceState = item.State;
                                filterInfo.AddInstance(instanceState, item.Size, useLive);
                                if (item.HasExtraSize)
                                    filterInfo.AddExtraSize(item.ExtraSize);

                                if (updateConstantHeld && (instanceState & InstanceState.New) != 0)
                                    filterInfo.AddNewInstanceGeneration(item.Generation);
                            }

                            PartialTypeCallStackFlags allocationsIncluded = filter.AllocationsIncluded;
                            // Only filters whose allocation flags are partial but include
                            // allocation counts go through the per-instance allocation check.
                            if (allocationsIncluded != PartialTypeCallStackFlags.All && (allocationsIncluded & PartialTypeCallStackFlags.AllocationCounts) != 0)
                            {
                                MutableCompactComparedInfo methodCache = state.CachedMethodCounts;
                                // The scratch counts are reset and then set to 1 for the
                                // instance's generation, so IsAllocationIncluded sees this
                                // instance as a single allocation.
                                methodCache.Gen0Allocs = methodCache.Gen1Allocs = methodCache.Gen2Allocs = methodCache.LargeAllocs = 0;
                                SetGenerationAllocation(methodCache, item.Generation);

                                PartialTypeCallStackFlags included = filter.IsAllocationIncluded(type, callStack, methodCache);
                                if (included != PartialTypeCallStackFlags.All && (included & PartialTypeCallStackFlags.AllocationCounts) != 0)
                                    filterInfo.AddToAllocs(1);
                            }
                        }

                        return state;
                    },
                    state =>
                    {
                        lock (mergeLock)
                        {
                            ComparedFilterInfo[] stateFilters = state.FilterInfo;
                            for (int i = 0; i < stateFilters.Length; i++)
                                filters[i].Merge(stateFilters[i]);
                        }
                    },
                    filtersOpData);
            }
            catch
            {
                filtersOpData.CheckCancelled();
                throw;
            }
        }

        /// <summary>
        /// Builds per-worker filter infos that share each filter and its definition but start
        /// empty, with a default data flag, so they can be merged into the shared infos afterwards.
        /// </summary>
        private static PartialProcessorState CreateState(GaltaVan.Profiler.ProfiledProcess process, ComparedFilterInfo[] comparedFilters)
        {
            ComparedFilterInfo[] array2 = new ComparedFilterInfo[comparedFilters.Length];
            for (int i = 0; i < comparedFilters.Length; i++)
            {
                ComparedFilterInfo cfi = comparedFilters[i];
                array2[i] = new ComparedFilterInfo(cfi.ComparisonFilter, cfi.Filter, cfi.FullName, default(ComparedDataFlag));
            }
            return new PartialProcessorState(process, array2);
        }

        /// <summary>
        /// Sequential per-filter pass over the compared instances. It adds included instances to
        /// filterInfo and, when a set is given, clears it first and then collects the included
        /// reachable instance ids for the held-bytes calculation.
        /// </summary>
        private void UpdateFilter(ComparedFilterInfo filterInfo, InstanceSet reachableInstances, OpInfoToken filterOpData)
        {
            ITypeInstancesFilter filter = filterInfo.Filter;
            GaltaVan.Profiler.ProfiledProcess process = this.process;
            MutableCompactComparedInfo methodCache = new MutableCompactComparedInfo();

            bool checkAllocations = false;
            PartialTypeCallStackFlags allocationsIncluded = filter.AllocationsIncluded;
            if (allocationsIncluded != PartialTypeCallStackFlags.All && (allocationsIncluded & PartialTypeCallStackFlags.AllocationCounts) != 0)
                checkAllocations = true;

            bool useLive = session.InstanceTracking == InstanceTracking.Full;
            bool updateConstantHeld = session.TrackHeapUtilization;

            if (reachableInstances != null)
                reachableInstances.Clear();

            CallStack callStack = new CallStack(process);
            foreach (CompareItemSet.InstanceItem item in this.comparedRawSet.GetInstances(null, false, true, filterOpData))
            {
                callStack.SetCallStackId(item.CallStackId);
                ManagedType type = item.RuntimeType.ManagedType;
                TypeInstanceId instanceId = new TypeInstanceId(item.InstanceId);

                if (filter.IsInstanceIncluded(instanceId, type, callStack, item.Generation))
                {
                    filterInfo.AddType(type);
                    InstanceState instanceState = item.State;
                    if (reachableInstances != null && (instanceState & InstanceState.Reachable) != 0)
                        reachableInstances.Add(item.InstanceId);

                    filterInfo.AddInstance(instanceState, item.Size, useLive);
                    if (item.HasExtraSize)
                        filterInfo.AddExtraSize(item.ExtraSize);

                    if (updateConstantHeld && (instanceState & InstanceState.New) != 0)
                        filterInfo.AddNewInstanceGeneration(item.Generation);
                }

                if (checkAllocations)
                {
                    methodCache.Gen0Allocs = methodCache.Gen1Allocs = methodCache.Gen2Allocs = methodCache.LargeAllocs = 0;
                    SetGenerationAllocation(methodCache, item.Generation);

                    PartialTypeCallStackFlags included = filter.IsAllocationIncluded(type, callStack, methodCache);
                    if (included != PartialTypeCallStackFlags.All && (included & PartialTypeCallStackFlags.AllocationCounts) != 0)
                        filterInfo.AddToAllocs(1);
                }
            }
        }

        /// <summary>
        /// Maps generations 0, 1 and 2 to their counters and 3 to LargeAllocs. For example,
        /// generation 3 sets LargeAllocs to 1. Any other value leaves all four at zero.
        /// </summary>
        private static void SetGenerationAllocation(MutableCompactComparedInfo methodCache, int generation)
        {
            switch (generation)
            {
                case 0:
                    methodCache.Gen0Allocs = 1;
                    break;
                case 1:
                    methodCache.Gen1Allocs = 1;
                    break;
                case 2:
                    methodCache.Gen2Allocs = 1;
                    break;
                case 3:
                    methodCache.LargeAllocs = 1;
                    break;
            }
        }

        /// <summary>
        /// Adds the resource snapshot's stack-usage statistics to type totals (when isFirst) and to
        /// filters that include the type. The whole pass is skipped when a type filter exists and
        /// includes no type.
        /// </summary>
        private void UpdateStackUsage(ComparedFilterInfo[] filters, bool isFirst)
        {
            ITypeInstancesFilter[] filterArray = filters != null ? Array.ConvertAll(filters, f => f.Filter) : null;

            ITypeInstancesFilter filter = this.typeInstancesFilter;

            if (filter == null || filter.IsAnyTypeIncluded)
            {

                foreach (ResourceCallStackUsage sct in this.resources1.StackAndResourceUsageStatistics)
                {
                    uint scOldResourceId = sct.RuntimeThreadId;
                    this.comparison.AddToModified(scOldResourceId);
                    if (this.executionContextFilter.IsIncluded(scOldResourceId))
                    {
                        RuntimeType runtimeType = this.process.GetRuntimeType(sct.RuntimeTypeId);
                        ManagedType mType = sct.ManagedType;

                        // When the statistic holds no managed type, it is looked up by id from the
                        // process. Entries that still have none are skipped.
                        if (mType == null)
                        {
                            mType = this.process.GetManagedType(sct.ManagedTypeId);
                        }

                        if (mType != null)
                        {
                            // A missing runtime type passes null to the context filter instead of
                            // skipping the entry.
                            if (this.executionContextFilter.IsIncluded(runtimeType != null ? runtimeType.Runtime : null))
                            {
                                if (filter == null || filter.IsTypeIncluded(mType))
                                {
                                    if (isFirst)
                                    {
                                        // First update the info for the type or totals
                                        this.comparison.GetComparedType(sct.ManagedTypeId, mType).AddUsageCounts(
                                            sct.InstancesCount, sct.InstancesSize,
                                            sct.AllocationsCount, sct.AllocationsSize,
                                            sct.PeakCount, sct.PeakSize);
                                    }

                                    if (filterArray != null)
                                    {
                                        for (int i = 0; i < filterArray.Length; i++)
                                        {

                                            if (filterArray[i].IsTypeIncluded(mType))
                                            {
                                                filters[i].AddUsageCounts(
                                                    sct.InstancesCount, sct.InstancesSize,
                                                    sct.AllocationsCount, sct.AllocationsSize,
                                                    sct.PeakCount, sct.PeakSize);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        private void CheckCancelled()
        {
            this.opData.CheckCancelled();
        }

        /// <summary>
        /// Key selector for SurvivorCounter: returns the managed type id for an instance in the
        /// snapshot, read through resources1. Every instance outside the snapshot maps to
        /// ManagedTypeId.Empty.
        /// </summary>
        private ManagedTypeId GetSnapshotTypeId(TypeInstanceId instanceId, bool isInSnapshot)
        {
            if (isInSnapshot)
            {
                TypeInstanceAccessor accessor = new TypeInstanceAccessor(this.resources1, instanceId.ToValue());
                return this.process.GetRuntimeType(accessor.TypeId).ManagedType.Id;
            }

            return ManagedTypeId.Empty;
        }

        /// <summary>
        /// Per-worker accumulators for UpdateComparedTypes. The finish callback merges them into
        /// the comparison and the shared dictionary.
        /// </summary>
        private class AppendRuntimeTypeStateInfo
        {
            internal readonly Dictionary<ManagedTypeId, ComparedSingleTypeInfo> RavenTypeToTypeInfo = new Dictionary<ManagedTypeId, ComparedSingleTypeInfo>();
            internal readonly Dictionary<TypeCallStackKey, CompactComparedInfo> TypeCallstackToInfo = new Dictionary<TypeCallStackKey, CompactComparedInfo>();
        }

        /// <summary>
        /// Per-worker state for the parallel filter pass. Its own CallStack and scratch counts keep
        /// SetCallStackId and the allocation counters from being shared between workers.
        /// </summary>
        private class PartialProcessorState
        {
            internal readonly ComparedFilterInfo[] FilterInfo;
            internal readonly CallStack CallStack;
            internal readonly MutableCompactComparedInfo CachedMethodCounts = new MutableCompactComparedInfo();

            internal PartialProcessorState(GaltaVan.Profiler.ProfiledProcess process, ComparedFilterInfo[] filterInfo)
            {
                this.CallStack = new CallStack(process);

                this.FilterInfo = filterInfo;
            }
        }
    }
}
