/*
 * Cache lifecycle states, with zero meaning Empty, followed by Loading and Loaded.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum CacheState
    {
        Empty = 0, Loading, Loaded
    }
}
