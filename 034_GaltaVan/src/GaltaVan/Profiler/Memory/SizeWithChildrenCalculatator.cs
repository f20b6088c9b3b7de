/*
 * Computes, for each listed instance, how many instances are reachable from it and their total
 * size. It stores the result in the profiler's ReachableInstances table and can also collect every
 * reached instance id. DoCalculation starts the progress report under a read lock and delegates to
 * DoCalculationOld, which takes the read lock again. DoCalculationOld walks references with a
 * single ReferenceWalker reused for every instance. Progress advances once per listed instance,
 * and cancellation is checked before each instance and before each store.
 */
using System;
using System.Collections.Generic;
using A;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Provides a helper class that can be used for calculating the reachable size of multiple instances.
    /// </summary>
    internal class SizeWithChildrenCalculatator
    {
        const int Overflow = int.MinValue;
        const int Unordered = int.MaxValue;
        const int DefaultAccessibleCapacity = 500;
        internal static readonly object LicenseFeature = new Object();

        private static readonly ILogger logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Memory.ComparisonHelpers.SizeWithChildrenCalculatator");

        private readonly ProfilerComparison profiler;
        private readonly object version;
        private readonly OpInfoToken progressToken;
        private readonly PFJ referencersIndex;

        private readonly ReadOnlyCollection<TypeInstanceId> instancesToCalculate;
        private readonly ICollection<TypeInstanceId> calcInstancesOutput;

        /// <summary>
        /// calcInstancesOutput may be null. When it is given, every instance reached from any
        /// listed instance is added to it.
        /// </summary>
        internal SizeWithChildrenCalculatator(ProfilerComparison profiler, object version, IList<TypeInstanceId> instancesToCalculate, ICollection<TypeInstanceId> calcInstancesOutput, OpInfoToken progressToken)
        {
            this.profiler = profiler;
            this.version = version;
            this.progressToken = progressToken;
            this.referencersIndex = profiler.XS.GO;
            this.instancesToCalculate = ZEJ.A(instancesToCalculate, false);
            this.calcInstancesOutput = calcInstancesOutput;
        }

        internal void DoCalculation()
        {
            profiler.EnterRead();

            try
            {
                progressToken.Start("Calculating reachable instances", false);
                progressToken.SetExpectedTotalProgress(this.instancesToCalculate.Count);
                progressToken.CheckCancelled();
                // DoCalculationOld takes its own read lock and sets the expected total again, so
                // it also works when called directly.
                this.DoCalculationOld();
            }
            finally
            {
                profiler.LeaveRead();
            }
        }

        internal void DoCalculationOld()
        {
            profiler.EnterRead();

            try
            {
                this.referencersIndex.S();

                progressToken.SetExpectedTotalProgress(this.instancesToCalculate.Count);

                var closureTable = profiler.ReachableInstances;
                using (ReferenceWalker walker = new ReferenceWalker(profiler, null, this.progressToken))
                {
                    for (int i = 0; i < this.instancesToCalculate.Count; i++)
                    {
                        this.progressToken.CheckCancelled();
                        TypeInstanceId instanceId = this.instancesToCalculate[i];

                        // An instance already in the table is skipped, with progress advanced,
                        // only when no reached ids are being collected. Collecting ids forces a
                        // new walk.
                        if (closureTable.ContainsKey(instanceId) && calcInstancesOutput == null)
                        {
                            progressToken.IncreaseProgress();
                        }
                        else
                        {
                            int size = 0;
                            long pinnedBytes = 0;
                            // Each visited instance adds one to the count and its own Size to the
                            // byte total. Returning Follow keeps walking through its references.
                            walker.WalkReferences(instanceId, true, r =>
                            {
                                TypeInstanceAccessor instanceAccessor = profiler.GetTypeInstanceAccessor(r);
                                size++;
                                pinnedBytes += instanceAccessor.Size;
                                if (calcInstancesOutput != null)
                                {
                                    calcInstancesOutput.Add(r);
                                }
                                return ReferenceWalkerAction.Follow;
                            });

                            // The first value is an instance count and the second a byte sum. For
                            // example, three reached instances of 24, 40 and 16 bytes give (3,
                            // 80).
                            ExtendedSize closureSize = new ExtendedSize(size, pinnedBytes);

                            // The table store is bracketed by T and Z in try/finally, so Z runs
                            // even when the cancellation check throws.
                            closureTable.T();
                            try
                            {
                                this.progressToken.CheckCancelled();
                                closureTable.D(instanceId, closureSize);
                            }
                            finally
                            {
                                closureTable.Z();
                            }

                            this.progressToken.IncreaseProgress();
                        }
                    }
                }
            }
            finally
            {
                profiler.LeaveRead();
            }
        }

        private struct IndexedInstance
        {
            internal int Index;
            internal uint InstanceId;

            internal IndexedInstance(int index, uint instanceId)
            {
                this.Index = index;
                this.InstanceId = instanceId;
            }
        }
    }
}
