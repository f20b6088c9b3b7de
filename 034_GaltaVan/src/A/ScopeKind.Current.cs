/*
 * Scope kinds None 0, Local 1, Global 2, Static 4 and Thread 5.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum ScopeKind
    {
        None, Local, Global, Static = 0x4, Thread
    }
}
