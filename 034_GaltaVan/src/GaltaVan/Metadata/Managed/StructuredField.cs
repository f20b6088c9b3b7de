using System;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A field path into an instance: a field and, when that field is a value type, the nested
    /// field inside it (e.g. "entry.key").
    /// </summary>
    public class StructuredField : IEquatable<StructuredField>
    {
        private readonly TypeField field;
        private readonly StructuredField nestedStructuredField;

        public StructuredField(TypeField field, StructuredField nestedStructuredField)
        {
            this.field = field ?? throw new ArgumentNullException(nameof(field));
            this.nestedStructuredField = nestedStructuredField;
        }

        public TypeField Field
        {
            get { return field; }
        }

        public StructuredField NestedStructuredField
        {
            get { return nestedStructuredField; }
        }

        public bool Equals(StructuredField other)
        {
            if (ReferenceEquals(this, other))
                return true;
            return other != null && other.field == this.field
                && Equals(other.nestedStructuredField, this.nestedStructuredField);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StructuredField);
        }

        public override int GetHashCode()
        {
            int hash = field.GetHashCode();
            return nestedStructuredField != null ? hash * 31 + nestedStructuredField.GetHashCode() : hash;
        }

        public override string ToString()
        {
            return nestedStructuredField != null ? field.Name + "." + nestedStructuredField : field.Name;
        }
    }
}
