using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A reference of an instance, as TypeInstanceAccessor.RetrieveReferences finds it: the
    /// referenced instance, the element index when the instance is an array (-1 otherwise) and the
    /// path of the field that holds it (inside the element for an array of structs).
    /// </summary>
    public struct QualifiedField
    {
        private readonly TypeInstanceId instanceId;
        private readonly int arrayIndex;
        private readonly StructuredField field;

        internal QualifiedField(TypeInstanceId instanceId, int arrayIndex, StructuredField field)
        {
            this.instanceId = instanceId;
            this.arrayIndex = arrayIndex;
            this.field = field;
        }

        public TypeInstanceId InstanceId
        {
            get { return this.instanceId; }
        }

        public int ArrayIndex
        {
            get { return this.arrayIndex; }
        }

        /// <summary>
        /// The field path from an instance of <paramref name="type"/> to the referenced instance: for an
        /// array the element slot (with its index when <paramref name="includeArrayIndices"/> is set)
        /// followed by the path inside the element.
        /// </summary>
        public StructuredField ToStructuredField(RuntimeType type, ProfiledProcess process, ArrayLayout arrayLayout, bool includeArrayIndices)
        {
            if (this.arrayIndex < 0)
                return this.field;

            RuntimeType elementType = type.ElementType;
            int[] indices = includeArrayIndices ? new int[] { this.arrayIndex } : null;
            return new StructuredField(new ArrayIndexField(type, elementType != null ? elementType.CorElementType : CorElementType.CLASS, elementType, indices), this.field);
        }
    }
}
