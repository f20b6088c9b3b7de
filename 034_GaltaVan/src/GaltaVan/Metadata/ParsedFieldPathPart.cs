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
    }
}
