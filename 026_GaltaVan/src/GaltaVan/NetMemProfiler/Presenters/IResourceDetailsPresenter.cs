using System;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the resource details page.
    /// </summary>
    public interface IResourceDetailsPresenter : IDetailsPresenter
    {
        void SelectCallStackInstances(ConstructedCallStack? callStack);

        void SelectInstances(Predicate<ResourceInstanceBase> predicate);
    }
}
