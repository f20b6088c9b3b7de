using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Changes to the references of the heap, as found by the analysers: additional references
    /// (e.g. a dependency property value seen as a field of its owner) and references to hide
    /// (e.g. the internal table that really holds such a value).
    /// </summary>
    public partial class ReferencesFilter
    {
        private readonly Dictionary<InstanceReference, StructuredField> additionalReferences = new Dictionary<InstanceReference, StructuredField>();
        private readonly HashSet<InstanceReference> hiddenReferences = new HashSet<InstanceReference>();

        /// <summary>
        /// Adds a reference from <paramref name="fromId"/> to <paramref name="toId"/> through
        /// <paramref name="field"/>.
        /// </summary>
        public void AddReference(TypeInstanceId fromId, TypeInstanceId toId, StructuredField field)
        {
            this.additionalReferences[new InstanceReference(fromId, toId)] = field;
        }

        /// <summary>
        /// Hides the reference from <paramref name="fromId"/> to <paramref name="toId"/>.
        /// </summary>
        public void AddExclude(TypeInstanceId fromId, TypeInstanceId toId)
        {
            this.hiddenReferences.Add(new InstanceReference(fromId, toId));
        }

        /// <summary>
        /// Takes in the references that <paramref name="other"/> adds and hides.
        /// </summary>
        internal void Add(ReferencesFilter other)
        {
            foreach (KeyValuePair<InstanceReference, StructuredField> reference in other.additionalReferences)
                this.additionalReferences[reference.Key] = reference.Value;
            this.hiddenReferences.UnionWith(other.hiddenReferences);
        }

        public bool IsAdditionalReference(TypeInstanceId fromId, TypeInstanceId toId)
        {
            return this.additionalReferences.ContainsKey(new InstanceReference(fromId, toId));
        }

        public bool IsReferenceHidden(TypeInstanceId fromId, TypeInstanceId toId)
        {
            return this.hiddenReferences.Contains(new InstanceReference(fromId, toId));
        }

        /// <summary>
        /// The references added from <paramref name="instanceId"/>, each with the id of its field.
        /// </summary>
        public IReadOnlyList<AdditionalReference> GetAdditionalReferences(TypeInstanceId instanceId)
        {
            var result = new List<AdditionalReference>();
            foreach (KeyValuePair<InstanceReference, StructuredField> reference in this.additionalReferences)
            {
                if (reference.Key.FromInstance == instanceId)
                    result.Add(new AdditionalReference(reference.Value.Field.Id, reference.Key.ToInstance));
            }
            return result;
        }

        /// <summary>
        /// The number of references added to <paramref name="toId"/>.
        /// </summary>
        internal int GetAdditionalReferrersCount(TypeInstanceId toId)
        {
            int count = 0;
            foreach (InstanceReference reference in this.additionalReferences.Keys)
            {
                if (reference.ToInstance == toId)
                    count++;
            }
            return count;
        }
    }
}
