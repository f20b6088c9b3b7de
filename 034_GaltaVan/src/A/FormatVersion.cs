/*
 * Byte-sized format version with a single defined value, Version1, equal to one.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum FormatVersion : byte
    {
        Version1 = 1
    }
}
