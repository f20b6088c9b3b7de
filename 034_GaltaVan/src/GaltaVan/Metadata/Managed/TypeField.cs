using System.Reflection;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A field of a runtime type: its name, attributes, metadata token, element type and the type
    /// of its value. Pseudo fields are fields the profiler adds itself (e.g. for dependency properties).
    /// </summary>
    public class TypeField
    {
        private readonly RuntimeType declaringType;
        private readonly string name;
        private readonly FieldAttributes attributes;
        private readonly uint metadataToken;
        private readonly CorElementType elementType;
        private readonly RuntimeType fieldType;
        private readonly bool isPseudoField;

        internal TypeField(RuntimeType declaringType, string name, FieldAttributes attributes, uint metadataToken,
            CorElementType elementType, RuntimeType fieldType, bool isPseudoField)
        {
            this.declaringType = declaringType;
            this.name = name;
            this.attributes = attributes;
            this.metadataToken = metadataToken;
            this.elementType = elementType;
            this.fieldType = fieldType;
            this.isPseudoField = isPseudoField;
        }

        public RuntimeType DeclaringType
        {
            get { return declaringType; }
        }

        public string Name
        {
            get { return name; }
        }

        public FieldAttributes Attributes
        {
            get { return attributes; }
        }

        public uint MetadataToken
        {
            get { return metadataToken; }
        }

        public CorElementType ElementType
        {
            get { return elementType; }
        }

        /// <summary>
        /// The type of the field's value; null when it can't be resolved.
        /// </summary>
        public RuntimeType FieldType
        {
            get { return fieldType; }
        }

        public bool IsPseudoField
        {
            get { return isPseudoField; }
        }

        public bool IsStatic
        {
            get { return (attributes & FieldAttributes.Static) != 0; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
