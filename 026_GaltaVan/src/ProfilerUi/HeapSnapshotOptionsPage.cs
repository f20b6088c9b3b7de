/*
 * Edits the heap snapshot settings of a profile through data binding to ProfileDataSource.
 * Peak-memory controls are enabled only in the Professional edition with instance tracking on.
 * ValidateInput checks the peak memory threshold range and flags errors through an ErrorProvider.
 * ApplySettings copies the profile's snapshot values into ProfilingConfiguration. Every editor's
 * change event goes through OnChange to OnDataChanged.
 */
namespace ProfilerUi {
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Repository;
	using DevExpress.XtraEditors.Mask;

	using DevExpress.Utils;

	using GaltaVan.Profiler;

	public class HeapSnapshotOptionsPage : OptionsPageBase {
		private const string proMsgText = " (Professional edition only)";
		private LabelControl labelControl2;
		private GroupControl groupControl1;
		private LabelControl labelControl7;
		private LabelControl labelControl8;
		private CheckEdit cbTrackPeakMemory;
		private TextEdit txtAutoCollectPeriod;
		private CheckEdit cbAutoCollect;
		private TextEdit txtSysCalls;
		private LabelControl labelControl1;
		private LabelControl labelControl2x;
		private TextEdit txtPeakMemTrigger;
		private ErrorProvider errorProvider;
		private System.ComponentModel.IContainer components;


		public HeapSnapshotOptionsPage() {
			// Controls must exist before InitBindings can attach bindings to them.
			InitializeComponent();
			InitBindings();

			// If this isn't the Professional edition, make it clear that peak memory snapshots aren't available
			if ( ProfilerSettings.Edition != ProfilerEdition.Professional ) {
				this.cbTrackPeakMemory.Text += proMsgText;
			}

		}

