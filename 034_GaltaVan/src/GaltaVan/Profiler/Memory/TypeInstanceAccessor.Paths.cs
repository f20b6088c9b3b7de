using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    partial struct TypeInstanceAccessor
    {
        /// <summary>
        /// The accessor of the instance with the internal id <paramref name="instanceId"/> in
        /// <paramref name="profilerData"/>.
        /// </summary>
        internal TypeInstanceAccessor(ProfilerData profilerData, uint instanceId)
            : this(new TypeInstanceId(instanceId), profilerData.Snapshot.GetTypeInstance(new TypeInstanceId(instanceId)))
        {
        }

        /// <summary>
        /// Whether the instance takes part in references: it references other instances or is
        /// referenced by them.
        /// </summary>
        public bool HasReferences
        {
            get
            {
                return this.instance != null && (this.instance.GetReferencesCount(ReferencesOption.All) > 0
                    || this.instance.GetReferrersCount(ReferencesOption.All) > 0);
            }
        }

        /// <summary>
        /// The reachable instances that reference this one, less the references that the filter hides.
        /// </summary>
        public IEnumerable<TypeInstanceId> GetReferrers(ReferencesFilter filter)
        {
            var referrers = new List<TypeInstanceId>();
            if (this.instance == null)
                return referrers;

            bool truncated;
            foreach (TypeInstanceId fromId in this.instance.GetReferrers(int.MaxValue, ReferencesOption.AllReachable, out truncated))
            {
                if (filter == null || !filter.IsReferenceHidden(fromId, this.instanceId))
                    referrers.Add(fromId);
            }
            return referrers;
        }

        /// <summary>
        /// The first field of this instance that holds the reference to <paramref name="referenceId"/>;
        /// null when no field is known, or when the filter hides the reference and
        /// <paramref name="includeHidden"/> is not set.
        /// </summary>
        public StructuredField GetReferenceFieldAccessor(TypeInstanceId referenceId, bool includeHidden, ReferencesFilter filter)
        {
            if (this.instance == null
                || (!includeHidden && filter != null && filter.IsReferenceHidden(this.instanceId, referenceId)))
                return null;

            StructuredField[] fields = this.instance.GetReferenceFieldsTo(referenceId);
            return fields.Length > 0 ? fields[0] : null;
        }
    }
}
