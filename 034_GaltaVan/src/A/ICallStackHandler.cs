/*
 * A handler that takes call stacks one at a time and can be reset.
 */
namespace A
{
    internal interface ICallStackHandler
    {
        bool Process(GaltaVan.Profiler.CallStack callStack);

        void Reset();
    }
}
