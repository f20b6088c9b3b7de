using System;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Graph
{
    // The graph presenter's layout and interactive progress (and the details pages) are shown
    // through ProgressPresenter.
    public class ProgressPresenterTests
    {
        /// <summary>
        /// ClickCancel raises CancelClick the way a user's click would.
        /// </summary>
        private sealed class View : IProgressView
        {
            public bool Visible { get; set; }
            public string ProgressLabelText { get; set; }
            public int? ProgressPosition { get; set; }
            public bool ProgressPending { get; set; }
            public bool AllowCancel { get; set; }
            public event EventHandler CalculateNowClick;
            public event EventHandler CancelClick;
            public void ClickCancel() => this.CancelClick?.Invoke(this, EventArgs.Empty);
        }

        [Fact]
        public void RunningOperationIsShownUntilItCompletesThenCompletedIsRaised()
        {
            var view = new View();
            var presenter = new ProgressPresenter(view, "Retrieving functions...");
            int completed = 0;
            presenter.Completed += (s, e) => completed++;
            var source = new TaskCompletionSource<bool>();

            // Assigning the operation shows the view at once with the presenter's label.
            presenter.ActiveOperation = new AsyncOp(source.Task);
            Assert.True(view.Visible);
            Assert.Equal("Retrieving functions...", view.ProgressLabelText);

            source.SetResult(true);
            // Completion is reported asynchronously, so the test waits up to five seconds instead
            // of asserting at once.
            Assert.True(SpinWait.SpinUntil(() => completed == 1, 5000));
            Assert.False(view.Visible);
            Assert.Null(presenter.ActiveOperation);
        }

        [Fact]
        public void CancelClickCancelsTheActiveOperationOnlyWhileCancelIsAllowed()
        {
            var view = new View();
            // Cancelling is disallowed before the operation starts, so the view begins without a
            // cancel button.
            var presenter = new ProgressPresenter(view, true) { AllowCancel = false };
            var op = AsyncOp.Execute(token =>
            {
                token.Start("Laying out", true);
                // The operation never ends on its own; only cancelling its token ends it.
                return Task.Delay(Timeout.Infinite, token.CancellationToken);
            });
            presenter.ActiveOperation = op;
            Assert.False(view.AllowCancel);

            // Allowing cancel while the operation runs must reach the view straight away.
            presenter.AllowCancel = true;
            Assert.True(view.AllowCancel);
            view.ClickCancel();
            Assert.True(op.Task.Wait(5000));
            Assert.True(op.IsCancelled);
        }

        [Fact]
        public void WithoutIncludeActiveARunningOperationIsNotShown()
        {
            var view = new View();
            // With includeActive false, an operation that is still running is never shown.
            var presenter = new ProgressPresenter(view, includeActive: false);

            presenter.ActiveOperation = new AsyncOp(new TaskCompletionSource<bool>().Task);

            Assert.False(view.Visible);
        }
    }
}
