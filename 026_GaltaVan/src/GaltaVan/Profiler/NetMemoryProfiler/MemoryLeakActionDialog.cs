/*
 * Shows a dialog with the failed memory assertions of an active session and three check boxes for
 * follow-up actions: collect a full heap snapshot, start the user interface, stop the session.
 * Setting Session seeds the check boxes from the session's settings, and the caller reads the
 * user's choice back through CollectFullSnapshot, StartUI and DoStopSession after the dialog
 * closes. FlashWindow has to be set before the window handle exists, because it is read only in
 * OnHandleCreated. ShowControls hides the start-UI box and shrinks the form by a fixed step
 * measured in the constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.WinInterop.User;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using DevExpress.XtraEditors;

namespace GaltaVan.Profiler.NetMemoryProfiler
{
	public class MemoryLeakActionDialog : MemoryProfilerForm
	{
		private CachedSnapshotsControl _memoryLeakControl;
		private DevExpress.XtraEditors.SimpleButton _closeButton;
		private DevExpress.XtraEditors.CheckEdit _stopSessionLabel;
		private DevExpress.XtraEditors.CheckEdit _startUILabel;
		private DevExpress.XtraEditors.CheckEdit _collectFullSnapshotLabel;
		private System.Windows.Forms.GroupBox _moreGroupControl;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Read once when the handle is created; changing it afterwards has no effect on the
		/// current window.
		/// </summary>
		private bool _flashWindow;
		private DevExpress.XtraEditors.LabelControl _internalCounterLabel;
		/// <summary>
		/// Vertical spacing of one check-box row, used by ShowControls to collapse or restore the
		/// start-UI row.
		/// </summary>
		private int _detailsHeight;
		private bool _moreInfoPanel = true;

		#region Construction

		public MemoryLeakActionDialog()
		{
			InitializeComponent();

            // With the designer positions of 58 and 38 this gives 20, the height of one row of
            // check boxes including its gap.
            int heightDiff = _stopSessionLabel.Top - _startUILabel.Top;
            this._detailsHeight = heightDiff;	
		}

		#endregion

		#region Overridden property and methods

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			CustomizeFormMonitorLayout();
		}
		
		protected override void OnParentFontChanged(EventArgs e)
		{
			base.OnParentFontChanged (e);

			CustomizeFormMonitorLayout();
		}

		private void CustomizeFormMonitorLayout()
		{
			_internalCounterLabel.Appearance.Font = new System.Drawing.Font(
				this.Font,
				System.Drawing.FontStyle.Bold);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			// Raises the dialog above its siblings as soon as its handle exists, before the
			// optional flash.
			BringToFront();

			if (_flashWindow)
			{
				// Flash the window to attract the users attention (FLASHW_TRAY | FLASHW_TIMERNOFG).
                UnsafeNativeMethods.FlashWindowEx(new FLASHWINFO() { hwnd = this.Handle, uCount = 10, dwFlags = 14 });
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MemoryLeak[] MemoryLeaks
		{
			get { return _memoryLeakControl.MemoryLeaks; }
			set { _memoryLeakControl.MemoryLeaks = value; }
		}

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ActiveSession Session
        {
            // The getter uses as, so a session on the control that is not an ActiveSession reads
            // back as null.
            get { return _memoryLeakControl.ProfilerSession as ActiveSession; }
            set 
            { 
                _memoryLeakControl.ProfilerSession = value;
                // A null session leaves the check boxes in whatever state they already have.
                if (value != null)
                {
                    SessionSettings sessionSettings = value.Settings;
                    _collectFullSnapshotLabel.Checked = sessionSettings.MemLeakCollectFullSnapshot;
                    _stopSessionLabel.Checked = sessionSettings.MemLeakStopSession;
                    _startUILabel.Checked = sessionSettings.MemLeakStartUI;
                }
            }
        }

        [DefaultValue(true)]
        public bool ShowControls
		{
            get { return _moreInfoPanel; }
            set
            {
                // Acting only on a real change keeps the shift symmetric: each show adds exactly
                // one _detailsHeight and each hide removes it, so repeated sets of the same value
                // do not drift the layout. Example: with a step of 20, hiding moves the
                // stop-session box from 58 up to 38 and takes 20 pixels off the form height.
                if (_moreInfoPanel != value)
                {
                    _moreInfoPanel = value;
                    if(_moreInfoPanel)
                    {
                        _startUILabel.Visible = true;
                        _stopSessionLabel.Top += this._detailsHeight;
                        this.Height += _detailsHeight;
                    }
                    else
                    {
                        _startUILabel.Visible = false;
                        _stopSessionLabel.Top -= this._detailsHeight;
                        this.Height -= _detailsHeight;
                    }
                }
            }
		}

        [Browsable(false)]
        public bool CollectFullSnapshot
        {
            // These getters report the live check box state, which starts from the session
            // settings but may have been changed by the user.
            get { return _collectFullSnapshotLabel.Checked; }
        }

        [Browsable(false)]
        public bool StartUI
        {
            get { return _startUILabel.Checked; }
        }

		[Browsable(false)]
        public bool DoStopSession
        {
            get { return _stopSessionLabel.Checked; }
        }

        [Browsable(false)]
        public bool FlashWindow
		{
			get { return _flashWindow; }
			set { _flashWindow = value; }
		}

		#endregion

		#region Dispose and clean up

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MemoryLeakActionDialog));
            this._memoryLeakControl = new GaltaVan.Profiler.NetMemoryProfiler.CachedSnapshotsControl();
            this._closeButton = new DevExpress.XtraEditors.SimpleButton();
            this._moreGroupControl = new System.Windows.Forms.GroupBox();
            this._stopSessionLabel = new DevExpress.XtraEditors.CheckEdit();
            this._startUILabel = new DevExpress.XtraEditors.CheckEdit();
            this._collectFullSnapshotLabel = new DevExpress.XtraEditors.CheckEdit();
            this._internalCounterLabel = new DevExpress.XtraEditors.LabelControl();
            this._moreGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._stopSessionLabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._startUILabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._collectFullSnapshotLabel.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // _memoryLeakControl
            // 
            this._memoryLeakControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._memoryLeakControl.Location = new System.Drawing.Point(12, 26);
            this._memoryLeakControl.Name = "_memoryLeakControl";
            this._memoryLeakControl.Size = new System.Drawing.Size(542, 380);
            this._memoryLeakControl.TabIndex = 1;
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Location = new System.Drawing.Point(478, 496);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(75, 25);
            this._closeButton.TabIndex = 3;
            this._closeButton.Text = "OK";
            // 
            // _moreGroupControl
            // 
            this._moreGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._moreGroupControl.Controls.Add(this._stopSessionLabel);
            this._moreGroupControl.Controls.Add(this._startUILabel);
            this._moreGroupControl.Controls.Add(this._collectFullSnapshotLabel);
            this._moreGroupControl.Location = new System.Drawing.Point(12, 412);
            this._moreGroupControl.Name = "_moreGroupControl";
            this._moreGroupControl.Size = new System.Drawing.Size(542, 80);
            this._moreGroupControl.TabIndex = 2;
            this._moreGroupControl.TabStop = false;
            this._moreGroupControl.Text = "Please decide on actions to perform";
            // 
            // _stopSessionLabel
            // 
            this._stopSessionLabel.Location = new System.Drawing.Point(8, 58);
            this._stopSessionLabel.Name = "_stopSessionLabel";
            this._stopSessionLabel.Properties.Caption = "Stop the profiling session";
            this._stopSessionLabel.Size = new System.Drawing.Size(214, 18);
            this._stopSessionLabel.TabIndex = 2;
            // 
            // _startUILabel
            // 
            this._startUILabel.Location = new System.Drawing.Point(8, 38);
            this._startUILabel.Name = "_startUILabel";
            this._startUILabel.Properties.Caption = "Start the graphical user interface";
            this._startUILabel.Size = new System.Drawing.Size(278, 18);
            this._startUILabel.TabIndex = 1;
            // 
            // _collectFullSnapshotLabel
            // 
            this._collectFullSnapshotLabel.Location = new System.Drawing.Point(8, 19);
            this._collectFullSnapshotLabel.Name = "_collectFullSnapshotLabel";
            this._collectFullSnapshotLabel.Properties.Caption = "Collect a full heap snapshot";
            this._collectFullSnapshotLabel.Size = new System.Drawing.Size(214, 18);
            this._collectFullSnapshotLabel.TabIndex = 0;
            // 
            // _internalCounterLabel
            // 
            this._internalCounterLabel.Location = new System.Drawing.Point(12, 11);
            this._internalCounterLabel.Name = "_internalCounterLabel";
            this._internalCounterLabel.Size = new System.Drawing.Size(216, 13);
            this._internalCounterLabel.TabIndex = 8;
            this._internalCounterLabel.Text = "The following memory assertions have failed!";
            // 
            // MemoryLeakActionDialog
            // 
            this.AcceptButton = this._closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._closeButton;
            this.ClientSize = new System.Drawing.Size(566, 532);
            this.Controls.Add(this._internalCounterLabel);
            this.Controls.Add(this._memoryLeakControl);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._moreGroupControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MemoryLeakActionDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Failed Memory Assertions";
            this.Load += new System.EventHandler(this.OnLoad);
            this._moreGroupControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._stopSessionLabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._startUILabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._collectFullSnapshotLabel.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

		private void OnLoad(object sender, EventArgs e)
		{
		
		}
	}
}
