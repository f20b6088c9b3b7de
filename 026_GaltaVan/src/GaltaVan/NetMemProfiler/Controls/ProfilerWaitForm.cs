/*
 * A wait dialog that tracks one AsyncOp and closes itself when that operation completes. The
 * constructor stores the operation and an optional event. OnLoad sets the event, shows the current
 * progress, registers a completion callback, and starts a 100 ms timer that polls GetProgress into
 * UpdateProgress. The completion callback stops the timer, sets m_completed and sets DialogResult,
 * which ends a dialog shown with ShowDialog. OnClosing rejects every close until m_completed is
 * true, so the cancel button can only ask the operation to cancel.
 */
namespace GaltaVan.NetMemProfiler.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using DevExpress.Mvvm;
    using GaltaVan.Diagnostics;
    using GaltaVan.Threading;

    /// <summary>
    /// A form used for displaying a wait form, including a cancel button.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This form is mainly used by <see cref="ProfilerWaitFormAsyncOpWaiter"/>.
    /// </para>
    /// </remarks>
    class ProfilerWaitForm : BaseForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Panel mainProgressPanel;
        private DevExpress.XtraEditors.PanelControl fullProgressPanel;
        private DevExpress.XtraEditors.LabelControl messageLabel;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.PanelControl stepProgressPanel;

        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ProfilerWaitForm");

        AsyncOp m_asyncOp;

        System.Threading.ManualResetEvent m_continueEvent;

        bool m_cancelClicked;
        private ProgressBar fullMarqueeProgressControl;
        private ProgressBar stepProgressBar;
        bool m_allowCancel;

        bool m_completed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilerWaitForm"/> class.
        /// </summary>
        /// <param name="asyncOp">The <see cref="AsyncOp"/> to monitor.</param>
        /// <param name="continueEvent">An event that is set when the form is loaded, or <c>null</c>.</param>
        /// <remarks>
        /// <para>
        /// This form will automatically close when the <paramref name="asyncOp"/> completes.
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentException">If <paramref name="asyncOp"/> is <c>null</c>.</exception>
        internal ProfilerWaitForm(AsyncOp asyncOp, System.Threading.ManualResetEvent continueEvent)
        {
            // The check runs before InitializeComponent, so no controls are created for a null
            // operation.
            if (asyncOp == null)
                throw new ArgumentException("asyncOp cannot be null", "asyncWorker");

            this.InitializeComponent();

            this.m_asyncOp = asyncOp;
            m_continueEvent = continueEvent;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The event is set once the form is loading, so a thread blocked on it can continue
            // while the dialog is up.
            if (m_continueEvent != null)
                m_continueEvent.Set();

            // The current progress is shown immediately rather than waiting for the first timer
            // tick.
            this.UpdateProgress(this.m_asyncOp.CurrentProgress);
            // If the completion callback has already set m_completed by the time of the check
            // below, the timer is left off.
            this.m_asyncOp.GetResult(asyncOp_Completed);

            // Need to set timer enabled *after* updating progress etc - otherwise the wait form will not be closed sometimes
            if (!this.m_completed)
                this.timer.Enabled = true;

            // m_allowCancel changes only through the AllowCancel setter and starts false, so by
            // default the close box is hidden.
            this.ControlBox = this.m_allowCancel;
        }

        /// <summary>
        /// m_completed is set before DialogResult because setting DialogResult on a modal form
        /// starts a close, which OnClosing would cancel while m_completed is false.
        /// </summary>
        private void asyncOp_Completed(AsyncResult res)
        {
            this.timer.Enabled = false;
            this.m_completed = true;
            this.DialogResult = DialogResult.OK;
        }


        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.BringToFront();
        }

        /// <summary>
        /// Gets or sets the message displayed by the wait form.
        /// </summary>
        public string Message
        {
            // UpdateProgress overwrites or hides this label whenever child progress is reported,
            // so a value set here may not last.
            get { return messageLabel.Text; }
            set { messageLabel.Text = value; }
        }

        public bool AllowCancel
        {
            // The getter reads the button rather than m_allowCancel, and UpdateProgress also sets
            // the button from progress.AllowCancel, so the two can differ.
            get { return cancelButton.Enabled; }
            set
            {
                // The setter does nothing unless the value differs from the stored flag.
                if (value != m_allowCancel)
                {
                    m_allowCancel = value;
                    cancelButton.Enabled = value;
                    ControlBox = value;
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Every close request, whether from the close box or from setting DialogResult, is
            // refused until the completion callback has run.
            if (!m_completed)
                e.Cancel = true;
        }

        #region Disposable Pattern Implementation
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components owns the timer, so disposing it also stops further ticks.
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.mainProgressPanel = new System.Windows.Forms.Panel();
            this.stepProgressPanel = new DevExpress.XtraEditors.PanelControl();
            this.stepProgressBar = new System.Windows.Forms.ProgressBar();
            this.messageLabel = new DevExpress.XtraEditors.LabelControl();
            this.fullProgressPanel = new DevExpress.XtraEditors.PanelControl();
            this.fullMarqueeProgressControl = new System.Windows.Forms.ProgressBar();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.mainProgressPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stepProgressPanel)).BeginInit();
            this.stepProgressPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fullProgressPanel)).BeginInit();
            this.fullProgressPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Enabled = false;
            this.timer.Interval = 100;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // mainProgressPanel
            // 
            this.mainProgressPanel.Controls.Add(this.stepProgressPanel);
            this.mainProgressPanel.Controls.Add(this.messageLabel);
            this.mainProgressPanel.Controls.Add(this.fullProgressPanel);
            this.mainProgressPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.mainProgressPanel.Location = new System.Drawing.Point(0, 0);
            this.mainProgressPanel.Name = "mainProgressPanel";
            this.mainProgressPanel.Padding = new System.Windows.Forms.Padding(16, 16, 16, 0);
            this.mainProgressPanel.Size = new System.Drawing.Size(310, 104);
            this.mainProgressPanel.TabIndex = 7;
            // 
            // stepProgressPanel
            // 
            this.stepProgressPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.stepProgressPanel.Controls.Add(this.stepProgressBar);
            this.stepProgressPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.stepProgressPanel.Location = new System.Drawing.Point(16, 70);
            this.stepProgressPanel.Name = "stepProgressPanel";
            this.stepProgressPanel.Size = new System.Drawing.Size(278, 33);
            this.stepProgressPanel.TabIndex = 5;
            // 
            // stepProgressBar
            // 
            this.stepProgressBar.Location = new System.Drawing.Point(0, 8);
            this.stepProgressBar.MarqueeAnimationSpeed = 75;
            this.stepProgressBar.Name = "stepProgressBar";
            this.stepProgressBar.Size = new System.Drawing.Size(276, 18);
            this.stepProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.stepProgressBar.TabIndex = 5;
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.messageLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.messageLabel.Location = new System.Drawing.Point(16, 57);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(278, 13);
            this.messageLabel.TabIndex = 4;
            this.messageLabel.Text = "Reporting instances...";
            // 
            // fullProgressPanel
            // 
            this.fullProgressPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.fullProgressPanel.Controls.Add(this.fullMarqueeProgressControl);
            this.fullProgressPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.fullProgressPanel.Location = new System.Drawing.Point(16, 16);
            this.fullProgressPanel.Name = "fullProgressPanel";
            this.fullProgressPanel.Size = new System.Drawing.Size(278, 41);
            this.fullProgressPanel.TabIndex = 3;
            // 
            // fullMarqueeProgressControl
            // 
            this.fullMarqueeProgressControl.Location = new System.Drawing.Point(0, 8);
            this.fullMarqueeProgressControl.MarqueeAnimationSpeed = 75;
            this.fullMarqueeProgressControl.Name = "fullMarqueeProgressControl";
            this.fullMarqueeProgressControl.Size = new System.Drawing.Size(276, 24);
            this.fullMarqueeProgressControl.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.fullMarqueeProgressControl.TabIndex = 4;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.cancelButton.Enabled = false;
            this.cancelButton.Location = new System.Drawing.Point(118, 112);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 8;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // ProfilerWaitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(310, 142);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.mainProgressPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.UltraFlat;
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.LookAndFeel.UseWindowsXPTheme = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProfilerWaitForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Please wait...";
            this.mainProgressPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stepProgressPanel)).EndInit();
            this.stepProgressPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fullProgressPanel)).EndInit();
            this.fullProgressPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Builds the title from the top-level message, for example "Loading" gives "Loading,
        /// please wait...". It sets the main bar from the percentage and drives the message label
        /// and step bar from ChildProgress. A null progress resets the form to the plain marquee
        /// state.
        /// </summary>
        private void UpdateProgress(OpProgress progress)
        {
            // Don't update the progress unless the window has been created...
            if (!IsHandleCreated)
                return;

            if (progress != null)
            {
                if (!string.IsNullOrEmpty(progress.Message))
                    Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}, please wait...", progress.Message);
                else
                    Text = "Please wait...";

                // After a cancel click the button stays disabled, showing "Cancelling...",
                // whatever the progress reports.
                if (!m_cancelClicked)
                    cancelButton.Enabled = progress.AllowCancel;

                if (progress.ProgressPercentage != null)
                {
                    this.fullMarqueeProgressControl.Style = ProgressBarStyle.Continuous;
                    // ProgressBar.Value must lie within the bar's Minimum to Maximum range, which
                    // InitializeComponent leaves at the default of 0 to 100.
                    this.fullMarqueeProgressControl.Value = progress.ProgressPercentage.Value;
                }
                else
                {
                    this.fullMarqueeProgressControl.Style = ProgressBarStyle.Marquee;
                }

                OpProgress childProgress = progress.ChildProgress;
                if (childProgress != null)
                {
                    if (!string.IsNullOrEmpty(childProgress.Message))
                    {
                        this.messageLabel.Text = childProgress.Message;
                        this.messageLabel.Visible = true;
                    }
                    else
                    {
                        // An empty child message hides the label but still shows the step bar.
                        this.messageLabel.Visible = false;
                    }
                    if (childProgress.ProgressPercentage != null)
                    {
                        this.stepProgressBar.Style = ProgressBarStyle.Continuous;
                        this.stepProgressBar.Value = childProgress.ProgressPercentage.Value;
                    }
                    else
                    {
                        this.stepProgressBar.Style = ProgressBarStyle.Marquee;
                    }
                    this.stepProgressPanel.Visible = true;
                }
                else
                {
                    this.messageLabel.Visible = false;
                    this.stepProgressPanel.Visible = false;
                }
            }
            else
            {
                Text = "Please wait...";
                fullMarqueeProgressControl.Style = ProgressBarStyle.Marquee;
                messageLabel.Visible = false;
                stepProgressPanel.Visible = false;
            }

            // Polling continues until the operation completes; the completion callback stops the
            // timer, and progress updates never stop it.
            this.timer.Enabled = this.timer.Enabled && !this.m_completed;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // This only requests cancellation; the form stays open until the operation reports
            // completion.
            this.m_asyncOp.Cancel();
            this.m_cancelClicked = true;
            this.cancelButton.Enabled = false;
            this.cancelButton.Text = "Cancelling...";
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Polling skips operations that already report completion; the completion callback is
            // what stops the timer.
            if (this.m_asyncOp != null && !this.m_asyncOp.IsCompleted)
            {
                this.UpdateProgress(this.m_asyncOp.GetProgress());
            }
        }
    }
}
