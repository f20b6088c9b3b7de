/*
 * Extends the analysis issue view with a way to hide the popup.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IPopupAnalysisIssueView : IAnalysisIssueView
    {
        void Hide();
    }
}
