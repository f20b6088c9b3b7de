/*
 * Presents failed memory assertions with three action check boxes (collect a full heap snapshot,
 * start the GUI, stop profiling), which a caller reads back after the dialog closes. Setting
 * Session passes the session to the AssertionView and preloads the check boxes from its settings.
 * Leaks goes straight through to the same view. ShowActions hides the start-GUI option and closes
 * the gap it leaves. NeedsAttention, if set before the handle is created, makes the window flash
 * in the taskbar.
 */
using System; 
using System.Windows.Forms;
using System.Drawing; 
using System.ComponentModel;

using GaltaVan.WinInterop.User;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;

namespace App.Profiling.Ui
{
	public class MemoryLeakActionForm : DialogBase
    {
        private AssertionView failedAssertionsControl;
        private SimpleButton simpleButton1;
        private System.Windows.Forms.GroupBox memoryActionGroupBox;
        private DevExpress.XtraEditors.CheckEdit checkStopProfiling;
        private DevExpress.XtraEditors.CheckEdit checkCollectSnapshot;
        private Container components = null;
        private DevExpress.XtraEditors.LabelControl labelControl1;

 		public MemoryLeakActionForm()
		{
			InitializeComponent();
            // Measured from the designer positions before any ShowActions change. With the
            // designer values, 58 - 38 gives 20 pixels, the step used to shift the stop option and
            // resize the form.
            heightChangeForStartUIOption = checkStopProfiling.Top - checkStartGUI.Top;
		}

		protected override void OnLoad(EventArgs e)
		{
            base.OnLoad(e);
			SetFonts();
		}
		
		protected override void OnParentFontChanged(EventArgs e)
		{
            base.OnParentFontChanged(e);
			SetFonts ();
		}

		private void SetFonts()
		{
            this.labelControl1.Appearance.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
		}

        /// <summary>
        /// The window is raised when its handle is created. flashWindow is read only here, so
        /// NeedsAttention must be set before the handle exists to have any effect.
        /// </summary>
        protected override void OnHandleCreated( EventArgs e )
        {
            base.OnHandleCreated( e );

            // Force window to front in .NET
            BringToFront( );

            if( flashWindow )
            {
                FLASHWINFO	pwfi = new FLASHWINFO( );
                pwfi.dwFlags = 14; // FLASHW_TRAY | FLASHW_TIMERNOFG
                pwfi.hwnd = Handle;
                pwfi.uCount = 10;

                UnsafeNativeMethods.FlashWindowEx( pwfi );
            }
        }

