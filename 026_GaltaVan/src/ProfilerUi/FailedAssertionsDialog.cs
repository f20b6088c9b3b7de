/*
 * Lists the memory leaks from failed assertions in a grid and offers three check boxes for
 * follow-up actions. Callers set Session, which also seeds the check boxes from the session's
 * settings, then MemoryLeaks, and may hide the start-UI option or ask for flashing before the
 * window handle exists. After the dialog closes, the choices are read back through
 * CollectFullSnapshot, StartGui and StopSession. Hiding the start-UI option moves the stop-session
 * check up by the measured gap between the two checks and shrinks the dialog by the same amount.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.WinInterop.User;

namespace ProfilerUi
{
	/// <summary>
	/// Dialog that lists failed memory assertions and lets the user decide on actions to perform.
	/// </summary>
	public class FailedAssertionsDialog : BaseDialogForm
	{
        private MemoryLeakGrid assertionFailureControl1;
        private SimpleButton okButton;
        private CheckEdit stopSessionCheck;
        private CheckEdit startUICheck;
        private CheckEdit collectSnapshotCheck;
        private GroupBox performGroupBox;
        private System.ComponentModel.Container components;
        private bool flashOnShow;
        private DevExpress.XtraEditors.LabelControl failedAssertionsLabel;
        private int preferencesDelta;
        private bool showPreferencesCheck = true;

        public FailedAssertionsDialog()
		{
			InitializeComponent();
            // This is measured after InitializeComponent has placed the controls. With the
            // designer positions 58 and 38 the gap is 20 pixels before any scaling, and
            // ShowStartGuiOption shifts the layout by exactly this amount.
            preferencesDelta = this.stopSessionCheck.Top - this.startUICheck.Top;
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetupFonts();
        }

        protected override void OnParentFontChanged(EventArgs e)
        {
            base.OnParentFontChanged(e);
            SetupFonts();
        }

        private void SetupFonts()
        {
            // The bold font is built from the form's current font. It is rebuilt on load and
            // whenever the parent font changes, so the label follows the form's font.
            this.failedAssertionsLabel.Appearance.Font = new Font(this.Font, FontStyle.Bold);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.BringToFront();

            // Flashing is only decided here at handle creation, so FlashWindowOnCreate must be set
            // before the form is first shown.
            if (this.flashOnShow)
            {
                FLASHWINFO flash = new FLASHWINFO();
                // FLASHW_TRAY flashes the taskbar button, and FLASHW_TIMERNOFG keeps it flashing
                // until the window comes to the foreground.
                flash.dwFlags = FlashWindowFlags.FLASHW_TRAY | FlashWindowFlags.FLASHW_TIMERNOFG;
                flash.hwnd = this.Handle;
                flash.uCount = 10;

                UnsafeNativeMethods.FlashWindowEx(flash);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MemoryLeak[] MemoryLeaks
        {
            get
            {
                return this.assertionFailureControl1.Leaks;
            }
            set
            {
                this.assertionFailureControl1.Leaks = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ActiveSession Session
        {
            get
            {
                // The `as` cast yields null if the grid holds a session that is not an
                // ActiveSession.
                return this.assertionFailureControl1.Session as ActiveSession;
            }
            set
            {
                this.assertionFailureControl1.Session = value;

                // A non-null session overwrites all three check boxes, replacing any earlier
                // choices. A null session leaves them as they are.
                if (value != null)
                {
                    SessionSettings settings = value.Settings;

                    this.collectSnapshotCheck.Checked = settings.MemLeakCollectFullSnapshot;
                    this.stopSessionCheck.Checked = settings.MemLeakStopSession;
                    this.startUICheck.Checked = settings.MemLeakStartUI;
                }
            }
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool ShowStartGuiOption
        {
            get
            {
                return this.showPreferencesCheck; 
            }
            set
            {
                // The guard keeps repeated assignments of the same value from shifting the
                // controls twice. Hiding the option moves stopSessionCheck from 58 to 38 and
                // reduces the dialog height by 20; showing it reverses both steps.
                if (this.showPreferencesCheck != value)
                {
                    this.showPreferencesCheck = value;

                    if (this.showPreferencesCheck)
                    {
                        this.startUICheck.Visible = true;
                        this.stopSessionCheck.Top += preferencesDelta;
                        this.Height += preferencesDelta;
                    }
                    else
                    {
                        this.startUICheck.Visible = false;
                        this.stopSessionCheck.Top -= preferencesDelta;
                        this.Height -= preferencesDelta;
                    }
                }
            }
        }

        [Browsable(false)]
        public bool CollectFullSnapshot
        {
            // These results come straight from the check boxes, so they reflect both the seeded
            // session settings and any edits the user made.
            get { return this.collectSnapshotCheck.Checked; }
        }

        [Browsable(false)]
        public bool StartGui
        {
            get { return this.startUICheck.Checked; }
        }

        [Browsable(false)]
        public bool StopSession
        {
            get { return this.stopSessionCheck.Checked; }
        }

        [Browsable(false)]
        public bool FlashWindowOnCreate
        {
            get { return this.flashOnShow; }
            set { this.flashOnShow = value; }
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
		}

        #region Designer generated

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FailedAssertionsDialog));
            this.assertionFailureControl1 = new MemoryLeakGrid();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.performGroupBox = new System.Windows.Forms.GroupBox();
            this.stopSessionCheck = new DevExpress.XtraEditors.CheckEdit();
            this.startUICheck = new DevExpress.XtraEditors.CheckEdit();
            this.collectSnapshotCheck = new DevExpress.XtraEditors.CheckEdit();
            this.failedAssertionsLabel = new DevExpress.XtraEditors.LabelControl();
            this.performGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stopSessionCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.startUICheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.collectSnapshotCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // leakControl1
            // 
            this.assertionFailureControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.assertionFailureControl1.Location = new System.Drawing.Point(12, 26);
            this.assertionFailureControl1.Name = "leakControl1";
            this.assertionFailureControl1.Size = new System.Drawing.Size(542, 380);
            this.assertionFailureControl1.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(478, 496);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            // 
            // performGroupBox
            // 
            this.performGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.performGroupBox.Controls.Add(this.stopSessionCheck);
            this.performGroupBox.Controls.Add(this.startUICheck);
            this.performGroupBox.Controls.Add(this.collectSnapshotCheck);
            this.performGroupBox.Location = new System.Drawing.Point(12, 412);
            this.performGroupBox.Name = "performGroupBox";
            this.performGroupBox.Size = new System.Drawing.Size(542, 80);
            this.performGroupBox.TabIndex = 2;
            this.performGroupBox.TabStop = false;
            this.performGroupBox.Text = "Please decide on actions to perform";
            // 
            // stopSessionCheck
            // 
            this.stopSessionCheck.Location = new System.Drawing.Point(8, 58);
            this.stopSessionCheck.Name = "stopSessionCheck";
            this.stopSessionCheck.Properties.Caption = "Stop the profiling session";
            this.stopSessionCheck.Size = new System.Drawing.Size(214, 18);
            this.stopSessionCheck.TabIndex = 2;
            // 
            // startUICheck
            // 
            this.startUICheck.Location = new System.Drawing.Point(8, 38);
            this.startUICheck.Name = "startUICheck";
            this.startUICheck.Properties.Caption = "Start the graphical user interface";
            this.startUICheck.Size = new System.Drawing.Size(278, 18);
            this.startUICheck.TabIndex = 1;
            // 
            // collectSnapshotCheck
            // 
            this.collectSnapshotCheck.Location = new System.Drawing.Point(8, 19);
            this.collectSnapshotCheck.Name = "collectSnapshotCheck";
            this.collectSnapshotCheck.Properties.Caption = "Collect a full heap snapshot";
            this.collectSnapshotCheck.Size = new System.Drawing.Size(214, 18);
            this.collectSnapshotCheck.TabIndex = 0;
            // 
            // failedAssertionsLabel
            // 
            this.failedAssertionsLabel.Location = new System.Drawing.Point(12, 11);
            this.failedAssertionsLabel.Name = "failedAssertionsLabel";
            this.failedAssertionsLabel.Size = new System.Drawing.Size(216, 13);
            this.failedAssertionsLabel.TabIndex = 8;
            this.failedAssertionsLabel.Text = "The following memory assertions have failed!";
            // 
            // FailedAssertionsDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(566, 532);
            this.Controls.Add(this.failedAssertionsLabel);
            this.Controls.Add(this.assertionFailureControl1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.performGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FailedAssertionsDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Failed Memory Assertions";
            this.Load += new EventHandler(FailedAssertionsDialog_Load);
            this.performGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stopSessionCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.startUICheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.collectSnapshotCheck.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion 

        private void FailedAssertionsDialog_Load(object sender, EventArgs e)
        {
        }

    }
}
