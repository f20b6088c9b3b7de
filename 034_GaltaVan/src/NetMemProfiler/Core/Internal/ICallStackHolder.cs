/*
 * Contract for any object that exposes the call stack id it holds.
 */
using GaltaVan.Profiler;

namespace NetMemProfiler.Core.Internal
{
    internal interface ICallStackHolder
    {
        CallStackId StackId { get; }
    }
}
