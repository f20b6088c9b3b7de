/*
 * A type-instance filter that can also take updated comparison filter information.
 */
namespace A
{
    using GaltaVan.Profiler.Memory;
    using System;

    internal interface IComparedTypeInstancesFilter : ITypeInstancesFilter
    {
        void UpdateComparedFilterInfo(GaltaVan.Profiler.Memory.ComparedFilterInfo filterInfo);
    }
}
