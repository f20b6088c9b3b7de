using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The managed instances of a process at the time of a snapshot, by id and by type.
    /// </summary>
    public class InstanceSnapshot
    {
        private readonly Dictionary<TypeInstanceId, TypeInstance> instances = new Dictionary<TypeInstanceId, TypeInstance>();
        private readonly Dictionary<ManagedType, List<TypeInstance>> instancesByType = new Dictionary<ManagedType, List<TypeInstance>>();
        private readonly Dictionary<TypeInstanceId, List<TypeInstanceId>> referrers = new Dictionary<TypeInstanceId, List<TypeInstanceId>>();
        private long totalSize;
        private readonly Dictionary<uint, List<RootReferrer>> rootReferrers = new Dictionary<uint, List<RootReferrer>>();
        private readonly Dictionary<ResourceTracker.ResourceInstanceId, ResourceTracker.ResourceInstanceBase> resourceInstances = new Dictionary<ResourceTracker.ResourceInstanceId, ResourceTracker.ResourceInstanceBase>();
        private readonly Dictionary<TypeInstanceId, object[]> fieldValues = new Dictionary<TypeInstanceId, object[]>();
        private readonly Dictionary<Runtime.ManagedRuntime, int> gcCounts = new Dictionary<Runtime.ManagedRuntime, int>();

        /// <summary>
        /// Stores the number of garbage collections that a runtime had performed when the snapshot
        /// was collected.
        /// </summary>
        public void SetGcCount(Runtime.ManagedRuntime runtime, int gcCount)
        {
            this.gcCounts[runtime] = gcCount;
        }

        /// <summary>
        /// The number of garbage collections of the runtime at the snapshot; 0 when not known.
        /// </summary>
        public int GetGcCount(Runtime.ManagedRuntime runtime)
        {
            int gcCount;
            return runtime != null && this.gcCounts.TryGetValue(runtime, out gcCount) ? gcCount : 0;
        }

        public int InstancesCount
        {
            get { return this.instances.Count; }
        }

        public long TotalSize
        {
            get { return this.totalSize; }
        }

        public ICollection<ManagedType> Types
        {
            get { return this.instancesByType.Keys; }
        }

        public ICollection<TypeInstance> Instances
        {
            get { return this.instances.Values; }
        }

        /// <summary>
        /// Adds an instance to the snapshot.
        /// </summary>
        /// <exception cref="ArgumentException">The snapshot already holds an instance with the same id.</exception>
        public TypeInstance AddInstance(TypeInstanceId instanceId, RuntimeType runtimeType, long size, InstanceState state,
            CallStack callStack, int allocationGcCount, params TypeInstanceId[] references)
        {
            var instance = new TypeInstance(this, instanceId, runtimeType, size, state, callStack, allocationGcCount, references);
            this.instances.Add(instanceId, instance);

            List<TypeInstance> typeInstances;
            if (!this.instancesByType.TryGetValue(instance.ManagedType, out typeInstances))
            {
                typeInstances = new List<TypeInstance>();
                this.instancesByType.Add(instance.ManagedType, typeInstances);
            }
            typeInstances.Add(instance);
            this.totalSize += size;

            foreach (TypeInstanceId referenceId in instance.GetReferences(ReferencesOption.All))
            {
                List<TypeInstanceId> referenceReferrers;
                if (!this.referrers.TryGetValue(referenceId, out referenceReferrers))
                {
                    referenceReferrers = new List<TypeInstanceId>();
                    this.referrers.Add(referenceId, referenceReferrers);
                }
                referenceReferrers.Add(instanceId);
            }
            return instance;
        }

        /// <summary>
        /// Stores the instance data of an instance: the values of its instance fields, base type fields
        /// first, each type's fields in declaration order. A reference field holds a TypeInstanceId, a
        /// value type field the object[] of its own fields, a primitive field its boxed value; a string
        /// instance stores its text as its one value, an array its components.
        /// </summary>
        public void SetFieldValues(TypeInstanceId instanceId, params object[] values)
        {
            this.fieldValues[instanceId] = values;
        }

        /// <summary>
        /// The stored field values of an instance; null when no instance data was collected for it.
        /// </summary>
        internal object[] GetFieldValues(TypeInstanceId instanceId)
        {
            object[] values;
            return this.fieldValues.TryGetValue(instanceId, out values) ? values : null;
        }

        /// <summary>
        /// Records that <paramref name="referrer"/> is a root of the given instance.
        /// </summary>
        public void AddRoot(TypeInstanceId instanceId, RootReferrer referrer)
        {
            List<RootReferrer> referrers;
            if (!this.rootReferrers.TryGetValue(instanceId.ToValue(), out referrers))
            {
                referrers = new List<RootReferrer>();
                this.rootReferrers.Add(instanceId.ToValue(), referrers);
            }
            referrers.Add(referrer);
        }

        /// <summary>
        /// The ids of the instances that have at least one root.
        /// </summary>
        internal ICollection<uint> RootInstanceIds
        {
            get { return this.rootReferrers.Keys; }
        }

        /// <summary>
        /// The roots of the given instance; empty when it is not a root.
        /// </summary>
        internal IList<RootReferrer> GetRootReferrers(uint instanceId)
        {
            List<RootReferrer> referrers;
            if (this.rootReferrers.TryGetValue(instanceId, out referrers))
                return referrers.AsReadOnly();
            return new RootReferrer[0];
        }

        /// <summary>
        /// Adds a tracked resource instance to the snapshot.
        /// </summary>
        public void AddResourceInstance(ResourceTracker.ResourceInstanceBase resourceInstance)
        {
            this.resourceInstances.Add(resourceInstance.InstanceId, resourceInstance);
            resourceInstance.SetSnapshot(this);
        }

        /// <summary>
        /// The tracked resource instances of the snapshot.
        /// </summary>
        public IEnumerable<ResourceTracker.ResourceInstanceBase> ResourceInstances
        {
            get { return this.resourceInstances.Values; }
        }

        /// <summary>
        /// The resource instance of the given id; null when the snapshot holds no such instance.
        /// </summary>
        public ResourceTracker.ResourceInstanceBase GetResourceInstance(ResourceTracker.ResourceInstanceId instanceId)
        {
            ResourceTracker.ResourceInstanceBase resourceInstance;
            this.resourceInstances.TryGetValue(instanceId, out resourceInstance);
            return resourceInstance;
        }

        public bool Contains(TypeInstanceId instanceId)
        {
            return this.instances.ContainsKey(instanceId);
        }

        /// <summary>
        /// The instance of the given id; null when the snapshot holds no such instance.
        /// </summary>
        public TypeInstance GetTypeInstance(TypeInstanceId instanceId)
        {
            TypeInstance instance;
            this.instances.TryGetValue(instanceId, out instance);
            return instance;
        }

        /// <summary>
        /// The instances of the snapshot that reference the given instance.
        /// </summary>
        public IList<TypeInstanceId> GetReferrers(TypeInstanceId instanceId)
        {
            List<TypeInstanceId> instanceReferrers;
            if (this.referrers.TryGetValue(instanceId, out instanceReferrers))
                return instanceReferrers.AsReadOnly();
            return new TypeInstanceId[0];
        }

        public IList<TypeInstance> GetInstances(ManagedType type)
        {
            List<TypeInstance> typeInstances;
            if (type != null && this.instancesByType.TryGetValue(type, out typeInstances))
                return typeInstances.AsReadOnly();
            return new TypeInstance[0];
        }

        /// <summary>
        /// Goes through the references of one instance at a time to reachable instances, each
        /// with the index of its reference field, leaving out the references that the filter hides.
        /// One iterator is used for instance after instance.
        /// </summary>
        public sealed class InstanceReferencesIterator
        {
            private readonly InstanceSnapshot snapshot;
            private readonly ReferencesFilter filter;
            private TypeInstanceId fromId;
            private TypeInstanceId[] references = new TypeInstanceId[0];
            private int index;

            internal InstanceReferencesIterator(InstanceSnapshot snapshot, ReferencesFilter filter)
            {
                this.snapshot = snapshot;
                this.filter = filter;
            }

            public void IterateReachable(TypeInstanceId instanceId)
            {
                TypeInstance instance = this.snapshot.GetTypeInstance(instanceId);
                this.fromId = instanceId;
                this.references = instance != null ? instance.GetReferences(ReferencesOption.IncludeUnreachable) : new TypeInstanceId[0];
                this.index = -1;
            }

            public bool MoveNext()
            {
                while (++this.index < this.references.Length)
                {
                    TypeInstance target = this.snapshot.GetTypeInstance(this.references[this.index]);
                    if (target != null && target.IsReachable
                        && (this.filter == null || !this.filter.IsReferenceHidden(this.fromId, this.references[this.index])))
                        return true;
                }
                return false;
            }

            public RelatedReference Current
            {
                get { return new RelatedReference(this.index, this.references[this.index]); }
            }
        }
    }
}
