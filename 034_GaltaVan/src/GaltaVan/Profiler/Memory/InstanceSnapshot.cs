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
    }
}
