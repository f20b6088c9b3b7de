/*
 * Contract that reads one integer value through a type instance accessor.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;

namespace A
{
    internal interface ITypeInstanceValueProvider
    {
        int GetValue(GaltaVan.Profiler.Memory.TypeInstanceAccessor accessor);
    }
}
