/*
 * Holds a pair of offsets, one into raw data and one into a list of references, so a field's
 * location can be summed along a path and scaled by an element count. Invalid (-1,-1) is a
 * sentinel that carries through both operators.
 */
namespace ref_tree
{
    struct FieldPosition
    {
        public static readonly FieldPosition Invalid = new FieldPosition(-1, -1);
        readonly int dataOffset;
        readonly int referenceIndex;
        internal FieldPosition(int dataOffset, int referenceIndex)
        {
            this.dataOffset = dataOffset;
            this.referenceIndex = referenceIndex;
        }
        internal int DataOffset
        {
            get
            {
                return this.dataOffset;
            }
        }
        internal int ReferenceIndex
        {
            get
            {
                return this.referenceIndex;
            }
        }
        internal bool IsValid
        {
            get
            {
                // Only DataOffset is checked, so a position with a non-negative offset and a
                // negative ReferenceIndex still counts as valid.
                return DataOffset >= 0;
            }
        }
        public static FieldPosition operator +(FieldPosition left, FieldPosition right)
        {
            if (left.IsValid && right.IsValid)
            {
                // Sums each part separately, e.g. (8,1)+(4,2) gives (12,3).
                return new FieldPosition(left.DataOffset + right.DataOffset, left.ReferenceIndex + right.ReferenceIndex);
            }
            // If either side is invalid, the result is Invalid.
            return FieldPosition.Invalid;
        }
        public static FieldPosition operator *(FieldPosition position, int factor)
        {
            if (position.IsValid)
            {
                // Scales both parts, e.g. (4,1)*3 gives (12,3).
                return new FieldPosition(position.DataOffset * factor, position.ReferenceIndex * factor);
            }
            return FieldPosition.Invalid;
        }
    }
}
