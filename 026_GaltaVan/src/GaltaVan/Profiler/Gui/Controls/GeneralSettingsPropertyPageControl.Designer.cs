using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraEditors;

namespace GaltaVan.Profiler.Gui.Controls {
    partial class GeneralSettingsPropertyPageControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.LabelControl lcGeneral;
        private DevExpress.XtraEditors.CheckEdit chkCollectRealTime;
        private System.Windows.Forms.BindingSource sessionSettingsBindingSource;
        private DevExpress.XtraEditors.CheckEdit chkTrackHeapUtilization;
        private DevExpress.XtraEditors.CheckEdit chkEnableDisposeTracker;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private DevExpress.XtraEditors.CheckEdit chkCollectCallStacks;
        private DevExpress.XtraEditors.LabelControl lcCallStackReference;
        private DevExpress.XtraEditors.LabelControl lcRealTimeRef;
        private DevExpress.XtraEditors.CheckEdit chkResourceTracker;
        private DevExpress.XtraEditors.LabelControl lcHeapProfilingReference;
        private DevExpress.XtraEditors.CheckEdit chkAppDomainTracker;
        private DevExpress.XtraEditors.CheckEdit chkEnableRootIdentification;
        private DevExpress.XtraEditors.CheckEdit chkDisableInlining;
        private DevExpress.XtraEditors.LabelControl lcCallStackRef;
        private DevExpress.XtraEditors.LabelControl lcAppDomainTrackerReference;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.lcGeneral = new DevExpress.XtraEditors.LabelControl();
            this.lcCallStackReference = new DevExpress.XtraEditors.LabelControl();
            this.chkEnableDisposeTracker = new DevExpress.XtraEditors.CheckEdit();
            this.sessionSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.chkEnableRootIdentification = new DevExpress.XtraEditors.CheckEdit();
            this.lcHeapProfilingReference = new DevExpress.XtraEditors.LabelControl();
            this.chkTrackHeapUtilization = new DevExpress.XtraEditors.CheckEdit();
            this.chkDisableInlining = new DevExpress.XtraEditors.CheckEdit();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.chkResourceTracker = new DevExpress.XtraEditors.CheckEdit();
            this.chkAppDomainTracker = new DevExpress.XtraEditors.CheckEdit();
            this.lcAppDomainTrackerReference = new DevExpress.XtraEditors.LabelControl();
            this.lcCallStackRef = new DevExpress.XtraEditors.LabelControl();
            this.chkCollectRealTime = new DevExpress.XtraEditors.CheckEdit();
            this.lcRealTimeRef = new DevExpress.XtraEditors.LabelControl();
            this.chkCollectCallStacks = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEnableDisposeTracker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sessionSettingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEnableRootIdentification.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkTrackHeapUtilization.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkDisableInlining.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkResourceTracker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAppDomainTracker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCollectRealTime.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCollectCallStacks.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lcGeneral
            // 
            this.lcGeneral.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lcGeneral.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lcGeneral.LineVisible = true;
            this.lcGeneral.Location = new System.Drawing.Point(0, 0);
            this.lcGeneral.Name = "lcGeneral";
            this.lcGeneral.Size = new System.Drawing.Size(44, 13);
            this.lcGeneral.TabIndex = 0;
            this.lcGeneral.Text = "General";
            // 
            // lcCallStackReference
            // 
            this.lcCallStackReference.Location = new System.Drawing.Point(20, 122);
            this.lcCallStackReference.Name = "lcCallStackReference";
            this.lcCallStackReference.Size = new System.Drawing.Size(148, 13);
            this.lcCallStackReference.TabIndex = 4;
            this.lcCallStackReference.Text = "(requires full instance tracking)";
            this.lcCallStackReference.Click += new System.EventHandler(this.lcCallStackReference_Click);
            // 
            // chkEnableDisposeTracker
            // 
            this.chkEnableDisposeTracker.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableDisposeTracker", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkEnableDisposeTracker.Location = new System.Drawing.Point(0, 102);
            this.chkEnableDisposeTracker.Name = "chkEnableDisposeTracker";
            this.chkEnableDisposeTracker.Properties.Caption = "Enable dispose tracker";
            this.chkEnableDisposeTracker.Size = new System.Drawing.Size(346, 18);
            this.chkEnableDisposeTracker.TabIndex = 3;
            this.chkEnableDisposeTracker.CheckedChanged += new System.EventHandler(this.DataBoundControl_CheckedChanged);
            // 
            // sessionSettingsBindingSource
            // 
            this.sessionSettingsBindingSource.DataSource = typeof(GaltaVan.Profiler.SessionSettings);
            // 
            // chkEnableRootIdentification
            // 
            this.chkEnableRootIdentification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkEnableRootIdentification.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableRootIdentification", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkEnableRootIdentification.Location = new System.Drawing.Point(0, 280);
            this.chkEnableRootIdentification.Name = "chkEnableRootIdentification";
            this.chkEnableRootIdentification.Properties.Caption = "Enable root identification";
            this.chkEnableRootIdentification.Size = new System.Drawing.Size(346, 18);
            this.chkEnableRootIdentification.TabIndex = 5;
            this.chkEnableRootIdentification.CheckedChanged += new System.EventHandler(this.DataBoundControl_CheckedChanged);
            // 
            // lcHeapProfilingReference
            // 
            this.lcHeapProfilingReference.Location = new System.Drawing.Point(20, 161);
            this.lcHeapProfilingReference.Name = "lcHeapProfilingReference";
            this.lcHeapProfilingReference.Size = new System.Drawing.Size(148, 13);
            this.lcHeapProfilingReference.TabIndex = 8;
            this.lcHeapProfilingReference.Text = "(requires full instance tracking)";
            // 
            // chkTrackHeapUtilization
            // 
            this.chkTrackHeapUtilization.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "TrackHeapUtilization", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkTrackHeapUtilization.Location = new System.Drawing.Point(0, 141);
            this.chkTrackHeapUtilization.Name = "chkTrackHeapUtilization";
            this.chkTrackHeapUtilization.Properties.Caption = "Enable heap utilization tracking";
            this.chkTrackHeapUtilization.Size = new System.Drawing.Size(346, 18);
            this.chkTrackHeapUtilization.TabIndex = 7;
            this.chkTrackHeapUtilization.CheckedChanged += new System.EventHandler(this.DataBoundControl_CheckedChanged);
            // 
            // chkDisableInlining
            // 
            this.chkDisableInlining.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkDisableInlining.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "DisableInlining", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkDisableInlining.Location = new System.Drawing.Point(0, 302);
            this.chkDisableInlining.Name = "chkDisableInlining";
            this.chkDisableInlining.Properties.Caption = "Disable inlining";
            this.chkDisableInlining.Size = new System.Drawing.Size(346, 18);
            this.chkDisableInlining.TabIndex = 11;
            this.chkDisableInlining.CheckedChanged += new System.EventHandler(this.DataBoundControl_CheckedChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // chkResourceTracker
            // 
            this.chkResourceTracker.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableResourceTracker", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkResourceTracker.Location = new System.Drawing.Point(0, 219);
            this.chkResourceTracker.Name = "chkResourceTracker";
            this.chkResourceTracker.Properties.Caption = "Enable unmanaged resources tracker";
            this.chkResourceTracker.Size = new System.Drawing.Size(286, 18);
            this.chkResourceTracker.TabIndex = 13;
            this.chkResourceTracker.CheckedChanged += new System.EventHandler(this.DataBoundControl_CheckedChanged);
            // 
            // chkAppDomainTracker
            // 
            this.chkAppDomainTracker.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableAppDomainTracking", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkAppDomainTracker.Location = new System.Drawing.Point(0, 180);
            this.chkAppDomainTracker.Name = "chkAppDomainTracker";
            this.chkAppDomainTracker.Properties.Caption = "Enable AppDomains tracker";
            this.chkAppDomainTracker.Size = new System.Drawing.Size(286, 18);
            this.chkAppDomainTracker.TabIndex = 14;
            this.chkAppDomainTracker.CheckedChanged += new System.EventHandler(this.DataBoundControl_CheckedChanged);
            // 
            // lcAppDomainTrackerReference
            // 
            this.lcAppDomainTrackerReference.Location = new System.Drawing.Point(20, 200);
            this.lcAppDomainTrackerReference.Name = "lcAppDomainTrackerReference";
            this.lcAppDomainTrackerReference.Size = new System.Drawing.Size(148, 13);
            this.lcAppDomainTrackerReference.TabIndex = 15;
            this.lcAppDomainTrackerReference.Text = "(requires full instance tracking)";
            // 
            // lcCallStackRef
            // 
            this.lcCallStackRef.Location = new System.Drawing.Point(20, 83);
            this.lcCallStackRef.Name = "lcCallStackRef";
            this.lcCallStackRef.Size = new System.Drawing.Size(189, 13);
            this.lcCallStackRef.TabIndex = 17;
            this.lcCallStackRef.Text = "(use Real-time page to modify settings)";
            // 
            // chkCollectRealTime
            // 
            this.chkCollectRealTime.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "CollectRealTime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkCollectRealTime.Location = new System.Drawing.Point(0, 63);
            this.chkCollectRealTime.Name = "chkCollectRealTime";
            this.chkCollectRealTime.Properties.Caption = "Collect real-time data";
            this.chkCollectRealTime.Size = new System.Drawing.Size(346, 18);
            this.chkCollectRealTime.TabIndex = 16;
            // 
            // lcRealTimeRef
            // 
            this.lcRealTimeRef.Location = new System.Drawing.Point(20, 44);
            this.lcRealTimeRef.Name = "lcRealTimeRef";
            this.lcRealTimeRef.Size = new System.Drawing.Size(194, 13);
            this.lcRealTimeRef.TabIndex = 19;
            this.lcRealTimeRef.Text = "(use Call stacks page to modify settings)";
            // 
            // chkCollectCallStacks
            // 
            this.chkCollectCallStacks.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.sessionSettingsBindingSource, "EnableAllocationCallStacks", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkCollectCallStacks.Location = new System.Drawing.Point(0, 24);
            this.chkCollectCallStacks.Name = "chkCollectCallStacks";
            this.chkCollectCallStacks.Properties.Caption = "Collect allocation call stacks";
            this.chkCollectCallStacks.Size = new System.Drawing.Size(346, 18);
            this.chkCollectCallStacks.TabIndex = 18;
            // 
            // GeneralSettingsPropertyPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "General";
            this.Controls.Add(this.lcRealTimeRef);
            this.Controls.Add(this.chkCollectCallStacks);
            this.Controls.Add(this.lcCallStackRef);
            this.Controls.Add(this.chkCollectRealTime);
            this.Controls.Add(this.lcAppDomainTrackerReference);
            this.Controls.Add(this.chkAppDomainTracker);
            this.Controls.Add(this.chkResourceTracker);
            this.Controls.Add(this.lcHeapProfilingReference);
            this.Controls.Add(this.lcCallStackReference);
            this.Controls.Add(this.lcGeneral);
            this.Controls.Add(this.chkDisableInlining);
            this.Controls.Add(this.chkTrackHeapUtilization);
            this.Controls.Add(this.chkEnableRootIdentification);
            this.Controls.Add(this.chkEnableDisposeTracker);
            this.Name = "GeneralSettingsPropertyPageControl";
            this.Size = new System.Drawing.Size(402, 322);
            ((System.ComponentModel.ISupportInitialize)(this.chkEnableDisposeTracker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sessionSettingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEnableRootIdentification.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkTrackHeapUtilization.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkDisableInlining.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkResourceTracker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkAppDomainTracker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCollectRealTime.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCollectCallStacks.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
