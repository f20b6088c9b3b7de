/*
 * Drives a set of progress display controls: a positioned bar, a marquee bar, a legacy WinForms
 * bar, a message label and a link label, any of which may be absent. ShowProgress, IsBusy and the
 * determinate state set through Percent are kept as flags, and each real change to one of them
 * goes through UpdateVisibility, which decides which controls show. A clicked link is re-raised as
 * LinkActivated. ControlProgressPresenter also shows or hides an owning control together with the
 * progress display.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using D;

namespace App.Views
{
    internal class ProgressPresenter : ProgressView
    {
        private ProgressBarControl progressBar;
        private MarqueeProgressBarControl marqueeBar;
        private LabelControl messageLabel;
        private LinkLabel linkLabel;
        private ProgressBar legacyProgressBar;
        private bool isBusy;
        private bool showProgress;
        private bool isDeterminate;

        public event EventHandler LinkActivated;
        public event EventHandler Changed;

        /// <summary>
        /// The shorter constructors chain to the four-argument one with null for the controls they
        /// lack; none of them passes a marquee bar.
        /// </summary>
        public ProgressPresenter(ProgressBarControl progressBar)
            : this(progressBar, null, null, null)
        {
        }

        /// <summary>
        /// Only the legacy bar and the label are set, so no link is hooked up and UpdateVisibility
        /// always takes its branch without a link.
        /// </summary>
        public ProgressPresenter(ProgressBar progressBar, LabelControl messageLabel)
        {
            this.legacyProgressBar = progressBar;
            this.messageLabel = messageLabel;
            UpdateVisibility();
        }

        public ProgressPresenter(ProgressBarControl progressBar, LabelControl messageLabel)
            : this(progressBar, null, messageLabel, null)
        {
        }

        public ProgressPresenter(ProgressBarControl progressBar, LinkLabel linkLabel)
            : this(progressBar, null, null, linkLabel)
        {
        }

        public ProgressPresenter(ProgressBarControl progressBar, LabelControl messageLabel, LinkLabel linkLabel)
            : this(progressBar, null, messageLabel, linkLabel)
        {
        }

        /// <summary>
        /// The link handler is attached only when a link label exists. Visibility is applied at
        /// once, and since all three flags start false, every given control starts hidden.
        /// </summary>
        public ProgressPresenter(ProgressBarControl progressBar, MarqueeProgressBarControl marqueeBar, LabelControl messageLabel, LinkLabel linkLabel)
        {
            this.progressBar = progressBar;
            this.marqueeBar = marqueeBar;
            this.messageLabel = messageLabel;
            this.linkLabel = linkLabel;
            if (this.linkLabel != null)
            {
                this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel_LinkClicked);
            }
            UpdateVisibility();
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (LinkActivated != null)
            {
                LinkActivated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With a link label, busy mode shows only the link and hides every bar. Without one, the
        /// busy state has no effect and only the determinate choice picks the bar. The legacy bar,
        /// like the positioned bar, shows only in determinate mode.
        /// </summary>
        private void UpdateVisibility()
        {
            if (linkLabel != null)
            {
                if (progressBar != null)
                {
                    progressBar.Visible = showProgress && !isBusy && isDeterminate;
                }
                if (marqueeBar != null)
                {
                    marqueeBar.Visible = showProgress && !isBusy && !isDeterminate;
                }
                if (legacyProgressBar != null)
                {
                    legacyProgressBar.Visible = showProgress && !isBusy && isDeterminate;
                }
                linkLabel.Visible = showProgress && isBusy;
            }
            else
            {
                if (progressBar != null)
                {
                    progressBar.Visible = showProgress && isDeterminate;
                }
                if (marqueeBar != null)
                {
                    marqueeBar.Visible = showProgress && !isDeterminate;
                }
                if (legacyProgressBar != null)
                {
                    legacyProgressBar.Visible = showProgress && isDeterminate;
                }
            }
            if (messageLabel != null)
            {
                messageLabel.Visible = showProgress;
            }
        }

        public virtual bool ShowProgress
        {
            get { return showProgress; }
            set
            {
                if (showProgress != value)
                {
                    showProgress = value;
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Without a label the getter returns an empty string and the setter does nothing.
        /// </summary>
        public string Message
        {
            get
            {
                if (messageLabel == null)
                {
                    return "";
                }
                return messageLabel.Text;
            }
            set
            {
                if (messageLabel != null)
                {
                    messageLabel.Text = value;
                }
            }
        }

        /// <summary>
        /// Reads null while indeterminate or when there is no positioned bar, so a presenter with
        /// only the legacy bar always reads null.
        /// </summary>
        public int? Percent
        {
            get
            {
                if (!isDeterminate || progressBar == null)
                {
                    return null;
                }
                return progressBar.Position;
            }
            // A value sets both bars and switches to determinate mode; null sets both bars to 0
            // and switches to indeterminate. Example: Percent = 40 sets the position to 40 and, if
            // the mode was indeterminate and progress is shown, swaps the marquee for the
            // positioned bar. Visibility is recomputed only when the mode changes.
            set
            {
                bool determinate = value.HasValue;
                if (progressBar != null)
                {
                    progressBar.Position = value ?? 0;
                }
                if (legacyProgressBar != null)
                {
                    legacyProgressBar.Value = value ?? 0;
                }
                if (determinate != isDeterminate)
                {
                    isDeterminate = determinate;
                    UpdateVisibility();
                }
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Cancelling is never offered, and assignments are ignored.
        /// </summary>
        public bool CanCancel
        {
            get { return false; }
            set { }
        }
    }

    /// <summary>
    /// Adds an owning control whose visibility follows every ShowProgress assignment.
    /// </summary>
    internal sealed class ControlProgressPresenter : ProgressPresenter
    {
        private Control ownerControl;

        /// <summary>
        /// The ProgressControls instance itself serves as the owner control.
        /// </summary>
        public ControlProgressPresenter(ProgressControls controls)
            : base(controls.ProgressBar, controls.MessageLabel)
        {
            ownerControl = controls;
        }

        public ControlProgressPresenter(Control ownerControl, ProgressBarControl progressBar)
            : base(progressBar)
        {
            this.ownerControl = ownerControl;
        }

        public ControlProgressPresenter(Control ownerControl, ProgressBarControl progressBar, LabelControl messageLabel, LinkLabel linkLabel)
            : base(progressBar, messageLabel, linkLabel)
        {
            this.ownerControl = ownerControl;
        }

        /// <summary>
        /// The owner is shown or hidden before the base flag is updated, on every assignment, even
        /// when the base flag is unchanged. Only the setter is overridden; the getter is inherited.
        /// </summary>
        public override bool ShowProgress
        {
            set
            {
                if (ownerControl != null)
                {
                    ownerControl.Visible = value;
                }
                base.ShowProgress = value;
            }
        }
    }
}
