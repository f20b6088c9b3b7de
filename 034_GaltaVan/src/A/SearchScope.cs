/*
 * Search scopes numbered None 0, Module 1, Process 2 and All 3.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum SearchScope
    {
        None = 0, Module, Process, All
    }
}
