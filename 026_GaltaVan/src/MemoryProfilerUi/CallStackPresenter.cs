/*
 * Shows the call stack recorded for the object behind the selected graph node. The constructor
 * sets up the stack control once with the shared work profile and its function formatting. Update
 * then finds a single type instance, either straight from an instances node or through a GC handle
 * root. It turns that instance's call stack into frames through the work profile, and any other
 * selection clears the stack.
 */
using G;
using GaltaVan.Internal.Collections;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace MemoryProfilerUi
{
    public partial class CallStackPresenter : PresenterBase2
	{
		internal CallStackPresenter(TypedGraphWrapper<TypeInstanceId> controller, CallStackView view) : base(controller, view)
		{
            callStackView_ = Output.StackView;
            callStackView_.WorkProfile = WorkProfile;
            // The two flags are ORed together, so frames are drawn with their argument lists and
            // shortened return types.
            callStackView_.FunctionStringOptions =
                FunctionStringOptions.ArgList | FunctionStringOptions.ShortenReturnType;
		}

		internal CallStackView Output
		{
			get
			{
				return (CallStackView) View;
			}
		}

        protected override void Update(GraphElement selectedNode, GraphElement unselectedNode)
		{
			// The "as" cast gives null for any other element type, and that null falls through to
			// the clearing branch below.
			GraphNode<TypeInstanceId> typeInstanceNode = selectedNode != null ?
                    selectedNode.GetVisual() as GraphNode<TypeInstanceId> : null;
            CallStack callStack = null;

            if (typeInstanceNode is IInstancesNode)
			{
				IInstancesNode instancesNode = (IInstancesNode) typeInstanceNode;
                TypeInstance typeInstance = ProfilerData.GetTypeInstance(instancesNode.SingleInstance);
                callStack = typeInstance.CallStack;
			}
			else if (typeInstanceNode is RootGraphNode<TypeInstanceId>)
			{
				RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>) typeInstanceNode;
				// Only GC handle roots carry an instance id to look up, so static, stack-frame and
				// other roots leave callStack null.
				GCHandleRootReferrer handleRoot = rootNode.Root as GCHandleRootReferrer;
				if (handleRoot != null)
				{
                    TypeInstance typeInstance = ProfilerData.GetTypeInstance(handleRoot.GcHandleInstanceId);
                    callStack = typeInstance.CallStack;
				}
			}

            if (callStack != null)
            {
                CallStackFrame[] funcs = WorkProfile.GetCallStackFunctions(callStack);
                // IsTruncated is passed along so the view can tell a cut-off stack from a complete
                // one.
                Output.StackView.UpdatePresenter(funcs, callStack.IsTruncated);
            }
            else
            {
                // An empty frame array, not null, clears the view when there is no selection or no
                // call stack.
                Output.StackView.UpdatePresenter(ArrayUtilities<CallStackFrame>.Empty, false);
            }
		}
	}
}
