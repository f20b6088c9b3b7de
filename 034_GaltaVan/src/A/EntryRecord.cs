namespace A
{
    #region Using Directives


    #endregion

    /// <summary>
    /// Entry carrying its kind, an offset, a length and its raw data bytes.
    /// </summary>
    internal struct EntryRecord
    {
        internal EntryKind Kind;
        internal uint Offset;
        internal uint Length;
        internal byte[] Data;
    }
}
