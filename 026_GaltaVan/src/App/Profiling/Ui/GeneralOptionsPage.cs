/*
 * Options page that binds profiling-session checkboxes to the current session settings through one
 * BindingSource, so ticking a box writes straight into the bound settings object. OnSessionChanged
 * points that source at the current options or clears it. UpdateControlStates enables or disables
 * each checkbox and its hint label from three facts: whether a session is active, whether instance
 * tracking is Full, and whether the edition is Professional. Most checkboxes route CheckedChanged
 * to ChangeFlag, which asks the base page to validate and update the session options.
 */
using System;
using DevExpress.XtraEditors;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.Profiler;

namespace App.Profiling.Ui
{
	public class GeneralOptionsPage : OptionsPageBase
	{
		/// <summary>
		/// Suffix appended to the captions of edition-restricted checkboxes when the edition is not
		/// Professional.
		/// </summary>
		const string PROFESSIONAL_EDITION_ONLY = " (Professional edition only)";

		DevExpress.XtraEditors.LabelControl labelControl2;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private DevExpress.XtraEditors.CheckEdit cBDisposeTracker;
		private DevExpress.XtraEditors.CheckEdit chk_disableInlining;
		private DevExpress.XtraEditors.CheckEdit CBTrackHeapUtilization;
		private DevExpress.XtraEditors.CheckEdit CBEnableRootIdentification;
		private DevExpress.XtraEditors.LabelControl lblJIT;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private DevExpress.XtraEditors.CheckEdit cBAppDomains;
		private DevExpress.XtraEditors.LabelControl labelControl4;
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.CheckEdit cBRealTime;
		private DevExpress.XtraEditors.LabelControl labelControl6;
		private DevExpress.XtraEditors.CheckEdit cBEnableAllocationCallStacks;
		private System.Windows.Forms.BindingSource sessionSettingsBindingSource;
		private CheckEdit chkResources;

		public GeneralOptionsPage()
		{
			this.InitializeComponent();

			bool enableProfilerEdition =
				ProfilerSettings.Edition == GaltaVan.Profiler.ProfilerEdition.Professional;

			if (!enableProfilerEdition)
			{
				// Runs after InitializeComponent has created the controls and set their captions,
				// so the suffix follows the designer caption.
				this.cBAppDomains.Text += PROFESSIONAL_EDITION_ONLY;
				this.chkResources.Text += PROFESSIONAL_EDITION_ONLY;
			}

			// Sharing the checkboxes' binding source lets the error provider report errors for the
			// same settings object.
			this.errorProvider.DataSource = this.sessionSettingsBindingSource;

		}

		protected override void OnSessionChanged(System.EventArgs e)
		{
			// Clearing on null leaves the bound checkboxes with no settings object, while any
			// non-null options rebinds every checkbox at once.
			if (this.CurrentSessionOptions == null)
				this.sessionSettingsBindingSource.Clear();
			else
				this.sessionSettingsBindingSource.DataSource = this.CurrentSessionOptions;
		}

