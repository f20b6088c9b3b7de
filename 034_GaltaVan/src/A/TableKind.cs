/*
 * Table kinds: None 0, Symbols 4, Types 6 and Ids 7.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum TableKind
    {
        None = 0, Symbols = 0x04, Types = 0x06, Ids
    }
}
