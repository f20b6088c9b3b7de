/*
 * Computes held instance counts and bytes grouped by managed type and stores them on the
 * comparison. A grouping callback maps each instance to its type id, or to Unknown when the
 * callback's flag is false. CalculateGroupHeldBytes returns sizes per id. Entries under Unknown
 * are dropped, the other ids are resolved to types through the process, and the result goes to
 * SetHeldTypes.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
	using System;
	using System.Collections.Generic;
	using GaltaVan.Metadata.Managed;
	using GaltaVan.Profiler;
	using GaltaVan.Profiler.Memory;

    /// <summary>
    /// Works out held count and bytes per managed type.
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
            ProfiledProcess process = this.Process;

            // The flag is supplied by the caller of the callback. When it is false, the instance
            // is grouped under Unknown without looking up its type.
            Func<TypeInstanceId, bool, ManagedTypeId> GetInstanceType =
                (TypeInstanceId id, bool IncludeInstancesCallback) =>
                {
                    if (IncludeInstancesCallback)
                    {
                        return comparison.GetTypeInstance(id).ManagedType.Id;
                    }
                    else
                        return GaltaVan.Metadata.Managed.ManagedTypeId.Unknown;
                };

            IDictionary<ManagedTypeId, ExtendedSize> filterSizes = comparison.CalculateGroupHeldBytes(GetInstanceType, this.OpToken);
            Dictionary<ManagedType, ExtendedSize> heldTypes = new Dictionary<ManagedType, ExtendedSize>(filterSizes.Count);
            foreach (var filterSize in filterSizes)
            {
                // The Unknown group is dropped, so only resolvable types reach SetHeldTypes.
                if (filterSize.Key != ManagedTypeId.Unknown)
                    heldTypes.Add(process.GetManagedType(filterSize.Key), filterSize.Value);
            }

            comparison.SetHeldTypes(heldTypes);
        }
    }
}
