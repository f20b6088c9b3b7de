/*
 * Edits the memory-leak options page: a choice between asking the user and performing chosen
 * actions, the three actions themselves, and whether the thread is suspended. The radios write the
 * action into CtlSettings through their edit values, and the four check boxes bind to
 * bindingPolicyObject. CopySettingsCore copies all five values from CtlSettings into Options. Any
 * change refreshes enabling through UpdateControl.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.Profiler;

using DevExpress.XtraEditors;

namespace App.Profiling.Ui
{
	public class MemoryLeakSettingsPanel : OptionsPageBase
	{
		private LabelControl memLeakHeaderLabel;
		private LabelControl memProfDescLabel;
		private GroupControl memLeakGroupCtl;
        private CheckEdit MemLeakAction_Ask;
        private CheckEdit MemLeakAction_Custom;
        private CheckEdit MemLeakCollectFullSnapshot;
        private CheckEdit MemLeakStartUI;
        private CheckEdit MemLeakStopSession;
		private CheckEdit memLeakHaltThread;
		private System.ComponentModel.IContainer components = null;

		public MemoryLeakSettingsPanel()
		{
			InitializeComponent();
            // Giving each radio an enum as its checked value makes EditValue carry the
            // MemoryLeakAction directly, which memLeakAction_EditValueChanged relies on.
            MemLeakAction_Ask.Properties.ValueChecked = MemoryLeakAction.Ask;
            MemLeakAction_Custom.Properties.ValueChecked = MemoryLeakAction.Custom;

            SetBinding();
        }

        void SetBinding()
        {
            MemLeakCollectFullSnapshot.DataBindings.Add("Checked", bindingPolicyObject, "MemLeakCollectFullSnapshot");
            MemLeakStartUI.DataBindings.Add("Checked", bindingPolicyObject, "MemLeakStartUI");
            MemLeakStopSession.DataBindings.Add("Checked", bindingPolicyObject, "MemLeakStopSession");
            memLeakHaltThread.DataBindings.Add("Checked", bindingPolicyObject, "MemLeakHaltThread");
        }

		protected override void CopySettingsCore()
		{
			Options.MemLeakAction = CtlSettings.MemLeakAction;
            Options.MemLeakCollectFullSnapshot = CtlSettings.MemLeakCollectFullSnapshot;
            Options.MemLeakStartUI = CtlSettings.MemLeakStartUI;
            Options.MemLeakStopSession = CtlSettings.MemLeakStopSession;
            Options.MemLeakHaltThread = CtlSettings.MemLeakHaltThread;
        }

        protected override void ScaleCore(float dx, float dy)
        {
            base.ScaleCore(dx, dy);
        }

		/// <summary>
		/// The three action boxes are enabled only for MemoryLeakAction.Custom. The halt-thread box
		/// follows Sealed alone and is updated even when CtlSettings is null.
		/// </summary>
		protected override void UpdateControlImpl()
		{
			base.UpdateControlImpl ();
			if( CtlSettings != null )
			{
				bool	memleakactionEnabled = CtlSettings.MemLeakAction == MemoryLeakAction.Custom;
                MemLeakCollectFullSnapshot.Enabled = memleakactionEnabled;
                MemLeakStartUI.Enabled = memleakactionEnabled;
                MemLeakStopSession.Enabled = memleakactionEnabled;
			}

			memLeakHaltThread.Enabled = ! Sealed;
		}

		/// <summary>
		/// Pushes the stored action onto the radios. Any value other than Ask or Custom throws
		/// rather than leaving no radio checked.
		/// </summary>
		protected override void OnSettingsChangedImpl(EventArgs e)
		{
			base.OnSettingsChangedImpl (e);
			if( CtlSettings != null )
			{
				switch( CtlSettings.MemLeakAction )
				{
					case MemoryLeakAction.Ask:
						MemLeakAction_Ask.Checked = true;
						break;
					case MemoryLeakAction.Custom:
						MemLeakAction_Custom.Checked = true;
						break;
					default:
						throw new InvalidOperationException( "Unexpected MemoryLeakAction" );
				}
			}
		}


		#region Overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.memLeakHeaderLabel = new DevExpress.XtraEditors.LabelControl();
            this.memProfDescLabel = new DevExpress.XtraEditors.LabelControl();
            this.memLeakGroupCtl = new DevExpress.XtraEditors.GroupControl();
            this.MemLeakStopSession = new DevExpress.XtraEditors.CheckEdit();
            this.MemLeakStartUI = new DevExpress.XtraEditors.CheckEdit();
            this.MemLeakCollectFullSnapshot = new DevExpress.XtraEditors.CheckEdit();
            this.MemLeakAction_Ask = new DevExpress.XtraEditors.CheckEdit();
            this.MemLeakAction_Custom = new DevExpress.XtraEditors.CheckEdit();
            this.memLeakHaltThread = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakGroupCtl)).BeginInit();
            this.memLeakGroupCtl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakStopSession.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakStartUI.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakCollectFullSnapshot.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakAction_Ask.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakAction_Custom.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakHaltThread.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // memLeakHeaderLabel
            // 
            this.memLeakHeaderLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.memLeakHeaderLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.memLeakHeaderLabel.Appearance.Options.UseFont = true;
            this.memLeakHeaderLabel.LineVisible = true;
            this.memLeakHeaderLabel.Location = new System.Drawing.Point(0, 0);
            this.memLeakHeaderLabel.Name = "memLeakHeaderLabel";
            this.memLeakHeaderLabel.Size = new System.Drawing.Size(77, 13);
            this.memLeakHeaderLabel.TabIndex = 0;
            this.memLeakHeaderLabel.Text = "Memory Leak";
            // 
            // memProfDescLabel
            // 
            this.memProfDescLabel.Appearance.Options.UseTextOptions = true;
            this.memProfDescLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.memProfDescLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.memProfDescLabel.Location = new System.Drawing.Point(0, 26);
            this.memProfDescLabel.Name = "memProfDescLabel";
            this.memProfDescLabel.Size = new System.Drawing.Size(302, 26);
            this.memProfDescLabel.TabIndex = 1;
            this.memProfDescLabel.Text = "These settings apply to memory leaks that have been detected using assertions in " +
                "the .NET Memory Profiler API.";
            // 
            // memLeakGroupCtl
            // 
            this.memLeakGroupCtl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.memLeakGroupCtl.Controls.Add(this.MemLeakStopSession);
            this.memLeakGroupCtl.Controls.Add(this.MemLeakStartUI);
            this.memLeakGroupCtl.Controls.Add(this.MemLeakCollectFullSnapshot);
            this.memLeakGroupCtl.Controls.Add( this.MemLeakAction_Custom );
            this.memLeakGroupCtl.Controls.Add(this.MemLeakAction_Ask);
            this.memLeakGroupCtl.Location = new System.Drawing.Point(0, 70);
            this.memLeakGroupCtl.Name = "memLeakGroupCtl";
            this.memLeakGroupCtl.Size = new System.Drawing.Size(404, 150);
            this.memLeakGroupCtl.TabIndex = 2;
            this.memLeakGroupCtl.Text = "When a memory leak is detected...";
            this.memLeakGroupCtl.UseDisabledStatePainter = false;
            // 
            // MemLeakAction_Custom
            // 
            this.MemLeakAction_Custom.Location = new System.Drawing.Point(10, 54);
            this.MemLeakAction_Custom.Name = "MemLeakAction_Custom";
            this.MemLeakAction_Custom.Properties.Caption = "Perform actions";
            this.MemLeakAction_Custom.Properties.CheckStyle = ( (DevExpress.XtraEditors.Controls.CheckStyles)( ( ( DevExpress.XtraEditors.Controls.CheckStyles.UserDefined | DevExpress.XtraEditors.Controls.CheckStyles.Radio ) | DevExpress.XtraEditors.Controls.CheckStyles.Standard ) ) );
            this.MemLeakAction_Custom.Properties.RadioGroupIndex = 0;
            this.MemLeakAction_Custom.Size = new System.Drawing.Size(254, 19);
            this.MemLeakAction_Custom.TabIndex = 2;
            this.MemLeakAction_Custom.TabStop = false;
            this.MemLeakAction_Custom.EditValueChanged += new System.EventHandler(this.memLeakAction_EditValueChanged);
            // 
            // MemLeakCollectFullSnapshot
            // 
            this.MemLeakCollectFullSnapshot.Location = new System.Drawing.Point(26, 78);
            this.MemLeakCollectFullSnapshot.Name = "memLeakCollectFullSnapshot";
            this.MemLeakCollectFullSnapshot.Properties.Caption = "Collect a full heap snapshot";
            this.MemLeakCollectFullSnapshot.Size = new System.Drawing.Size(226, 19);
            this.MemLeakCollectFullSnapshot.TabIndex = 3;
            this.MemLeakCollectFullSnapshot.CheckedChanged += new System.EventHandler(this.memLeakAction_CheckedChanged);
            // 
            // MemLeakStartUI
            // 
            this.MemLeakStartUI.Location = new System.Drawing.Point(26, 101);
            this.MemLeakStartUI.Name = "memLeakStartUI";
            this.MemLeakStartUI.Properties.Caption = "Start the graphical user interface (if not running)";
            this.MemLeakStartUI.Size = new System.Drawing.Size(330, 19);
            this.MemLeakStartUI.TabIndex = 4;
            this.MemLeakStartUI.CheckedChanged += new System.EventHandler(this.memLeakAction_CheckedChanged);
            // 
            // MemLeakStopSession
            // 
            this.MemLeakStopSession.Location = new System.Drawing.Point(26, 124);
            this.MemLeakStopSession.Name = "memLeakStopSession";
            this.MemLeakStopSession.Properties.Caption = "Stop the profiling session";
            this.MemLeakStopSession.Size = new System.Drawing.Size(330, 19);
            this.MemLeakStopSession.TabIndex = 5;
            this.MemLeakStopSession.CheckedChanged += new System.EventHandler(this.memLeakAction_CheckedChanged);
            // 
            // MemLeakAction_Ask
            // 
            this.MemLeakAction_Ask.Location = new System.Drawing.Point( 10, 26 );
            this.MemLeakAction_Ask.Name = "MemLeakAction_Ask";
            this.MemLeakAction_Ask.Properties.Caption = "Ask user about actions to perform" ;
            this.MemLeakAction_Ask.Properties.CheckStyle = ( (DevExpress.XtraEditors.Controls.CheckStyles)( ( ( DevExpress.XtraEditors.Controls.CheckStyles.UserDefined | DevExpress.XtraEditors.Controls.CheckStyles.Radio ) | DevExpress.XtraEditors.Controls.CheckStyles.Standard ) ) );
            this.MemLeakAction_Ask.Properties.RadioGroupIndex = 0;
            this.MemLeakAction_Ask.Size = new System.Drawing.Size(254, 19);
            this.MemLeakAction_Ask.TabIndex = 1;
            this.MemLeakAction_Ask.TabStop = false;
            this.MemLeakAction_Ask.EditValueChanged += new System.EventHandler(this.memLeakAction_EditValueChanged);
            //
            // memLeakHaltThread
            //
            this.memLeakHaltThread.Location = new System.Drawing.Point(0, 230);
            this.memLeakHaltThread.Name = "memLeakHaltThread";
            this.memLeakHaltThread.Properties.Caption = "Suspend thread until memory leak is handled";
            this.memLeakHaltThread.Size = new System.Drawing.Size(354, 19);
            this.memLeakHaltThread.TabIndex = 3;
            this.memLeakHaltThread.CheckedChanged += new System.EventHandler(this.memLeakAction_CheckedChanged);
            // 
            // MemoryLeakSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Memory Leak";
            this.Controls.Add(this.memLeakHaltThread);
            this.Controls.Add(this.memLeakGroupCtl);
            this.Controls.Add(this.memProfDescLabel);
            this.Controls.Add(this.memLeakHeaderLabel);
            this.Name = "MemoryLeakSettingsPanel";
            this.Size = new System.Drawing.Size(404, 372);
            ((System.ComponentModel.ISupportInitialize)(this.memLeakGroupCtl)).EndInit();
            this.memLeakGroupCtl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakStopSession.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakStartUI.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakCollectFullSnapshot.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakAction_Ask.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MemLeakAction_Custom.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakHaltThread.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void memLeakAction_CheckedChanged(object sender, EventArgs e)
		{
            UpdateControl( );
		}

        /// <summary>
        /// Only ValueChecked was set to an enum, so the type test passes just the radio being
        /// checked. For example, checking Custom sets MemLeakAction to Custom, and UpdateControl
        /// then refreshes the panel.
        /// </summary>
        private void memLeakAction_EditValueChanged( object sender, EventArgs e )
        {
            CheckEdit edit = sender as CheckEdit;
            if( edit != null )
            {
                if (edit.EditValue is MemoryLeakAction)
                {
                    CtlSettings.MemLeakAction = (MemoryLeakAction)edit.EditValue;
                    UpdateControl( );
                }
            }
        }
	}
}
