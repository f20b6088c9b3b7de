/*
 * Two read-only holders. ArrayLayoutInfo records an array's rank-sized bounds and lower bounds,
 * its component count and a truncation flag. PositionedField pairs a TypeField with its
 * FieldPosition. Their readonly fields fix references, not contents: callers fill the bound arrays
 * through the getters.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace ref_tree
{
    class ArrayLayoutInfo
    {
        readonly int[] bounds;
        readonly int componentsCount;
        readonly bool isTruncated;
        readonly int[] lowerBounds;
        internal ArrayLayoutInfo(int rank, int componentsCount, bool isTruncated)
        {
            // Both arrays start as zeros, one entry per dimension, e.g. rank 2 gives {0,0}. A
            // negative rank makes array creation throw OverflowException.
            this.bounds = new int[rank];
            this.lowerBounds = new int[rank];
            this.componentsCount = componentsCount;
            this.isTruncated = isTruncated;
        }
        internal int[] Bounds
        {
            get
            {
                // Returns the stored array itself, so writes through it change this object.
                return this.bounds;
            }
        }
        internal int ComponentsCount
        {
            get
            {
                return this.componentsCount;
            }
        }
        internal bool IsTruncated
        {
            get
            {
                return this.isTruncated;
            }
        }
        internal int[] LowerBounds
        {
            get
            {
                return this.lowerBounds;
            }
        }
    }
    class PositionedField
    {
        readonly TypeField field;
        /// <summary>
        /// May be FieldPosition.Invalid; nothing here checks it.
        /// </summary>
        readonly FieldPosition position;
        internal PositionedField(TypeField field, FieldPosition position)
        {
            this.field = field;
            this.position = position;
        }
        internal TypeField Field
        {
            get
            {
                return this.field;
            }
        }
        internal FieldPosition Position
        {
            get
            {
                return this.position;
            }
        }
    }
}
