/*
 * Presents the active session's general profiling options as check boxes bound through a
 * BindingSource to SessionSettings properties. OnSessionChanged points the binding at the new
 * session, or clears it when there is none. UpdateData then enables each option from whether the
 * session has started, its instance tracking level and the product edition. Toggling most boxes
 * reports the page as modified.
 */
namespace NetMemProfilerBase
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;

    using Binding = System.Windows.Forms.Binding;

    using NetMemProfilerVisualization;

    using GaltaVan.Profiler;

    public class GeneralPage : NetMemProfilerPage
    {
        /// <summary>
        /// Appended to the captions of the edition-gated options when the edition is not
        /// Professional.
        /// </summary>
        private const string ProfessionalSku = " (Professional edition only)";

        private LabelControl label1;
        private IContainer components;
        private CheckEdit dtTrackRealTime;
        private CheckEdit dtTrackCallStacks;
        private CheckEdit dtEnableRootId;
        private CheckEdit dtTrackHeapUtilization;
        private LabelControl label4;
        private ErrorProvider errorProvider;
        private LabelControl label5;
        private LabelControl label6;
        private CheckEdit dtEnableDisposeTracker;
        private BindingSource bindingSource;
        private CheckEdit dtEnableAppDomains;
        private LabelControl label7;
        private CheckEdit dtDisableInlining;
        private CheckEdit dtEnableResourceTracker;
        private LabelControl label11;

        public GeneralPage()
        {
            InitializeComponent();

            // True only for ProfilerEdition.Professional; the same test gates these two options in
            // UpdateData.
            bool isEnterpriseSku = ProfilerSettings.Edition == ProfilerEdition.Professional;
            if (!isEnterpriseSku)
            {
                dtEnableAppDomains.Text += ProfessionalSku;
                dtEnableResourceTracker.Text += ProfessionalSku;
            }

            // Makes errors reported by the bound settings appear beside their controls.
            errorProvider.DataSource = bindingSource;
        }

        protected override void OnSessionChanged(EventArgs e)
        {
            if (ActiveSession == null)
            {
                // Clearing the binding keeps a previous session's values off screen.
                this.bindingSource.Clear();
                return;
            }

            bindingSource.DataSource = ActiveSession;
        }

        protected override void UpdateData()
        {
            if (ActiveSession == null)
            {
                return;
            }

            // Once the session has started, every option and hint label is disabled. Before that,
            // dispose and heap tracking need InstanceTracking.Full, the resource tracker needs
            // Professional, and AppDomain tracking needs both. For example, an unstarted
            // Professional session without full tracking enables the resource tracker but disables
            // the AppDomain, dispose and heap options.
            bool isRealtimeEnabled = ActiveSession.CollectRealTime;
            bool isSessionStarted = IsSessionStarted;
            InstanceTracking instanceTracking = ActiveSession.InstanceTracking;
            bool isFullInstanceTracking = instanceTracking == InstanceTracking.Full;

            // The call stack and real-time boxes have no DataModified handler; their hint labels
            // direct edits to other pages.
            dtTrackCallStacks.Enabled = !isSessionStarted;
            label7.Enabled = !isSessionStarted;
            dtTrackRealTime.Enabled = !isSessionStarted;
            label6.Enabled = !isSessionStarted;

            bool isEnterpriseSku = ProfilerSettings.Edition == ProfilerEdition.Professional;

            dtEnableDisposeTracker.Enabled = isFullInstanceTracking && !isSessionStarted;
            label4.Enabled = isFullInstanceTracking && !isSessionStarted;
            dtEnableRootId.Enabled = !isSessionStarted;
            dtDisableInlining.Enabled = !isSessionStarted;
            dtTrackHeapUtilization.Enabled = isFullInstanceTracking && !isSessionStarted;
            label5.Enabled = isFullInstanceTracking && !isSessionStarted;
            dtEnableResourceTracker.Enabled = isEnterpriseSku && !isSessionStarted;
            dtEnableAppDomains.Enabled = isEnterpriseSku && isFullInstanceTracking && !isSessionStarted;
            label11.Enabled = isEnterpriseSku && isFullInstanceTracking && !isSessionStarted;
        }     

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.label4 = new DevExpress.XtraEditors.LabelControl();
            this.dtEnableDisposeTracker = new DevExpress.XtraEditors.CheckEdit();
            this.bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dtEnableRootId = new DevExpress.XtraEditors.CheckEdit();
            this.label5 = new DevExpress.XtraEditors.LabelControl();
            this.dtTrackHeapUtilization = new DevExpress.XtraEditors.CheckEdit();
            this.dtDisableInlining = new DevExpress.XtraEditors.CheckEdit();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.dtEnableResourceTracker = new DevExpress.XtraEditors.CheckEdit();
            this.dtEnableAppDomains = new DevExpress.XtraEditors.CheckEdit();
            this.label11 = new DevExpress.XtraEditors.LabelControl();
            this.label6 = new DevExpress.XtraEditors.LabelControl();
            this.dtTrackRealTime = new DevExpress.XtraEditors.CheckEdit();
            this.label7 = new DevExpress.XtraEditors.LabelControl();
            this.dtTrackCallStacks = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableDisposeTracker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableRootId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtTrackHeapUtilization.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtDisableInlining.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableResourceTracker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableAppDomains.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtTrackRealTime.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtTrackCallStacks.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.label1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.LineVisible = true;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "General";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(20, 122);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(148, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "(requires full instance tracking)";
            this.label4.Click += new System.EventHandler(this.label4_Click);
            // 
            // dtEnableDisposeTracker
            // 
            this.dtEnableDisposeTracker.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "EnableDisposeTracker", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtEnableDisposeTracker.Location = new System.Drawing.Point(0, 102);
            this.dtEnableDisposeTracker.Name = "dtEnableDisposeTracker";
            this.dtEnableDisposeTracker.Properties.Caption = "Enable dispose tracker";
            this.dtEnableDisposeTracker.Size = new System.Drawing.Size(346, 18);
            this.dtEnableDisposeTracker.TabIndex = 3;
            this.dtEnableDisposeTracker.CheckedChanged += new System.EventHandler(this.DataModified);
            // 
            // bindingSource
            // 
            this.bindingSource.DataSource = typeof(GaltaVan.Profiler.SessionSettings);
            // 
            // dtEnableRootId
            // 
            this.dtEnableRootId.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.dtEnableRootId.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "EnableRootIdentification", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtEnableRootId.Location = new System.Drawing.Point(0, 280);
            this.dtEnableRootId.Name = "dtEnableRootId";
            this.dtEnableRootId.Properties.Caption = "Enable root identification";
            this.dtEnableRootId.Size = new System.Drawing.Size(346, 18);
            this.dtEnableRootId.TabIndex = 5;
            this.dtEnableRootId.CheckedChanged += new System.EventHandler(this.DataModified);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(20, 161);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(148, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "(requires full instance tracking)";
            // 
            // dtTrackHeapUtilization
            // 
            this.dtTrackHeapUtilization.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "TrackHeapUtilization", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtTrackHeapUtilization.Location = new System.Drawing.Point(0, 141);
            this.dtTrackHeapUtilization.Name = "dtTrackHeapUtilization";
            this.dtTrackHeapUtilization.Properties.Caption = "Enable heap utilization tracking";
            this.dtTrackHeapUtilization.Size = new System.Drawing.Size(346, 18);
            this.dtTrackHeapUtilization.TabIndex = 7;
            this.dtTrackHeapUtilization.CheckedChanged += new System.EventHandler(this.DataModified);
            // 
            // dtDisableInlining
            // 
            this.dtDisableInlining.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.dtDisableInlining.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "DisableInlining", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtDisableInlining.Location = new System.Drawing.Point(0, 302);
            this.dtDisableInlining.Name = "dtDisableInlining";
            this.dtDisableInlining.Properties.Caption = "Disable inlining";
            this.dtDisableInlining.Size = new System.Drawing.Size(346, 18);
            this.dtDisableInlining.TabIndex = 11;
            this.dtDisableInlining.CheckedChanged += new System.EventHandler(this.DataModified);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // dtEnableResourceTracker
            // 
            this.dtEnableResourceTracker.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "EnableResourceTracker", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtEnableResourceTracker.Location = new System.Drawing.Point(0, 219);
            this.dtEnableResourceTracker.Name = "dtEnableResourceTracker";
            this.dtEnableResourceTracker.Properties.Caption = "Enable unmanaged resources tracker";
            this.dtEnableResourceTracker.Size = new System.Drawing.Size(286, 18);
            this.dtEnableResourceTracker.TabIndex = 13;
            this.dtEnableResourceTracker.CheckedChanged += new System.EventHandler(this.DataModified);
            // 
            // dtEnableAppDomains
            // 
            this.dtEnableAppDomains.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "EnableAppDomainTracking", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtEnableAppDomains.Location = new System.Drawing.Point(0, 180);
            this.dtEnableAppDomains.Name = "dtEnableAppDomains";
            this.dtEnableAppDomains.Properties.Caption = "Enable AppDomains tracker";
            this.dtEnableAppDomains.Size = new System.Drawing.Size(286, 18);
            this.dtEnableAppDomains.TabIndex = 14;
            this.dtEnableAppDomains.CheckedChanged += new System.EventHandler(this.DataModified);
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(20, 200);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(148, 13);
            this.label11.TabIndex = 15;
            this.label11.Text = "(requires full instance tracking)";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(20, 83);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(189, 13);
            this.label6.TabIndex = 17;
            this.label6.Text = "(use Real-time page to modify settings)";
            // 
            // dtTrackRealTime
            // 
            this.dtTrackRealTime.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "CollectRealTime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtTrackRealTime.Location = new System.Drawing.Point(0, 63);
            this.dtTrackRealTime.Name = "dtTrackRealTime";
            this.dtTrackRealTime.Properties.Caption = "Collect real-time data";
            this.dtTrackRealTime.Size = new System.Drawing.Size(346, 18);
            this.dtTrackRealTime.TabIndex = 16;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(20, 44);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(194, 13);
            this.label7.TabIndex = 19;
            this.label7.Text = "(use Call stacks page to modify settings)";
            // 
            // dtTrackCallStacks
            // 
            this.dtTrackCallStacks.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource, "EnableAllocationCallStacks", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.dtTrackCallStacks.Location = new System.Drawing.Point(0, 24);
            this.dtTrackCallStacks.Name = "dtTrackCallStacks";
            this.dtTrackCallStacks.Properties.Caption = "Collect allocation call stacks";
            this.dtTrackCallStacks.Size = new System.Drawing.Size(346, 18);
            this.dtTrackCallStacks.TabIndex = 18;
            // 
            // GeneralPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "General";
            this.Controls.Add(this.label7);
            this.Controls.Add(this.dtTrackCallStacks);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.dtTrackRealTime);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.dtEnableAppDomains);
            this.Controls.Add(this.dtEnableResourceTracker);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dtDisableInlining);
            this.Controls.Add(this.dtTrackHeapUtilization);
            this.Controls.Add(this.dtEnableRootId);
            this.Controls.Add(this.dtEnableDisposeTracker);
            this.Name = "GeneralPage";
            this.Size = new System.Drawing.Size(402, 322);
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableDisposeTracker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableRootId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtTrackHeapUtilization.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtDisableInlining.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableResourceTracker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEnableAppDomains.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtTrackRealTime.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtTrackCallStacks.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Handles CheckedChanged on the bound options, so any toggle flags the page as changed.
        /// </summary>
        private void DataModified(object sender, EventArgs e)
        {
            PageChanged();
        }

        private void label4_Click(object sender, EventArgs e)
        {

        }


    }
}
