/*
 * Computes, for each session filter with live instances that is not a details filter, how many
 * instances and bytes the filter's instances hold, and sets that value on the comparison. Values
 * come from a cache keyed by the filter's Hash128 key, loaded lazily from the statistics database.
 * On a miss the filter is resolved, DependentFilterValues produces the held set, and the sizes are
 * summed. New cache values are saved once, after every filter is processed. calculateFilterSize is
 * a reference-walk computation that uses the lazily created walker and root set.
 */
using System;
using System.Collections.Generic;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis.SessionIssueAnalysers
{
    internal class FiltersHeldBytesAnalyser : IssueAnalyser
    {
        private const int AnalyserKey = 932489060;

        /// <summary>
        /// Null until EnsureCachedFilterSizesLoaded runs, so the database is read only if some
        /// filter actually needs a value.
        /// </summary>
        private Dictionary<Hash128, ExtendedSize> cachedFilterSizes;
        /// <summary>
        /// Created lazily in AnalyseFilterResults. It is used by calculateFilterSize together with
        /// `comparisonRootInstances`, the strong roots that stop walks.
        /// </summary>
        private ReferenceWalker refWalker;
        private InstanceSet comparisonRootInstances;

        /// <summary> 
        /// Initializes a new instance of <see cref="FiltersHeldBytesAnalyser"/>. 
        /// </summary>
        public FiltersHeldBytesAnalyser() : base("Filters held bytes", -10)
        {
        }

        public override void Analyse()
        {
            // Make sure that type instance statistics are collected for the filter result.
            this.SessionResults.RecalculateFilterStatistics(true);

            this.AnalyseFilterResults();
        }

        private void AnalyseFilterResults()
        {
            if (this.refWalker == null)
                this.refWalker = new ReferenceWalker(this.Comparison, null, this.OpToken);

            if (this.comparisonRootInstances == null)
                this.comparisonRootInstances = this.Comparison.CreateInstanceSet(this.Comparison.GetRootInstances(RootClassification.AllStrong, false));

            ProfilerComparison comparison = this.Comparison;
            BasicExecutionState executionState = comparison.ExecutionState;

            // Computes the instances held by a given set of filter instances.
            var valueSizes = new DependentFilterValues(this.Comparison, this.VerboseLog); 

            // Reused for every filter. `currentFilterInstances` is cleared before each resolve, so
            // the previous filter's instances do not leak into the next.
            InstanceSet currentFilterInstances = comparison.CreateInstanceSet();
            InstanceSet currentFilterHeldInstances = comparison.CreateInstanceSet();

            int totalFilterCount = this.SessionResults.Filters.Count;
            int filterIndex = 0;
            // Wait to save statistics until we have analysed them all
            bool anySaveStatistics = false;
            foreach (ComparedFilterInfo filterInfo in this.SessionResults.Filters)
            {
                this.CheckCancelled();

                if (filterInfo.LiveInstancesCount > 0)
                {
                    TypeInstancesFilterDefinition filterDef = filterInfo.Filter.Definition;
                    if (!comparison.IsDetailsFilter(filterDef))
                    {
                        this.EnsureCachedFilterSizesLoaded();
                        OpInfoToken filterToken = this.CreateFilterOpToken(filterDef, filterIndex++, totalFilterCount);

                        Hash128 key;
                        // When no valid key can be computed, the cache is neither read nor
                        // written, and the value is always recomputed.
                        bool keyIsValid = comparison.ComputeFilterKey(filterInfo.Filter, out key);
                        ExtendedSize heldSize;

                        if (keyIsValid && this.cachedFilterSizes.TryGetValue(key, out heldSize))
                        {
                            // Found value in cache.
                            comparison.SetFilterValue(filterDef, heldSize);
                        }
                        else
                        {
                            currentFilterInstances.Clear();
                            comparison.ResolveFilter(
                                filterInfo.Filter,
                                true,
                                currentFilterInstances,
                                filterToken.AddChildOp());

                            valueSizes.RetrieveDependentValues(currentFilterInstances, currentFilterHeldInstances);

                            int heldInstanceCount = currentFilterHeldInstances.Count;
                            long heldTotalSize = 0;

                            // Sizes are summed into a long. For example, held instances of 24, 32
                            // and 40 bytes give ExtendedSize(3, 96).
                            foreach (TypeInstanceId instanceId in currentFilterHeldInstances)
                            {
                                TypeInstanceAccessor accessor = new TypeInstanceAccessor(executionState, instanceId.ToValue());

                                heldTotalSize += (long)accessor.Size;
                            }


                            ExtendedSize heldInstancesSize = new ExtendedSize(heldInstanceCount, heldTotalSize);

                            comparison.SetFilterValue(filterDef, heldInstancesSize);

                            if (keyIsValid)
                            {
                                // Cache filter values to database for future speedup
                                this.cachedFilterSizes[key] = heldInstancesSize;
                                anySaveStatistics = true;
                            }
                        }
                    }
                }
            }

            // Saving once after the loop writes all newly computed values in a single call.
            if (anySaveStatistics)
                this.SaveCachedFilterSizes();
        }

        /// <summary>
        /// Load failures other than fatal ones are swallowed and leave an empty dictionary.
        /// Analysis continues by recomputing, and later saves still go through.
        /// </summary>
        private void EnsureCachedFilterSizesLoaded()
        {
            if (this.cachedFilterSizes == null)
            {
                try
                {
                    this.cachedFilterSizes = this.Comparison.StatisticsManager.GetFiltersHeldBytes(
                        this.Comparison.ExecutionContextFilter,
                        this.Session.Database.Transaction);
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }

                if (this.cachedFilterSizes == null)
                    this.cachedFilterSizes = new Dictionary<Hash128, ExtendedSize>();
            }
        }

        /// <summary>
        /// Non-fatal save errors are swallowed. The values already set on the comparison are
        /// unaffected.
        /// </summary>
        private void SaveCachedFilterSizes()
        {
            try
            {
                this.Comparison.StatisticsManager.SaveFiltersHeldBytes(
                    this.cachedFilterSizes,
                    this.Comparison.ExecutionContextFilter,
                    this.Session.Database.Transaction);
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }
        }

        private OpInfoToken CreateFilterOpToken(TypeInstancesFilterDefinition filter, int index, int count)
        {
            string progress = string.Format(System.Globalization.CultureInfo.CurrentCulture, "Held bytes for filter '{0}'", filter.Name);
            return this.CreateOp(progress, false);
        }
     
        /// <summary>
        /// First walks from the filter instances, collecting every non-root instance reached. Any
        /// collected instance with a reachable referrer outside both the filter instances and the
        /// collected set is then marked, along with what it leads to within the collected set. The
        /// result counts unmarked collected instances plus unmarked filter instances.
        /// </summary>
        private ExtendedSize calculateFilterSize(ITypeInstancesFilter filter)
        {
            IEnumerable<TypeInstanceId> filterInstances = this.Comparison.EnumInstances(filter, true);
            BasicExecutionState state = this.Comparison.ExecutionState;
            ReferencesFilter referencesFilter = this.Comparison.ReferencesFilter;

            var heldInstances = this.Comparison.CreateInstanceSet();
            this.refWalker.WalkReferences(
                filterInstances,
                false,
                (id) =>
                {
                    // Strong roots are neither counted nor walked through, so anything reachable
                    // only via a root is not held by the filter.
                    if (!this.comparisonRootInstances.Contains(id))
                    {
                        heldInstances.Add(id);
                        return ReferenceWalkerAction.Follow;
                    }

                    return ReferenceWalkerAction.NoFollow;
                });

            var filterHeldInstances = this.Comparison.CreateInstanceSet();

            InstanceSet instanceHolders = this.Comparison.CreateInstanceSet(filterInstances);
            // Follows only into collected instances. Because Add returns false for one already
            // marked, each instance is followed at most once, which stops cycles.
            ReferenceWalkerCallback followHeldIfRefBy = (id) =>
            {
                if (heldInstances.Contains(id))
                {
                    if (filterHeldInstances.Add(id))
                        return ReferenceWalkerAction.Follow;
                }

                return ReferenceWalkerAction.NoFollow;
            };

            // First mark all instances held directly by a filter instance.
            //
            // Don't stop at first strongref by another instance for two reasons:
            //   * It would be difficult to exclude direct references from the filter instance itself,
            //     because there may be a circular path going back to the filter instance.
            //   * A filter instance held (directly or indirectly) by another held filter instance
            //     would then not have all its direct references held, which could lead to 
            //     artificially held instances, which is a problem the more held instances depend
            //     on it.
            //   
            foreach (TypeInstanceId instanceId in heldInstances)
            {
                if (!filterHeldInstances.Contains(instanceId))
                {
                    bool directlyHeld = false;
                    foreach (TypeInstanceId referencedId in state.GetRawReferencingInstances(instanceId, referencesFilter))
                    {
                        var heldInstance = new TypeInstanceAccessor(state, referencedId.ToValue());

                        if (heldInstance.IsReachable)
                        {
                            if (!instanceHolders.Contains(referencedId))
                            {
                                if (!heldInstances.Contains(referencedId))
                                {
                                    directlyHeld = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (directlyHeld)
                    {
                        refWalker.WalkReferences(
                            new TypeInstanceId[] { instanceId },
                            true,
                            followHeldIfRefBy);
                    }
                }
            }

            int heldInstanceCount = 0;
            long heldTotalSize = 0;
            foreach (TypeInstanceId instanceId in heldInstances)
            {
                if (!filterHeldInstances.Contains(instanceId))
                {
                    var heldInstance = new TypeInstanceAccessor(state, instanceId.ToValue());

                    heldInstanceCount++;
                    heldTotalSize += heldInstance.Size;
                }
            }

            // The filter instances themselves count toward the held total unless they were marked
            // as reachable from outside.
            foreach (TypeInstanceId instanceId in filterInstances)
            {
                if (!filterHeldInstances.Contains(instanceId))
                {
                    var filterInstance = new TypeInstanceAccessor(state, instanceId.ToValue());

                    heldInstanceCount++;
                    heldTotalSize += filterInstance.Size;
                }
            }
            ExtendedSize heldInstancesSize = new ExtendedSize(heldInstanceCount, heldTotalSize);
            return heldInstancesSize;
        }
    }
}
