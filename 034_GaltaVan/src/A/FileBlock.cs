namespace A
{
    #region Using Directives


    #endregion

    /// <summary>
    /// File id, line count and block size, all stored as uint.
    /// </summary>
    internal struct FileBlock
    {
        internal uint FileId;
        internal uint LineCount;
        internal uint BlockSize;
    }
}
