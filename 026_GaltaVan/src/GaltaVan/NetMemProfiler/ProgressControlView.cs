/*
 * Drives a set of optional progress widgets through the IProgressControlView properties. Each
 * setter stores its flag and, when the value changes, calls UpdateVisible. UpdateVisible chooses
 * among the DevExpress bar, the marquee bar, the WinForms ProgressBar and the cancel link using
 * three flags: visible, marqueeInProgress and determinate. ProgressValue sets determinate: a
 * number selects the position bars and null selects the marquee bar. BrowserProgressView also
 * shows or hides a whole page together with the widgets.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Presenters;

using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler
{
    internal class ProgressControlView : IProgressControlView
    {
        #region IProgressControlView Members

        /// <summary>
        /// Raised only by a click on the cancel link, so it never fires on a view built without
        /// one.
        /// </summary>
        public event EventHandler Cancel;

        public event EventHandler CancellableChanged;

        #endregion



        /// <summary>
        /// The DevExpress bar overloads all go through the four-argument constructor, passing null
        /// for the widgets they lack.
        /// </summary>
        public ProgressControlView(ProgressBarControl progressBar)
            :this(progressBar, null, null, null)
        {
        }

        /// <summary>
        /// The only overload for the WinForms ProgressBar. It attaches no cancel link, and
        /// ProgressValue reads back null because only the DevExpress bar is read.
        /// </summary>
        public ProgressControlView(ProgressBar progressBar, LabelControl labelControl)
        {
            this.progressBar = progressBar;
            this.labelControl = labelControl;
            UpdateVisible();
        }

        public ProgressControlView(ProgressBarControl progressBar, LabelControl labelControl)
            : this(progressBar, null, labelControl, null)
        {
        }

        public ProgressControlView(ProgressBarControl progressBar, LinkLabel cancelLink)
            : this(progressBar, null, null, cancelLink)
        {
        }

        public ProgressControlView(ProgressBarControl progressBar, LabelControl labelControl, LinkLabel cancelLink)
            : this(progressBar, null, labelControl, cancelLink)
        {
        }

        public ProgressControlView(ProgressBarControl progressBar, MarqueeProgressBarControl marqueeProgressBar,
            LabelControl labelControl, LinkLabel cancelLink)
        {
            this.progressBarControl = progressBar;
            this.marqueeProgressBarControl = marqueeProgressBar;
            this.labelControl = labelControl;
            this.cancelLink = cancelLink;

            if (this.cancelLink != null)
                this.cancelLink.LinkClicked += new LinkLabelLinkClickedEventHandler(cancelLink_LinkClicked);

            // Both visible and determinate start false, so this first call hides every widget.
            UpdateVisible();
        }

        void cancelLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (Cancel != null)
                Cancel(this, EventArgs.Empty);
        }

        void UpdateVisible()
        {
            // With a cancel link, an active marquee hides all bars and shows the link instead, and
            // the link shows only then. Example: visible true, marquee false and a value set shows
            // both position bars and hides the marquee bar and the link.
            if (cancelLink != null)
            {

                if (progressBarControl != null)
                {
                    progressBarControl.Visible = visible && !marqueeInProgress && determinate;
                }
                if (marqueeProgressBarControl != null)
                {
                    marqueeProgressBarControl.Visible = visible && !marqueeInProgress && !determinate;
                }
                if (progressBar != null)
                {
                    progressBar.Visible = visible && !marqueeInProgress && determinate;
                }
                cancelLink.Visible = visible && marqueeInProgress;

            }
            else
            {

                // Without a cancel link the marquee flag is ignored, and determinate alone picks
                // between the position bars and the marquee bar.
                if (progressBarControl != null)
                {
                    progressBarControl.Visible = visible && determinate;
                }
                if (marqueeProgressBarControl != null)
                {
                    marqueeProgressBarControl.Visible = visible && !determinate;
                }
                if (progressBar != null)
                {
                    progressBar.Visible = visible && determinate;
                }
            }

            // The label follows visible alone in both branches.
            if (labelControl != null)
                labelControl.Visible = visible;
        }

        public virtual bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    UpdateVisible();
                }
            }
        }

        bool visible;


        /// <summary>
        /// Reads back an empty string and drops writes when no label exists.
        /// </summary>
        public string Text
        {
            get
            {
                if (labelControl == null)
                    return "";
                return labelControl.Text;
            }
            set
            {
                if (labelControl != null)
                    labelControl.Text = value;
            }
        }

        public int? ProgressValue
        {
            get
            {
                // Null while indeterminate or when no DevExpress bar exists; the WinForms bar is
                // never read.
                if (!determinate || progressBarControl == null)
                    return null;
                return progressBarControl.Position;
            }
            set
            {
                bool hasValue = value.HasValue;

                // Both bars receive the value, or 0 for null. Visibility is redrawn only when the
                // switch between having a value and having none flips determinate; for example,
                // setting 40 after null shows the position bars at 40.
                if (progressBarControl != null)
                    progressBarControl.Position = value.HasValue ? value.GetValueOrDefault() : 0;
                if (progressBar != null)
                    progressBar.Value = value.HasValue ? value.GetValueOrDefault() : 0;


                if (hasValue != determinate)
                {
                    determinate = hasValue;
                    UpdateVisible();
                }

            }
        }

        /// <summary>
        /// Toggles marqueeInProgress, which affects visibility only when a cancel link exists.
        /// </summary>
        public bool MarqueeVisible
        {
            get { return marqueeInProgress; }
            set
            {
                if (marqueeInProgress != value)
                {
                    marqueeInProgress = value;
                    UpdateVisible();
                }
            }
        }

        bool marqueeInProgress;

        /// <summary>
        /// Always reports false and ignores assignments.
        /// </summary>
        public bool Cancellable
        {
            get { return false; }
            set { }
        }

        readonly LabelControl labelControl;
        readonly ProgressBarControl progressBarControl;
        readonly MarqueeProgressBarControl marqueeProgressBarControl;

        readonly LinkLabel cancelLink;

        readonly ProgressBar progressBar;

        bool determinate;
    }


    /// <summary>
    /// Also toggles a page control through Visible. Construction leaves the page alone, because the
    /// base constructors call UpdateVisible rather than the overridable setter.
    /// </summary>
    internal sealed class BrowserProgressView : ProgressControlView
    {
        readonly Control browserPage;

        public BrowserProgressView(BrowserProgressPanel progressPanel)
            : base(progressPanel.ProgressBar, progressPanel.ProgressLabel)
        {
            this.browserPage = progressPanel;
        }

        public BrowserProgressView(Control browserPage, ProgressBarControl progressBar)
            : base(progressBar)
        {
            this.browserPage = browserPage;
        }

        public BrowserProgressView(Control browserPage, ProgressBarControl progressBar, LabelControl labelControl, LinkLabel cancelLink)
            : base(progressBar, labelControl, cancelLink)
        {
            this.browserPage = browserPage;
        }

        /// <summary>
        /// Only the setter is overridden, so the getter still returns the base flag. The page is
        /// switched before the widgets.
        /// </summary>
        public override bool Visible
        {
            set
            {
                if (browserPage != null)
                    browserPage.Visible = value;
                base.Visible = value;
            }
        }
    }
}
