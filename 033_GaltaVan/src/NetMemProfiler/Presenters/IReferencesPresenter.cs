/*
 * Details presenter for references, exposing settings and an async expansion of the path between
 * two instances.
 */
using GaltaVan.Profiler.Memory;

using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IReferencesPresenter : IDetailsPresenter
    {
        ReferencesPresenterSettings Settings { get; }

        System.Threading.Tasks.Task ExpandPathAsync(TypeInstanceId fromInstance, TypeInstanceId toInstance);
    }
}
