/*
 * A delegate that picks a T for a type instance id, given whether that instance is included.
 */
using System;

namespace A
{
    internal delegate T InstanceSelector<T>(GaltaVan.Profiler.Memory.TypeInstanceId instanceId, bool isIncluded);
}
