/*
 * Details presenter for referrers, exposing settings and async expansion either along a path
 * between two instances or from one instance toward a root.
 */
using GaltaVan.Profiler.Memory;

using GaltaVan.Threading;
using System.Threading.Tasks;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IReferrersPresenter : IDetailsPresenter
    {
        ReferrersPresenterSettings Settings { get; }

        System.Threading.Tasks.Task ExpandPathAsync(TypeInstanceId fromInstance, TypeInstanceId toInstance);

        Task ExpandToRootAsync(TypeInstanceId fromInstanceId);
    }
}
