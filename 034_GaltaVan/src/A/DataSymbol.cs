/*
 * Named data item at a segment and offset, together with its type index.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct DataSymbol
    {
        internal uint TypeIndex;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }
}
