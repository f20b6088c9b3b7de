using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// One step of a field path: either a named field or, for an array, the element indices. The
    /// type is the field's type when known, else null.
    /// </summary>
    public class FieldPathPart
    {
        private readonly string fieldName;
        private readonly int[] arrayIndices;
        private readonly RuntimeType fieldType;

        public FieldPathPart(string name, RuntimeType type)
        {
            this.fieldName = name;
            this.fieldType = type;
        }

        public FieldPathPart(IEnumerable<int> elementIndices, RuntimeType type)
        {
            this.arrayIndices = elementIndices.ToArray();
            this.fieldType = type;
        }

        /// <summary>
        /// Null for an array element part.
        /// </summary>
        public string FieldName => this.fieldName;

        public RuntimeType FieldType => this.fieldType;

        public bool IsArray => this.arrayIndices != null;

        /// <summary>
        /// The element indices of an array part; null for a named part.
        /// </summary>
        internal int[] InternalArrayIndices => this.arrayIndices;
    }
}
