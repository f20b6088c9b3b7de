/*
 * Keeps the resource instances of one snapshot keyed by instance id and tallies, by resource, the
 * comparison instances that have no match among them. Calls go in this order: BeginBuildHeap,
 * AddInstance with kind H for each record, InstancesReported, then EndBuildHeap. After that,
 * BeginComparisonAppend, AddInstance with R or M records and EndComparisonAppend merge in
 * comparison data. The Begin, End and AddInstance methods throw InvalidOperationException when
 * called out of turn.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System;
using System.Collections.Generic;
using System.IO;

namespace A
{
	internal class ResourceInstanceHeap : IDisposable
	{
		private struct OldResourceKey : IEquatable<OldResourceKey>
		{
			internal uint ResourceId;

			internal uint ExtraId;

			internal OldResourceKey(uint resourceId, uint extraId)
			{
				this.ResourceId = resourceId;
				this.ExtraId = extraId;
			}

			public override int GetHashCode()
			{
				// Sums the two ids, so keys (3, 5) and (5, 3) share the hash 8; Equals compares
				// each field separately and keeps them apart.
				return (int)(this.ResourceId + this.ExtraId);
			}

			public bool Equals(OldResourceKey other)
			{
				return other.ExtraId == this.ExtraId && other.ResourceId == this.ResourceId;
			}
		}

		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ResourceInstanceHeap));

		private int snapshotNo;

		private int comparisonSnapshotNo;

		private DA staticDataProvider;

		private bool buildingHeap;

		private bool appendingComparison;

		private bool reportingInstances;

		/// <summary>
		/// Set by EndBuildHeap, TakeHeapFrom and EndComparisonAppend, and cleared by
		/// BeginComparisonAppend and ReleaseHeap; BeginComparisonAppend requires it to be set.
		/// </summary>
		private bool hasHeap;

		/// <summary>
		/// Assigned by BeginComparisonAppend and set back to null by EndComparisonAppend and
		/// BeginBuildHeap. AddInstance uses it to translate the resource ids of unmatched
		/// comparison instances.
		/// </summary>
		private FYD resourceMapper;

		private bool mapperFlag;

		/// <summary>
		/// Current snapshot's instances, keyed by a ResourceInstanceId rebuilt from each instance's
		/// own id value.
		/// </summary>
		private Dictionary<ResourceInstanceId, ResourceInstanceBase> instances = new Dictionary<ResourceInstanceId, ResourceInstanceBase>();

		/// <summary>
		/// Per-resource tallies of comparison instances that found no match in instances.
		/// </summary>
		private Dictionary<ResourceInstanceHeap.OldResourceKey, OldResourceInfo> oldResources = new Dictionary<ResourceInstanceHeap.OldResourceKey, OldResourceInfo>();

		internal ResourceInstanceHeap()
		{
		}

		internal void TakeHeapFrom(ResourceInstanceHeap source)
		{
			// ReleaseHeap first clears this heap. The source's dictionary is then taken over and
			// the source receives a fresh empty one, so the two heaps no longer share instances.
			// The source keeps its own oldResources.
			this.ReleaseHeap(false);
			this.staticDataProvider = source.staticDataProvider;
			this.snapshotNo = source.snapshotNo;
			this.hasHeap = true;
			this.instances = source.instances;
			source.instances = new Dictionary<ResourceInstanceId, ResourceInstanceBase>();
		}

		internal void BeginBuildHeap(int snapshotNo, int comparisonSnapshotNo, DA staticDataProvider)
		{
			if (this.buildingHeap)
			{
				throw new InvalidOperationException("Heap is already being built");
			}
			if (staticDataProvider == null)
			{
				throw new ArgumentNullException("staticDataProvider");
			}
			// Both dictionaries are emptied and the mapper is dropped, so data from an earlier
			// build or comparison cannot mix into the new one.
			this.snapshotNo = snapshotNo;
			this.comparisonSnapshotNo = comparisonSnapshotNo;
			this.staticDataProvider = staticDataProvider;
			this.oldResources.Clear();
			this.instances.Clear();
			this.buildingHeap = true;
			this.reportingInstances = true;
			this.resourceMapper = null;
			this.mapperFlag = false;
		}

		/// <summary>
		/// Links each instance whose outer instance id is present in instances to that outer
		/// instance through K, and skips ids that are absent. This must run after every H record
		/// has been added, because an outer instance may be reported later than its inner one.
		/// </summary>
		internal void InstancesReported()
		{
			foreach (ResourceInstanceBase current in this.instances.Values)
			{
				if (current.OuterInstanceId.HasValue)
				{
					ResourceInstanceBase resourceInstanceBase;
					this.instances.TryGetValue(current.OuterInstanceId, out resourceInstanceBase);
					if (resourceInstanceBase != null)
					{
						resourceInstanceBase.K(current);
					}
				}
			}
			this.reportingInstances = false;
		}

		internal void EndBuildHeap()
		{
			ResourceInstanceHeap.Log.Info("EndBuildHeap begin");
			if (this.reportingInstances)
			{
				throw new InvalidOperationException("Cannot call EndBuildHeap before InstancesReported has been called.");
			}
			if (!this.buildingHeap)
			{
				throw new InvalidOperationException("Cannot call EndBuildHeap before BeginBuildHeap has been called.");
			}
			// From here AddInstance rejects H records until the next BeginBuildHeap, and
			// BeginComparisonAppend is allowed.
			this.buildingHeap = false;
			this.hasHeap = true;
			ResourceInstanceHeap.Log.Info("EndBuildHeap end");
		}

		internal void ReleaseHeap(bool releaseMemory)
		{
			ResourceInstanceHeap.Log.Info("ReleaseHeap begin, releaseMemory=" + releaseMemory.ToString());
			this.instances.Clear();
			this.oldResources.Clear();
			this.hasHeap = false;
			this.buildingHeap = false;
			this.snapshotNo = 0;
			this.comparisonSnapshotNo = 0;
			this.reportingInstances = false;
			this.appendingComparison = false;
			ResourceInstanceHeap.Log.Info("ReleaseHeap end");
		}

		/// <summary>
		/// Drops the per-resource tallies and calls S(true) on every current instance, whereas
		/// AddInstance calls S(false) on a current instance that a comparison record matches.
		/// </summary>
		internal void ClearComparisonObjects()
		{
			ResourceInstanceHeap.Log.Info("Clearing comparison objects");
			this.oldResources.Clear();
			foreach (ResourceInstanceBase current in this.instances.Values)
			{
				current.S(true);
			}
		}

		internal void BeginComparisonAppend(int comparisonSnapshotNo, FYD resourceMapper)
		{
			if (!this.hasHeap)
			{
				throw new InvalidOperationException("Cannot append comparison data before the current data has been added.");
			}
			if (this.appendingComparison)
			{
				throw new InvalidOperationException("Already appending comparison.");
			}
			ResourceInstanceHeap.Log.Info(string.Format("BeginComparisonAppend called, comparisonSnapShotNo={0}", comparisonSnapshotNo));
			// A nonzero comparisonSnapshotNo, whether set by BeginBuildHeap or by an earlier
			// append, means earlier comparison results may be present, so they are cleared before
			// new ones arrive.
			if (this.comparisonSnapshotNo != 0)
			{
				this.ClearComparisonObjects();
			}
			this.appendingComparison = true;
			this.resourceMapper = resourceMapper;
			if (resourceMapper != null)
			{
				this.mapperFlag = resourceMapper.A;
			}
			else
			{
				this.mapperFlag = false;
			}
			// hasHeap is cleared while appending, so a second BeginComparisonAppend before
			// EndComparisonAppend fails the hasHeap check first.
			this.hasHeap = false;
			this.comparisonSnapshotNo = comparisonSnapshotNo;
		}

		internal void EndComparisonAppend()
		{
			if (!this.appendingComparison)
			{
				throw new InvalidOperationException("Cannot end comparison append, without starting it first.");
			}
			this.appendingComparison = false;
			// Restores hasHeap so that another append can begin. comparisonSnapshotNo is kept, so
			// the next BeginComparisonAppend clears these results.
			this.hasHeap = true;
			this.resourceMapper = null;
			ResourceInstanceHeap.Log.Info("Comparison append finished");
		}

		/// <summary>
		/// Reads one instance record from reader. Kinds H, R and M are accepted; H adds to the
		/// current heap while building, R and M are comparison data and are accepted only while
		/// appending. Any other kind throws ArgumentException.
		/// </summary>
		internal void AddInstance(PQ reader, OVD heapInstanceType, int context)
		{
			// Passes while building before InstancesReported, or while appending; any record that
			// arrives outside both phases throws.
			if (!this.buildingHeap || !this.reportingInstances)
			{
				if (!this.appendingComparison)
				{
					throw new InvalidOperationException(string.Format("Invalid state for AddInstance, buildingHeap={0}, reportingInstances={1}, appendingComparison={2}", this.buildingHeap, this.reportingInstances, this.appendingComparison));
				}
			}
			// While appending, only R and M kinds pass.
			if (this.appendingComparison && heapInstanceType != OVD.R && heapInstanceType != OVD.M)
			{
				throw new InvalidOperationException("Only comparison objects can be added when appending comparison");
			}
			switch (heapInstanceType)
			{
			case OVD.H:
			case OVD.R:
			case OVD.M:
			{
				// The first value read selects the concrete instance class, which then reads the
				// rest of its record from the same reader. Standard and StandardWithMemory share a
				// class and differ only by the boolean argument.
				ResourceType resourceType = (ResourceType)reader.RD();
				ResourceInstanceBase resourceInstanceBase;
				switch (resourceType)
				{
				case ResourceType.Standard:
					resourceInstanceBase = new StdResourceInstance(reader, false, context, this.staticDataProvider);
					break;
				case ResourceType.StandardWithMemory:
					resourceInstanceBase = new StdResourceInstance(reader, true, context, this.staticDataProvider);
					break;
				case ResourceType.HeapMemory:
					resourceInstanceBase = new HeapMemory(reader, context, this.staticDataProvider);
					break;
				case ResourceType.VirtualAllocMemory:
					resourceInstanceBase = new VirtualAllocMemory(reader, context, this.staticDataProvider);
					break;
				default:
					throw new InvalidOperationException("Unexpected ResourceType read.");
				}
				ResourceInstanceId instanceId = resourceInstanceBase.InstanceId;
				uint instanceIdValue = instanceId.R();
				uint resourceId = resourceInstanceBase.Resource.J;
				uint extraId = resourceInstanceBase.P;
				ResourceInstanceId resourceInstanceId = new ResourceInstanceId(instanceIdValue);
				if (heapInstanceType == OVD.H)
				{
					// Dictionary.Add throws ArgumentException if an H record repeats an instance
					// id already in the heap.
					this.instances.Add(resourceInstanceId, resourceInstanceBase);
					return;
				}
				ResourceInstanceBase resourceInstanceBase2;
				// A comparison record whose id exists in the current heap only marks that instance
				// with S(false) and is not tallied.
				if (this.instances.TryGetValue(resourceInstanceId, out resourceInstanceBase2))
				{
					resourceInstanceBase2.S(false);
					return;
				}
				UnmanagedResource unmanagedResource = null;
				if (this.resourceMapper != null)
				{
					resourceId = this.resourceMapper.E(resourceId, out unmanagedResource);
				}
				OldResourceInfo oldResourceInfo;
				// Tallies are grouped by mapped resource id and extra id, so unmatched records
				// that share both ids add into one OldResourceInfo.
				if (!this.oldResources.TryGetValue(new ResourceInstanceHeap.OldResourceKey(resourceId, extraId), out oldResourceInfo))
				{
					oldResourceInfo = new OldResourceInfo(resourceId, unmanagedResource, extraId);
					this.oldResources.Add(new ResourceInstanceHeap.OldResourceKey(resourceId, extraId), oldResourceInfo);
				}
				// A memory instance adds its size to the instance tally, and adds to the
				// associated tally only when it has an outer instance. Any other instance adds a
				// sizeless instance entry and always adds its size to the associated tally.
				if (resourceInstanceBase is MemoryResourceInstance)
				{
					oldResourceInfo.AddInstance(resourceInstanceBase.Size);
					instanceId = resourceInstanceBase.OuterInstanceId;
					if (instanceId.HasValue)
					{
						oldResourceInfo.AddAssociatedInstance(resourceInstanceBase.Size);
						return;
					}
				}
				else
				{
					oldResourceInfo.AddInstance();
					oldResourceInfo.AddAssociatedInstance(resourceInstanceBase.Size);
				}
				return;
			}
			}
			throw new ArgumentException("Invalid argument", "heapInstanceType");
		}

		internal ICollection<ResourceInstanceBase> Instances
		{
			get
			{
				return this.instances.Values;
			}
		}

		internal ICollection<OldResourceInfo> OldResources
		{
			get
			{
				return this.oldResources.Values;
			}
		}

		internal void WriteInstances(BinaryWriter writer, bool delta)
		{
			ResourceInstanceHeap.Log.Info("Write resource instances enter");
			if (delta)
			{
				throw new NotImplementedException("Cannot write delta instances.");
			}
			// Layout: an int count, then for each instance a type byte followed by whatever E
			// writes, then a closing int 0.
			writer.Write(this.instances.Count);
			foreach (ResourceInstanceBase current in this.instances.Values)
			{
				ResourceType resourceType;
				// A Std instance is written as StandardWithMemory when its Size is positive and as
				// Standard otherwise; for example, Size 0 gives Standard.
				if (current is StdResourceInstance)
				{
					if (((StdResourceInstance)current).Size > 0L)
					{
						resourceType = ResourceType.StandardWithMemory;
					}
					else
					{
						resourceType = ResourceType.Standard;
					}
				}
				else if (current is VirtualAllocMemory)
				{
					resourceType = ResourceType.VirtualAllocMemory;
				}
				else
				{
					if (!(current is HeapMemory))
					{
						throw new InvalidOperationException("Unknown ResourceInstance type");
					}
					resourceType = ResourceType.HeapMemory;
				}
				writer.Write((byte)resourceType);
				current.E(writer);
			}
			writer.Write(0);
			ResourceInstanceHeap.Log.Info("Write resource instances leave");
		}

		/// <summary>
		/// Returns null when no instance has that id, because TryGetValue leaves result at its
		/// default value.
		/// </summary>
		internal ResourceInstanceBase GetInstance(uint instanceId)
		{
			ResourceInstanceBase result;
			this.instances.TryGetValue(new ResourceInstanceId(instanceId), out result);
			return result;
		}

		public void Dispose()
		{
		}
	}
}
