using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Holds the display text and tooltip text for one expander entry.
    /// </summary>
    sealed class ExpanderInfo
    {
        private FormattedText displayText;
        private FormattedText tooltipText;

        /// <summary>
        /// Gets or sets the display text.
        /// </summary>
        /// <value>The display text.</value>
        internal FormattedText DisplayText
        {
            get { return this.displayText; }
            set { this.displayText = value; }
        }

        /// <summary>
        /// Gets or sets the tooltip text.
        /// </summary>
        /// <value>The tooltip text.</value>
        internal FormattedText TooltipText
        {
            get { return this.tooltipText; }
            set { this.tooltipText = value; }
        }
    }
}
