using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Set of instance ids of a snapshot, created by the comparison (CreateInstanceSet). The
    /// internal Contains, Add and Remove take the raw ids used by the reference walkers.
    /// Dispose empties the set.
    /// </summary>
    public class InstanceSet : ICollection<TypeInstanceId>, IDisposable
    {
        /// <summary>
        /// Ids are held as raw values, so the public and the raw-id members share one store.
        /// </summary>
        private readonly HashSet<uint> ids;

        public InstanceSet()
        {
            this.ids = new HashSet<uint>();
        }

        public InstanceSet(IEnumerable<TypeInstanceId> instanceIds)
            : this()
        {
            // A null sequence gives an empty set instead of throwing.
            if (instanceIds != null)
                this.UnionWith(instanceIds);
        }

        public int Count
        {
            get { return this.ids.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Returns false when the id was already in the set.
        /// </summary>
        public bool Add(TypeInstanceId instanceId)
        {
            return this.Add(instanceId.ToValue());
        }

        void ICollection<TypeInstanceId>.Add(TypeInstanceId instanceId)
        {
            // The collection interface drops the duplicate flag.
            this.Add(instanceId);
        }

        public bool Remove(TypeInstanceId instanceId)
        {
            return this.ids.Remove(instanceId.ToValue());
        }

        public bool Contains(TypeInstanceId instanceId)
        {
            return this.ids.Contains(instanceId.ToValue());
        }

        public void Clear()
        {
            this.ids.Clear();
        }

        public void UnionWith(IEnumerable<TypeInstanceId> instanceIds)
        {
            foreach (TypeInstanceId instanceId in instanceIds)
                this.Add(instanceId);
        }

        public void ExceptWith(IEnumerable<TypeInstanceId> instanceIds)
        {
            // Removing this set's own items while enumerating it would throw, so the self case
            // just clears.
            if (ReferenceEquals(instanceIds, this))
            {
                this.Clear();
                return;
            }
            foreach (TypeInstanceId instanceId in instanceIds)
                this.Remove(instanceId);
        }

        public void CopyTo(TypeInstanceId[] array, int arrayIndex)
        {
            // No bounds check: the array needs Count free slots from arrayIndex, else the copy
            // throws part way through.
            foreach (uint id in this.ids)
                array[arrayIndex++] = new TypeInstanceId(id);
        }

        public IEnumerator<TypeInstanceId> GetEnumerator()
        {
            // Order is the hash set's, not the order of adding.
            foreach (uint id in this.ids)
                yield return new TypeInstanceId(id);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
            // The set stays usable after Dispose.
            this.ids.Clear();
        }

        internal bool Contains(uint instanceId)
        {
            return this.ids.Contains(instanceId);
        }

        internal bool Add(uint instanceId)
        {
            return this.ids.Add(instanceId);
        }

        internal bool Remove(uint instanceId)
        {
            return this.ids.Remove(instanceId);
        }
    }
}
