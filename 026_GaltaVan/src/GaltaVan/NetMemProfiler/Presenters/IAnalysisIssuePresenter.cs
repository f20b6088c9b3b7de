namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// A presenter that lays out analysis issues and handles the clicks on their links.
    /// </summary>
    public interface IAnalysisIssuePresenter
    {
    }
}
