/*
 * Profiler view whose only extra member toggles its visibility.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ITasksContainerView : IProfilerView
    {
        bool Visible { get; set; }
    }
}
