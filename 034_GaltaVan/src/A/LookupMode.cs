/*
 * Lookup modes: Exact is zero and Nearest is one.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum LookupMode
    {
        Exact = 0, Nearest
    }
}
