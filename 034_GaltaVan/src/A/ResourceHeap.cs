/*
 * Keeps the resource instances of one snapshot and, optionally, per-type statistics comparing it
 * with another snapshot. A build runs BeginBuildHeap, then AddInstance calls, then
 * InstancesReported to link instances to their outer instances, then EndBuildHeap. Only after that
 * may BeginComparisonAppend, further AddInstance calls and EndComparisonAppend add comparison
 * data. The boolean state fields enforce this order and throw InvalidOperationException when a
 * step comes too early. ReleaseHeap resets the state, TakeOver moves another heap's instances into
 * this one, and WriteInstances serializes the instances with a type tag each.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System;
using System.Collections.Generic;
using System.IO;
using GaltaVan.Metadata.Native;

namespace A
{
	/// <summary>
	/// Helper class representing a heap.
	/// </summary>
	internal class ResourceHeap : IDisposable
	{
		#region Fields

		private static readonly ILogger log =
			LoggerManager.GetLogger(typeof(ResourceHeap));

		/// <summary>
		/// Instances of the current snapshot, keyed by a ResourceInstanceId built from the instance
		/// id's N() value. Comparison passes only look entries up here and never add to it.
		/// </summary>
		private Dictionary<ResourceInstanceId, ResourceInstanceBase> instances =
			new Dictionary<ResourceInstanceId, ResourceInstanceBase>();

		private int sessionId;
		private int snapshotNo;
		private CQ staticDataProvider;
		/// <summary>
		/// buildingHeap and reportingInstances are both set by BeginBuildHeap; reportingInstances
		/// is cleared by InstancesReported and buildingHeap by EndBuildHeap. appendingComparison
		/// spans BeginComparisonAppend to EndComparisonAppend.
		/// </summary>
		private bool buildingHeap;
		private bool appendingComparison;
		private bool reportingInstances;

		private bool heapDataValid;		// Whether heap data is read/certified

		/// <summary>
		/// Statistics for instances found only in the comparison pass, grouped by resource type id
		/// and size through ResourceSizeKey.
		/// </summary>
		private Dictionary<ResourceSizeKey, OldResourceInfo> comparisonInfos =
			new Dictionary<ResourceSizeKey, OldResourceInfo>();

		/// <summary>
		/// Set for the duration of a comparison append; when present, it can remap resource type
		/// ids in AddInstance.
		/// </summary>
		private RWH heapMerge;
		private bool newHeapMergeFlag;

		#endregion Fields 

		#region Constructors

		internal ResourceHeap()
		{
		}
				
		#endregion Constructors 

		#region Methods

        // Public Methods

        /// <summary>
        /// Disposes the resource heap.
        /// </summary>
        public void Dispose()
        {
        }

		/// <summary>
		/// Releases the heap.
		/// </summary>
		internal void ReleaseHeap(bool releaseMemory)
		{
			// releaseMemory is only logged; staticDataProvider and heapMerge are left as they are.
			ResourceHeap.log.Info("ReleaseHeap begin, releaseMemory=" + releaseMemory.ToString());
			instances.Clear();
			comparisonInfos.Clear();
			heapDataValid = false;
			buildingHeap = false;
			sessionId = 0;
			snapshotNo = 0;
			reportingInstances = false;
			appendingComparison = false;
			ResourceHeap.log.Info("ReleaseHeap end");
		}

		/// <summary>
		/// Ends resource heap generation.
		/// </summary>
		internal void EndBuildHeap()
		{
			log.Info("EndBuildHeap begin");

			// InstancesReported must run first so outer-instance links exist. Because this check
			// precedes the buildingHeap one, a second EndBuildHeap call fails with the
			// BeginBuildHeap message.
			if (reportingInstances)
			{
				throw new InvalidOperationException(
					"Cannot call EndBuildHeap before InstancesReported has been called.");
			}

			if (!buildingHeap)
			{
				throw new InvalidOperationException(
					"Cannot call EndBuildHeap before BeginBuildHeap has been called.");
			}

			buildingHeap = false;
			// Marks the data complete, which BeginComparisonAppend requires.
			heapDataValid = true;
			log.Info("EndBuildHeap end");
		}

		/// <summary>
		/// Starts resource heap generation.
		/// </summary>
		internal void BeginBuildHeap(
			int sessionId,
			int snapshotNo,
			CQ staticDataProvider)
		{
			if (buildingHeap)
				throw new InvalidOperationException("Heap is already being built");
			if (staticDataProvider == null)
				throw new ArgumentNullException("staticDataProvider");

			this.sessionId = sessionId;
			this.snapshotNo = snapshotNo;
			this.staticDataProvider = staticDataProvider;
			// Starting a build discards the instances and comparison statistics of any earlier
			// snapshot, and drops any merge source left from a comparison.
			comparisonInfos.Clear();
			instances.Clear();
			buildingHeap = true;
			reportingInstances = true;
			heapMerge = null;
			newHeapMergeFlag = false;
		}

        /// <summary>
        /// Ends process of adding instances to the snapshot and handles late updates of instance references.
        /// </summary>
		internal void InstancesReported()
		{
			// Runs after all instances are added, so an outer instance reported after its inner
			// one is still found. An outer id with no matching entry is skipped silently.
			// buildingHeap is not checked here.
			foreach (ResourceInstanceBase item in instances.Values)
			{
				if (item.OuterInstanceId.HasValue)
				{
					ResourceInstanceBase outerInstance;
					instances.TryGetValue(item.OuterInstanceId, out outerInstance);
					if (outerInstance != null)
					{
						outerInstance.P(item);
					}
				}
			}

			reportingInstances = false;
		}

		#endregion Methods 

		/// <summary>
		/// Constructs the heap from the instances in a snapshot, where the snapshot contains absolute data.
		/// </summary>
		internal void TakeOver(ResourceHeap predecessor )
		{
			// ReleaseHeap clears this heap's dictionaries and sets snapshotNo to 0. TakeOver does
			// not copy snapshotNo, so a following BeginComparisonAppend skips ClearComparison.
			this.ReleaseHeap(false);
			this.staticDataProvider = predecessor.staticDataProvider;
			sessionId = predecessor.sessionId;
			heapDataValid = true;
			instances = predecessor.instances;

			// The predecessor gets a fresh dictionary so the two heaps never share one, and a
			// later clear of the predecessor cannot empty this heap.
			predecessor.instances = new Dictionary<ResourceInstanceId, ResourceInstanceBase>();
		}

		/// <summary>
		/// Re-initialize comparison heap.
		/// The comparison heap contains info from the current session merged with info from the <paramref name="newHeapMerge"/> heap with the available state information.
		/// </summary>
		internal void BeginComparisonAppend(int comparisonSnapShotNo, RWH newHeapMerge)
		{
			if (!heapDataValid)
				throw new InvalidOperationException("Cannot append comparison data before the current data has been added.");
			if (appendingComparison)
				throw new InvalidOperationException("Already appending comparison.");

			ResourceHeap.log.Info(String.Format("BeginComparisonAppend called, comparisonSnapShotNo={0}", comparisonSnapShotNo));

			// snapshotNo is 0 after ReleaseHeap or TakeOver. It is nonzero after a build with a
			// nonzero snapshot number or an earlier comparison, whose statistics and instance
			// calls ClearComparison then resets.
			if (snapshotNo != 0)
			{
				ClearComparison();
			}

			appendingComparison = true;
			heapMerge = newHeapMerge;
			if (newHeapMerge != null)
				newHeapMergeFlag = newHeapMerge.M;
			else
				newHeapMergeFlag = false;
			// heapDataValid stays false until EndComparisonAppend, so a second
			// BeginComparisonAppend before then fails on the first check.
			heapDataValid = false;
			snapshotNo = comparisonSnapShotNo;
		}

		/// <summary>
		/// Returns the dictionary's value collection rather than a copy, so it reflects later
		/// additions and clears.
		/// </summary>
		internal ICollection<ResourceInstanceBase> Instances
		{
			get { return instances.Values; }
		}

		internal ICollection<OldResourceInfo> ComparisonInfos
		{
			get { return comparisonInfos.Values; }
		}

		internal void AddInstance(AO type, FQH heapInstanceType, int ordinal)
		{
			// Allowed either during a build before InstancesReported or during a comparison
			// append. During an append only the FQH.N and FQH.A kinds pass the next check.
			if (!buildingHeap || !reportingInstances)
			{
				if (!appendingComparison)
					throw new InvalidOperationException(String.Format("Invalid state for AddInstance, buildingHeap={0}, reportingInstances={1}, appendingComparison={2}", buildingHeap, reportingInstances, appendingComparison));
			}

			if (appendingComparison && heapInstanceType != FQH.N && heapInstanceType != FQH.A)
				throw new InvalidOperationException("Only comparison objects can be added when appending comparison");

			switch (heapInstanceType)
			{
				case FQH.C:
				case FQH.N:
				case FQH.A:
                    // The numeric value from type.RH() selects the concrete instance class; an
                    // unknown value throws.
                    ResourceType resourceType = (ResourceType)type.RH();
					ResourceInstanceBase instance;

					switch (resourceType)
					{
						case ResourceType.Standard:
							instance = new StdResourceInstance(
								type, false, ordinal, staticDataProvider);
							break;
						case ResourceType.StandardWithMemory:
							instance = new StdResourceInstance(
								type, true, ordinal, staticDataProvider);
							break;
						case ResourceType.HeapMemory:
							instance = new HeapMemory(
								type, ordinal, staticDataProvider);
							break;
						case ResourceType.VirtualAllocMemory:
							instance = new VirtualAllocMemory(
								type, ordinal, staticDataProvider);
							break;
						default:
							throw new InvalidOperationException("Unexpected ResourceType read.");
					}

					ResourceInstanceId instanceId = instance.InstanceId;
					uint instanceTypeId = instanceId.N();
					uint resourceTypeId = instance.Resource.Q;
					uint size = instance.S;

					ResourceInstanceId ordinalId = new ResourceInstanceId(instanceTypeId);
                    // FQH.C instances go straight into the dictionary; Dictionary.Add throws
                    // ArgumentException if the same id was already added.
                    if (heapInstanceType == FQH.C)
                    {
                        instances.Add(ordinalId, instance);
                        return;
                    }
                    else
                    {
                        // Comparing heap, so add the instance to the comparison heap.
                        // But also check if the instance already exists.
                        ResourceInstanceBase existingInstance;
                        // If an N or A instance's id already exists in the current snapshot, it is
                        // not counted: only K(false) is called on the existing entry, and the new
                        // object is dropped.
                        instances.TryGetValue(ordinalId, out existingInstance);
                        if (existingInstance != null)
                        {
                            existingInstance.K(false);
                            return;
                        }
                    }

                    // This must be a new instance, so update the OldResourceInfo
                    // statistics for the comparison.
                    UnmanagedResource nativeResource = null;
                    // Without a merge source the original type id is kept and nativeResource stays
                    // null.
                    if (heapMerge != null)
                        resourceTypeId = heapMerge.T(resourceTypeId, out nativeResource);

					OldResourceInfo compatInfo;
					// One OldResourceInfo exists per distinct pair of type id and size. For
					// example, two new instances of type 7 with sizes 16 and 32 produce two
					// entries.
					if (!comparisonInfos.TryGetValue(new ResourceSizeKey(resourceTypeId, size), out compatInfo))
					{
						compatInfo = new OldResourceInfo(resourceTypeId, nativeResource, size);
						comparisonInfos.Add(new ResourceSizeKey(resourceTypeId, size), compatInfo);
					}

					// A memory instance adds its size once as an instance, and again as associated
					// only when it has an outer instance. Any other instance adds a count-only
					// instance and always adds its size as associated.
					if (instance is MemoryResourceInstance)
					{
						compatInfo.AddInstance(instance.Size);
						if (instance.OuterInstanceId.HasValue)
						{
							compatInfo.AddAssociatedInstance(instance.Size);
						}
					}
					else
					{
						compatInfo.AddInstance();
						compatInfo.AddAssociatedInstance(instance.Size);
					}
					break;
				default:
					throw new ArgumentException("Invalid argument", "heapInstanceType");
			}
		}

		internal void ClearComparison()
		{
			log.Info("Clearing comparison objects");
			comparisonInfos.Clear();


            // Every current instance gets K(true), the opposite argument to the K(false) that
            // AddInstance passes for instances found again during a comparison.
            foreach (ResourceInstanceBase instance in instances.Values)
                instance.K(true);
		}

		/// <summary>
		/// End process of adding instances to the comparison snapshot.
		/// </summary>
		internal void EndComparisonAppend()
		{
			if (!appendingComparison)
				throw new InvalidOperationException("Cannot end comparison append, without starting it first.");

			appendingComparison = false;
			heapDataValid = true;
			// comparisonInfos stays filled until the next ClearComparison, BeginBuildHeap or
			// ReleaseHeap.
			heapMerge = null;
			log.Info("Comparison append finished");
		}

		/// <summary>
		/// Reads a resource instance with the specified instance ID, or null if the instance ID cannot be found.
		/// </summary>
		/// <param name="instanceId">The ID of the instance to read.</param>
		/// <returns>The read <see cref="ResourceInstanceBase"/>, or <c>null</c>.</returns>
		internal ResourceInstanceBase GetInstance(uint instanceId)
		{
			ResourceInstanceBase res;
            instances.TryGetValue(new ResourceInstanceId(instanceId), out res);
			return res;
		}

		internal void WriteInstances(System.IO.BinaryWriter writer, bool bDelta)
		{
			ResourceHeap.log.Info("Write resource instances enter");
			if (bDelta)
			{
				throw new NotImplementedException("Cannot write delta instances.");
			}
			else
			{
				// Layout: the instance count, then for each instance a one-byte ResourceType tag
				// followed by the data T(writer) writes, then a trailing zero int.
				writer.Write(instances.Count);
				foreach (ResourceInstanceBase instance in instances.Values)
				{
                    ResourceType resourceType;
					if (instance is StdResourceInstance)
					{
                        // A standard instance with a positive Size is tagged StandardWithMemory,
                        // otherwise Standard; these are the two tags AddInstance maps to
                        // StdResourceInstance.
                        if (((StdResourceInstance)instance).Size > 0)
                        {
                            resourceType = ResourceType.StandardWithMemory;
                        }
                        else
                        {
                            resourceType = ResourceType.Standard;
                        }
					}
					else if (instance is VirtualAllocMemory)
					{
						resourceType = ResourceType.VirtualAllocMemory;
					}
					else if (instance is HeapMemory)
					{
						resourceType = ResourceType.HeapMemory;
					}
					else
					{
						throw new InvalidOperationException("Unknown ResourceInstance type");
					}
					writer.Write((byte)resourceType);
					instance.T(writer);
				}
				writer.Write(0); // No delta

			}
			ResourceHeap.log.Info("Write resource instances leave");
		}

		/// <summary>
		/// Key for comparisonInfos. It implements IEquatable, which the dictionary's default
		/// comparer uses, so lookups compare both fields.
		/// </summary>
		private struct ResourceSizeKey : IEquatable<ResourceSizeKey>
		{
			internal uint TypeId;
			internal uint Size;

			internal ResourceSizeKey(uint type, uint size)
			{
				TypeId = type;
				Size = size;
			}

			public override int GetHashCode()
			{
				// Sum of both fields; in an unchecked context the uint addition wraps before the
				// cast. Keys (5, 16) and (16, 5) both hash to 21, but Equals tells them apart.
				return (int)(TypeId + Size);
			}

			public bool Equals(ResourceSizeKey other)
			{
				return (other.Size == Size && other.TypeId == TypeId);
			}
		}
	}
}
