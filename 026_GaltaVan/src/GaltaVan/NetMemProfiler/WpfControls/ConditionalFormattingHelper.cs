namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// Applies the included/excluded state of a table view's format conditions as soon as the view
    /// is built, so the conditions declared with the view are shown in their included order from
    /// the start instead of after the deferred rebuild.
    /// </summary>
    internal sealed class ConditionalFormattingHelper
    {
        private readonly TableViewEx view;

        /// <summary>
        /// For a grid whose view is created with it; a view that is no TableViewEx has no
        /// included conditions and is left as it is.
        /// </summary>
        public ConditionalFormattingHelper(GridControlEx gridControl)
            : this(gridControl.View as TableViewEx)
        {
        }

        public ConditionalFormattingHelper(TableViewEx view)
        {
            this.view = view;
            if (this.view != null)
            {
                this.view.UpdateIncludedConditions();
            }
        }
    }
}
