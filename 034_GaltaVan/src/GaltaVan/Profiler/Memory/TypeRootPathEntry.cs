using System.Collections.Generic;
using A;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// One step of a type root path: the type, the fields through which it references the next
    /// step, and the instances of the type that stand at this step in the paths merged into it.
    /// Entries are pooled by the root path retriever, so they can be set and reset.
    /// </summary>
    public class TypeRootPathEntry : RootPathEntry<ManagedType>
    {
        private readonly List<TypeInstanceId> instances = new List<TypeInstanceId>();
        private readonly HashSet<TypeInstanceId> instanceSet = new HashSet<TypeInstanceId>();

        internal TypeRootPathEntry()
            : base(null, InlineValueCollection<StructuredField>.Empty, false)
        {
        }

        public int InstancesCount
        {
            get { return this.instances.Count; }
        }

        public IList<TypeInstanceId> GetInstances()
        {
            return this.instances.AsReadOnly();
        }

        /// <summary>
        /// Sets the entry to the type of an instance on a path, the fields of it that hold the
        /// next step, and that instance.
        /// </summary>
        internal void Set(ManagedType type, TypeInstanceId instanceId, InlineValueCollection<StructuredField> referenceFields, bool referenceFieldsTruncated)
        {
            this.Reset();
            this.Value = type;
            this.StoredReferenceFields = referenceFields;
            this.ReferenceFieldsTruncated = referenceFieldsTruncated;
            this.AddInstance(instanceId);
        }

        /// <summary>
        /// Adds the instances of an equal entry of another path merged into this one.
        /// </summary>
        internal void MergeInstances(TypeRootPathEntry other)
        {
            foreach (TypeInstanceId instanceId in other.instances)
            {
                this.AddInstance(instanceId);
            }
        }

        /// <summary>
        /// Resets the entry for reuse.
        /// </summary>
        internal void Reset()
        {
            this.Value = null;
            this.StoredReferenceFields = InlineValueCollection<StructuredField>.Empty;
            this.ReferenceFieldsTruncated = false;
            this.instances.Clear();
            this.instanceSet.Clear();
        }

        private void AddInstance(TypeInstanceId instanceId)
        {
            if (this.instanceSet.Add(instanceId))
            {
                this.instances.Add(instanceId);
            }
        }
    }
}
