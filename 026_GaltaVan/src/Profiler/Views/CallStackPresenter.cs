/*
 * Shows the call stack recorded for the instance behind whichever graph node the current edge
 * points to. For a single-instance node, the stack comes from that instance. For a root node
 * backed by a GC handle, it comes from the handle's own instance. The frames are resolved through
 * the session and passed to the stack view with the stack's truncation flag, and any other target
 * clears the view.
 */
using GaltaVan.Internal.Collections;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace Profiler.Views
{
    public partial class CallStackPresenter : PresenterBase2
    {
        internal CallStackPresenter(GraphBase<TypeInstanceId> graph, CallStackPresenterModel model) : base(graph, model)
        {
            // The stack view is bound to the presenter's session here because UpdatePresentation
            // later resolves frames through that same session; frames are rendered with parameters
            // and namespaces.
            stackView = CallStackModel.StackView;
            stackView.Session = Session;
            stackView.FunctionOptions = FunctionStringOptions.IncludeParameters | FunctionStringOptions.IncludeNamespace;
        }

        internal CallStackPresenterModel CallStackModel
        {
            get { return (CallStackPresenterModel)Model; }
        }

        protected override void UpdatePresentation(GraphEdge2 current, GraphEdge2 previous)
        {
            // A null current edge leaves node null, which matches neither branch and so clears the
            // view.
            GraphNode<TypeInstanceId> node = current != null ? current.GetTarget() as GraphNode<TypeInstanceId> : null;
            CallStack callStack = null;
            if (node is IInstancesNode)
            {
                IInstancesNode instancesNode = (IInstancesNode)node;
                TypeInstance instance = this.Snapshot.GetTypeInstance(instancesNode.SingleInstance);
                callStack = instance.CallStack;
            }
            else if (node is RootGraphNode<TypeInstanceId>)
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)node;
                // Root nodes whose root is not a GC handle referrer leave callStack null and end
                // up clearing the view.
                GCHandleRootReferrer gcHandleRoot = rootNode.Root as GCHandleRootReferrer;
                if (gcHandleRoot != null)
                {
                    TypeInstance handleInstance = this.Snapshot.GetTypeInstance(gcHandleRoot.GcHandleInstanceId);
                    callStack = handleInstance.CallStack;
                }
            }

            if (callStack != null)
            {
                CallStackFrame[] frames = Session.GetCallStackFunctions(callStack);
                CallStackModel.StackView.SetFrames(frames, callStack.IsTruncated);
                return;
            }
            // Clearing passes the shared empty frame array and a false truncation flag rather than
            // null.
            CallStackModel.StackView.SetFrames(ArrayUtilities<CallStackFrame>.Empty, false);
        }
    }
}
