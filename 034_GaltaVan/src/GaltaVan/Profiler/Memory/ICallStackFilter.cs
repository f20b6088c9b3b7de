/*
 * Call stack predicate with a Reset hook for clearing its state.
 */
namespace GaltaVan.Profiler.Memory
{
    internal interface ICallStackFilter
    {
        bool Matches(GaltaVan.Profiler.CallStack callStack);
        void Reset();
    }
}
