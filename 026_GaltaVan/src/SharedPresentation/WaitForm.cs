/*
 * Progress dialog bound to one AsyncOp. The constructor subscribes to progress changes. OnLoad
 * signals the ready event, draws the current progress and subscribes to completion. UpdateDialog
 * maps each ProfilerProgress onto the title, label and two progress bars according to its
 * ProgressType, and a 250 ms timer polls again while the type is TaskDescriptionAndPercentage.
 * Closing is refused until the Completed handler sets completed and DialogResult, which ends
 * ShowDialog.
 */
#pragma warning disable 1591

namespace SharedPresentation
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using GaltaVan.Diagnostics;
    using GaltaVan.Threading;

    internal sealed class WaitForm : ProgressFormBase
    {
        private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ProfilerWaitForm");

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private Panel panel1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private ProgressBar overallProgressBar;
        private DevExpress.XtraEditors.LabelControl workDescriptionLabel;
        private DevExpress.XtraEditors.SimpleButton button1;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private ProgressBar stepProgressBar;
        private AsyncOp asyncOp;
        /// <summary>
        /// Set once Cancel is clicked, after which later progress updates can no longer re-enable
        /// the button.
        /// </summary>
        private bool canceled;
        private System.Threading.ManualResetEvent readyEvent;
        /// <summary>
        /// Holds the last CancelEnabled value so that OnLoad can apply it to ControlBox.
        /// </summary>
        private bool allowCancel;
        /// <summary>
        /// Gates OnClosing: until the operation reports completion, every close attempt, including
        /// the title-bar close box, is cancelled.
        /// </summary>
        private bool completed;

        internal WaitForm(AsyncOp asyncOp, System.Threading.ManualResetEvent readyEvent)
        {
            if (asyncOp == null)
                throw new ArgumentException("asyncOp cannot be null", "asyncWorker");

            InitializeComponent();

            this.asyncOp = asyncOp;
            this.readyEvent = readyEvent;

            // Progress raised before the handle exists is dropped by UpdateDialog, but OnLoad
            // redraws from CurrentProgress, so nothing is lost.
            asyncOp.ProgressChanged += new ProfilerProgressChangedEventHandler(asyncOp_ProgressChanged);
            ProfilerProgress progress = asyncOp.CurrentProgress;
        }

        protected override void OnLoad(EventArgs e)
        {

            var dummy = base.Owner;
            base.OnLoad(e);
            var dummy2 = base.Owner;

            if (readyEvent != null)
            {
                // Signalled during load, so a thread waiting on it knows the dialog is already on
                // screen.
                this.readyEvent.Set();
            }

            UpdateDialog(this.asyncOp.CurrentProgress);
            asyncOp.Completed += new OperationCompletedEventHandler(asyncOp_Completed);

            // CancelEnabled only touches ControlBox when its value changes, so a setting made
            // before load is applied here.
            base.ControlBox = allowCancel;
        }

        private void asyncOp_Completed(object sender, OperationCompletedEventArgs e)
        {
            this.completed = true;
            // completed is set first so that the close caused by setting DialogResult on a modal
            // form gets past OnClosing.
            base.DialogResult = DialogResult.OK;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            base.BringToFront();
        }

        public string StatusText
        {
            get { return this.workDescriptionLabel.Text; }
            set
            {
                this.workDescriptionLabel.Text = value;
                // Update repaints the label at once, so the new text shows even if messages are
                // not being pumped right away.
                this.workDescriptionLabel.Update();
            }
        }

        public bool CancelEnabled
        {
            get { return this.button1.Enabled; }
            set
            {
                if (value != allowCancel)
                {
                    this.allowCancel = value;
                    this.button1.Enabled = value;
                    base.ControlBox = value;
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // e.Cancel is left as set by base code once the operation has completed.
            if (completed == false)
                e.Cancel = true;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.stepProgressBar = new System.Windows.Forms.ProgressBar();
            this.workDescriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.overallProgressBar = new System.Windows.Forms.ProgressBar();
            this.button1 = new DevExpress.XtraEditors.SimpleButton();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = false;
            this.timer1.Interval = 250;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panelControl2);
            this.panel1.Controls.Add(this.workDescriptionLabel);
            this.panel1.Controls.Add(this.panelControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(16, 16, 16, 0);
            this.panel1.Size = new System.Drawing.Size(310, 104);
            this.panel1.TabIndex = 7;
            // 
            // panelControl2
            // 
            this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl2.Controls.Add(this.stepProgressBar);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl2.Location = new System.Drawing.Point(16, 70);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(278, 33);
            this.panelControl2.TabIndex = 5;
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
            // workDescriptionLabel
            // 
            this.workDescriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.workDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.workDescriptionLabel.Location = new System.Drawing.Point(16, 57);
            this.workDescriptionLabel.Name = "workDescriptionLabel";
            this.workDescriptionLabel.Size = new System.Drawing.Size(278, 13);
            this.workDescriptionLabel.TabIndex = 4;
            this.workDescriptionLabel.Text = "Reporting instances...";
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.overallProgressBar);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(16, 16);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(278, 41);
            this.panelControl1.TabIndex = 3;
            // 
            // overallProgressBar
            // 
            this.overallProgressBar.Location = new System.Drawing.Point(0, 8);
            this.overallProgressBar.MarqueeAnimationSpeed = 75;
            this.overallProgressBar.Name = "overallProgressBar";
            this.overallProgressBar.Size = new System.Drawing.Size(276, 24);
            this.overallProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.overallProgressBar.TabIndex = 4;
            // 
            // button1
            // 
            this.button1.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.button1.Enabled = false;
            this.button1.Location = new System.Drawing.Point(118, 112);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // WaitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(310, 142);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.LookAndFeel.UseWindowsXPTheme = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Please wait...";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private void UpdateDialog(ProfilerProgress progress)
        {
            // Progress events can arrive before the form has a handle; in that case OnLoad does
            // the first draw.
            if (!this.IsHandleCreated)
                return;

            if (progress != null)
            {
                this.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "{0}, please wait...", progress.WorkDescription);

                // After a cancel request, AllowCancel from later progress must not turn the button
                // back on.
                if (!canceled)
                    this.button1.Enabled = progress.AllowCancel;

                switch (progress.ProgressType)
                {
                    case GaltaVan.Threading.ProgressType.TaskDescriptionOnly:
                        this.overallProgressBar.Style = ProgressBarStyle.Marquee;
                        panelControl2.Visible = false;

                        if (progress.StepDescription.Length > 0)
                        {
                            this.workDescriptionLabel.Text = progress.StepDescription;
                            this.workDescriptionLabel.Visible = true;
                        }
                        else
                            this.workDescriptionLabel.Visible = false;

                        break;
                    case GaltaVan.Threading.ProgressType.TaskDescriptionAndPercentage:
                        this.overallProgressBar.Style = ProgressBarStyle.Continuous;
                        if (progress.StepDescription.Length > 0)
                        {
                            this.stepProgressBar.Visible = true;
                            panelControl2.Visible = true;

                            // In this mode the step bar only animates; only
                            // StepOfStepsAndPercentage gives it a value.
                            this.stepProgressBar.Style = ProgressBarStyle.Marquee;
                            this.workDescriptionLabel.Text = progress.StepDescription;
                            this.workDescriptionLabel.Visible = true;
                        }
                        else
                        {
                            panelControl2.Visible = false;
                            this.workDescriptionLabel.Visible = false;
                        }

                        // ProgressBar.Value must lie between Minimum and Maximum, which are 0 and
                        // 100 by default, otherwise the setter throws.
                        this.overallProgressBar.Value = progress.ProgressPercentage;

                        break;
                    case GaltaVan.Threading.ProgressType.StepOfStepsAndPercentage:
                        this.overallProgressBar.Style = ProgressBarStyle.Continuous;

                        if (progress.StepDescription.Length > 0)
                        {
                            this.stepProgressBar.Visible = true;
                            panelControl2.Visible = true;

                            this.stepProgressBar.Style = ProgressBarStyle.Continuous;
                            this.workDescriptionLabel.Text = progress.StepDescription;
                            this.workDescriptionLabel.Visible = true;
                        }
                        else
                        {
                            panelControl2.Visible = false;
                            this.workDescriptionLabel.Visible = false;
                        }

                        this.overallProgressBar.Value = progress.ProgressPercentage;
                        // The step percentage is held to the same 0 to 100 default range as the
                        // overall bar.
                        stepProgressBar.Value = progress.StepPercentage;

                        break;
                }
            }
            else
            {
                // With no progress at all, the dialog falls back to a generic title and an
                // animated bar with no step area.
                this.Text = "Please wait...";
                this.overallProgressBar.Style = ProgressBarStyle.Marquee;
                this.workDescriptionLabel.Visible = false;
                panelControl2.Visible = false;
            }

            // Only TaskDescriptionAndPercentage keeps polling. For example, a
            // StepOfStepsAndPercentage update or null progress stops the timer until a later
            // update switches the mode back.
            timer1.Enabled = progress != null && progress.ProgressType == ProgressType.TaskDescriptionAndPercentage;
        }

        private void asyncOp_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
        {
            UpdateDialog(e.Progress);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // This only requests cancellation; the form stays open until Completed fires, because
            // OnClosing keeps refusing until then.
            this.asyncOp.Cancel();
            this.canceled = true;
            this.button1.Enabled = false;
            this.button1.Text = "Cancelling...";
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Once the operation has completed, ticks no longer redraw, leaving the last progress
            // on screen until the dialog closes.
            if (this.asyncOp != null && !this.asyncOp.IsCompleted)
            {
                UpdateDialog(this.asyncOp.CurrentProgress);
            }
        }
    }
}
