using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The held and reachable sizes of single instances of the primary snapshot, calculated in the
    /// background on request and kept until the comparison gets a new Version.
    /// </summary>
    public partial class ProfilerComparison
    {
        private object sizesVersion;
        private CachedCountDictionary heldInstances;
        private CachedCountDictionary reachableInstances;
        private OtherReferencesIndex otherReferences;

        /// <summary>
        /// The held sizes calculated so far (see CalculateHeldBytesAsync): each instance with the
        /// instances that only it keeps alive, itself included.
        /// </summary>
        public CachedCountDictionary HeldInstances
        {
            get { lock (this.SyncRoot) { this.CheckSizesVersion(); return this.heldInstances; } }
        }

        /// <summary>
        /// The reachable sizes calculated so far (see CalculateSizeWithChildrenAsync): each
        /// instance with every instance reachable from it, itself included.
        /// </summary>
        public CachedCountDictionary ReachableInstances
        {
            get { lock (this.SyncRoot) { this.CheckSizesVersion(); return this.reachableInstances; } }
        }

        /// <summary>
        /// The references that the analysers have added, by the instance they refer to.
        /// </summary>
        public OtherReferencesIndex OtherReferences
        {
            get
            {
                lock (this.SyncRoot)
                    return this.otherReferences ?? (this.otherReferences = new OtherReferencesIndex(this.referencesFilter));
            }
        }

        private void CheckSizesVersion()
        {
            if (this.sizesVersion != this.version)
            {
                this.sizesVersion = this.version;
                this.heldInstances = new CachedCountDictionary();
                this.reachableInstances = new CachedCountDictionary();
            }
        }

        /// <summary>
        /// The instance that a GCHandle pseudo-instance refers to, with the field of the handle
        /// that holds it (null when none is known); an Empty target when it is not alive.
        /// </summary>
        public TypeInstanceAndField GetGCHandleTargetAndField(TypeInstanceId gcHandleInstanceId)
        {
            TypeInstanceId targetId = this.GetGCHandleTarget(gcHandleInstanceId);
            TypeInstance handle = this.primarySnapshot.Instances.GetTypeInstance(gcHandleInstanceId);
            StructuredField[] fields = handle != null && targetId != TypeInstanceId.Empty ? handle.GetReferenceFieldsTo(targetId) : new StructuredField[0];
            return new TypeInstanceAndField(gcHandleInstanceId, targetId, fields.Length > 0 ? fields[0] : null);
        }

        /// <summary>
        /// GetTypeInstances run in the background, as a read task of the current Version.
        /// </summary>
        public AsyncOp<TypeInstanceId[]> GetTypeInstancesAsync(ManagedType type, bool liveInstances, int maxInstances, TypeInstanceId includedInstanceId)
        {
            return this.ExecuteReadTask(token => Task.Run(() =>
            {
                RetrievedInstances retrievedInstances;
                return this.GetTypeInstances(type, liveInstances, maxInstances, includedInstanceId, out retrievedInstances);
            }, token.CancellationToken));
        }

        /// <summary>
        /// The ids of the instances of <paramref name="resource"/> in the primary snapshot; at most
        /// <paramref name="maxInstances"/>, <paramref name="includedInstanceId"/> kept among them
        /// when it is one of them. <paramref name="retrievedInstances"/> is All unless the list was
        /// cut at <paramref name="maxInstances"/>.
        /// </summary>
        public ResourceInstanceId[] GetResourceInstances(UnmanagedResource resource, int maxInstances, ResourceInstanceId includedInstanceId, out RetrievedInstances retrievedInstances)
        {
            var ids = new List<ResourceInstanceId>(this.GetResourceInstances(resource));
            if (ids.Count <= maxInstances)
            {
                retrievedInstances = RetrievedInstances.All;
                return ids.ToArray();
            }

            retrievedInstances = RetrievedInstances.Missing;
            List<ResourceInstanceId> result = ids.GetRange(0, Math.Max(maxInstances, 0));
            if (result.Count > 0 && ids.Contains(includedInstanceId) && !result.Contains(includedInstanceId))
                result[result.Count - 1] = includedInstanceId;
            return result.ToArray();
        }

        /// <summary>
        /// The compared data of every resource that either compared snapshot holds instances of.
        /// </summary>
        public ComparedResourceInfo[] GetComparedResources()
        {
            var resources = new List<UnmanagedResource>();
            foreach (ResourceInstanceBase instance in this.primarySnapshot.Instances.ResourceInstances.Concat(this.comparisonSnapshot.Instances.ResourceInstances))
            {
                if (!resources.Contains(instance.Resource))
                    resources.Add(instance.Resource);
            }
            return resources.Select(resource => this.GetComparedResource(resource)).ToArray();
        }

        public AsyncOp CalculateHeldBytesAsync(TypeInstanceId[] instanceIds)
        {
            return this.CalculateHeldBytesAsync(instanceIds, null);
        }

        /// <summary>
        /// Calculates the held size of each instance into HeldInstances, adding the held instances
        /// to <paramref name="heldInstances"/> when it is given.
        /// </summary>
        public AsyncOp CalculateHeldBytesAsync(TypeInstanceId[] instanceIds, InstanceSet heldInstances)
        {
            CachedCountDictionary sizes = this.HeldInstances;
            InstanceSnapshot snapshot = this.primarySnapshot.Instances;
            return this.ExecuteReadTask(token => Task.Run(() =>
            {
                foreach (TypeInstanceId instanceId in instanceIds)
                {
                    var held = new InstanceSet();
                    long heldBytes = CalculateHeldInstances(snapshot, new[] { instanceId }, held, token);
                    sizes[instanceId] = new ExtendedSize(held.Count, heldBytes);
                    if (heldInstances != null)
                        heldInstances.UnionWith(held);
                }
            }, token.CancellationToken));
        }

        public AsyncOp CalculateSizeWithChildrenAsync(TypeInstanceId[] instanceIds)
        {
            return this.CalculateSizeWithChildrenAsync(instanceIds, null);
        }

        /// <summary>
        /// Calculates the reachable size of each instance into ReachableInstances, adding the
        /// reachable instances to <paramref name="reachableInstances"/> when it is given.
        /// </summary>
        public AsyncOp CalculateSizeWithChildrenAsync(TypeInstanceId[] instanceIds, InstanceSet reachableInstances)
        {
            CachedCountDictionary sizes = this.ReachableInstances;
            InstanceSnapshot snapshot = this.primarySnapshot.Instances;
            ReferencesFilter filter = this.referencesFilter;
            return this.ExecuteReadTask(token => Task.Run(() =>
            {
                foreach (TypeInstanceId instanceId in instanceIds)
                {
                    token.CheckCancelled();
                    TypeInstance instance = snapshot.GetTypeInstance(instanceId);
                    if (instance == null)
                        continue;
                    var reachable = new List<TypeInstanceId>(new TypeInstanceAccessor(instanceId, instance).ReachableInstances(filter));
                    reachable.Add(instanceId);
                    long bytes = 0;
                    foreach (TypeInstanceId id in reachable)
                        bytes += snapshot.GetTypeInstance(id)?.Size ?? 0;
                    sizes[instanceId] = new ExtendedSize(reachable.Count, bytes);
                    if (reachableInstances != null)
                        reachableInstances.UnionWith(reachable);
                }
            }, token.CancellationToken));
        }
    }
}
