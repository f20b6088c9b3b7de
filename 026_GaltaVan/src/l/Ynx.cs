/*
 * Reports failed memory assertions in a leak view and lets the user choose follow-up actions
 * before closing. The caller assigns Profiler, which hands the session to the view and seeds the
 * three action boxes from the session settings. MemoryLeaks passes straight through to the view.
 * After the dialog closes, CollectSnapshot, StartUI and StopSession read back the box states.
 * ShowRememberActionsControl can hide the start-UI box and close the gap it leaves.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Agent.Memory;
using GaltaVan.Profiler.Client;
using GaltaVan.WinInterop.User;

namespace  L
{
	/// <summary>
	/// Dialog that reports failed memory assertions and lets the user decide on actions.
	/// </summary>
	public class Ynx : BY
	{
		private Ynq leakView;
		/// <summary>
		/// This button is both AcceptButton and CancelButton, so Enter and Esc both close the
		/// dialog with DialogResult.OK.
		/// </summary>
		private DevExpress.XtraEditors.SimpleButton okButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private DevExpress.XtraEditors.CheckEdit stopSessionCheck;
		private DevExpress.XtraEditors.CheckEdit startUICheck;
		private DevExpress.XtraEditors.CheckEdit collectSnapshotCheck;
		private System.Windows.Forms.GroupBox actionsGroup;
		/// <summary>
		/// This is read only in OnHandleCreated. It must be set before the handle exists, for
		/// example before ShowDialog, or it has no effect.
		/// </summary>
		private bool startedModally;
		private DevExpress.XtraEditors.LabelControl headerLabel;
		private int checkSpacing;

		private bool showRememberActions = true;

		public Ynx()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Measured once, right after InitializeComponent. With the designer layout that gives
			// 58 − 38 = 20 pixels between the start-UI and stop-session rows.
			this.checkSpacing = stopSessionCheck.Top - startUICheck.Top;
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			this.UpdateFont();
		}

		protected override void OnParentFontChanged( EventArgs e )
		{
			base.OnParentFontChanged( e );
			this.UpdateFont();
		}

		/// <summary>
		/// Brings the window to front and flashes it when started modally
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);

			BringToFront();

			// BringToFront runs on every handle creation, but the window flashes, with a count of
			// 10, only for modal starts.
			if( this.startedModally )
			{
				FLASHWINFO flashInfo = new FLASHWINFO();
				flashInfo.dwFlags = 14;
				flashInfo.hwnd = Handle;
				flashInfo.uCount = 10;

				UnsafeNativeMethods.FlashWindowEx( flashInfo );
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public GaltaVan.Profiler.Memory.MemoryLeak[] MemoryLeaks
		{
			get{ return leakView.i; }
			set{ leakView.i = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public GaltaVan.Profiler.ActiveSession Profiler
		{
			// Returns null when the view holds a session that is not an ActiveSession.
			get{ return leakView.C as GaltaVan.Profiler.ActiveSession; }
			set
			{
				leakView.C = value; 
				// A null session clears the view's session but leaves the three boxes as they
				// were.
				if( value != null )
				{
					GaltaVan.Profiler.SessionSettings settings = value.Settings;
					collectSnapshotCheck.Checked = settings.MemLeakCollectFullSnapshot;
					this.stopSessionCheck.Checked = settings.MemLeakStopSession;
					this.startUICheck.Checked = settings.MemLeakStartUI;
				}
			}
		}

		
		[DefaultValue(true)]
		public bool ShowRememberActionsControl
		{
			get { return showRememberActions; }
			set
			{
				// The guard keeps a repeated value from shifting the layout twice. For example,
				// hiding with a spacing of 20 moves stop-session from 58 to 38 and shrinks the
				// form by 20, and showing it again reverses both.
				if( showRememberActions != value )
				{
					showRememberActions = value;
					if( showRememberActions )
					{
						startUICheck.Visible = true;
						stopSessionCheck.Top += checkSpacing;
						Height += checkSpacing;
					}
					else
					{
						// Hiding does not uncheck the box, so StartUI still reports the value
						// seeded from the session settings.
						startUICheck.Visible = false;
						stopSessionCheck.Top -= checkSpacing;
						Height -= checkSpacing;
					}
				}
			}
		}

		[Browsable(false)]
		public bool CollectSnapshot
		{
			get{ return this.collectSnapshotCheck.Checked; }
		}

		[Browsable(false)]
		public bool StartUI
		{
			get{ return this.startUICheck.Checked; }
		}

		[Browsable(false)]
		public bool StopSession
		{
			get{ return this.stopSessionCheck.Checked; }
		}

		[Browsable(false)]
		public bool StartedModally
		{
			get{ return startedModally; }
			set{ startedModally = value; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ynx));
			this.leakView = new  L.Ynq();
			this.okButton = new DevExpress.XtraEditors.SimpleButton();
			this.actionsGroup = new System.Windows.Forms.GroupBox();
			this.stopSessionCheck = new DevExpress.XtraEditors.CheckEdit();
			this.startUICheck = new DevExpress.XtraEditors.CheckEdit();
			this.collectSnapshotCheck = new DevExpress.XtraEditors.CheckEdit();
			this.headerLabel = new DevExpress.XtraEditors.LabelControl();
			this.actionsGroup.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize)( this.stopSessionCheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.startUICheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.collectSnapshotCheck.Properties ) ).BeginInit();
			this.SuspendLayout();
			// 
			// leakView
			// 
			this.leakView.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) 
				| System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.leakView.Location = new System.Drawing.Point( 12, 26 );
			this.leakView.Name = "leakView";
			this.leakView.Size = new System.Drawing.Size( 542, 380 );
			this.leakView.TabIndex = 1;
			// 
			// okButton
			// 
			this.okButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point( 478, 496 );
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size( 75, 25 );
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			// 
			// actionsGroup
			// 
			this.actionsGroup.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.actionsGroup.Controls.Add( this.stopSessionCheck );
			this.actionsGroup.Controls.Add( this.startUICheck );
			this.actionsGroup.Controls.Add( this.collectSnapshotCheck );
			this.actionsGroup.Location = new System.Drawing.Point( 12, 412 );
			this.actionsGroup.Name = "actionsGroup";
			this.actionsGroup.Size = new System.Drawing.Size( 542, 80 );
			this.actionsGroup.TabIndex = 2;
			this.actionsGroup.TabStop = false;
			this.actionsGroup.Text = "Please decide on actions to perform";
			// 
			// stopSessionCheck
			// 
			this.stopSessionCheck.Location = new System.Drawing.Point( 8, 58 );
			this.stopSessionCheck.Name = "stopSessionCheck";
			this.stopSessionCheck.Properties.Caption = "Stop the profiling session";
			this.stopSessionCheck.Size = new System.Drawing.Size( 214, 18 );
			this.stopSessionCheck.TabIndex = 2;
			// 
			// startUICheck
			// 
			this.startUICheck.Location = new System.Drawing.Point( 8, 38 );
			this.startUICheck.Name = "startUICheck";
			this.startUICheck.Properties.Caption = "Start the graphical user interface";
			this.startUICheck.Size = new System.Drawing.Size( 278, 18 );
			this.startUICheck.TabIndex = 1;
			// 
			// collectSnapshotCheck
			// 
			this.collectSnapshotCheck.Location = new System.Drawing.Point( 8, 19 );
			this.collectSnapshotCheck.Name = "collectSnapshotCheck";
			this.collectSnapshotCheck.Properties.Caption = "Collect a full heap snapshot";
			this.collectSnapshotCheck.Size = new System.Drawing.Size( 214, 18 );
			this.collectSnapshotCheck.TabIndex = 0;
			// 
			// headerLabel
			// 
			this.headerLabel.Location = new System.Drawing.Point( 12, 11 );
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size( 216, 13 );
			this.headerLabel.TabIndex = 8;
			this.headerLabel.Text = "The following memory assertions have failed!";
			// 
			// Ynx
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size( 566, 532 );
			this.Controls.Add( this.headerLabel );
			this.Controls.Add( this.leakView );
			this.Controls.Add( this.okButton );
			this.Controls.Add( this.actionsGroup );
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Ynx";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Failed Memory Assertions";
			this.Load += new System.EventHandler( this.FormProfilerStatus_Load );
			this.actionsGroup.ResumeLayout( false );
			( (System.ComponentModel.ISupportInitialize)( this.stopSessionCheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.startUICheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.collectSnapshotCheck.Properties ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		private void FormProfilerStatus_Load(object sender, EventArgs e)
		{
		
		}

		private void UpdateFont()
		{
			this.headerLabel.Appearance.Font = new System.Drawing.Font( this.Font, FontStyle.Bold );
		}

	}
}
