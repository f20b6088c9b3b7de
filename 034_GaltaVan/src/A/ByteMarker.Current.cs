/*
 * Byte marker where None is zero and All sets every bit.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum ByteMarker : byte
    {
        None,
        All = 0xFF
    }
}
