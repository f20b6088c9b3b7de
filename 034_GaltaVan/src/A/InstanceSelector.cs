/*
 * A delegate that projects a type instance id and its inclusion flag to a result.
 */
namespace A
{
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using System;

    internal delegate T InstanceSelector<T>(GaltaVan.Profiler.Memory.TypeInstanceId instanceId, bool isIncluded);
}
