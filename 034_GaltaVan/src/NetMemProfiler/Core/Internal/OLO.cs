/*
 * Delegate that projects an instance id and its inclusion flag to a result.
 */
using GaltaVan.Profiler.Memory;

namespace NetMemProfiler.Core.Internal
{
    internal delegate T InstanceSelector<T>(TypeInstanceId instanceId, bool isIncluded);
}
