namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the tasks pane, with the common tasks and the profiler guides.
    /// </summary>
    public interface ITasksPresenter : IDetailsPresenter
    {
    }
}