        [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
        [ Browsable( false ) ]
        public MemoryLeak[] Leaks
        {
            get { return failedAssertionsControl.Leaks; }
            set { failedAssertionsControl.Leaks = value; }
        }
        [ Browsable( false ) ]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ActiveSession Session
        {
            // Returns null when the view holds a session that is not an ActiveSession.
            get { return failedAssertionsControl.Session as ActiveSession; }
            set 
            {
                failedAssertionsControl.Session = value;
                // A null session leaves the check boxes as they were.
                if( value != null )
                {
                    SessionSettings session = value.Settings;
                    checkCollectSnapshot.Checked    = session.MemLeakCollectFullSnapshot;
                    checkStopProfiling.Checked      = session.MemLeakStopSession;
                    checkStartGUI.Checked           = session.MemLeakStartUI;
                }
            }
        }

        int heightChangeForStartUIOption;
        private DevExpress.XtraEditors.CheckEdit checkStartGUI;
        bool showStartUI = true;
        [DefaultValue( true )]
        public bool ShowActions
        {
            get { return showStartUI; }
            set
            {
                // Acting only on a real change keeps repeated assignments from shifting the layout
                // twice. Hiding moves checkStopProfiling from 58 up to 38, into the freed slot,
                // and shrinks the form by 20; showing reverses both.
                if( showStartUI != value )
                {
                    showStartUI = value;

                    if( showStartUI )
                    {
                        checkStartGUI.Visible = true;
                        checkStopProfiling.Top += heightChangeForStartUIOption;
                        Height += heightChangeForStartUIOption;
                    }
                    else
                    {
                        checkStartGUI.Visible = false;
                        checkStopProfiling.Top -= heightChangeForStartUIOption;
                        Height -= heightChangeForStartUIOption;
                    }
                }
            }
        }

        /// <summary>
        /// CollectSnapshot, StartUi and StopSession report the check boxes as the user left them,
        /// whether preloaded from Session or edited.
        /// </summary>
        [Browsable( false )]
        public bool CollectSnapshot
        {
            get { return checkCollectSnapshot.Checked; }
        }
        [ Browsable( false ) ]
        public bool StartUi
        {
            get { return checkStartGUI.Checked; }
        }
        [ Browsable( false ) ]
        public bool StopSession
        {
            get { return checkStopProfiling.Checked; }
        }

        bool flashWindow = false;
        [Browsable( false )]
        public bool NeedsAttention
        {
            get { return flashWindow; }
            set { flashWindow = value; }
        }

		#region Overrides

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MemoryLeakActionForm));
            this.failedAssertionsControl = new App.Profiling.Ui.AssertionView();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.memoryActionGroupBox = new System.Windows.Forms.GroupBox();
            this.checkStopProfiling = new DevExpress.XtraEditors.CheckEdit();
            this.checkStartGUI = new DevExpress.XtraEditors.CheckEdit();
            this.checkCollectSnapshot = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.memoryActionGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkStopProfiling.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkStartGUI.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkCollectSnapshot.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // failedAssertionsControl
            // 
            this.failedAssertionsControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.failedAssertionsControl.Location = new System.Drawing.Point(12, 26);
            this.failedAssertionsControl.Name = "failedAssertionsControl";
            this.failedAssertionsControl.Size = new System.Drawing.Size(542, 380);
            this.failedAssertionsControl.TabIndex = 1;
            // 
            // simpleButton1
            // 
            this.simpleButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.simpleButton1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.simpleButton1.Location = new System.Drawing.Point(478, 496);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(75, 25);
            this.simpleButton1.TabIndex = 3;
            this.simpleButton1.Text = "OK";
            // 
            // memoryActionGroupBox
            // 
            this.memoryActionGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.memoryActionGroupBox.Controls.Add(this.checkStopProfiling);
            this.memoryActionGroupBox.Controls.Add(this.checkStartGUI);
            this.memoryActionGroupBox.Controls.Add(this.checkCollectSnapshot);
            this.memoryActionGroupBox.Location = new System.Drawing.Point(12, 412);
            this.memoryActionGroupBox.Name = "memoryActionGroupBox";
            this.memoryActionGroupBox.Size = new System.Drawing.Size(542, 80);
            this.memoryActionGroupBox.TabIndex = 2;
            this.memoryActionGroupBox.TabStop = false;
            this.memoryActionGroupBox.Text = "Please decide on actions to perform";
            // 
            // checkStopProfiling
            // 
            this.checkStopProfiling.Location = new System.Drawing.Point(8, 58);
            this.checkStopProfiling.Name = "checkStopProfiling";
            this.checkStopProfiling.Properties.Caption = "Stop the profiling session";
            this.checkStopProfiling.Size = new System.Drawing.Size(214, 18);
            this.checkStopProfiling.TabIndex = 2;
            // 
            // checkStartGUI
            // 
            this.checkStartGUI.Location = new System.Drawing.Point(8, 38);
            this.checkStartGUI.Name = "checkStartGUI";
            this.checkStartGUI.Properties.Caption = "Start the graphical user interface";
            this.checkStartGUI.Size = new System.Drawing.Size(278, 18);
            this.checkStartGUI.TabIndex = 1;
            // 
            // checkCollectSnapshot
            // 
            this.checkCollectSnapshot.Location = new System.Drawing.Point(8, 19);
            this.checkCollectSnapshot.Name = "checkCollectSnapshot";
            this.checkCollectSnapshot.Properties.Caption = "Collect a full heap snapshot";
            this.checkCollectSnapshot.Size = new System.Drawing.Size(214, 18);
            this.checkCollectSnapshot.TabIndex = 0;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 11);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(216, 13);
            this.labelControl1.TabIndex = 8;
            this.labelControl1.Text = "The following memory assertions have failed!";
            // 
            // MemoryLeakActionForm
            // 
            this.AcceptButton = this.simpleButton1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.simpleButton1;
            this.ClientSize = new System.Drawing.Size(566, 532);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.failedAssertionsControl);
            this.Controls.Add(this.simpleButton1);
            this.Controls.Add(this.memoryActionGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MemoryLeakActionForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Failed Memory Assertions";
            this.Load += new System.EventHandler(this.MemoryLeakActionForm_Load);
            this.memoryActionGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.checkStopProfiling.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkStartGUI.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkCollectSnapshot.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void MemoryLeakActionForm_Load(object sender, EventArgs e)
        {

        }
    }

}
