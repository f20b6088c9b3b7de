/*
 * A RecordKind plus a uint size for one record.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct RecordHeader
    {
        public RecordKind Kind;
        public uint Size;
    }
}
