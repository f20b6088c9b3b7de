/*
 * Fills a call stack control with the frames of the call stack attached to the instance behind the
 * selected graph node. The constructor links the control to the session and sets how functions are
 * printed. RefreshContent then takes the call stack from one of two places: from a node holding
 * instances, through its single instance, or from a root node whose root is a GC handle, through
 * the handle's own instance. Any other node, or no selection, clears the control.
 */
using System;

using GaltaVan.Internal.Collections;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using X;

namespace App.Memory.Presenters
{
    public partial class CallStackPresenter : PresenterBase
    {
        internal CallStackPresenter(GraphPresenter2<TypeInstanceId> graphPresenter, CallStackView view) : 
            base(graphPresenter, view)
        {
            m_callStackControl = this.CallStackView.CallStackControl;
            m_callStackControl.Session = Session;
            m_callStackControl.FunctionOptions = FunctionStringOptions.ShowParameterTypes | FunctionStringOptions.ShowClassName;
        }

        internal CallStackView CallStackView
        {
            get { return (CallStackView) base.View; }
        }

        protected override void RefreshContent(GraphElement element, GraphElement previousElement)
        {
            GraphNode<TypeInstanceId> node = element != null ? element.GetNode() as GraphNode<TypeInstanceId> : null;
            CallStack callStack = null;
            if( node is IInstancesNode )
            {
                IInstancesNode instancesNode = (IInstancesNode) node;
                TypeInstance instance = Comparison.GetTypeInstance(instancesNode.SingleInstance);
                callStack = instance.CallStack;
            }
            else if( node is RootGraphNode<TypeInstanceId> )
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>) node;
                // Only GC handle roots carry an instance of their own. Every other root kind
                // leaves callStack null, so the control is cleared.
                GCHandleRootReferrer gcHandleRoot = rootNode.Root as GCHandleRootReferrer;
                if( gcHandleRoot != null )
                {
                    TypeInstance gcHandleInstance = Comparison.GetTypeInstance(gcHandleRoot.GcHandleInstanceId);
                    callStack = gcHandleInstance.CallStack;
                }
            }

            if( callStack != null )
            {
                // The session turns the stored stack into displayable frames, and IsTruncated
                // tells the control whether the stack was cut short.
                CallStackFrame[] frames = Session.GetCallStackFunctions(callStack);
                this.CallStackView.CallStackControl.SetFrames(frames, callStack.IsTruncated);
                return;
            }
            // An empty array with false clears any frames left from a previous selection.
            this.CallStackView.CallStackControl.SetFrames(ArrayUtilities<CallStackFrame>.Empty, false);
        }
    }
}
