using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A row of a native memory tree: its caption, the bytes it stands for and its child rows
    /// (null for a leaf).
    /// </summary>
    public class UnmanagedMemoryTreeNode
    {
        public UnmanagedMemoryTreeNode(string caption, IList<UnmanagedMemoryTreeNode> children)
        {
            this.Caption = caption;
            this.Children = children;
        }

        public string Caption { get; }

        public long Size { get; internal set; }

        public IList<UnmanagedMemoryTreeNode> Children { get; }
    }
}
