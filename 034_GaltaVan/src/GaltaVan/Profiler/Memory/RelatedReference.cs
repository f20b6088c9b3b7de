using System;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A reference of an instance to another one, as InstanceSnapshot.InstanceReferencesIterator
    /// finds it: the referenced instance and the index of the reference field that holds it.
    /// </summary>
    public struct RelatedReference
    {
        private readonly int index;
        private readonly TypeInstanceId targetInstanceId;

        internal RelatedReference(int index, TypeInstanceId targetInstanceId)
        {
            this.index = index;
            this.targetInstanceId = targetInstanceId;
        }

        public int Index
        {
            get { return this.index; }
        }

        public TypeInstanceId TargetInstanceId
        {
            get { return this.targetInstanceId; }
        }

        public StructuredField GetField(RuntimeType type, ProfiledProcess process, ulong address, bool includeArrayIndices)
        {
            return GetField(this.index, type, process, address, includeArrayIndices);
        }

        /// <summary>
        /// The reference field at <paramref name="index"/> of an instance of <paramref name="type"/>
        /// at <paramref name="address"/>; null without a type or for an index out of range.
        /// </summary>
        public static StructuredField GetField(int index, RuntimeType type, ProfiledProcess process, ulong address, bool includeArrayIndices)
        {
            return type != null ? type.GetReferenceField(index, null, includeArrayIndices) : null;
        }
    }
}
