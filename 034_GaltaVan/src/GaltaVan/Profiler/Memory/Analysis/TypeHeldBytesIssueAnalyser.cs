namespace GaltaVan.Profiler.Memory.Analysis
{
	using System;
	using System.Collections.Generic;
	using GaltaVan.Metadata.Managed;
	using GaltaVan.Profiler;
	using GaltaVan.Profiler.Memory;

    /// <summary>
    /// Works out held count and bytes per managed type, preferring the cached result over
    /// recomputing it.
    /// </summary>
    class TypeHeldBytesIssueAnalyser : IssueAnalyser
    {
        public TypeHeldBytesIssueAnalyser()
            :base("Types held bytes", 2)
        {
        }

        public override void Analyse()
        {
            this.FillAnalysis();
        }

        private void FillAnalysis()
        {
            ProfilerComparison comparison = this.Comparison;

            // Exclusive comparisons have no held type information, so held types are never set for
            // them.
            if (comparison.IsExclusive)
            {
                // No info.
                return;
            }

            BitStreamsCache bitStreamsCache = this.Comparison.BitStreamsCache;
            Dictionary<ManagedType, ExtendedSize> heldTypes = null;
            try
            {
                heldTypes = bitStreamsCache.GetHeldTypeInfo(this.Comparison.ExecutionContextFilter, this.Session.CacheOptions.OldAccessibility);
            }
            catch (Exception ex)
            {
                // Cache read failures that are not fatal fall through to a full recomputation.
                if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                    throw;
            }

            if (heldTypes == null)
            {
                BitStream memoryStream = comparison.BitStream;
                ProfiledProcess process = this.Process;

                // When instances are not included, everything maps to ManagedTypeId.Unknown. That
                // bucket is dropped below so those bytes are not shown as any type.
                GetMemoryTypeHeld<ManagedTypeId> GetInstanceType =
                    (TypeInstanceId id, bool IncludeInstancesCallback) =>
                    {
                        if (IncludeInstancesCallback)
                        {
                            TypeInstanceAccessor instance = new TypeInstanceAccessor(memoryStream, id.ToValue());
                            return process.GetRuntimeType(instance.TypeId).ManagedType.Id;
                        }
                        else
                            return GaltaVan.Metadata.Managed.ManagedTypeId.Unknown;
                    };

                CrudingTypesInstancesFilter<ManagedTypeId> filter = new CrudingTypesInstancesFilter<ManagedTypeId>(comparison, ExceptionHandler, GetInstanceType);
                IDictionary<ManagedTypeId, ExtendedSize> filterSizes = filter.Filter();
                heldTypes = new Dictionary<ManagedType, ExtendedSize>(filterSizes.Count);
                foreach (var filterSize in filterSizes)
                {
                    if (filterSize.Key != ManagedTypeId.Unknown)
                        heldTypes.Add(process.GetManagedType(filterSize.Key), filterSize.Value);
                }
            }

            // Results computed here are not written back to the cache; only cached or freshly
            // computed values are passed to the comparison.
            comparison.SetHeldTypes(heldTypes);
        }
    }
}
