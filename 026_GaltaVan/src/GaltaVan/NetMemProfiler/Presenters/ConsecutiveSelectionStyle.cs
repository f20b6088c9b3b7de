namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The supported multi selections styles.
    /// </summary>
    public enum ConsecutiveSelectionStyle
    {
        /// <summary>
        /// No selection.
        /// </summary>
        None,

        /// <summary>
        /// Single selection, e.g. the top node in a tree.
        /// </summary>
        Single,

        /// <summary>
        /// Allows a consecutive selection starting with the first node.
        /// </summary>
        TopConsecutive,

        /// <summary>
        /// Allows a totally consecutive selection, i.e. no empty nodes between selections.
        /// </summary>
        Consecutive
    }
}
