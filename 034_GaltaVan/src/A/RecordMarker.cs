/*
 * Byte markers Begin 1, Body 2 and End 3, with Invalid as 0xFF.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum RecordMarker : byte
    {
        Begin = 1,
        Body,
        End,
        Invalid = 0xFF
    }
}
