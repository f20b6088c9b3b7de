/*
 * Connects one issue view model to the base presenter's logic: link clicks from the view model go
 * to ProcessLink, and SetCurrentIssues lays issues out into that same view model.
 */
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class AnalysisIssueStdPresenter : AnalysisIssuePresenter
    {
        private AnalysisIssueViewModel viewModel;
        public AnalysisIssueStdPresenter(ProfilerMainPresenter mainPresenter, IAnalysisIssueLinkHandler linkHandler, AnalysisIssueViewModel viewModel)
            : base(mainPresenter, linkHandler)
        {
            this.viewModel = viewModel;
            // The lambda forwards each clicked link tag unchanged to the base class handler.
            this.viewModel.LinkClickCommand = new IssueLinkCommand(linkTag =>
            {
                ProcessLink(linkTag);
            });
        }


        protected AnalysisIssueViewModel ViewModel
        {
            get { return this.viewModel; }
        }


        public void SetCurrentIssues(FoundAnalysisIssue[] issues)
        {
            LayoutCurrentIssues(this.ViewModel, issues);
        }
    }
}