		/// <summary>
		/// Each binding ties an editor property to the ProfileDataSource property named in its
		/// third argument, so edits reach the profile without manual copying.
		/// </summary>
		private void InitBindings() {
			// Snapshot triggers

			this.cbTrackPeakMemory.DataBindings.Add( new System.Windows.Forms.Binding( "Checked", ProfileDataSource,
				"TrackPeakMemory" ) );
			this.txtPeakMemTrigger.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue",
				ProfileDataSource, "PeakMemoryTreshold" ) );
			txtSysCalls.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", ProfileDataSource,
				"MaxTriggeredSnapShots" ) );

			// Auto collection

			cbAutoCollect.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", ProfileDataSource,
				"AutoCollectSnapshots" ) );
			txtAutoCollectPeriod.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", ProfileDataSource,
				"AutoCollectInterval" ) );
		}

		protected override void UpdateEnabledState() {
			base.UpdateEnabledState();

			// When Profile is null this stays false, so the peak-memory threshold field, its label
			// and checkbox are disabled.
			bool isTrackSysCalls = false;
			if ( Profile != null )
				isTrackSysCalls = (ProfilerSettings.Edition == ProfilerEdition.Professional) &&
					(Profile.InstanceTracking == InstanceTracking.TrackingEnabled);
			txtPeakMemTrigger.Enabled = isTrackSysCalls;
			labelControl2x.Enabled = isTrackSysCalls;
			cbTrackPeakMemory.Enabled = isTrackSysCalls;
		}

		public override bool ValidateInput( bool showUI ) {

			bool fState = true;

			if ( Profile != null ) {
				// Both bounds are inclusive: 0 and 100 pass, while -1 or 150 fail. A null Profile
				// skips the check and the page reports valid.
				if ( Profile.PeakMemoryTreshold < 0 || Profile.PeakMemoryTreshold > 100 ) {
					if ( showUI ) {
						errorProvider.SetError( txtPeakMemTrigger, "Peak memory treshold must be between 0% and 100%." );
					}
					fState = false;
				} else {
					// A valid value clears any earlier error mark even when showUI is false.
					errorProvider.SetError( txtPeakMemTrigger, null );
				}
			}

			return fState;
		}

		protected override void ApplySettings() {
			// Only these five snapshot values are copied; the Profile is read directly, with no
			// null check here.
			ProfilingConfiguration.TrackPeakMemory = Profile.TrackPeakMemory;
			ProfilingConfiguration.PeakMemoryTreshold = Profile.PeakMemoryTreshold;
			ProfilingConfiguration.MaxTriggeredSnapShots = Profile.MaxTriggeredSnapShots;
			ProfilingConfiguration.AutoCollectSnapshots = Profile.AutoCollectSnapshots;
			ProfilingConfiguration.AutoCollectInterval = Profile.AutoCollectInterval;
		}

		#region Component Designer generated code

		protected override void Dispose( bool disposing ) {
			if ( disposing ) {
				// The errorProvider was created with this container, so disposing components also
				// disposes it.
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.cbTrackPeakMemory = new DevExpress.XtraEditors.CheckEdit();
			this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
			this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
			this.txtAutoCollectPeriod = new DevExpress.XtraEditors.TextEdit();
			this.cbAutoCollect = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
			this.txtSysCalls = new DevExpress.XtraEditors.TextEdit();
			this.labelControl2x = new DevExpress.XtraEditors.LabelControl();
			this.txtPeakMemTrigger = new DevExpress.XtraEditors.TextEdit();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.errorProvider = new System.Windows.Forms.ErrorProvider( this.components );
			((System.ComponentModel.ISupportInitialize)(this.cbTrackPeakMemory.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
			this.groupControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtAutoCollectPeriod.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbAutoCollect.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtSysCalls.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtPeakMemTrigger.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// labelControl2
			// 
			this.labelControl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelControl2.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold );
			this.labelControl2.Appearance.Options.UseFont = true;
			this.labelControl2.LineVisible = true;
			this.labelControl2.Location = new System.Drawing.Point( 0, 0 );
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size( 59, 13 );
			this.labelControl2.TabIndex = 1;
			this.labelControl2.Text = "Snapshots";
			// 
			// cbTrackPeakMemory
			// 
			this.cbTrackPeakMemory.Location = new System.Drawing.Point( 0, 26 );
			this.cbTrackPeakMemory.Name = "cbTrackPeakMemory";
			this.cbTrackPeakMemory.Properties.Caption = "Collect peak memory snapshot";
			this.cbTrackPeakMemory.Size = new System.Drawing.Size( 352, 18 );
			this.cbTrackPeakMemory.TabIndex = 2;
			this.cbTrackPeakMemory.CheckedChanged += new System.EventHandler( this.OnChange );
			// 
			// groupControl1
			// 
			this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupControl1.Controls.Add( this.labelControl8 );
			this.groupControl1.Controls.Add( this.txtAutoCollectPeriod );
			this.groupControl1.Controls.Add( this.cbAutoCollect );
			this.groupControl1.Location = new System.Drawing.Point( 0, 77 );
			this.groupControl1.Name = "groupControl1";
			this.groupControl1.Size = new System.Drawing.Size( 402, 82 );
			this.groupControl1.TabIndex = 25;
			this.groupControl1.Text = "Automatic snapshot collection";
			this.groupControl1.UseDisabledStatePainter = false;
			// 
			// labelControl8
			// 
			this.labelControl8.Location = new System.Drawing.Point( 84, 54 );
			this.labelControl8.Name = "labelControl8";
			this.labelControl8.Size = new System.Drawing.Size( 37, 13 );
			this.labelControl8.TabIndex = 2;
			this.labelControl8.Text = "minutes";
			// 
			// txtAutoCollectPeriod
			// 
			this.txtAutoCollectPeriod.EditValue = "10";
			this.txtAutoCollectPeriod.Location = new System.Drawing.Point( 28, 50 );
			this.txtAutoCollectPeriod.Name = "txtAutoCollectPeriod";
			this.txtAutoCollectPeriod.Properties.Appearance.Options.UseTextOptions = true;
			this.txtAutoCollectPeriod.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.txtAutoCollectPeriod.Properties.Mask.EditMask = "N0";
			this.txtAutoCollectPeriod.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.txtAutoCollectPeriod.Properties.Mask.UseMaskAsDisplayFormat = true;
			this.txtAutoCollectPeriod.Size = new System.Drawing.Size( 50, 20 );
			this.txtAutoCollectPeriod.TabIndex = 1;
			this.txtAutoCollectPeriod.TextChanged += new System.EventHandler( this.OnChange );
			// 
			// cbAutoCollect
			// 
			this.cbAutoCollect.Location = new System.Drawing.Point( 8, 26 );
			this.cbAutoCollect.Name = "cbAutoCollect";
			this.cbAutoCollect.Properties.Caption = "Automatically collect a heap snapshot every...";
			this.cbAutoCollect.Size = new System.Drawing.Size( 288, 18 );
			this.cbAutoCollect.TabIndex = 0;
			this.cbAutoCollect.CheckedChanged += new System.EventHandler( this.OnChange );
			// 
			// labelControl7
			// 
			this.labelControl7.Appearance.Options.UseTextOptions = true;
			this.labelControl7.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl7.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl7.Location = new System.Drawing.Point( 0, 177 );
			this.labelControl7.Name = "labelControl7";
			this.labelControl7.Size = new System.Drawing.Size( 282, 14 );
			this.labelControl7.TabIndex = 26;
			this.labelControl7.Text = "Maximum number of software triggered heap snapshots:";
			// 
			// txtSysCalls
			// 
			this.txtSysCalls.EditValue = "10";
			this.txtSysCalls.Location = new System.Drawing.Point( 288, 175 );
			this.txtSysCalls.Name = "txtSysCalls";
			this.txtSysCalls.Properties.Mask.EditMask = "N0";
			this.txtSysCalls.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.txtSysCalls.Properties.Mask.UseMaskAsDisplayFormat = true;
			this.txtSysCalls.Size = new System.Drawing.Size( 50, 20 );
			this.txtSysCalls.TabIndex = 27;
			this.txtSysCalls.TextChanged += new System.EventHandler( this.OnChange );
			// 
			// labelControl2x
			// 
			this.labelControl2x.Location = new System.Drawing.Point( 19, 50 );
			this.labelControl2x.Name = "labelControl2x";
			this.labelControl2x.Size = new System.Drawing.Size( 110, 13 );
			this.labelControl2x.TabIndex = 28;
			this.labelControl2x.Text = "Peak memory treshold:";
			// 
			// txtPeakMemTrigger
			// 
			this.txtPeakMemTrigger.EditValue = "10";
			this.txtPeakMemTrigger.Location = new System.Drawing.Point( 136, 46 );
			this.txtPeakMemTrigger.Name = "txtPeakMemTrigger";
			this.txtPeakMemTrigger.Properties.Appearance.Options.UseTextOptions = true;
			this.txtPeakMemTrigger.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.txtPeakMemTrigger.Properties.Mask.EditMask = "N0";
			this.txtPeakMemTrigger.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.txtPeakMemTrigger.Properties.Mask.UseMaskAsDisplayFormat = true;
			this.txtPeakMemTrigger.Size = new System.Drawing.Size( 50, 20 );
			this.txtPeakMemTrigger.TabIndex = 29;
			this.txtPeakMemTrigger.EditValueChanged += new System.EventHandler( this.OnChange );
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point( 192, 50 );
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size( 11, 13 );
			this.labelControl1.TabIndex = 30;
			this.labelControl1.Text = "%";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// HeapSnapshotOptionsPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.MyHelpTopic = "Snapshots";
			this.Controls.Add( this.labelControl1 );
			this.Controls.Add( this.txtPeakMemTrigger );
			this.Controls.Add( this.labelControl2x );
			this.Controls.Add( this.txtSysCalls );
			this.Controls.Add( this.labelControl7 );
			this.Controls.Add( this.labelControl2 );
			this.Controls.Add( this.groupControl1 );
			this.Controls.Add( this.cbTrackPeakMemory );
			this.Name = "HeapSnapshotOptionsPage";
			this.Size = new System.Drawing.Size( 402, 238 );
			((System.ComponentModel.ISupportInitialize)(this.cbTrackPeakMemory.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
			this.groupControl1.ResumeLayout( false );
			this.groupControl1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtAutoCollectPeriod.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbAutoCollect.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtSysCalls.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtPeakMemTrigger.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// A shared handler for checkbox, text and edit-value changes that reports any edit to the
		/// base page.
		/// </summary>
		private void OnChange( object sender, System.EventArgs e ) {
			OnDataChanged();
		}
	}
}
