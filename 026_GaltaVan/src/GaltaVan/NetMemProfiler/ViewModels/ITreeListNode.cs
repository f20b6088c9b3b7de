namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Tree nodes are matched by Key, so a Key must stay stable for the life of the node.
    /// </summary>
    internal interface ITreeListNode
    {
        /// <summary>
        /// Gets the tree node's key. Nodes with equal keys are considered to be the same.
        /// </summary>
        object Key { get; }
    }
}
