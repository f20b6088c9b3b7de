using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// A field path part that also remembers its position within the parsed path.
    /// </summary>
    public class ParsedFieldPathPart : FieldPathPart
    {
        private readonly int index;

        internal ParsedFieldPathPart(string name, RuntimeType type, int index) : base(name, type)
        {
            this.index = index;
        }

        /// <summary>
        /// Used for array element parts, which carry element indices instead of a field name.
        /// </summary>
        internal ParsedFieldPathPart(IEnumerable<int> elementIndices, RuntimeType type, int index) : base(elementIndices, type)
        {
            this.index = index;
        }

        public int FieldPathIndex => this.index;

        /// <summary>
        /// Whether the part names a field as the compiler wrote it (e.g. the backing field
        /// "&lt;Name&gt;k__BackingField"), which only a real field, never a pseudo field, carries.
        /// </summary>
        public bool IsRawName => this.FieldName != null && this.FieldName.StartsWith("<");
    }
}
