namespace GaltaVan.Profiler
{
    /// <summary>
    /// A node of a process' call tree: one frame of a call stack and the id of the call stack of
    /// its caller. The root (default) node holds no frame, which ends a walk toward the root.
    /// </summary>
    public struct CallTreeNode
    {
        readonly bool hasFrame;

        readonly int frameIndex;

        readonly CallStackId parentId;

        public CallTreeNode(int frameIndex, CallStackId parentId)
        {
            this.hasFrame = true;
            this.frameIndex = frameIndex;
            this.parentId = parentId;
        }

        public bool HasFrame
        {
            get { return hasFrame; }
        }

        /// <summary>
        /// Index of the frame in the process' frame list.
        /// </summary>
        public int FrameIndex
        {
            get { return frameIndex; }
        }

        /// <summary>
        /// Id of the call stack of the caller (the parent node).
        /// </summary>
        public CallStackId ParentId
        {
            get { return parentId; }
        }
    }
}