		protected override void UpdateControlStates()
		{
			if (this.CurrentSessionOptions != null)
			{
				bool collectingRealTime = this.CurrentSessionOptions.CollectRealTime;
				bool sessionActive = this.CurrentSessionActive;

				InstanceTracking instanceTracking = this.CurrentSessionOptions.InstanceTracking;

				bool fullInstanceTracking = instanceTracking == InstanceTracking.Full;


				// These two controls and their labels depend only on session activity, because
				// their labels direct edits to other pages.
				this.cBEnableAllocationCallStacks.Enabled = !sessionActive;
				this.labelControl6.Enabled = !sessionActive;
				this.cBRealTime.Enabled = !sessionActive;
				this.labelControl3.Enabled = !sessionActive;
            
				bool enableProfilerEdition =
					ProfilerSettings.Edition == GaltaVan.Profiler.ProfilerEdition.Professional;

				// For example, with tracking not Full and no active session, the dispose tracker,
				// heap tracking and their labels are disabled.
				this.cBDisposeTracker.Enabled = fullInstanceTracking && !sessionActive;
				this.labelControl1.Enabled = fullInstanceTracking && !sessionActive;
				this.CBEnableRootIdentification.Enabled = !sessionActive;
				this.chk_disableInlining.Enabled = !sessionActive;
				this.CBTrackHeapUtilization.Enabled = fullInstanceTracking && !sessionActive;
				this.lblJIT.Enabled = fullInstanceTracking && !sessionActive;
				this.chkResources.Enabled = enableProfilerEdition && !sessionActive;
				// This needs all three conditions: Professional edition, Full tracking and no
				// active session.
				this.cBAppDomains.Enabled = enableProfilerEdition && fullInstanceTracking && !sessionActive;
				this.labelControl4.Enabled = enableProfilerEdition && fullInstanceTracking && !sessionActive;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer-owned components are released only on an explicit Dispose, not from a
			// finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.cBDisposeTracker = new DevExpress.XtraEditors.CheckEdit();
			this.sessionSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.CBEnableRootIdentification = new DevExpress.XtraEditors.CheckEdit();
			this.lblJIT = new DevExpress.XtraEditors.LabelControl();
			this.CBTrackHeapUtilization = new DevExpress.XtraEditors.CheckEdit();
			this.chk_disableInlining = new DevExpress.XtraEditors.CheckEdit();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.chkResources = new DevExpress.XtraEditors.CheckEdit();
			this.cBAppDomains = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
			this.cBRealTime = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.cBEnableAllocationCallStacks = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.cBDisposeTracker.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sessionSettingsBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CBEnableRootIdentification.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CBTrackHeapUtilization.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chk_disableInlining.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkResources.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cBAppDomains.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cBRealTime.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cBEnableAllocationCallStacks.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// labelControl2
			// 
			this.labelControl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelControl2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelControl2.LineVisible = true;
			this.labelControl2.Location = new System.Drawing.Point(0, 0);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(44, 13);
			this.labelControl2.TabIndex = 0;
			this.labelControl2.Text = "General";
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point(20, 122);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(148, 13);
			this.labelControl1.TabIndex = 4;
			this.labelControl1.Text = "(requires full instance tracking)";
			this.labelControl1.Click += new System.EventHandler(this.labelControl1_Click);
			// 
			// cBDisposeTracker
			// 
			this.cBDisposeTracker.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableDisposeTracker", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cBDisposeTracker.Location = new System.Drawing.Point(0, 102);
			this.cBDisposeTracker.Name = "cBDisposeTracker";
			this.cBDisposeTracker.Properties.Caption = "Enable dispose tracker";
			this.cBDisposeTracker.Size = new System.Drawing.Size(346, 18);
			this.cBDisposeTracker.TabIndex = 3;
			this.cBDisposeTracker.CheckedChanged += new System.EventHandler(this.ChangeFlag);
			// 
			// sessionSettingsBindingSource
			// 
			this.sessionSettingsBindingSource.DataSource = typeof(SessionSettings);
			// 
			// CBEnableRootIdentification
			// 
			this.CBEnableRootIdentification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.CBEnableRootIdentification.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableRootIdentification", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.CBEnableRootIdentification.Location = new System.Drawing.Point(0, 280);
			this.CBEnableRootIdentification.Name = "CBEnableRootIdentification";
			this.CBEnableRootIdentification.Properties.Caption = "Enable root identification";
			this.CBEnableRootIdentification.Size = new System.Drawing.Size(346, 18);
			this.CBEnableRootIdentification.TabIndex = 5;
			this.CBEnableRootIdentification.CheckedChanged += new System.EventHandler(this.ChangeFlag);
			// 
			// lblJIT
			// 
			this.lblJIT.Location = new System.Drawing.Point(20, 161);
			this.lblJIT.Name = "lblJIT";
			this.lblJIT.Size = new System.Drawing.Size(148, 13);
			this.lblJIT.TabIndex = 8;
			this.lblJIT.Text = "(requires full instance tracking)";
			// 
			// CBTrackHeapUtilization
			// 
			this.CBTrackHeapUtilization.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "TrackHeapUtilization", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.CBTrackHeapUtilization.Location = new System.Drawing.Point(0, 141);
			this.CBTrackHeapUtilization.Name = "CBTrackHeapUtilization";
			this.CBTrackHeapUtilization.Properties.Caption = "Enable heap utilization tracking";
			this.CBTrackHeapUtilization.Size = new System.Drawing.Size(346, 18);
			this.CBTrackHeapUtilization.TabIndex = 7;
			this.CBTrackHeapUtilization.CheckedChanged += new System.EventHandler(this.ChangeFlag);
			// 
			// chk_disableInlining
			// 
			this.chk_disableInlining.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chk_disableInlining.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "DisableInlining", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.chk_disableInlining.Location = new System.Drawing.Point(0, 302);
			this.chk_disableInlining.Name = "chk_disableInlining";
			this.chk_disableInlining.Properties.Caption = "Disable inlining";
			this.chk_disableInlining.Size = new System.Drawing.Size(346, 18);
			this.chk_disableInlining.TabIndex = 11;
			this.chk_disableInlining.CheckedChanged += new System.EventHandler(this.ChangeFlag);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// chkResources
			// 
			this.chkResources.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableResourceTracker", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.chkResources.Location = new System.Drawing.Point(0, 219);
			this.chkResources.Name = "chkResources";
			this.chkResources.Properties.Caption = "Enable unmanaged resources tracker";
			this.chkResources.Size = new System.Drawing.Size(286, 18);
			this.chkResources.TabIndex = 13;
			this.chkResources.CheckedChanged += new System.EventHandler(this.ChangeFlag);
			// 
			// cBAppDomains
			// 
			this.cBAppDomains.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableAppDomainTracking", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cBAppDomains.Location = new System.Drawing.Point(0, 180);
			this.cBAppDomains.Name = "cBAppDomains";
			this.cBAppDomains.Properties.Caption = "Enable AppDomains tracker";
			this.cBAppDomains.Size = new System.Drawing.Size(286, 18);
			this.cBAppDomains.TabIndex = 14;
			this.cBAppDomains.CheckedChanged += new System.EventHandler(this.ChangeFlag);
			// 
			// labelControl4
			// 
			this.labelControl4.Location = new System.Drawing.Point(20, 200);
			this.labelControl4.Name = "labelControl4";
			this.labelControl4.Size = new System.Drawing.Size(148, 13);
			this.labelControl4.TabIndex = 15;
			this.labelControl4.Text = "(requires full instance tracking)";
			// 
			// cBRealTime
			// 
			this.cBRealTime.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "CollectRealTime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cBRealTime.Location = new System.Drawing.Point(0, 63);
			this.cBRealTime.Name = "cBRealTime";
			this.cBRealTime.Properties.Caption = "Collect real-time data";
			this.cBRealTime.Size = new System.Drawing.Size(346, 18);
			this.cBRealTime.TabIndex = 16;
			// 
			// labelControl3
			// 
			this.labelControl3.Location = new System.Drawing.Point(20, 83);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(189, 13);
			this.labelControl3.TabIndex = 17;
			this.labelControl3.Text = "(use Real-time page to modify settings)";
			// 
			// cBEnableAllocationCallStacks
			// 
			this.cBEnableAllocationCallStacks.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableAllocationCallStacks", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cBEnableAllocationCallStacks.Location = new System.Drawing.Point(0, 24);
			this.cBEnableAllocationCallStacks.Name = "cBEnableAllocationCallStacks";
			this.cBEnableAllocationCallStacks.Properties.Caption = "Collect allocation call stacks";
			this.cBEnableAllocationCallStacks.Size = new System.Drawing.Size(346, 18);
			this.cBEnableAllocationCallStacks.TabIndex = 18;
			// 
			// labelControl6
			// 
			this.labelControl6.Location = new System.Drawing.Point(20, 44);
			this.labelControl6.Name = "labelControl6";
			this.labelControl6.Size = new System.Drawing.Size(194, 13);
			this.labelControl6.TabIndex = 19;
			this.labelControl6.Text = "(use Call stacks page to modify settings)";
			// 
			// GeneralOptionsPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Caption = "General";
			this.Controls.Add(this.labelControl6);
			this.Controls.Add(this.cBEnableAllocationCallStacks);
			this.Controls.Add(this.labelControl3);
			this.Controls.Add(this.cBRealTime);
			this.Controls.Add(this.labelControl4);
			this.Controls.Add(this.cBAppDomains);
			this.Controls.Add(this.chkResources);
			this.Controls.Add(this.lblJIT);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.chk_disableInlining);
			this.Controls.Add(this.CBTrackHeapUtilization);
			this.Controls.Add(this.CBEnableRootIdentification);
			this.Controls.Add(this.cBDisposeTracker);
			this.Name = "GeneralOptionsPage";
			this.Size = new System.Drawing.Size(402, 322);
			((System.ComponentModel.ISupportInitialize)(this.cBDisposeTracker.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sessionSettingsBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CBEnableRootIdentification.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CBTrackHeapUtilization.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chk_disableInlining.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkResources.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cBAppDomains.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cBRealTime.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cBEnableAllocationCallStacks.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// cBRealTime and cBEnableAllocationCallStacks have no handler wired here, so their changes
		/// skip this validation step.
		/// </summary>
		void ChangeFlag(object sender, System.EventArgs e)
		{
			this.ValidateUpdateCurrentSessionOptions();
		}

		private void labelControl1_Click(object sender, System.EventArgs e)
		{
		}
	}
}
