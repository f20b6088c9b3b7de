/*
 * Settings page for snapshot collection: peak-memory tracking and its threshold, a cap on
 * triggered snapshots and timed automatic collection. BindGui ties five editors to properties of
 * the base class's m_SettingsBinding. UpdateGui enables the peak-memory controls only in the
 * Professional edition and with partial instance-type tracking. ValidateChildren keeps the
 * threshold within 0–100. UpdateSettingsObject copies the edited values from m_Settings into
 * m_GuiSettings. Every editor change is routed through ctrl_Change to the base DoUpdateUI.
 */
namespace GaltaVan.Profiler.Gui {
	#region using

	using System;
	using System.ComponentModel;
	using System.Drawing;

	using GaltaVan.Profiler;

	using DevExpress.XtraEditors;
	#endregion //using

	public class ucSettingsCollection : ucSettingsBase {
		/// <summary>
		/// Appended to the peak-memory caption in editions other than Professional.
		/// </summary>
		private const string ProfessionalText = " (Professional edition only)";

		#region Constructor and Destructor

		public ucSettingsCollection() {
			InitializeComponent();

			// Has to follow InitializeComponent, because the bindings need the editor instances it
			// creates.
			BindGui();

			bool inProfessionalMode = (ProfilerSettings.Edition == ProfilerEdition.Professional);
			if (!inProfessionalMode) {	// Professional mode only
				this.chkTrackPeakMemory.Text += ProfessionalText;
			}
		}
		#endregion //Constructor and Destructor

		#region Methods

		private void BindGui() {
			this.chkTrackPeakMemory.DataBindings.Add("Checked", this.m_SettingsBinding, "TrackPeakMemory");
			this.txtPeakMemoryTreshold.DataBindings.Add("EditValue", this.m_SettingsBinding, "PeakMemoryTreshold");

			this.txtMaxTriggeredSnapshots.DataBindings.Add("EditValue", this.m_SettingsBinding, "MaxTriggeredSnapShots");

			this.chkAutoCollectSnapshots.DataBindings.Add("EditValue", this.m_SettingsBinding, "AutoCollectSnapshots");
			this.txtAutoSnapshotInterval.DataBindings.Add("EditValue", this.m_SettingsBinding, "AutoCollectInterval");
		}


		protected override void UpdateGui() {
			base.UpdateGui();

			bool enabled = false;
			// Professional mode only
			if (this.m_Settings != null) {
				bool inProfessionalMode = (ProfilerSettings.Edition == ProfilerEdition.Professional);
				// Both conditions must hold; with no settings object loaded, all three peak-memory
				// controls stay disabled.
				enabled = inProfessionalMode && this.m_Settings.InstanceTracking == InstanceTracking.PartialInstanceTypeTracking;
			}

			this.txtPeakMemoryTreshold.Enabled = enabled;
			this.labelControl2.Enabled = enabled;
			this.chkTrackPeakMemory.Enabled = enabled;
		}

		/// <summary>
		/// Returns true when there is nothing to check. Example: a threshold of 150 returns false
		/// and sets the error only when showMessage is true, while a valid value always clears a
		/// previous error.
		/// </summary>
		public override bool ValidateChildren(bool showMessage) {
			bool result = true;

			if (this.m_Settings == null)
				return true;

			if (this.m_Settings.PeakMemoryTreshold < 0 || this.m_Settings.PeakMemoryTreshold > 100) {
				if (showMessage)
					this.errorProvider1.SetError(this.txtPeakMemoryTreshold, "Peak memory treshold must be between 0% and 100%.");
				result = false;
			} else
				this.errorProvider1.SetError(this.txtPeakMemoryTreshold, null);

			return result;
		}

		/// <summary>
		/// Expects m_Settings to be set, since it is dereferenced without a null check.
		/// </summary>
		protected override void UpdateSettingsObject() {
			base.m_GuiSettings.TrackPeakMemory = this.m_Settings.TrackPeakMemory;

			base.m_GuiSettings.PeakMemoryTreshold = this.m_Settings.PeakMemoryTreshold;

			base.m_GuiSettings.MaxTriggeredSnapShots = this.m_Settings.MaxTriggeredSnapShots;

			base.m_GuiSettings.AutoCollectSnapshots = this.m_Settings.AutoCollectSnapshots;
			base.m_GuiSettings.AutoCollectInterval = this.m_Settings.AutoCollectInterval;
		}

