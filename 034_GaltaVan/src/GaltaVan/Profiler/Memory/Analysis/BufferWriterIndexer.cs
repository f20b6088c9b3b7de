/*
 * Computes instance counts and total sizes for memory filters and for each managed type, and
 * caches them in the comparison's analysis files. FilterHeap first asks the analyser to retrieve
 * filter results. It then goes through each filter that has live instances and is not aggregated
 * by the comparison. For each one it either reuses a size stored under the filter's 128-bit hash,
 * or enumerates the filter's instances, narrows them through FilteredInstances and sums their
 * sizes; any new entries are saved together after the loop. TypeHeldBytes loads held sizes per
 * managed type, or computes them through FilteredInstances when none can be loaded. OidBuffer
 * holds an instance id array and an index that starts at -1.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.IO;
    using GaltaVan.Memory;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Threading;


    /// <summary>
    /// Passes a display name and the value -10 to the base analyser. Its cache, reference walker
    /// and root set are created lazily on the first run and reused by later runs on the same
    /// instance.
    /// </summary>
    class FilterHeap : IssueAnalyser
    {
        const int OidsPerArray = 932489060;
        /// <summary>
        /// Cache of computed sizes keyed by filter hash. It stays null until CheckOidBufferRecreate
        /// loads it from the analysis files, or replaces it with an empty dictionary when loading
        /// fails or yields nothing.
        /// </summary>
        Dictionary<Hash128, ExtendedSize>? bytesInFilters;
        /// <summary>
        /// Created by BytesInFilters and dereferenced without a check in BytesInFilter, so
        /// BytesInFilters must run before BytesInFilter.
        /// </summary>
        ReferenceWalker? refWalker;
        /// <summary>
        /// Set of every strong root instance; FollowReferences uses it to stop walks at roots.
        /// </summary>
        InstanceSet? rootSet;

        public FilterHeap()
            : base(
                "Filters held bytes",
                -10)
        {

        }

        public override void Analyse()
        {
            // Filter results must be retrieved first, because BytesInFilters iterates
            // FilterAnalyseResults.
            this.Analyser.RetrieveFilters(true);
            this.BytesInFilters();
        }

        void BytesInFilters()
        {
            // The walker and root set are built only on the first call. This method never reads
            // them; they serve BytesInFilter and its callback.
            if (this.refWalker == null)
            {
                this.refWalker = new ReferenceWalker(this.Comparison, null, this.OpToken);
            }

            if (this.rootSet == null)
            {
                this.rootSet = this.Comparison.CreateInstanceSet(this.Comparison.GetRootInstances(RootClassification.AllStrong, false));
            }

            ProfilerComparison comparison = this.Comparison;
            ReferenceBuffer refBuffer = comparison.ReferenceBuffer;
            // These two sets are reused for every filter. filterInstanceSet is cleared before each
            // enumeration, and filteredInstanceSet receives what FilteredInstances.Load keeps from
            // it.
            FilteredInstances filteredInstances = new FilteredInstances(this.Comparison, this.AnalysisSession);
            InstanceSet filterInstanceSet = comparison.CreateInstanceSet();
            InstanceSet filteredInstanceSet = comparison.CreateInstanceSet();

            // filterCount counts every result, but currFilterIndex advances only for filters that
            // reach the per-filter operation, so the index can end lower than the count.
            int filterCount = this.Analyser.FilterAnalyseResults.Count;
            int currFilterIndex = 0;

            bool hasChanged = false;

            foreach (ComparedFilterInfo comparedFilter in this.Analyser.FilterAnalyseResults)
            {
                this.CheckCancelled();

                int? liveInstancesCount = comparedFilter.LiveInstancesCount;
                // Filters whose live count is unknown (null) or zero are skipped, and no held
                // bytes are set for them.
                if (liveInstancesCount != null && liveInstancesCount > 0)
                {
                    TypeInstancesFilterDefinition filterDefinition = comparedFilter.Filter.Definition;

                    // Filters the comparison aggregates get no held bytes from this loop.
                    if(!comparison.Aggregates(filterDefinition))
                    {
                        // Must run before the lookup below, because it guarantees bytesInFilters
                        // is non-null and so makes the null-forgiving access valid.
                        this.CheckOidBufferRecreate();
                        OpInfoToken opToken = this.CreateBytesInFiltersOp(filterDefinition, currFilterIndex++, filterCount);
                        Hash128 dataHash;
                        // When no hash can be obtained, the size is still computed and set on the
                        // comparison, but it is not cached.
                        bool hasDefHash = comparison.TryGetHash128(comparedFilter.Filter, out dataHash);
                        ExtendedSize es;
                        if (hasDefHash && this.bytesInFilters!.TryGetValue(dataHash, out es))
                        {
                            // Found already computed results
                            comparison.SetHeldBytes(filterDefinition, es);
                        }
                        else
                        {
                            // Clear the set
                            filterInstanceSet!.Clear();
                            // Get instances for filter
                            comparison.EnumInstances(
                                comparedFilter.Filter,
                                true,
                                filterInstanceSet,
                                opToken.AddChildOp());
                            // Load narrows the enumerated instances into filteredInstanceSet; only
                            // those instances are counted and summed.
                            filteredInstances.Load(filterInstanceSet, filteredInstanceSet);

                            int instCount = filteredInstanceSet.Count;
                            long totReferencedSize = 0;

                            // Example: filtered instances of 24, 24 and 40 bytes give instCount 3
                            // and ExtendedSize(3, 88).
                            foreach (TypeInstanceId instId in filteredInstanceSet)
                            {
                                TypeInstanceAccessor instAcc = new TypeInstanceAccessor(refBuffer, instId.ToValue());

                                // The sum is kept in a long so that totals larger than the int
                                // range do not overflow.
                                totReferencedSize += instAcc.Size;
                            }

                            ExtendedSize sizeData = new ExtendedSize(instCount, totReferencedSize);
                            comparison.SetHeldBytes(filterDefinition, sizeData);
                            if (hasDefHash)
                            {
                                // Adding to the cache sets hasChanged, which is what later
                                // triggers the save.
                                bytesInFilters![dataHash] = sizeData;
                                hasChanged = true;
                            }
                        }
                    }
                }
            }

            // The cache is written once, after the loop, and only when at least one new entry was
            // added.
            if (hasChanged)
            {
                this.SaveBytesInFilters();
            }
        }

        /// <summary>
        /// Non-fatal exceptions from saving are swallowed, so a failed write loses only the cache
        /// and the analysis continues; fatal exceptions are rethrown with their original stack.
        /// </summary>
        void SaveBytesInFilters()
        {
            try
            {
                this.Comparison.AnalysisFiles.SaveBytesInFilters(
                    this.bytesInFilters!, this.Comparison.ExecutionContextFilter, this.Session.Settings.FileExtensionFilter);
            }
            catch (Exception x)
            {
                if (ExceptionManager.IsFatalException(x))
                {
                    throw; // Send the original exception
                }
            }
        }

        /// <summary>
        /// Loads the cache at most once per instance. A load is attempted only while the field is
        /// null, and a failed or null load is replaced by an empty dictionary, so later calls
        /// neither retry the load nor leave the field null.
        /// </summary>
        void CheckOidBufferRecreate()
        {
            if (this.bytesInFilters == null)
            {
                try
                {
                    this.bytesInFilters = this.Comparison.AnalysisFiles.GetBytesInFilters(this.Comparison.ExecutionContextFilter, this.Session.Settings.FileExtensionFilter);
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                    {
                        throw; // Send the original exception
                    }

                }
            }

            if (this.bytesInFilters == null)
            {
                this.bytesInFilters = new Dictionary<Hash128, ExtendedSize>();
            }
        }

        /// <summary>
        /// Builds the operation label from the filter's name, formatted with the current culture,
        /// and creates the token through CreateOp with false.
        /// </summary>
        OpInfoToken CreateBytesInFiltersOp(TypeInstancesFilterDefinition filterDef, int filterIndex, int filterCount)
        {
            string opName = string.Format(System.Globalization.CultureInfo.CurrentCulture, "Held bytes for filter '{0}'", filterDef.Name);
            OpInfoToken opToken = this.CreateOp(opName, false);
            return opToken;
        }

        /// <summary>
        /// Counts the instances and bytes that belong only to a filter. It first walks everything
        /// reachable from the filter's instances, collecting non-root instances into FilteredOids.
        /// Any collected instance with a reachable reference outside both the filter's instances
        /// and FilteredOids is then walked again to mark FilteredOids members as non-retained.
        /// Finally, unmarked collected instances and unmarked filter instances are counted and
        /// their sizes summed. Needs refWalker and rootSet to have been created by BytesInFilters.
        /// </summary>
        ExtendedSize BytesInFilter(ITypeInstancesFilter filter)
        {
            InstanceBytesCallback callback = new InstanceBytesCallback(this);
            var instances = this.Comparison.EnumInstances(filter, true);
            var refBuffer = this.Comparison.ReferenceBuffer;
            var refFilter = this.Comparison.ReferencesFilter;

            callback.FilteredOids = this.Comparison.CreateInstanceSet();
            // FollowReferences adds each visited non-root instance to FilteredOids and stops the
            // walk at roots.
            this.refWalker!.WalkReferences(instances, false, callback.FollowReferences);

            // Find all the refences to the instances , which aren't held by the filter 
            callback.NonRetainedOids = this.Comparison.CreateInstanceSet();
            // The filter's own instances are copied into a set so that the membership test inside
            // the inner loop is a lookup.
            InstanceSet set = this.Comparison.CreateInstanceSet(instances);


            foreach (TypeInstanceId id in callback.FilteredOids)
            {
                if (!callback.NonRetainedOids.Contains(id))
                {
                    // Stays null unless a reachable reference is found outside both the filter
                    // instances and FilteredOids; the null case is treated as false below, so the
                    // instance is left unmarked.
                    bool? hasNonRetRef = null;
                    foreach (TypeInstanceId refId in refBuffer.EnumReferences(id, refFilter))
                    {
                        TypeInstanceAccessor refAccResult = new TypeInstanceAccessor(refBuffer, refId.ToValue());
                        if (refAccResult.IsReachable)
                        {
                            if (!set.Contains(refId))
                            {
                                if (!callback.FilteredOids.Contains(refId))
                                {
                                    hasNonRetRef = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (hasNonRetRef ?? false)
                    {
                        // The callback delegate is created once and stored on the callback object,
                        // so later walks reuse it. This walk marks collected instances as
                        // non-retained, starting from id.
                        this.refWalker.WalkReferences(new TypeInstanceId[] { id }, true, callback.FilterFollowReferencesCallback ?? (callback.FilterFollowReferencesCallback = callback.FilterFollowReferences));
                    }
                }
            }

            int instCount = 0;
            long referencedSize = 0;
            // Both loops add into the same counters, so the result combines collected instances
            // and the filter's own instances that were not marked non-retained.
            foreach (TypeInstanceId id in callback.FilteredOids)
            {
                if (!callback.NonRetainedOids.Contains(id))
                {
                    TypeInstanceAccessor instAcc = new TypeInstanceAccessor(refBuffer, id.ToValue());
                    instCount++;
                    referencedSize += instAcc.Size;
                }
            }

            foreach (TypeInstanceId id in instances)
            {
                if (!callback.NonRetainedOids.Contains(id))
                {
                    TypeInstanceAccessor instAcc = new TypeInstanceAccessor(refBuffer, id.ToValue());
                    instCount++;
                    referencedSize += instAcc.Size;
                }
            }

            return new ExtendedSize(
                instCount,
                referencedSize);
        }

        /// <summary>
        /// Holds the sets that BytesInFilter shares with the walker callbacks. FilteredOids must be
        /// assigned before the first walk and NonRetainedOids before the second, because the
        /// callbacks dereference both without checks.
        /// </summary>
        private class InstanceBytesCallback
        {
            private FilterHeap host;

            public InstanceBytesCallback(FilterHeap filterHeap)
            {
                this.host = filterHeap;
            }

            public InstanceSet? NonRetainedOids { get; internal set; }

            public InstanceSet? FilteredOids { get; internal set; }

            internal ReferenceWalkerAction FollowReferences(TypeInstanceId referencedOid)
            {
                // Root instances are neither recorded nor followed, so no walk passes through a
                // strong root.
                if (!host.rootSet!.Contains(referencedOid))
                {
                    this.FilteredOids!.Add(referencedOid);
                    return ReferenceWalkerAction.Follow;
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            }

            public ReferenceWalkerCallback? FilterFollowReferencesCallback { get; set; }

            internal ReferenceWalkerAction FilterFollowReferences(TypeInstanceId referencedOid)
            {
                // The walk continues only from an instance that is in FilteredOids and that Add
                // reports as newly marked. Instances outside the collected set, and already-marked
                // ones, stop the walk there.
                if (this.FilteredOids!.Contains(referencedOid) && this.NonRetainedOids!.Add(referencedOid))
                {
                    return ReferenceWalkerAction.Follow;
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            }
        }
    }

    /// <summary>
    /// Passes a display name and the value 2 to the base analyser. It does nothing when the
    /// comparison holds only a partial result.
    /// </summary>
    class TypeHeldBytes : IssueAnalyser
    {
        public TypeHeldBytes()
            : base(
                "Types held bytes",
                2)
        {

        }

        public override void Analyse()
        {
            this.HeldBytesPerType();
        }


        void HeldBytesPerType()
        {
            ProfilerComparison comparison = this.Comparison;
            if (!comparison.IsPartialResult)
            {
                IAnalysisFiles analysisFiles = this.Comparison.AnalysisFiles;

                Dictionary<ManagedType, ExtendedSize>? bytesPerType = null;

                // A non-fatal load failure leaves bytesPerType null, and the code then falls
                // through to computing the sizes.
                try
                {
                    bytesPerType = analysisFiles.GetPerTypeData(this.Comparison.ExecutionContextFilter, this.Session.Settings.FileExtensionFilter);
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                    {
                        throw; // Send the original exception
                    }
                }

                if (bytesPerType == null)
                {
                    ReferenceBuffer refBuffer = comparison.ReferenceBuffer;
                    ProfiledProcess process = this.Process;

                    // The key selector maps an instance to its managed type id when strong
                    // references are followed, and to Unknown otherwise; Unknown totals are
                    // dropped below.
                    FilteredInstances<ManagedTypeId> filteredInstances = new FilteredInstances<ManagedTypeId>(
                        comparison,
                        this.AnalysisSession,
                        delegate (TypeInstanceId instId, bool followStrongRefs)
                        {
                            if (followStrongRefs)
                            {
                                var accessor = new TypeInstanceAccessor(refBuffer, instId.ToValue());
                                return process.GetRuntimeType(accessor.TypeId).ManagedType.Id;
                            }
                            else
                            {
                                return ManagedTypeId.Unknown;
                            }
                        });
                    IDictionary<ManagedTypeId, ExtendedSize> perTypeBytes = filteredInstances.HeldBytesPerType();

                    bytesPerType = new Dictionary<ManagedType, ExtendedSize>(perTypeBytes.Count);

                    foreach (KeyValuePair<ManagedTypeId, ExtendedSize> pair in perTypeBytes)
                    {
                        // Sizes grouped under Unknown have no managed type to attach to, so they
                        // are left out of the result.
                        if (pair.Key != ManagedTypeId.Unknown)
                        {
                            bytesPerType.Add(process.GetManagedType(pair.Key), pair.Value);
                        }
                    }
                }

                // The dictionary is set on the comparison whether it was loaded or computed. A
                // computed result is not saved back to the analysis files here.
                comparison.SetAllHeldBytes(bytesPerType);
            }
        }
    }

}


namespace GaltaVan.Profiler.Memory.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    using GaltaVan.Collections;
    using GaltaVan.Profiler.Memory;

    /// <summary>
    /// Pairs an instance id array with an integer index that starts at -1.
    /// </summary>
    class OidBuffer
    {
        TypeInstanceId[] instances;

        int indexFullyHeldBy;

        internal OidBuffer(ICollection<TypeInstanceId> instanceIds)
        {
            // A collection that already is a TypeInstanceId[] is kept by reference, so the buffer
            // and the caller share one array. Any other collection is converted through
            // CollectionUtils.ToArray.
            this.Instances = instanceIds as TypeInstanceId[];
            if (this.Instances == null)
            {
                this.Instances = CollectionUtils.ToArray(instanceIds);
            }
            this.IndexFullyHeldBy = -1;
        }

        internal TypeInstanceId[] Instances
        {
            get { return this.instances; }
            set { this.instances = value; }
        }

        internal int IndexFullyHeldBy
        {
            get { return this.indexFullyHeldBy; }
            set { this.indexFullyHeldBy = value; }
        }
    }
}
