using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A retrieved field of an instance: the field, and the type, referenced instance id and value it
    /// holds; a value type field holds its own fields as <see cref="SubFields"/>.
    /// </summary>
    public class RetrievedFieldData : RetrievedInstanceData
    {
        private readonly TypeField field;
        private readonly RetrievedFieldDataCollection subFields;

        public RetrievedFieldData(TypeField field, RuntimeType type, TypeInstanceId instanceId, object value, RetrievedFieldDataCollection subFields)
            : base(type, field.FieldType, instanceId, value, subFields)
        {
            this.field = field;
            this.subFields = subFields;
        }

        public RetrievedFieldData(TypeField field, object value, RetrievedFieldDataCollection subFields)
            : this(field, field.FieldType, TypeInstanceId.Empty, value, subFields)
        {
        }

        public TypeField Field
        {
            get { return this.field; }
        }

        /// <summary>
        /// The fields of a value type field; null for other fields.
        /// </summary>
        public RetrievedFieldDataCollection SubFields
        {
            get { return this.subFields; }
        }
    }
}
