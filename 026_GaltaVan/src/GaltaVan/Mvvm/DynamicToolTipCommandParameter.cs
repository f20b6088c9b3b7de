namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Used to pass the command parameter to the OnShowDynamicToolTip command for dynamic tooltips.
    /// </summary>
    public class DynamicToolTipCommandParameter
    {
        ///<summary>
        /// Initializes a new <see cref="DynamicToolTipCommandParameter"/> with the specified <see cref="DataContext"/>.
        ///</summary>
        /// <param name="dataContext">The <see cref="DataContext"/> of the dynamic tooltip.</param>
        /// <param name="isTrimmed">Tells when the dynamic tooltip has been trimmed.</param>
        public DynamicToolTipCommandParameter(object dataContext, bool isTrimmed = false)
        {
            this.DataContext = dataContext;
            // IsTrimmed defaults to false when it is omitted; only DataContext and IsTrimmed are
            // fixed at construction.
            this.IsTrimmed = isTrimmed;
        }

        /// <summary>
        /// Gets the data context of the parameter.
        /// </summary>
        public object DataContext { get; private set; }

        /// <summary>
        /// Gets or sets the tooltip.
        /// </summary>
        public object ToolTip { get; set; }

        /// <summary>
        /// Gets wheter the underlying tooltip has been trimmed.
        /// </summary>
        public bool IsTrimmed {get; private set;}
    }
}
