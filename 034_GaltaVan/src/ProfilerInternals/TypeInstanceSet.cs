/*
 * Stores a set of type instance ids in one object field whose runtime type decides the
 * representation. The field is null when empty; otherwise it is tested as a
 * CompactSet<TypeInstanceId>.OQ, then as a HashSet<TypeInstanceId>, and failing both it is cast to
 * ConvertedTypeSet. Each member dispatches in that order. AddInternal can replace the field as the
 * set grows, and it converts a HashSet only when given a HeapGraph that ConvertedTypeSet.g accepts
 * for the current count. Because this is a struct, copying it copies the reference: changes made
 * inside a shared HashSet show in both copies, but a replaced field shows only in the copy that
 * replaced it.
 */
using System.Collections;
using System.Collections.Generic;

using GaltaVan.Collections;
using GaltaVan.Profiler.Memory;

namespace ProfilerInternals
{
    /// <summary>
    /// A set of type instance ids that switches its storage representation as it grows.
    /// </summary>
    internal struct TypeInstanceSet : ICollection<TypeInstanceId>
    {
        #region Fields

        private object items;

        #endregion Fields

        #region Properties

        public int Count
        {
            get
            {
                // Null means empty; Clear returns the set to this state.
                if (this.items == null)
                    return 0;

                CompactSet<TypeInstanceId>.OQ compactSet = this.items as CompactSet<TypeInstanceId>.OQ;
                if (compactSet != null)
                    return compactSet.G;

                HashSet<TypeInstanceId> hashSet = this.items as HashSet<TypeInstanceId>;
                if (hashSet != null)
                    return hashSet.Count;

                return ((ConvertedTypeSet)this.items).y_;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns whatever the current store reports for the addition; for the HashSet form that
        /// is false when id was already present.
        /// </summary>
        internal bool AddInternal(HeapGraph graph, TypeInstanceId id)
        {
            if (this.items == null)
            {
                // The first id creates a CompactSet<TypeInstanceId>.Om from it, so an empty set
                // allocates nothing until then.
                this.items = new CompactSet<TypeInstanceId>.Om(id);
                return true;
            }

            CompactSet<TypeInstanceId>.OQ compactSet = this.items as CompactSet<TypeInstanceId>.OQ;
            if (compactSet != null)
            {
                object newItems;
                // y may hand back a different object in newItems, which then replaces the field;
                // on false the field is kept as it was.
                if (compactSet.y(id, out newItems))
                {
                    this.items = newItems;
                    return true;
                }
                return false;
            }

            HashSet<TypeInstanceId> hashSet = this.items as HashSet<TypeInstanceId>;
            if (hashSet != null)
            {
                if (hashSet.Add(id))
                {
                    // Conversion happens only on a successful add with a non-null graph and only
                    // when ConvertedTypeSet.g(graph, count) returns true. TryAdd and the
                    // ICollection Add pass no graph, so they never convert.
                    if (graph != null && ConvertedTypeSet.g(graph, hashSet.Count))
                        this.items = new ConvertedTypeSet(graph, hashSet);
                    return true;
                }
                return false;
            }

            return ((ConvertedTypeSet)this.items).k(id);
        }

        public bool Remove(TypeInstanceId id)
        {
            if (this.items == null)
                return false;

            CompactSet<TypeInstanceId>.OQ compactSet = this.items as CompactSet<TypeInstanceId>.OQ;
            if (compactSet != null)
            {
                object newItems;
                if (compactSet.H(id, out newItems))
                {
                    this.items = newItems;
                    return true;
                }
                return false;
            }

            HashSet<TypeInstanceId> hashSet = this.items as HashSet<TypeInstanceId>;
            // Removing from a HashSet never switches back to a smaller form.
            if (hashSet != null)
                return hashSet.Remove(id);

            return ((ConvertedTypeSet)this.items).q(id);
        }

        public IEnumerator<TypeInstanceId> GetEnumerator()
        {
            if (this.items == null)
                return ((IList<TypeInstanceId>)ArrayUtilities<TypeInstanceId>.Empty).GetEnumerator();

            CompactSet<TypeInstanceId>.OQ compactSet = this.items as CompactSet<TypeInstanceId>.OQ;
            if (compactSet != null)
                return compactSet.lQ();

            HashSet<TypeInstanceId> hashSet = this.items as HashSet<TypeInstanceId>;
            if (hashSet != null)
                return hashSet.GetEnumerator();

            return ((ConvertedTypeSet)this.items).T();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool TryAdd(TypeInstanceId id)
        {
            return AddInternal(null, id);
        }

        void ICollection<TypeInstanceId>.Add(TypeInstanceId id)
        {
            // The result of AddInternal is dropped, so adding an id that is already present is
            // silently ignored here.
            AddInternal(null, id);
        }

        public void Clear()
        {
            // Drops the whole store, whatever its form, returning to the empty state.
            this.items = null;
        }

        public bool Contains(TypeInstanceId id)
        {
            if (this.items == null)
                return false;

            CompactSet<TypeInstanceId>.OQ compactSet = this.items as CompactSet<TypeInstanceId>.OQ;
            if (compactSet != null)
                return compactSet.lH(id);

            HashSet<TypeInstanceId> hashSet = this.items as HashSet<TypeInstanceId>;
            if (hashSet != null)
                return hashSet.Contains(id);

            return ((ConvertedTypeSet)this.items).A(id);
        }

        public void CopyTo(TypeInstanceId[] array, int arrayIndex)
        {
            // An empty set copies nothing and leaves array untouched.
            if (this.items != null)
            {
                CompactSet<TypeInstanceId>.OQ compactSet = this.items as CompactSet<TypeInstanceId>.OQ;
                if (compactSet != null)
                {
                    compactSet.z(array, arrayIndex);
                    return;
                }

                HashSet<TypeInstanceId> hashSet = this.items as HashSet<TypeInstanceId>;
                if (hashSet != null)
                {
                    hashSet.CopyTo(array, arrayIndex);
                    return;
                }

                ((ConvertedTypeSet)this.items).A(array, arrayIndex);
            }
        }

        #endregion Methods
    }
}
