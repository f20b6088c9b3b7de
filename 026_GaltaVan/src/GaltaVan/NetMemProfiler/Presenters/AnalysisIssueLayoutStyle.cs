namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Determines how much of an issue to show in the current analysis issue view.
    /// </summary>
	public enum AnalysisIssueLayoutStyle
    {
        /// <summary>
        /// Shows the full issue in the list of analysis issues or issue tool tip.
        /// </summary>
		Standard,

        /// <summary>
        /// Only shows the title of the issue in the list of analysis issues or issue tool tip.
        /// </summary>
		OnlyTitles,

        /// <summary>
        /// Only shows the title of the first issue in the list of analysis issues or issue tool tip.
        /// </summary>
		OnlyFirstTitle
	}
}
