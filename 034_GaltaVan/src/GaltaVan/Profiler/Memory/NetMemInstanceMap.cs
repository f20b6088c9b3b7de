/*
 * Holds the resource instances of one heap snapshot, keyed by instance id, and aggregates those
 * instances of a comparison snapshot that are absent from it. A build runs BeginBuildHeap, then
 * AddInstance with Build records, then InstancesReported to link inner instances to their outer
 * ones, then EndBuildHeap. After that, BeginComparisonAppend, AddInstance with Compare records and
 * EndComparisonAppend may follow. Boolean flags track the phase, and each entry point throws
 * InvalidOperationException when called out of order. Instances are read from a BinaryBlockReader
 * by a leading type byte, and WriteInstances writes them back with the same byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Memory
{
    internal sealed class NetMemInstanceMap : IDisposable
    {
        /// <summary>
        /// These are the snapshot numbers of the current data and of the appended comparison. A
        /// nonzero comparison number makes the next BeginComparisonAppend clear earlier comparison
        /// results first.
        /// </summary>
        int currSnapShotNo = 0;
        int currComparisonSnapShotNo = 0;
        private StaticObjectDataProvider staticDataProvider;

        /// <summary>
        /// buildingHeap spans BeginBuildHeap to EndBuildHeap, and reportingInstances spans
        /// BeginBuildHeap to InstancesReported. appendingComparison spans one comparison append,
        /// and heapBuilt is cleared for the duration of that append.
        /// </summary>
        bool buildingHeap;
        bool reportingInstances;
        bool appendingComparison;
        bool heapBuilt;
        bool heapMemoryInStandardInstances = false;

        /// <summary>
        /// Set only during a comparison append, where it can replace the type id of instances
        /// absent from the current heap.
        /// </summary>
        DeclaringFileResolver declaringFileResolver;

        /// <summary>
        /// Current snapshot instances by id, filled only by Build records.
        /// </summary>
        private Dictionary<ResourceInstanceId, ResourceInstanceBase> instanceMap = new Dictionary<ResourceInstanceId, ResourceInstanceBase>();
        /// <summary>
        /// Instances of the comparison snapshot that are not in the current heap, merged by type id
        /// and declaring file log id instead of kept one by one.
        /// </summary>
        private Dictionary<OldResourceInstanceKey, OldResourceInfo> objectComparisonMap = new Dictionary<OldResourceInstanceKey, OldResourceInfo>();

        internal NetMemInstanceMap()
        {

        }

        private static readonly ILogger s_logger = LoggerManager.GetLogger(typeof(NetMemInstanceMap));

        internal void CopyFrom(NetMemInstanceMap src)
        {
            // Non-throwing clean operation
            ResetHeap(false);

            this.staticDataProvider = src.staticDataProvider;
            this.currSnapShotNo = src.currSnapShotNo;
            // Marked built so that BeginComparisonAppend can follow at once. The comparison number
            // stays 0 from ResetHeap, so the first append skips ResetComparison.
            this.heapBuilt = true;
            this.instanceMap = src.instanceMap;
            // Now we have effectively cloned the other objects maps, but the other objects still owns them.
            // Replace the maps of the other objects to avoid that things are messed up. 
            // Just clear the maps for the other objects is too restrictive as we may want multiple new 
            // objects to be cloned from it.
            src.instanceMap = new Dictionary<ResourceInstanceId, ResourceInstanceBase>();
        }

        internal void BeginBuildHeap(int snapShotNo, int comparisonSnapShotNo, StaticObjectDataProvider staticDataProvider)
        {
            // Only a build already in progress is rejected; a finished heap or pending comparison
            // data is discarded by the clears below.
            if (this.buildingHeap) throw new InvalidOperationException("Heap is already being built");
            if (staticDataProvider == null) throw new ArgumentNullException("staticDataProvider");

            currSnapShotNo = snapShotNo;
            currComparisonSnapShotNo = comparisonSnapShotNo;
            this.staticDataProvider = staticDataProvider;

            this.objectComparisonMap.Clear();
            this.instanceMap.Clear();
            this.buildingHeap = true;
            this.reportingInstances = true;
            this.declaringFileResolver = null;
            heapMemoryInStandardInstances = false;
        }

        internal void InstancesReported()
        {
            // Runs after all Build records are in, since an inner instance may be read before its
            // outer one. An outer id with no instance in the map is skipped silently.
            foreach (ResourceInstanceBase hi in instanceMap.Values)
            {
                if (hi.OuterInstanceId.HasValue)
                {
                    ResourceInstanceBase containerHeapInstance;
                    instanceMap.TryGetValue(hi.OuterInstanceId, out containerHeapInstance);
                    if (containerHeapInstance != null)
                        containerHeapInstance.AddInnerInstance(hi);
                }
            }
            reportingInstances = false;
        }


        internal void EndBuildHeap()
        {
            s_logger.Info("EndBuildHeap begin");
            // The InstancesReported check comes first, so a build that skipped InstancesReported
            // gets that message.
            if (reportingInstances)
                throw new InvalidOperationException("Cannot call EndBuildHeap before InstancesReported has been called.");
            if (!buildingHeap)
                throw new InvalidOperationException("Cannot call EndBuildHeap before BeginBuildHeap has been called.");

            buildingHeap = false;
            heapBuilt = true;
            s_logger.Info("EndBuildHeap end");
        }


        internal void ResetHeap(bool releaseMemory)
        {
            s_logger.Info("ReleaseHeap begin, releaseMemory="+releaseMemory.ToString());
            // Returns to the initial state, with both maps empty, every phase flag false and both
            // snapshot numbers zero, so that BeginBuildHeap or CopyFrom can follow.
            instanceMap.Clear();
            this.objectComparisonMap.Clear();
            heapBuilt = false;
            buildingHeap = false;
            currSnapShotNo = 0;
            currComparisonSnapShotNo = 0;
            reportingInstances = false;
            appendingComparison = false;

            s_logger.Info("ReleaseHeap end");
        }

        internal void ResetComparison()
        {
            s_logger.Info("Clearing comparison objects");
            this.objectComparisonMap.Clear();
            // Earlier comparison data is dropped on both sides: the aggregates of absent instances
            // and, through ClearComparisonData(true), the data held by each current instance.
            foreach (ResourceInstanceBase heapInstance in instanceMap.Values)
            {
                heapInstance.ClearComparisonData(true);
            }
        }

        internal void BeginComparisonAppend(int comparisonSnapShotNo, DeclaringFileResolver declaringFileResolver)
        {
            // Requires a finished build or a CopyFrom. Because heapBuilt is cleared below until
            // EndComparisonAppend, a second call during an append already fails on this first
            // check.
            if (!this.heapBuilt)
                throw new InvalidOperationException("Cannot append comparison data before the current data has been added.");
            if (appendingComparison)
                throw new InvalidOperationException("Already appending comparison.");

            s_logger.Info(string.Format("BeginComparisonAppend called, comparisonSnapShotNo={0}", comparisonSnapShotNo));

            // For example, after a build given comparison number 0, the first append skips the
            // reset. A later append, or one after a build given a nonzero number, clears the
            // earlier comparison first.
            if (currComparisonSnapShotNo != 0)
                ResetComparison();

            appendingComparison = true;
            this.declaringFileResolver = declaringFileResolver;
            if (declaringFileResolver != null)
                heapMemoryInStandardInstances = declaringFileResolver.UseHeapMemoryInStandardInstance;
            else
                heapMemoryInStandardInstances = false;
            this.heapBuilt = false;
            this.currComparisonSnapShotNo = comparisonSnapShotNo;
        }

        internal void EndComparisonAppend()
        {
            if (!appendingComparison)
                throw new InvalidOperationException("Cannot end comparison append, without starting it first.");

            appendingComparison = false;
            heapBuilt = true;
            this.declaringFileResolver = null;
            s_logger.Info("Comparison append finished");
        }


        internal void AddInstance(BinaryBlockReader reader, HeapInstanceAppendType heapInstanceType, int fileVersion)
        {
            // Records are accepted either during the reporting part of a build or during a
            // comparison append. During a build the record kind is not restricted, so the kind
            // rather than the phase selects the branch below.
            if ((!this.buildingHeap || !this.reportingInstances) && !this.appendingComparison)
                throw new InvalidOperationException(string.Format("Invalid state for AddInstance, buildingHeap={0}, reportingInstances={1}, appendingComparison={2}", this.buildingHeap, this.reportingInstances, this.appendingComparison));
            // While appending, only the two comparison kinds pass this check.
            if (this.appendingComparison && (heapInstanceType != HeapInstanceAppendType.Compare && heapInstanceType != HeapInstanceAppendType.CompareAdditive))
                throw new InvalidOperationException("Only comparison objects can be added when appending comparison");


            switch (heapInstanceType)
            {
                case HeapInstanceAppendType.Build:
                case HeapInstanceAppendType.Compare:
                case HeapInstanceAppendType.CompareAdditive:
                    {

                        // Each record starts with one type byte that chooses the concrete class,
                        // and its constructor reads the rest. Standard and StandardWithMemory
                        // differ only by the flag passed to StdResourceInstance.
                        ResourceType resType = (ResourceType)reader.ReadByte();
                        ResourceInstanceBase heapInstance;

                        switch (resType)
                        {
                            case ResourceType.Standard:
                                heapInstance = new StdResourceInstance(reader, false, fileVersion, this.staticDataProvider);
                                break;
                            case ResourceType.StandardWithMemory:
                                heapInstance = new StdResourceInstance(reader, true, fileVersion, this.staticDataProvider);
                                break;
                            case ResourceType.HeapMemory:
                                heapInstance = new HeapMemory(reader, fileVersion, this.staticDataProvider);
                                break;
                            case ResourceType.VirtualAllocMemory:
                                heapInstance = new VirtualAllocMemory(reader, fileVersion, this.staticDataProvider);
                                break;
                            default:
                                throw new InvalidOperationException("Unexpected ResourceType read.");
                        }

                        uint instanceId = heapInstance.InstanceId.Value;
                        uint classId = heapInstance.Resource.ResourceTypeId;
                        uint declaringFileLogId = heapInstance.DeclaringFileLogId;
                        ResourceInstanceId hiKey = new ResourceInstanceId(instanceId);

                        if (heapInstanceType == HeapInstanceAppendType.Build)
                        {
                            // Dictionary.Add throws ArgumentException if a Build record repeats an
                            // instance id.
                            this.instanceMap.Add(hiKey, heapInstance);
                        }
                        else
                        {
                            ResourceInstanceBase ob;
                            // Compare and CompareAdditive take the same path. An instance also
                            // present in the current heap only has its comparison data cleared
                            // with false, while an absent one is merged into an aggregate.
                            if (this.instanceMap.TryGetValue(hiKey, out ob))
                            {
                                ob.ClearComparisonData(false);
                            }
                            else
                            {

                                UnmanagedResource objectToManage = null;
                                if (this.declaringFileResolver != null)
                                    classId = this.declaringFileResolver.ResolveManagedType(classId, out objectToManage);
                                OldResourceInfo comparisonInfo;
                                OldResourceInstanceKey comparisonKey = new OldResourceInstanceKey(classId, declaringFileLogId);

                                // The first absent instance with a given type id and declaring
                                // file creates the aggregate, and later ones with the same pair
                                // add to it.
                                if (!this.objectComparisonMap.TryGetValue(comparisonKey, out comparisonInfo))
                                {
                                    comparisonInfo = new OldResourceInfo(classId, objectToManage, declaringFileLogId);
                                    this.objectComparisonMap.Add(comparisonKey, comparisonInfo);
                                }


                                MemoryResourceInstance memoryInstance = heapInstance as MemoryResourceInstance;
                                // A memory instance passes its size to AddInstance, and to
                                // AddAssociatedInstance only when it has an outer instance. Any
                                // other instance calls AddInstance without a size and always
                                // passes its size to AddAssociatedInstance. For example, a 64-byte
                                // HeapMemory with an outer instance calls AddInstance(64) and
                                // AddAssociatedInstance(64).
                                if (memoryInstance != null)
                                {
                                    comparisonInfo.AddInstance(heapInstance.Size);

                                    if (heapInstance.OuterInstanceId.HasValue)
                                        comparisonInfo.AddAssociatedInstance(heapInstance.Size);
                                }
                                else
                                {
                                    comparisonInfo.AddInstance();

                                    comparisonInfo.AddAssociatedInstance(heapInstance.Size);
                                }
                            }
                        }
                    }
                    break;
                default:
                    // Values other than the three above throw ArgumentException, but only after
                    // the state checks have passed.
                    throw new ArgumentException("Invalid argument", "heapInstanceType");

            }
        }


        /// <summary>
        /// These are dictionary value views, not copies, so later clears and additions show through
        /// them.
        /// </summary>
        internal ICollection<ResourceInstanceBase> ResourceInstances
        {
            get { return instanceMap.Values; }
        }

        internal ICollection<OldResourceInfo> OldResourceInfos
        {
            get { return objectComparisonMap.Values; }
        }

        internal void WriteInstances(BinaryWriter bw, bool deltaInstances)
        {
            s_logger.Info("Write resource instances enter");
            if (deltaInstances)
                throw new NotImplementedException("Cannot write delta instances.");

            // The layout is the instance count, then for each instance one type byte followed by
            // its own binary data, then a zero int.
            bw.Write(instanceMap.Count);
            foreach (ResourceInstanceBase heapInstance in instanceMap.Values)
            {
                ResourceType resType;
                if (heapInstance is StdResourceInstance)
                {
                    // A standard instance with a positive Size is written as StandardWithMemory,
                    // so AddInstance rebuilds it with the memory flag set; with Size 0 it is
                    // written as Standard.
                    if (((StdResourceInstance)heapInstance).Size > 0)
                        resType = ResourceType.StandardWithMemory;
                    else
                        resType = ResourceType.Standard;
                }
                else if (heapInstance is VirtualAllocMemory)
                {
                    resType = ResourceType.VirtualAllocMemory;
                }
                else if (heapInstance is HeapMemory)
                {
                    resType = ResourceType.HeapMemory;
                }
                else
                    throw new InvalidOperationException("Unknown ResourceInstance type");
                bw.Write((byte)resType);

                heapInstance.WriteBinary(bw);
            }
            bw.Write((int)0);
            s_logger.Info("Write resource instances leave");
        }



        internal ResourceInstanceBase GetResourceInstance(uint instanceId)
        {
            ResourceInstanceBase heapInstance;
            // Returns null when the id is not in the current heap.
            instanceMap.TryGetValue(new ResourceInstanceId(instanceId), out heapInstance);
            return heapInstance;
        }

        #region IDisposable Members

        public void Dispose()
        {

        }

        #endregion

        /// <summary>
        /// Two comparison instances share an aggregate only when both the type id and the declaring
        /// file log id match.
        /// </summary>
        private struct OldResourceInstanceKey : IEquatable<OldResourceInstanceKey>
        {
            internal uint ResourceTypeId;
            internal uint DeclaringFileLogId;

            internal OldResourceInstanceKey(uint resourceTypeId, uint declaringFileLogId)
            {
                this.ResourceTypeId = resourceTypeId;
                this.DeclaringFileLogId = declaringFileLogId;
            }

            public override int GetHashCode()
            {
                // The sum wraps in the default unchecked context, and swapping the two ids gives
                // the same hash: (5, 7) and (7, 5) both hash to 12. Equals still tells them apart.
                return (int)(this.ResourceTypeId + this.DeclaringFileLogId);
            }

            public bool Equals(OldResourceInstanceKey other)
            {
                return other.DeclaringFileLogId == this.DeclaringFileLogId && other.ResourceTypeId == this.ResourceTypeId;
            }
        }
    }
}
