/*
 * Holds a type name for display and sorting. Names are ordered with string.CompareTo, which is
 * culture-sensitive, and null entries come last.
 */
using System;


namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class RefNodeType : IComparable<RefNodeType>, IComparable
    {
        private string typeName;

        internal RefNodeType(string typeName)
        {
            // A null name becomes empty so CompareTo is never called on null.
            this.typeName = typeName ?? string.Empty;
        }

        public override string ToString()
        {
            return this.typeName;
        }

        public int CompareTo(RefNodeType other)
        {
            if (other == null)
                return -1;

            return this.typeName.CompareTo(other.typeName);
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as RefNodeType);
        }
    }
}
