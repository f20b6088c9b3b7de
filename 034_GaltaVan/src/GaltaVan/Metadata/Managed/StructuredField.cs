using System;
using System.Text;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A field path into an instance: a field and, when that field holds a value type, the field
    /// inside it (e.g. "entries[3].key"). Array slots are ArrayIndexFields.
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
            get { return this.field; }
        }

        public StructuredField NestedStructuredField
        {
            get { return nestedStructuredField; }
        }

        /// <summary>
        /// The innermost field of the path.
        /// </summary>
        public TypeField MostNestedField
        {
            get { return nestedStructuredField != null ? nestedStructuredField.MostNestedField : this.field; }
        }

        /// <summary>
        /// True when the path starts at an array slot.
        /// </summary>
        public bool IsArray
        {
            get { return this.field is ArrayIndexField; }
        }

        public string GetFullName()
        {
            return GetFullName(SyntaxLanguage.Default);
        }

        /// <summary>
        /// The path's field names joined by '.'; array slots follow the name before them directly.
        /// </summary>
        public string GetFullName(SyntaxLanguage language)
        {
            StringBuilder buffer = new StringBuilder();
            for (StructuredField current = this; current != null; current = current.nestedStructuredField)
            {
                if (buffer.Length > 0 && !(current.field is ArrayIndexField))
                    buffer.Append('.');
                buffer.Append(current.field.Name);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// The same path with every array slot taken as any element.
        /// </summary>
        public StructuredField RemoveArrayIndices()
        {
            TypeField withoutIndices = this.field.RemoveArrayIndices();
            StructuredField nestedWithoutIndices = nestedStructuredField != null ? nestedStructuredField.RemoveArrayIndices() : null;
            if (withoutIndices == this.field && nestedWithoutIndices == nestedStructuredField)
                return this;
            return new StructuredField(withoutIndices, nestedWithoutIndices);
        }

        /// <summary>
        /// True when the two paths are the same apart from array indices.
        /// </summary>
        public bool EqualsIgnoreIndex(StructuredField other)
        {
            return other != null && RemoveArrayIndices().Equals(other.RemoveArrayIndices());
        }

        public bool Equals(StructuredField other)
        {
            if (ReferenceEquals(this, other))
                return true;
            return other != null && Equals(other.field, this.field)
                && Equals(other.nestedStructuredField, this.nestedStructuredField);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StructuredField);
        }

        public override int GetHashCode()
        {
            int hash = this.field.GetHashCode();
            return nestedStructuredField != null ? hash * 31 + nestedStructuredField.GetHashCode() : hash;
        }

        public override string ToString()
        {
            return GetFullName();
        }
    }
}
