namespace GaltaVan.NetMemProfiler.ViewModels
{
    using System;
    using GaltaVan.ComponentModel;
    using GaltaVan.NetMemProfiler.Presenters;

    /// <summary>
    /// Progress shown inside a view: the progress presenter drives it as an IProgressView, and the
    /// bound progress control shows it.
    /// </summary>
    public class ProgressViewModel : ObservableBase, IProgressView
    {
        private bool visible;
        private string progressLabelText;
        private int? progressPosition;
        private bool progressPending;
        private bool allowCancel;
        /// <summary>
        /// Every setter below notifies only on a real change, so a presenter can push the same
        /// value repeatedly without refreshing the view.
        /// </summary>
        private bool hasProgress;

        public event EventHandler CalculateNowClick;

        public event EventHandler CancelClick;

        public bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    RaisePropertyChanged(nameof(Visible));
                }
            }
        }

        /// <summary>
        /// True while there is progress to show.
        /// </summary>
        public bool HasProgress
        {
            get { return this.hasProgress; }
            set
            {
                if (this.hasProgress != value)
                {
                    this.hasProgress = value;
                    RaisePropertyChanged(nameof(HasProgress));
                }
            }
        }

        public string ProgressLabelText
        {
            get { return this.progressLabelText; }
            set
            {
                // String comparison is by value, so identical text assigned again raises nothing.
                if (this.progressLabelText != value)
                {
                    this.progressLabelText = value;
                    RaisePropertyChanged(nameof(ProgressLabelText));
                }
            }
        }

        /// <summary>
        /// Nullable, and null is passed to the binding like any other value.
        /// </summary>
        public int? ProgressPosition
        {
            get { return this.progressPosition; }
            set
            {
                if (this.progressPosition != value)
                {
                    this.progressPosition = value;
                    RaisePropertyChanged(nameof(ProgressPosition));
                }
            }
        }

        public bool ProgressPending
        {
            get { return this.progressPending; }
            set
            {
                if (this.progressPending != value)
                {
                    this.progressPending = value;
                    RaisePropertyChanged(nameof(ProgressPending));
                }
            }
        }

        public bool AllowCancel
        {
            get { return this.allowCancel; }
            set
            {
                if (this.allowCancel != value)
                {
                    this.allowCancel = value;
                    RaisePropertyChanged(nameof(AllowCancel));
                }
            }
        }

        /// <summary>
        /// The view's cancel button; only passed on while cancelling is allowed.
        /// </summary>
        public void Cancel()
        {
            // While cancelling isn't allowed the click is swallowed: no CancelClick is raised, so
            // the presenter never sees a cancel request.
            if (this.AllowCancel)
            {
                // With no subscriber this does nothing.
                this.CancelClick?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The view's "calculate now" link.
        /// </summary>
        public void CalculateNow()
        {
            // Unlike Cancel, this is raised in every state.
            this.CalculateNowClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
