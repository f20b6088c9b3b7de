/*
 * Resolution states: Pending is zero, Resolved one and Failed two.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum ResolveState
    {
        Pending, Resolved, Failed
    }
}
