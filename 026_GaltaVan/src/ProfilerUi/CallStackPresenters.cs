/*
 * Shows the recorded allocation call stack for the selected graph node. When the selection
 * changes, an instances node resolves to its single instance, and a GC handle root resolves to the
 * handle's own instance. That instance's call stack is converted to frames and passed to the call
 * stack view. Any other selection, including none, clears the view with an empty frame array. The
 * constructor connects the view to the main presenter and sets its function formatting before any
 * selection arrives.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Metadata;
using GaltaVan.Internal.Collections;

namespace ProfilerUi
{
    public partial class CallStackPresenter : FormatterBase
    {
        internal CallStackPresenter(
            GraphViewBase<TypeInstanceId> parent,
            CallStackPresenterSettings settings)
            : base(parent, settings)
        {
            // The view comes from the settings object. It is given the main presenter as its
            // profiler and set to show return types, parameter names and shortened type names.
            callStackView = CallStackSettings.CallStackView;
            callStackView.Profiler = MainPresenter;
            callStackView.FormattingOptions = FunctionStringOptions.IncludeReturnType | FunctionStringOptions.ArgumentsIncludeParameterNames | FunctionStringOptions.ShortenTypeNames;
        }

        internal CallStackPresenterSettings CallStackSettings
        {
            get { return (CallStackPresenterSettings)base.ViewSettings; }
        }

        protected override void OnSelectionChanged(GraphElement childNode, GraphElement parentNode)
        {
            // A null child element, or a node that is not a TypeInstanceId graph node, leaves node
            // null, so neither branch matches and the view is cleared.
            GraphNode<TypeInstanceId> node = childNode != null ? (childNode.GetGraphNode()) as GraphNode<TypeInstanceId> : null;
            CallStack callStack = null;

            if (node is IInstancesNode)
            {
                IInstancesNode instancesNode = (IInstancesNode)node;
                // SingleInstance goes straight to the lookup, so this branch relies on the node
                // naming exactly one instance.
                TypeInstance typeInstance = Profiler.GetTypeInstance(instancesNode.SingleInstance);
                callStack = typeInstance.CallStack;
            }
            else if (node is RootGraphNode<TypeInstanceId>)
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)node;
                // Only GC handle roots lead to an instance here. Other root kinds fall through
                // with callStack still null.
                GCHandleRootReferrer gcHandleRoot = rootNode.Root as GCHandleRootReferrer;
                if (gcHandleRoot != null)
                {
                    TypeInstance gcHandleTypeInstance = Profiler.GetTypeInstance(gcHandleRoot.GcHandleInstanceId);
                    callStack = gcHandleTypeInstance.CallStack;
                }
            }

            if (callStack != null)
            {
                CallStackFrame[] callStackFunctions = MainPresenter.GetCallStackFunctions(callStack);
                // The truncation flag is passed along with the frames, so the view receives
                // whether the recorded stack was cut short.
                CallStackSettings.CallStackView.SetCallStack(callStackFunctions, callStack.IsTruncated);
            }
            else
            {
                CallStackSettings.CallStackView.SetCallStack(ArrayUtilities<CallStackFrame>.Empty, false);
            }
        }
    }
}
