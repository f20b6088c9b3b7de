/*
 * Predicate over CallStack values, paired with a Reset method that takes no arguments.
 */
namespace A
{
    #region Using Directives

    using GaltaVan.Profiler;

    #endregion

    internal interface ICallStackFilter
    {
        bool Include(CallStack callStack);
        void Reset();
    }
}
