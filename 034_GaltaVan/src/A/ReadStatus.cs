/*
 * Read outcomes where Success is zero, and EndOfStream, InvalidData and Failed follow as 1 to 3.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum ReadStatus
    {
        Success = 0, EndOfStream, InvalidData, Failed
    }
}
