/*
 * Presenter over a collapsed model that re-exposes the base model as CollapsedPresenterModel; the
 * getter's cast throws if the base model is of another type.
 */
using GaltaVan.Profiler.Memory;

namespace Profiler.Views
{
    public class InstancesPresenter : PresenterBase2
    {
        internal InstancesPresenter(GraphBase<TypeInstanceId> graph, CollapsedPresenterModel model) : base(graph, model)
        {
        }

        internal new CollapsedPresenterModel Model
        {
            get { return (CollapsedPresenterModel)base.Model; }
        }
    }
}
