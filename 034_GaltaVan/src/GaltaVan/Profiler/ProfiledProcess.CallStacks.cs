using System;
using System.Collections.Generic;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The process' call tree: each call stack id stands for a node holding the innermost frame
    /// of that call stack and the id of its caller's call stack (see CallTreeNode).
    /// </summary>
    public partial class ProfiledProcess
    {
        private readonly Dictionary<CallStackId, CallTreeNode> callTree = new Dictionary<CallStackId, CallTreeNode>();
        private readonly List<CallStackFrame> frames = new List<CallStackFrame>();

        private readonly Dictionary<CallStackId, CallContext> callContexts = new Dictionary<CallStackId, CallContext>();

        /// <summary>
        /// Adds the call stack of the given id: frame called from the call stack parentId (Empty
        /// for the outermost frame), in the given call context.
        /// </summary>
        public void AddCallStack(CallStackId callStackId, CallStackFrame frame, CallStackId parentId, CallContext callContext = CallContext.Unknown)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));

            lock (this.callTree)
            {
                this.frames.Add(frame);
                this.callTree[callStackId] = new CallTreeNode(this.frames.Count - 1, parentId);
                this.callContexts[callStackId] = callContext;
            }
        }

        /// <summary>
        /// The call context of the call stack id; Unknown for the empty or an unknown id.
        /// </summary>
        internal CallContext GetCallContext(CallStackId callStackId)
        {
            lock (this.callTree)
            {
                CallContext callContext;
                this.callContexts.TryGetValue(callStackId, out callContext);
                return callContext;
            }
        }

        /// <summary>
        /// The node of the call stack id; the root node (no frame) for the empty or an unknown id.
        /// </summary>
        internal CallTreeNode GetCallTreeNode(CallStackId callStackId)
        {
            lock (this.callTree)
            {
                CallTreeNode node;
                this.callTree.TryGetValue(callStackId, out node);
                return node;
            }
        }

        internal CallStackFrame GetFrame(int frameIndex)
        {
            lock (this.callTree)
            {
                return this.frames[frameIndex];
            }
        }
    }
}
