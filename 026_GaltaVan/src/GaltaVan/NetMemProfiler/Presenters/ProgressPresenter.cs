using System;
using System.Collections.Generic;

using GaltaVan.Diagnostics;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Shows the progress of the active asynchronous operations in a progress view: the view is
    /// visible while an operation is pending (or, with includeActive, running), its cancel button
    /// cancels the operations and its "calculate now" link moves pending operations to the front.
    /// </summary>
    public class ProgressPresenter
    {
        private readonly IProgressView view;
        private readonly string defaultText;
        private readonly bool includeActive;
        private readonly WaitBehavior waitBehavior;
        private readonly List<AsyncOp> activeOperations = new List<AsyncOp>();
        private bool allowCancel = true;

        /// <summary>
        /// Raised when the last active operation has completed.
        /// </summary>
        public event EventHandler Completed;

        public ProgressPresenter(IProgressView view, string defaultText)
            : this(view, WaitBehavior.Default, true, defaultText)
        {
        }

        public ProgressPresenter(IProgressView view, bool includeActive = true)
            : this(view, WaitBehavior.Default, includeActive, null)
        {
        }

        public ProgressPresenter(IProgressView view, WaitBehavior waitBehavior, bool includeActive)
            : this(view, waitBehavior, includeActive, null)
        {
        }

        /// <summary>
        /// The view is required. UpdateView runs at once, so with no operations the view starts
        /// hidden with the default text.
        /// </summary>
        private ProgressPresenter(IProgressView view, WaitBehavior waitBehavior, bool includeActive, string defaultText)
        {
            this.view = view ?? throw new ArgumentNullException(nameof(view));
            this.waitBehavior = waitBehavior;
            this.includeActive = includeActive;
            this.defaultText = defaultText;
            this.view.CancelClick += this.View_CancelClick;
            this.view.CalculateNowClick += this.View_CalculateNowClick;
            this.UpdateView();
        }

        public ILogger Logger { get; set; }

        public bool AllowCancel
        {
            get { return this.allowCancel; }
            set
            {
                this.allowCancel = value;
                this.UpdateView();
            }
        }

        /// <summary>
        /// The first active operation; setting it replaces all active operations (null clears them).
        /// </summary>
        public AsyncOp ActiveOperation
        {
            get { return this.activeOperations.Count > 0 ? this.activeOperations[0] : null; }
            set
            {
                // A copy is iterated because Detach removes from the list.
                foreach (AsyncOp op in this.activeOperations.ToArray())
                    this.Detach(op);
                if (value != null)
                    this.AddActiveOperations(new[] { value });
                else
                    this.UpdateView();
            }
        }

        public void AddActiveOperations(IEnumerable<AsyncOp> operations)
        {
            foreach (AsyncOp op in operations)
            {
                // Null and duplicate entries are skipped, so each operation is subscribed once.
                if (op == null || this.activeOperations.Contains(op))
                    continue;
                this.activeOperations.Add(op);
                op.ProgressChanged += this.Op_ProgressChanged;
                op.PendingChanged += this.Op_PendingChanged;
                op.Completed += this.Op_Completed;
            }
            this.UpdateView();
            // An operation that has already completed raises no Completed event.
            foreach (AsyncOp op in this.activeOperations.ToArray())
            {
                if (op.IsCompleted)
                    this.OnOperationCompleted(op);
            }
        }

        private void Detach(AsyncOp op)
        {
            op.ProgressChanged -= this.Op_ProgressChanged;
            op.PendingChanged -= this.Op_PendingChanged;
            op.Completed -= this.Op_Completed;
            this.activeOperations.Remove(op);
        }

        private void Op_ProgressChanged(object source, OpProgressChangedEventArgs e)
        {
            this.UpdateView();
        }

        private void Op_PendingChanged(object sender, EventArgs e)
        {
            this.UpdateView();
        }

        private void Op_Completed(object source, OperationCompletedEventArgs e)
        {
            this.OnOperationCompleted(e.Operation);
        }

        private void OnOperationCompleted(AsyncOp op)
        {
            // Ignores operations already detached, so the same completion seen twice raises
            // Completed only once.
            if (!this.activeOperations.Contains(op))
                return;
            // Cancelled operations are not logged as failures.
            if (op.Error != null && !op.IsCancelled)
                this.Logger?.Error("Operation failed", op.Error);
            this.Detach(op);
            this.UpdateView();
            // Completed is raised each time the list becomes empty.
            if (this.activeOperations.Count == 0)
                this.Completed?.Invoke(this, EventArgs.Empty);
        }

        private void View_CancelClick(object sender, EventArgs e)
        {
            foreach (AsyncOp op in this.activeOperations.ToArray())
                op.Cancel();
        }

        private void View_CalculateNowClick(object sender, EventArgs e)
        {
            foreach (AsyncOp op in this.activeOperations.ToArray())
                op.Prioritize();
        }

        private void UpdateView()
        {
            // A pending operation is shown first. Otherwise, with includeActive, the first active
            // operation is shown.
            AsyncOp pendingOp = this.activeOperations.Find(op => op.IsPending);
            AsyncOp shownOp = pendingOp ?? (this.includeActive ? this.ActiveOperation : null);

            this.view.Visible = shownOp != null;
            this.view.ProgressPending = pendingOp != null;
            if (shownOp == null)
            {
                this.view.ProgressLabelText = this.defaultText;
                this.view.ProgressPosition = null;
                this.view.AllowCancel = false;
                return;
            }

            // The innermost step's message is shown; without one the default text.
            OpProgress progress = shownOp.GetProgress();
            OpProgress step = progress;
            // Descends only while the child has a non-empty message; the outermost message is used
            // when no child has one.
            while (step?.ChildProgress != null && !string.IsNullOrEmpty(step.ChildProgress.Message))
                step = step.ChildProgress;
            this.view.ProgressLabelText = string.IsNullOrEmpty(step?.Message) ? this.defaultText : step.Message;
            // The position comes from the outermost progress, not from the step whose message is
            // shown, and only when its progress type is Known.
            this.view.ProgressPosition = progress != null && progress.ProgressType == ProgressType.Known ? progress.ProgressPercentage : null;
            // Cancel needs AllowCancel, and then either the AlwaysEnableCancel flag, no progress
            // at all, or progress that allows cancelling.
            this.view.AllowCancel = this.allowCancel
                && ((this.waitBehavior & WaitBehavior.AlwaysEnableCancel) != 0 || progress == null || progress.AllowCancel);
        }
    }
}
