/*
 * Byte-sized access levels numbered from one, Private through Public, leaving zero unnamed.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum AccessLevel : byte
    {
        Private = 1, Protected, Public
    }
}
