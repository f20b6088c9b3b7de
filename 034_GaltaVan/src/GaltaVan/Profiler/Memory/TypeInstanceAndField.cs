using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A reference from one instance to another and the field through which it is referenced (null
    /// when the field is not known).
    /// </summary>
    public struct TypeInstanceAndField
    {
        public TypeInstanceAndField(TypeInstanceId toInstanceId, StructuredField field)
            : this(TypeInstanceId.Empty, toInstanceId, field)
        {
        }

        public TypeInstanceAndField(TypeInstanceId fromInstanceId, TypeInstanceId toInstanceId, StructuredField field)
        {
            this.FromInstanceId = fromInstanceId;
            this.ToInstanceId = toInstanceId;
            this.Field = field;
        }

        public TypeInstanceId FromInstanceId { get; }

        public TypeInstanceId ToInstanceId { get; }

        public StructuredField Field { get; }
    }
}
