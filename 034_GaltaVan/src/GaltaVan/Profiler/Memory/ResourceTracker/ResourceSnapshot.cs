/*
 * Collects the unmanaged resource instances of one snapshot and can then fold in an earlier
 * snapshot's instances to mark which current ones already existed. A build runs BeginBuildHeap,
 * AddInstance for each record, InstancesReported to link inner instances to their outers, and
 * EndBuildHeap. A comparison runs BeginComparisonAppend, AddInstance with old-state records, and
 * EndComparisonAppend. Boolean state flags make most out-of-order calls throw
 * InvalidOperationException. Current instances are held by id, while old instances with no current
 * match are aggregated per type and stack trace into OldResourceInfo entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// Holds the resource instances of a snapshot.
    /// </summary>
    internal class ResourceSnapshot : IDisposable
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ResourceSnapshot));

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceSnapshot"/> class.
        /// </summary>
        internal ResourceSnapshot()
        {
        }

        /// <summary>
        /// Create a comparison clone of the snapshot.
        /// </summary>
        /// <param name="snapshot">The original snapshot.</param>
        internal void CreateComparisonClone(ResourceSnapshot snapshot)
        {
            // Clear resets every flag and both collections before the source's state is taken
            // over.
            this.Clear(false);

            this.StaticDataProvider = snapshot.StaticDataProvider;
            // ComparisonSnapShotNo stays 0 from Clear, so the first BeginComparisonAppend on the
            // clone skips ClearComparisonObjects.
            this.SnapShotNo = snapshot.SnapShotNo;
            // Marks the data as complete, which lets BeginComparisonAppend be called on the clone
            // straight away.
            this.ReadingSnapShotData = true;
            // The live dictionary is moved rather than copied, and the source receives a fresh
            // empty one, so afterwards only this object holds those instances.
            this._liveInstances = snapshot._liveInstances;

            snapshot._liveInstances =
                new Dictionary<ResourceInstanceId, ResourceInstanceBase>();
        }

        /// <summary>
        /// Start building a snap shot.
        /// </summary>
        internal void BeginBuildHeap(
            int snapShotNo,
            int comparisonSnapShotNo,
            IStaticDataProvider staticDataProvider)
        {
            // A second BeginBuildHeap is rejected until EndBuildHeap or Clear resets
            // _buildingHeap.
            if (this._buildingHeap)
            {
                throw new InvalidOperationException("Heap is already being built");
            }

            if (staticDataProvider == null)
            {
                throw new ArgumentNullException("staticDataProvider");
            }

            this.SnapShotNo = snapShotNo;
            this.ComparisonSnapShotNo = comparisonSnapShotNo;
            this.StaticDataProvider = staticDataProvider;

            // Both collections are emptied in place, so Instances and AggregateInstances views
            // taken earlier become empty rather than stale.
            this._liveOldInstances.Clear();
            this._liveInstances.Clear();

            this._buildingHeap = true;

            // This opens AddInstance for the build. InstancesReported closes it, and EndBuildHeap
            // requires it to be closed.
            this._reportingInstances = true;
            this._transformFunction = null;
            this._hasComparisonVersion = false;
        }

        /// <summary>
        /// Signals that all instances have been reported and links
        /// each instance to its outer instance.
        /// </summary>
        internal void InstancesReported()
        {
            // Linking runs only after every record is in, so an inner instance reported before its
            // outer still finds it. An outer id missing from the live set is skipped and leaves
            // that inner instance unattached.
            foreach (ResourceInstanceBase instance in this._liveInstances.Values)
            {
                if (instance.OuterInstanceId.HasValue)
                {
                    ResourceInstanceBase outerInstance;
                    this._liveInstances.TryGetValue(instance.OuterInstanceId, out outerInstance);
                    if (outerInstance != null)
                    {
                        outerInstance.AddInnerInstance(instance);
                    }
                }
            }

            this._reportingInstances = false;
        }

        /// <PglSummary>
        /// End building a snap shot.
        /// </PglSummary>
        internal void EndBuildHeap()
        {
            Log.Info("EndBuildHeap begin");
            // The reporting check runs first, so calling EndBuildHeap straight after
            // BeginBuildHeap reports the missing InstancesReported call.
            if (this._reportingInstances)
            {
                throw new InvalidOperationException(
                    "Cannot call EndBuildHeap before InstancesReported has been called.");
            }

            if (!this._buildingHeap)
            {
                throw new InvalidOperationException(
                    "Cannot call EndBuildHeap before BeginBuildHeap has been called.");
            }

            this._buildingHeap = false;

            // BeginComparisonAppend requires this flag, so it becomes callable only once the build
            // has finished.
            this.ReadingSnapShotData = true;

            Log.Info("EndBuildHeap end");
        }

        /// <summary>
        /// Clears the heap.
        /// </summary>
        /// <param name="releaseMemory">
        /// if set to <c>true</c>, memory release was requested.
        /// </param>
        internal void Clear(bool releaseMemory)
        {
            Log.Info("ReleaseHeap begin, releaseMemory=" + releaseMemory.ToString());
            this._liveInstances.Clear();
            this._liveOldInstances.Clear();

            // Every state flag and both snapshot numbers return to their initial values, so new
            // work starts again with BeginBuildHeap or CreateComparisonClone.
            this.ReadingSnapShotData = false;
            this._buildingHeap = false;

            this.SnapShotNo = 0;
            this.ComparisonSnapShotNo = 0;

            this._reportingInstances = false;
            this._appendingCOmparison = false;

            Log.Info("ReleaseHeap end");
        }

        /// <summary>
        /// Clears the comparison instances.
        /// </summary>
        internal void ClearComparisonObjects()
        {
            Log.Info("Clearing comparison objects");
            // This undoes an earlier comparison: the aggregated old entries are dropped and every
            // live instance is marked new again, because AddInstance only ever sets IsNew to false
            // on a match.
            this._liveOldInstances.Clear();
            foreach (ResourceInstanceBase instance in this._liveInstances.Values)
            {
                instance.SetIsNew(true);
            }
        }

        /// <PglSummary>
        /// Start appending comparison data to the snapshot.
        /// </PglSummary>
        internal void BeginComparisonAppend(int comparisonSnapShotNo, KeyTransformFunction transformFunction)
        {
            // This holds only after EndBuildHeap, CreateComparisonClone or EndComparisonAppend has
            // set ReadingSnapShotData.
            if (!this.ReadingSnapShotData)
            {
                throw new InvalidOperationException(
                    "Cannot append comparison data before the current data has been added.");
            }

            if (this._appendingCOmparison)
            {
                throw new InvalidOperationException("Already appending comparison.");
            }

            Log.Info($"BeginComparisonAppend called, comparisonSnapShotNo={comparisonSnapShotNo}");
            // A nonzero value means comparison data may already be present, so it is reset first.
            // BeginBuildHeap also stores a comparison number, so a nonzero one there triggers this
            // reset on the first append as well.
            if (this.ComparisonSnapShotNo != 0)
            {
                this.ClearComparisonObjects();
            }

            this._appendingCOmparison = true;
            // The transform is kept only until EndComparisonAppend, and AddInstance applies it to
            // the type ids of unmatched old records.
            this._transformFunction = transformFunction;
            if (transformFunction != null)
            {
                this._hasComparisonVersion = transformFunction.HasVersion;
            }
            else
            {
                this._hasComparisonVersion = false;
            }

            // With this false and _appendingCOmparison true, a repeated BeginComparisonAppend is
            // rejected until EndComparisonAppend runs.
            this.ReadingSnapShotData = false;

            this.ComparisonSnapShotNo = comparisonSnapShotNo;
        }

        /// <PglSummary>
        /// End snapshot comparison appendning.
        /// </PglSummary>
        internal void EndComparisonAppend()
        {
            if (!this._appendingCOmparison)
            {
                throw new InvalidOperationException("Cannot end comparison append, without starting it first.");
            }

            this._appendingCOmparison = false;
            this.ReadingSnapShotData = true;

            this._transformFunction = null;

            Log.Info("Comparison append finished");
        }

        internal void AddInstance(MemoryFileReader reader, LiveInstanceState heapInstanceType, int profileReleaseNo)
        {
            // AddInstance is allowed either during a build before InstancesReported or during a
            // comparison append. For example, a call after InstancesReported but before
            // BeginComparisonAppend throws.
            if (!this._buildingHeap || !this._reportingInstances)
            {
                if (!this._appendingCOmparison)
                {
                    throw new InvalidOperationException(
                        String.Format(
                        "Invalid state for AddInstance, buildingHeap={0}, reportingInstances={1}, appendingComparison={2}",
                        this._buildingHeap,
                        this._reportingInstances,
                        this._appendingCOmparison));
                }
            }

            if (this._appendingCOmparison)
            {
                // During an append only old-state records are accepted, so current records cannot
                // be mixed into the comparison data.
                if (heapInstanceType != LiveInstanceState.LIS_OldLive &&
                    heapInstanceType != LiveInstanceState.LIS_OldDisp)
                {
                    throw new InvalidOperationException("Only comparison objects can be added when appending comparison");
                }
            }

            switch (heapInstanceType)
            {
                case LiveInstanceState.LIS_LiveDisp:
                case LiveInstanceState.LIS_OldLive:
                case LiveInstanceState.LIS_OldDisp:
                    // A uint type prefix selects the instance class; StandardWithMemory differs
                    // from Standard only in passing true to the StdResourceInstance constructor,
                    // and any other value throws.
                    ResourceType resType = (ResourceType)reader.ReadUInt32();
                    ResourceInstanceBase newInstance;

                    switch (resType)
                    {
                        case ResourceType.Standard:
                            newInstance = new StdResourceInstance(reader, false, profileReleaseNo, this.StaticDataProvider);
                            break;
                        case ResourceType.StandardWithMemory:
                            newInstance = new StdResourceInstance(reader, true, profileReleaseNo, this.StaticDataProvider);
                            break;
                        case ResourceType.HeapMemory:
                            newInstance = new HeapMemory(reader, profileReleaseNo, this.StaticDataProvider);
                            break;
                        case ResourceType.VirtualAllocMemory:
                            newInstance = new VirtualAllocMemory(reader, profileReleaseNo, this.StaticDataProvider);
                            break;
                        default:
                            throw new InvalidOperationException("Unexpected ResourceType read.");
                    }

                    uint id = newInstance.InstanceId.GetId();
                    uint typeId = newInstance.Resource.ID;
                    uint stackTraceID = newInstance.StackTraceID;

                    ResourceInstanceId instanceId = new ResourceInstanceId(id);
                    // Current records go straight into the live set, and Dictionary.Add throws
                    // ArgumentException if the same id is reported twice.
                    if (heapInstanceType == LiveInstanceState.LIS_LiveDisp)
                    {
                        this._liveInstances.Add(
                            instanceId,
                            newInstance);
                    }
                    else
                    {
                        // Try to find matching original instance
                        ResourceInstanceBase originalInstance;
                        // An old record whose id is still live only flips that instance's IsNew to
                        // false and is not aggregated.
                        if (this._liveInstances.TryGetValue(
                            instanceId,
                            out originalInstance))
                        {
                            originalInstance.SetIsNew(false);
                        }
                        else
                        {
                            // Unmatched old records are grouped by type id and stack trace id. The
                            // type id is first mapped through the transform function when one is
                            // set, and an entry is created the first time a pair is seen.
                            UnmanagedResource transformedType = null;
                            if (this._transformFunction != null)
                            {
                                typeId = this._transformFunction.Transform(typeId, out transformedType);
                            }

                            OldResourceInfo typeInfo;
                            FullResourceId fullId = new FullResourceId(typeId, stackTraceID);
                            if (!this._liveOldInstances.TryGetValue(
                                fullId,
                                out typeInfo))
                            {
                                typeInfo = new OldResourceInfo(typeId, transformedType, stackTraceID);

                                this._liveOldInstances.Add(fullId, typeInfo);
                            }

                            // A memory instance adds its size as an instance, and again as
                            // associated only when it has an outer instance. Any other resource
                            // adds a sizeless instance plus its size as associated.
                            if (newInstance is MemoryResourceInstance)
                            {
                                typeInfo.AddInstance(newInstance.Size);

                                if (newInstance.OuterInstanceId.HasValue)
                                {
                                    typeInfo.AddAssociatedInstance(newInstance.Size);
                                }
                            }
                            else
                            {
                                typeInfo.AddInstance();
                                typeInfo.AddAssociatedInstance(newInstance.Size);
                            }
                        }
                    }

                    break;
                default:
                    throw new ArgumentException("Invalid argument", "heapInstanceType");
            }
        }

        /// <summary>
        /// This is a live view over the dictionary values. After CreateComparisonClone, a view
        /// taken from the source still refers to the dictionary that moved to the clone.
        /// </summary>
        internal ICollection<ResourceInstanceBase> Instances
        {
            get { return this._liveInstances.Values; }
        }

        internal ICollection<OldResourceInfo> AggregateInstances
        {
            get { return this._liveOldInstances.Values; }
        }

        /// <summary>
        /// Key for the aggregated old instances: records with the same type id and stack trace id
        /// share one OldResourceInfo.
        /// </summary>
        private struct FullResourceId : IEquatable<FullResourceId>
        {
            internal FullResourceId(uint typeId, uint stackTraceId)
            {
                this.TypeId = typeId;
                this.StackTraceId = stackTraceId;
            }

            internal uint StackTraceId;
            internal uint TypeId;

            /// <summary>
            /// Serves as a hash function for a particular type. 
            /// </summary>
            /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
            /// <filterpriority>2</filterpriority>
            public override int GetHashCode()
            {
                // The hash is the sum of both ids, which wraps in an unchecked context. For
                // example, (5, 7) and (7, 5) both hash to 12, but Equals compares each field, so
                // they remain separate keys.
                return (int)(this.TypeId + this.StackTraceId);
            }

            /// <summary>
            /// Indicates whether this instance and a specified object are equal.
            /// </summary>
            /// <returns>
            /// true if <paramref name="other"/> and this instance are the same type and represent the same value; otherwise, false.
            /// </returns>
            /// <param name="other">Another object to compare to. </param>
            /// <filterpriority>2</filterpriority>
            public bool Equals(FullResourceId other)
            {
                return other.StackTraceId == this.StackTraceId && other.TypeId == this.TypeId;
            }
        }

        private bool _appendingCOmparison;
        private bool _buildingHeap;

        /// <summary>
        /// The old-instance aggregates are filled only during a comparison append, and the live
        /// instances only during a build or by CreateComparisonClone.
        /// </summary>
        private Dictionary<FullResourceId, OldResourceInfo> _liveOldInstances =
            new Dictionary<FullResourceId, OldResourceInfo>();

        private Dictionary<ResourceInstanceId, ResourceInstanceBase> _liveInstances =
            new Dictionary<ResourceInstanceId, ResourceInstanceBase>();

        private IStaticDataProvider StaticDataProvider;

        private int SnapShotNo;
        private int ComparisonSnapShotNo;

        private bool ReadingSnapShotData;
        private bool _reportingInstances;

        private bool _hasComparisonVersion;
        private KeyTransformFunction _transformFunction;

        public void Dispose()
        {
        }

        /// <summary>
        /// Only full data is supported, and only live instances are written, not the aggregated old
        /// entries.
        /// </summary>
        internal void WriteData(BinaryWriter writer, bool deltaData)
        {
            Log.Info("Write resource instances enter");

            if (deltaData)
            {
                throw new NotImplementedException("Cannot write delta instances.");
            }
            else
            {
                // The layout is an int count, then for each instance a type byte followed by its
                // own data, then a closing int zero.
                writer.Write(this._liveInstances.Count);
                foreach (ResourceInstanceBase inst in this._liveInstances.Values)
                {
                    ResourceType resType;
                    if (inst is StdResourceInstance)
                    {
                        // A StdResourceInstance is tagged StandardWithMemory only when its Size is
                        // positive, so a zero or negative size is written as Standard.
                        if (((StdResourceInstance)inst).Size > 0)
                        {
                            resType = ResourceType.StandardWithMemory;
                        }
                        else
                        {
                            resType = ResourceType.Standard;
                        }
                    }
                    else if (inst is VirtualAllocMemory)
                    {
                        resType = ResourceType.VirtualAllocMemory;
                    }
                    else if (inst is HeapMemory)
                    {
                        resType = ResourceType.HeapMemory;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unknown ResourceInstance type");
                    }

                    writer.Write((byte)resType);
                    inst.WriteData(writer);
                }

                // End marker
                writer.Write(0);
            }

            Log.Info("Write resource instances leave");
        }

        internal ResourceInstanceBase GetResourceInstance(uint instanceId)
        {
            ResourceInstanceBase instance;
            // This returns null for an unknown id, because TryGetValue leaves the out value at its
            // default.
            this._liveInstances.TryGetValue(new ResourceInstanceId(instanceId), out instance);

            return instance;
        }
    }
}
