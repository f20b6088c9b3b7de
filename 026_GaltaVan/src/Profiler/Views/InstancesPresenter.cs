using GaltaVan.Profiler.Memory;

namespace Profiler.Views
{
    public class InstancesPresenter : PresenterBase2
    {
        internal InstancesPresenter(GraphBase<TypeInstanceId> graph, CollapsedPresenterModel model) : base(graph, model)
        {
        }

        internal new DetailsView Model
        {
            get { return (DetailsView)base.Model; }
        }
    }
}
