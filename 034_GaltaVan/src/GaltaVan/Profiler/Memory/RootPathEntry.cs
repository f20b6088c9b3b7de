using System;
using System.Collections.Generic;

using A;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// One step of a path through the heap: an instance (or a type) and the fields through which
    /// it references the next step. ReferenceFieldsTruncated tells that more fields did so than
    /// the entry holds.
    /// </summary>
    public class RootPathEntry<T>
    {
        private T value;

        public RootPathEntry(T value, IReadOnlyList<StructuredField> referenceFields, bool referenceFieldsTruncated)
            : this(value, referenceFields != null ? new InlineValueCollection<StructuredField>(new List<StructuredField>(referenceFields)) : InlineValueCollection<StructuredField>.Empty, referenceFieldsTruncated)
        {
        }

        internal RootPathEntry(T value, InlineValueCollection<StructuredField> referenceFields, bool referenceFieldsTruncated)
        {
            this.value = value;
            this.StoredReferenceFields = referenceFields;
            this.ReferenceFieldsTruncated = referenceFieldsTruncated;
        }

        public T Value
        {
            get { return this.value; }
            internal set { this.value = value; }
        }

        public IReadOnlyList<StructuredField> ReferenceFields
        {
            get { return this.StoredReferenceFields.AsReadOnlyList(); }
        }

        public bool ReferenceFieldsTruncated { get; internal set; }

        /// <summary>
        /// The reference fields as stored.
        /// </summary>
        internal InlineValueCollection<StructuredField> StoredReferenceFields { get; set; }

        /// <summary>
        /// Entries are equal when they hold the same value and, unless <paramref name="ignoreFields"/>
        /// is set, the same reference fields in the same order.
        /// </summary>
        public bool Equals(RootPathEntry<T> other, bool ignoreFields)
        {
            if (other == null || !EqualityComparer<T>.Default.Equals(this.value, other.value))
                return false;
            if (ignoreFields)
                return true;

            if (this.StoredReferenceFields.Count != other.StoredReferenceFields.Count || this.ReferenceFieldsTruncated != other.ReferenceFieldsTruncated)
                return false;
            for (int i = 0; i < this.StoredReferenceFields.Count; i++)
            {
                if (!object.Equals(this.StoredReferenceFields[i], other.StoredReferenceFields[i]))
                    return false;
            }
            return true;
        }

        public int GetHashCode(bool ignoreFields)
        {
            int hash = EqualityComparer<T>.Default.GetHashCode(this.value);
            return ignoreFields ? hash : hash * 31 + this.StoredReferenceFields.Count;
        }
    }
}
