using System;
using System.Collections.Generic;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A call stack of a profiled process, read through the process' call tree. One instance is
    /// made per process and re-pointed at each call stack id in turn (SetCallStackId), so that
    /// none is allocated per entry.
    /// </summary>
    public class CallStack
    {
        private readonly ProfiledProcess process;

        private CallStackId callStackId;

        public CallStack(ProfiledProcess process)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            this.process = process;
        }

        /// <summary>
        /// The id of the call stack this instance currently stands for.
        /// </summary>
        public CallStackId CallStackId
        {
            get { return this.callStackId; }
        }

        /// <summary>
        /// The process whose call tree holds this call stack.
        /// </summary>
        internal ProfiledProcess Process
        {
            get { return this.process; }
        }

        public void SetCallStackId(CallStackId callStackId)
        {
            this.callStackId = callStackId;
        }

        /// <summary>
        /// The context the innermost frame of this call stack was called in (e.g. unmanaged
        /// interop for a resource created through P/Invoke).
        /// </summary>
        public CallContext CallContext
        {
            get { return this.process.GetCallContext(this.callStackId); }
        }

        /// <summary>
        /// The node of the innermost frame of this call stack.
        /// </summary>
        public CallTreeNode TopNode
        {
            get { return this.process.GetCallTreeNode(this.callStackId); }
        }

        /// <summary>
        /// The frame of a node of this call stack; null for the root node, which holds no frame.
        /// </summary>
        public CallStackFrame GetCallStackFrame(CallTreeNode node)
        {
            return node.HasFrame ? this.process.GetFrame(node.FrameIndex) : null;
        }

        /// <summary>
        /// The frames of this call stack, the innermost one first.
        /// </summary>
        public ICallStackFrame[] GetCallStackFrames()
        {
            List<ICallStackFrame> frames = new List<ICallStackFrame>();
            for (CallTreeNode node = TopNode; node.HasFrame; node = this.process.GetCallTreeNode(node.ParentId))
                frames.Add(GetCallStackFrame(node));
            return frames.ToArray();
        }
    }
}
