using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory
{
    partial class TypeInstance
    {
        /// <summary>
        /// The references of this instance to any of <paramref name="toInstanceIds"/>, once for each
        /// field that holds the reference. A reference held by no known field is included, with a null
        /// field, when <paramref name="includeUnknownFields"/> is set; <paramref name="useRawData"/>
        /// includes references to unreachable instances.
        /// </summary>
        public IEnumerable<TypeInstanceAndField> EnumReferenceFieldsTo(ICollection<TypeInstanceId> toInstanceIds, bool includeUnknownFields, bool useRawData)
        {
            var visited = new HashSet<TypeInstanceId>();
            foreach (TypeInstanceId referenceId in this.GetReferences(useRawData ? ReferencesOption.Raw : ReferencesOption.Default))
            {
                if (!toInstanceIds.Contains(referenceId) || !visited.Add(referenceId))
                    continue;

                StructuredField[] fields = this.GetReferenceFieldsTo(referenceId);
                foreach (StructuredField field in fields)
                    yield return new TypeInstanceAndField(this.instanceId, referenceId, field);

                if (fields.Length == 0 && includeUnknownFields)
                    yield return new TypeInstanceAndField(this.instanceId, referenceId, null);
            }
        }

        /// <summary>
        /// The resource instances that this instance references, at most <paramref name="maxCount"/>
        /// of them; <paramref name="truncated"/> tells whether more were left out.
        /// </summary>
        public ResourceInstanceAndField[] GetWrappedResourceInstances(int maxCount, out bool truncated)
        {
            var result = new List<ResourceInstanceAndField>();
            truncated = false;
            foreach (TypeInstanceId referenceId in this.GetReferences(ReferencesOption.Raw))
            {
                if (!referenceId.IsResource)
                    continue;
                if (result.Count >= maxCount)
                {
                    truncated = true;
                    break;
                }

                StructuredField[] fields = this.GetReferenceFieldsTo(referenceId);
                result.Add(new ResourceInstanceAndField(referenceId.GetResourceAddressId(), fields.Length > 0 ? fields[0] : null));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The number of resource instances that this instance references.
        /// </summary>
        public int WrappedResourceInstancesCount
        {
            get
            {
                int count = 0;
                foreach (TypeInstanceId referenceId in this.references)
                {
                    if (referenceId.IsResource)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// The references of this instance that <paramref name="option"/> includes, once for each
        /// field that holds the reference, or once with a null field when no field is known.
        /// </summary>
        public IEnumerable<TypeInstanceAndField> EnumReferences(ReferencesOption option)
        {
            foreach (TypeInstanceId referenceId in this.GetReferences(option))
            {
                StructuredField[] fields = this.GetReferenceFieldsTo(referenceId);
                foreach (StructuredField field in fields)
                    yield return new TypeInstanceAndField(this.instanceId, referenceId, field);

                if (fields.Length == 0)
                    yield return new TypeInstanceAndField(this.instanceId, referenceId, null);
            }
        }

        /// <summary>
        /// The fields of this instance that hold the resource instance <paramref name="resourceInstanceId"/>.
        /// </summary>
        public StructuredField[] GetResourceWrapperFields(ResourceInstanceId resourceInstanceId)
        {
            return this.GetReferenceFieldsTo(TypeInstanceId.FromInstanceId(resourceInstanceId));
        }
    }
}
