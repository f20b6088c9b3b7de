/*
 * Start and end columns stored as ushort, which caps each at 65535.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct ColumnRange
    {
        internal ushort Start;
        internal ushort End;
    }
}
