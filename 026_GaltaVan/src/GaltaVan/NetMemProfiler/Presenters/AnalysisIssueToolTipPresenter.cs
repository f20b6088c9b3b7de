/*
 * Supplies issue tooltips through a command the view runs with a data context. Depending on the
 * constructor used, issues come either straight from a delegate or from a task. Results already at
 * hand are laid out at once. A pending task gets a placeholder view model instead, which is filled
 * in when the AsyncOp reports back. Only one pending op is tracked at a time: each new request
 * cancels it, and a callback whose op is no longer the tracked one is ignored.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;
using System;

using System.Threading.Tasks;


namespace GaltaVan.NetMemProfiler.Presenters
{
	public class AnalysisIssueToolTipPresenter : AnalysisIssuePresenter
	{		
		/// <summary>
		/// Only one of these two delegates is set, by whichever constructor ran; ProcessToolTip
		/// checks the task delegate first.
		/// </summary>
		private Func<object, OpInfoToken, Task<FoundAnalysisIssue[]>> issuesTaskRetriever; // Allows the issues to be retrieved asynchronously.
		private Func<object, FoundAnalysisIssue[]> issuesRetriever;

		/// <summary>
		/// Identity of the op feeding the current placeholder; the completion callback compares
		/// against it to detect that it was superseded.
		/// </summary>
		private AsyncOp<FoundAnalysisIssue[]> activeToolTipOp;
		private AnalysisIssueToolTipViewModel activeViewModel;


		public AnalysisIssueToolTipPresenter(ProfilerMainPresenter mainPresenter, Func<object, FoundAnalysisIssue[]> issuesRetriever)
			: base(mainPresenter, new StdIssueLinkHandler(mainPresenter))
		{
			ArgumentChecker.NotNull(issuesRetriever, "issuesRetriever");

			this.issuesRetriever = issuesRetriever;
			this.DynamicToolTipCommand = new DevExpress.Mvvm.DelegateCommand<DynamicToolTipCommandParameter>(ProcessToolTip);
		}

		public AnalysisIssueToolTipPresenter(ProfilerMainPresenter mainPresenter, Func<object, OpInfoToken, Task<FoundAnalysisIssue[]>> issuesTaskRetriever)
			: base(mainPresenter, new StdIssueLinkHandler(mainPresenter))
		{
			ArgumentChecker.NotNull(issuesTaskRetriever, "issuesTaskRetriever");

			this.issuesTaskRetriever = issuesTaskRetriever;
			this.DynamicToolTipCommand = new DevExpress.Mvvm.DelegateCommand<DynamicToolTipCommandParameter>(ProcessToolTip);
		}

		public DevExpress.Mvvm.DelegateCommand<DynamicToolTipCommandParameter> DynamicToolTipCommand { get; private set; }
	
		private void ProcessToolTip(DynamicToolTipCommandParameter obj)
		{
			// Runs before the null check, so even a request without data context stops the
			// previous retrieval.
			this.CancelAsyncOps();
			var dataContext = obj.DataContext;
			if (dataContext != null)
			{
				if (this.issuesTaskRetriever != null)
				{
					OpInfo opInfo = new OpInfo();

					// The token ties the retriever's work to opInfo, which the AsyncOp below is
					// built with for cancellation.
					var task = this.issuesTaskRetriever(dataContext, opInfo.Token);
					if (task != null)
					{
						if (task.IsCompleted)
						{
							// A completed task that faulted or was cancelled leaves ToolTip unset.
							if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
							{
								var viewModel = this.LayoutIssues(null, task.Result);
								if (viewModel != null)
								{
									obj.ToolTip = viewModel;
								}
							}
						}
						else
						{
							// Issues hasn't been retrieved yet, so load it asynchronously.

							// Create model and set a simple text.
							var viewModel = this.CreateIssuesModel();
							viewModel.FullIssuesContent = viewModel.HeaderIssuesContent = "Retrieving issues...";
							obj.ToolTip = viewModel;

							var toolTipOp = new AsyncOp<FoundAnalysisIssue[]>(task, opInfo);
							this.activeToolTipOp = toolTipOp;
							this.activeViewModel = viewModel;
							this.activeToolTipOp.GetResult((res) =>
							{
								// If a later request or CancelAsyncOps replaced the field, this
								// result belongs to a stale tooltip and is dropped.
								if (this.activeToolTipOp == toolTipOp)
								{
									this.activeToolTipOp = null;
									this.activeViewModel = null;
									if (res.HasResult)
									{
										// Fills the placeholder already shown; with an empty
										// result the placeholder text stays as it is.
										this.LayoutIssues(viewModel, res.Result);
									}
								}
							});
						}
					}
				}
				else if (this.issuesRetriever != null)
				{
					var viewModel = this.LayoutIssues(null, this.issuesRetriever(dataContext));
					if (viewModel != null)
					{
						obj.ToolTip = viewModel;
					}
				}
			}
		}

		private void CancelAsyncOps()
		{
			if (this.activeToolTipOp != null)
			{
				this.activeToolTipOp.Cancel();

				this.activeToolTipOp = null;
				this.activeViewModel = null;
			}
		}

		private void ToolTipClosed()
		{			
		}

		/// <summary>
		/// With null or empty issues, returns the given model unchanged, so null when none was
		/// passed and the caller sets no tooltip; otherwise it creates a model if needed and fills
		/// it through LayoutCurrentIssues.
		/// </summary>
		private AnalysisIssueToolTipViewModel LayoutIssues(AnalysisIssueToolTipViewModel viewModel, FoundAnalysisIssue[] issues)
		{
			if (issues != null && issues.Length > 0)
			{
				if (viewModel == null)
				{
					viewModel = this.CreateIssuesModel();
				}

				this.LayoutCurrentIssues(viewModel, issues);
			}

			return viewModel;
		}

		/// <summary>
		/// Each new model routes link clicks to ProcessLink and its close command to ToolTipClosed.
		/// </summary>
		private AnalysisIssueToolTipViewModel CreateIssuesModel()
		{
			var viewModel = new AnalysisIssueToolTipViewModel();

			viewModel.LinkClickCommand = new IssueLinkCommand(this.ProcessLink);
			viewModel.CloseCommand = new DevExpress.Mvvm.DelegateCommand(this.ToolTipClosed);
			return viewModel;
		}
	}
}
