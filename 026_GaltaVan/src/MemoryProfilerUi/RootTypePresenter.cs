/*
 * When the selected element is a root node whose root has a type, sets the info bar to the line
 * FormatService.GetRootTypeLine builds from that type, the work profile and the name provider.
 * Otherwise it empties the info bar.
 */
using G;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace MemoryProfilerUi
{
	public class RootTypePresenter : PresenterBase2
	{
		internal RootTypePresenter(TypedGraphWrapper<TypeInstanceId> controller, HtmlInfoView view)
			: base(controller, view)
		{

		}

		internal InstanceView Output
		{
			get
			{
				return (InstanceView)View;
			}
		}

		protected override void Update(GraphElement selectedNode, GraphElement unselectedNode)
		{
			RootGraphNode<TypeInstanceId> node = selectedNode != null ?
                    selectedNode.GetVisual() as RootGraphNode<TypeInstanceId> : null;
			// Both a non-root selection and a root with a null Type take the clearing branch.
			if (node != null && node.Root.Type != null)
            {
                ((IInfoBarView)Output).Content = FormatService.GetRootTypeLine(node.Root.Type,
                    WorkProfile,
                    true,
                    Controller.NameProvider);
            }
            else
            {
                ((IInfoBarView)Output).Content = FormattedText.Empty;
            }
		}
	}
}
