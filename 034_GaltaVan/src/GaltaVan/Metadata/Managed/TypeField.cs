using System.Reflection;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A field of a runtime type: its id, name, attributes, metadata token, element type and the type
    /// of its value. Pseudo fields are fields the profiler adds itself (e.g. for dependency properties);
    /// weak pseudo fields stand for references held through a weak reference.
    /// </summary>
    public class TypeField
    {
        private readonly uint id;
        private readonly RuntimeType declaringType;
        private readonly string name;
        private readonly FieldAttributes attributes;
        private readonly uint metadataToken;
        private readonly CorElementType elementType;
        private readonly RuntimeType fieldType;
        private readonly bool isPseudoField;
        private readonly bool isWeakPseudoField;

        internal TypeField(uint id, RuntimeType declaringType, string name, FieldAttributes attributes, uint metadataToken,
            CorElementType elementType, RuntimeType fieldType, bool isPseudoField, bool isWeakPseudoField)
        {
            this.id = id;
            this.declaringType = declaringType;
            this.name = name;
            this.attributes = attributes;
            this.metadataToken = metadataToken;
            this.elementType = elementType;
            this.fieldType = fieldType;
            this.isPseudoField = isPseudoField || isWeakPseudoField;
            this.isWeakPseudoField = isWeakPseudoField;
        }

        /// <summary>
        /// The id the metadata resolver knows this field by (see IMetadataResolver.GetTypeField).
        /// </summary>
        public uint Id
        {
            get { return id; }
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

        /// <summary>
        /// The field's FieldDef token; the same as MetadataToken.
        /// </summary>
        public uint FieldDefinitionToken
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

        public bool IsWeakPseudoField
        {
            get { return isWeakPseudoField; }
        }

        public bool IsStatic
        {
            get { return (attributes & FieldAttributes.Static) != 0; }
        }

        /// <summary>
        /// A static field of a value type: its value lives in a boxed instance that the runtime
        /// allocates once for the field.
        /// </summary>
        public bool IsFixedValueTypeField
        {
            get { return IsStatic && elementType == CorElementType.VALUETYPE; }
        }

        /// <summary>
        /// The same field with any array indices taken out; only an ArrayIndexField has any.
        /// </summary>
        internal virtual TypeField RemoveArrayIndices()
        {
            return this;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
