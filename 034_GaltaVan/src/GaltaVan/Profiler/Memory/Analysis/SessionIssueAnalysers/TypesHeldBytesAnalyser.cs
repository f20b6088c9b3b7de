/*
 * For comparisons that are not execution traces, gets held bytes per managed type and sets them on
 * the comparison. It uses stored statistics when the database returns them, and otherwise computes
 * them with GroupHeldBytesCalculator grouped by each instance's managed type id.
 */
using System;
using System.Collections.Generic;
using GaltaVan;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis.SessionIssueAnalysers
{
    internal class TypesHeldBytesAnalyser : IssueAnalyser
    {
        /// <summary> 
        /// Initializes a new instance of <see cref="TypesHeldBytesAnalyser"/>. 
        /// </summary>
        public TypesHeldBytesAnalyser() : base("Types held bytes", 2)
        {
        }

        public override void Analyse()
        {
            this.AnalyseTypeResults();
        }

        private void AnalyseTypeResults()
        {
            ProfilerComparison comparison = this.Comparison;

            if (!comparison.IsExecutionTrace)
            {
                Dictionary<ManagedType, ExtendedSize> typeResults = null;

                // Non-fatal load errors leave `typeResults` null, which sends the method down the
                // recomputation path below.
                try
                {
                    typeResults = this.Comparison.StatisticsManager.GetTypesHeldBytes(
                        this.Comparison.ExecutionContextFilter,
                        this.Session.Database.Transaction);
                }
                catch (Exception ex)
                {
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                        throw;
                }

                if (typeResults == null)
                {
                    BasicExecutionState executionState = comparison.ExecutionState;
                    ProfiledProcess process = this.Process;

                    var heldBytesCalculator = new GroupHeldBytesCalculator<ManagedTypeId>(
                        comparison,
                        this.VerboseLog,
                        (instanceId, isIncluded) =>
                        {
                            if (isIncluded)
                            {
                                var accessor = new TypeInstanceAccessor(executionState, instanceId.ToValue());
                                return process.GetRuntimeType(accessor.TypeId).ManagedType.Id;
                            }

                            return ManagedTypeId.Empty;
                        });

                    IDictionary<ManagedTypeId, ExtendedSize> typeIdSizes = heldBytesCalculator.GetHeldBytes();

                    typeResults = new Dictionary<ManagedType, ExtendedSize>(typeIdSizes.Count);

                    foreach(var kvp in typeIdSizes)
                    {
                        // The Empty group collects excluded instances, so it is left out of the
                        // per-type results.
                        if (kvp.Key != ManagedTypeId.Empty)
                            typeResults.Add(process.GetManagedType(kvp.Key), kvp.Value);
                    }

                }

                comparison.SetHeldBytesPerType(typeResults);
            }

        }

    }
}
