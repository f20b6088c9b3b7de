/*
 * Scan directions: Forward is zero and Backward is one.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum ScanDirection
    {
        Forward, Backward
    }
}
