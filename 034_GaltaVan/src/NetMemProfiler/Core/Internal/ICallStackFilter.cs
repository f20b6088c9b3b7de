/*
 * Contract that decides per call stack whether it is included, plus Reset.
 */
using GaltaVan.Profiler;

namespace NetMemProfiler.Core.Internal
{
    internal interface ICallStackFilter
    {
        bool IsIncluded(CallStack callStack);

        void Reset ();
    }
}