		#endregion //Methods

		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.GroupControl groupControl1;
		private LabelControl labelControl2;
		private LabelControl labelControl1;
		private LabelControl labelControl5;
		private CheckEdit chkTrackPeakMemory;
		private DevExpress.XtraEditors.TextEdit txtAutoSnapshotInterval;
		private CheckEdit chkAutoCollectSnapshots;
		private LabelControl labelControl4;
		private DevExpress.XtraEditors.TextEdit txtMaxTriggeredSnapshots;
		private TextEdit txtPeakMemoryTreshold;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.chkTrackPeakMemory = new DevExpress.XtraEditors.CheckEdit();
			this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
			this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
			this.txtAutoSnapshotInterval = new DevExpress.XtraEditors.TextEdit();
			this.chkAutoCollectSnapshots = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
			this.txtMaxTriggeredSnapshots = new DevExpress.XtraEditors.TextEdit();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.txtPeakMemoryTreshold = new DevExpress.XtraEditors.TextEdit();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.chkTrackPeakMemory.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
			this.groupControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtAutoSnapshotInterval.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkAutoCollectSnapshots.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtMaxTriggeredSnapshots.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtPeakMemoryTreshold.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// labelControl3
			// 
			this.labelControl3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelControl3.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelControl3.Appearance.Options.UseFont = true;
			this.labelControl3.LineVisible = true;
			this.labelControl3.Location = new System.Drawing.Point(0, 0);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(59, 13);
			this.labelControl3.TabIndex = 1;
			this.labelControl3.Text = "Snapshots";
			// 
			// chkTrackPeakMemory
			// 
			this.chkTrackPeakMemory.Location = new System.Drawing.Point(0, 26);
			this.chkTrackPeakMemory.Name = "chkTrackPeakMemory";
			this.chkTrackPeakMemory.Properties.Caption = "Collect peak memory snapshot";
			this.chkTrackPeakMemory.Size = new System.Drawing.Size(352, 18);
			this.chkTrackPeakMemory.TabIndex = 2;
			this.chkTrackPeakMemory.CheckedChanged += new System.EventHandler(this.ctrl_Change);
			// 
			// groupControl1
			// 
			this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupControl1.Controls.Add(this.labelControl5);
			this.groupControl1.Controls.Add(this.txtAutoSnapshotInterval);
			this.groupControl1.Controls.Add(this.chkAutoCollectSnapshots);
			this.groupControl1.Location = new System.Drawing.Point(0, 77);
			this.groupControl1.Name = "groupControl1";
			this.groupControl1.Size = new System.Drawing.Size(402, 82);
			this.groupControl1.TabIndex = 25;
			this.groupControl1.Text = "Automatic snapshot collection";
			this.groupControl1.UseDisabledStatePainter = false;
			// 
			// labelControl5
			// 
			this.labelControl5.Location = new System.Drawing.Point(84, 54);
			this.labelControl5.Name = "labelControl5";
			this.labelControl5.Size = new System.Drawing.Size(37, 13);
			this.labelControl5.TabIndex = 2;
			this.labelControl5.Text = "minutes";
			// 
			// txtAutoSnapshotInterval
			// 
			this.txtAutoSnapshotInterval.EditValue = "10";
			this.txtAutoSnapshotInterval.Location = new System.Drawing.Point(28, 50);
			this.txtAutoSnapshotInterval.Name = "txtAutoSnapshotInterval";
			this.txtAutoSnapshotInterval.Properties.Appearance.Options.UseTextOptions = true;
			this.txtAutoSnapshotInterval.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.txtAutoSnapshotInterval.Properties.Mask.EditMask = "N0";
			this.txtAutoSnapshotInterval.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.txtAutoSnapshotInterval.Properties.Mask.UseMaskAsDisplayFormat = true;
			this.txtAutoSnapshotInterval.Size = new System.Drawing.Size(50, 20);
			this.txtAutoSnapshotInterval.TabIndex = 1;
			this.txtAutoSnapshotInterval.TextChanged += new System.EventHandler(this.ctrl_Change);
			// 
			// chkAutoCollectSnapshots
			// 
			this.chkAutoCollectSnapshots.Location = new System.Drawing.Point(8, 26);
			this.chkAutoCollectSnapshots.Name = "chkAutoCollectSnapshots";
			this.chkAutoCollectSnapshots.Properties.Caption = "Automatically collect a heap snapshot every...";
			this.chkAutoCollectSnapshots.Size = new System.Drawing.Size(288, 18);
			this.chkAutoCollectSnapshots.TabIndex = 0;
			this.chkAutoCollectSnapshots.CheckedChanged += new System.EventHandler(this.ctrl_Change);
			// 
			// labelControl4
			// 
			this.labelControl4.Appearance.Options.UseTextOptions = true;
			this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl4.Location = new System.Drawing.Point(0, 177);
			this.labelControl4.Name = "labelControl4";
			this.labelControl4.Size = new System.Drawing.Size(282, 14);
			this.labelControl4.TabIndex = 26;
			this.labelControl4.Text = "Maximum number of software triggered heap snapshots:";
			// 
			// txtMaxTriggeredSnapshots
			// 
			this.txtMaxTriggeredSnapshots.EditValue = "10";
			this.txtMaxTriggeredSnapshots.Location = new System.Drawing.Point(288, 175);
			this.txtMaxTriggeredSnapshots.Name = "txtMaxTriggeredSnapshots";
			this.txtMaxTriggeredSnapshots.Properties.Mask.EditMask = "N0";
			this.txtMaxTriggeredSnapshots.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.txtMaxTriggeredSnapshots.Properties.Mask.UseMaskAsDisplayFormat = true;
			this.txtMaxTriggeredSnapshots.Size = new System.Drawing.Size(50, 20);
			this.txtMaxTriggeredSnapshots.TabIndex = 27;
			this.txtMaxTriggeredSnapshots.TextChanged += new System.EventHandler(this.ctrl_Change);
			// 
			// labelControl2
			// 
			this.labelControl2.Location = new System.Drawing.Point(19, 50);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(110, 13);
			this.labelControl2.TabIndex = 28;
			this.labelControl2.Text = "Peak memory treshold:";
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point(192, 50);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(11, 13);
			this.labelControl1.TabIndex = 30;
			this.labelControl1.Text = "%";
			// 
			// txtPeakMemoryTreshold
			// 
			this.txtPeakMemoryTreshold.EditValue = "10";
			this.txtPeakMemoryTreshold.Location = new System.Drawing.Point(136, 46);
			this.txtPeakMemoryTreshold.Name = "txtPeakMemoryTreshold";
			this.txtPeakMemoryTreshold.Properties.Appearance.Options.UseTextOptions = true;
			this.txtPeakMemoryTreshold.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.txtPeakMemoryTreshold.Properties.Mask.EditMask = "N0";
			this.txtPeakMemoryTreshold.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.txtPeakMemoryTreshold.Properties.Mask.UseMaskAsDisplayFormat = true;
			this.txtPeakMemoryTreshold.Size = new System.Drawing.Size(50, 20);
			this.txtPeakMemoryTreshold.TabIndex = 29;
			this.txtPeakMemoryTreshold.EditValueChanged += new System.EventHandler(this.ctrl_Change);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// ucSettingsCollection
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Category = "Snapshots";
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.txtPeakMemoryTreshold);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.txtMaxTriggeredSnapshots);
			this.Controls.Add(this.labelControl4);
			this.Controls.Add(this.labelControl3);
			this.Controls.Add(this.groupControl1);
			this.Controls.Add(this.chkTrackPeakMemory);
			this.Name = "ucSettingsCollection";
			this.Size = new System.Drawing.Size(402, 238);
			((System.ComponentModel.ISupportInitialize)(this.chkTrackPeakMemory.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
			this.groupControl1.ResumeLayout(false);
			this.groupControl1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtAutoSnapshotInterval.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkAutoCollectSnapshots.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtMaxTriggeredSnapshots.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtPeakMemoryTreshold.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		#region Events Handlers
		/// <summary>
		/// Wired in InitializeComponent to the CheckedChanged, TextChanged or EditValueChanged
		/// event of each editor.
		/// </summary>
		private void ctrl_Change(object sender, EventArgs e) {
			DoUpdateUI();
		}
		#endregion // Events Handlers
	}
}
