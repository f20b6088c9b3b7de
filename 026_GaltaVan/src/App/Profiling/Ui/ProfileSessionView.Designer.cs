using System;
using System.Windows.Forms;

namespace App.Profiling.Ui
{
	public partial class ProfileSessionView
	{
	
		#region Fields
        
        private DevExpress.XtraTab.XtraTabControl tabControl;
        internal OverviewView Overview;
        private DevExpress.XtraTab.XtraTabPage pageRealTime;
        private DevExpress.XtraTab.XtraTabPage pageNativeMemory;
        private DevExpress.XtraTab.XtraTabPage pageProfiler;
        private DevExpress.XtraTab.XtraTabPage pageClassDetails;
        private DevExpress.XtraEditors.PanelControl selectorPanel;
        private System.Windows.Forms.Label lbComparison;
        private System.Windows.Forms.Label lbSnapshot;
        private System.Windows.Forms.OpenFileDialog dlgExe;
        private DevExpress.XtraTab.XtraTabPage pageCallStacks;
        private DevExpress.XtraTab.XtraTabPage pageOverview;
        internal ComparedTypesView ClassDetails;
        internal CallStackView2 CallStacks;
        internal RealTimeView RealTime;
        internal InstanceDetailsView Profiler;
        internal MemoryStatisticsView NativeMemory;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.ComboBoxEdit cbSnapshot;
        private DevExpress.XtraEditors.ComboBoxEdit cbComparison;
        private DevExpress.XtraEditors.ComboBoxEdit cbRuntime;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ComboBoxEdit cbAppDomain;
        private DevExpress.XtraEditors.LabelControl lbAppDomain;
        private System.Windows.Forms.BindingSource selectionBindingSource;
        private DevExpress.XtraEditors.PanelControl runtimeSelectionPanel;
        internal DevExpress.Utils.ToolTipController ToolTips;
        private DevExpress.XtraEditors.SimpleButton btnRuntimes;
        private DevExpress.XtraTab.XtraTabPage pageStart;
        private StartView mStartPage;
		#endregion	

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.pageClassDetails = new DevExpress.XtraTab.XtraTabPage();
            this.ClassDetails = new ComparedTypesView();
            this.pageRealTime = new DevExpress.XtraTab.XtraTabPage();
            this.RealTime = new RealTimeView();
            this.pageOverview = new DevExpress.XtraTab.XtraTabPage();
            this.Overview = new OverviewView();
            this.pageProfiler = new DevExpress.XtraTab.XtraTabPage();
            this.Profiler = new InstanceDetailsView();
            this.pageNativeMemory = new DevExpress.XtraTab.XtraTabPage();
            this.NativeMemory = new MemoryStatisticsView();
            this.pageCallStacks = new DevExpress.XtraTab.XtraTabPage();
            this.CallStacks = new CallStackView2();
            this.pageStart = new DevExpress.XtraTab.XtraTabPage();
            this.mStartPage = new StartView();
            this.selectorPanel = new DevExpress.XtraEditors.PanelControl();
            this.btnRuntimes = new DevExpress.XtraEditors.SimpleButton();
            this.runtimeSelectionPanel = new DevExpress.XtraEditors.PanelControl();
            this.cbRuntime = new DevExpress.XtraEditors.ComboBoxEdit();
            this.selectionBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.lbAppDomain = new DevExpress.XtraEditors.LabelControl();
            this.cbAppDomain = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.cbComparison = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lbComparison = new System.Windows.Forms.Label();
            this.lbSnapshot = new System.Windows.Forms.Label();
            this.cbSnapshot = new DevExpress.XtraEditors.ComboBoxEdit();
            this.dlgExe = new System.Windows.Forms.OpenFileDialog();
            this.ToolTips = new DevExpress.Utils.ToolTipController(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.pageClassDetails.SuspendLayout();
            this.pageRealTime.SuspendLayout();
            this.pageOverview.SuspendLayout();
            this.pageProfiler.SuspendLayout();
            this.pageNativeMemory.SuspendLayout();
            this.pageCallStacks.SuspendLayout();
            this.pageStart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.selectorPanel)).BeginInit();
            this.selectorPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeSelectionPanel)).BeginInit();
            this.runtimeSelectionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbRuntime.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectionBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAppDomain.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbComparison.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSnapshot.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 55);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = null;
            this.tabControl.Size = new System.Drawing.Size(1148, 565);
            this.tabControl.TabIndex = 1;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.pageRealTime,
            this.pageOverview,
            this.pageClassDetails,
            this.pageProfiler,
            this.pageNativeMemory,
            this.pageCallStacks,
            this.pageStart});
            // 
            // pageClassDetails
            // 
            this.pageClassDetails.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.pageClassDetails.Appearance.PageClient.Options.UseBackColor = true;
            this.pageClassDetails.Controls.Add(this.ClassDetails);
            this.pageClassDetails.Name = "pageClassDetails";
            this.pageClassDetails.Padding = new System.Windows.Forms.Padding(7);
            this.pageClassDetails.Size = new System.Drawing.Size(1142, 539);
            this.pageClassDetails.Text = "Class details";
            // 
            // ClassDetails
            // 							
            this.ClassDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ClassDetails.Location = new System.Drawing.Point(7, 7);
            this.ClassDetails.Name = "ClassDetails";
            this.ClassDetails.Title = "Class Details";
            this.ClassDetails.Size = new System.Drawing.Size(1128, 525);
            this.ClassDetails.TabIndex = 0;
            // 
            // pageRealTime
            // 
            this.pageRealTime.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.pageRealTime.Appearance.PageClient.Options.UseBackColor = true;
            this.pageRealTime.Controls.Add(this.RealTime);
            this.pageRealTime.Name = "pageRealTime";
            this.pageRealTime.Padding = new System.Windows.Forms.Padding(7);
            this.pageRealTime.Size = new System.Drawing.Size(1142, 539);
            this.pageRealTime.Text = "Real-time";
            // 
            // RealTime
            // 
            this.RealTime.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RealTime.Location = new System.Drawing.Point(7, 7);
            this.RealTime.Name = "RealTime";
            this.RealTime.Size = new System.Drawing.Size(1126, 522);
            this.RealTime.TabIndex = 0;
            // 
            // pageOverview
            // 
            this.pageOverview.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.pageOverview.Appearance.PageClient.Options.UseBackColor = true;
            this.pageOverview.Controls.Add(this.Overview);
            this.pageOverview.Name = "pageOverview";
            this.pageOverview.Padding = new System.Windows.Forms.Padding(7);
            this.pageOverview.Size = new System.Drawing.Size(1142, 539);
            this.pageOverview.Text = "Overview";
            // 
            // Overview
            // 
            this.Overview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Overview.Location = new System.Drawing.Point(7, 7);
            this.Overview.Name = "Overview";
            this.Overview.Size = new System.Drawing.Size(1128, 525);
            this.Overview.TabIndex = 0;
            // 
            // pageProfiler
            // 
            this.pageProfiler.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.pageProfiler.Appearance.PageClient.Options.UseBackColor = true;
            this.pageProfiler.Controls.Add(this.Profiler);
            this.pageProfiler.Name = "pageProfiler";
            this.pageProfiler.Padding = new System.Windows.Forms.Padding(7);
            this.pageProfiler.Size = new System.Drawing.Size(1142, 539);
            this.pageProfiler.Text = "ProfilerPage";
            // 
            // Profiler
            // 
            this.Profiler.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Profiler.Location = new System.Drawing.Point(7, 7);
            this.Profiler.Name = "Profiler";
            this.Profiler.Size = new System.Drawing.Size(1126, 522);
            this.Profiler.TabIndex = 0;
            // 
            // pageNativeMemory
            // 
            this.pageNativeMemory.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.pageNativeMemory.Appearance.PageClient.Options.UseBackColor = true;
            this.pageNativeMemory.Controls.Add(this.NativeMemory);
            this.pageNativeMemory.Name = "pageNativeMemory";
            this.pageNativeMemory.Padding = new System.Windows.Forms.Padding(7);
            this.pageNativeMemory.Size = new System.Drawing.Size(1142, 539);
            this.pageNativeMemory.Text = "Native memory";
            // 
            // NativeMemory
            // 
            this.NativeMemory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NativeMemory.Location = new System.Drawing.Point(7, 7);
            this.NativeMemory.Name = "NativeMemory";
            this.NativeMemory.Size = new System.Drawing.Size(1126, 522);
            this.NativeMemory.TabIndex = 8;
            // 
            // pageCallStacks
            // 
            this.pageCallStacks.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.pageCallStacks.Appearance.PageClient.Options.UseBackColor = true;
            this.pageCallStacks.Controls.Add(this.CallStacks);
            this.pageCallStacks.Name = "pageCallStacks";
            this.pageCallStacks.Padding = new System.Windows.Forms.Padding(7);
            this.pageCallStacks.Size = new System.Drawing.Size(1142, 539);
            this.pageCallStacks.Text = "Call stacks/Methods";
            // 
            // CallStacks
            // 
            this.CallStacks.ViewMode = AppServices.ProfilerViewMode.Default;
            this.CallStacks.Source = null;
            this.CallStacks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CallStacks.Location = new System.Drawing.Point(7, 7);
            this.CallStacks.Name = "CallStacks";
            this.CallStacks.Title = "Call stacks/Methods";
            this.CallStacks.Size = new System.Drawing.Size(1126, 522);
            this.CallStacks.TabIndex = 0;
            // 
            // pageStart
            // 
            this.pageStart.Controls.Add(this.mStartPage);
            this.pageStart.Name = "pageStart";
            this.pageStart.Size = new System.Drawing.Size(1142, 539);
            this.pageStart.Text = "Start";
            // 
            // mStartPage
            // 
            this.mStartPage.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.mStartPage.Appearance.Options.UseBackColor = true;
            this.mStartPage.AutoScroll = true;
            this.mStartPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mStartPage.Location = new System.Drawing.Point(0, 0);
            this.mStartPage.Name = "mStartPage";
            this.mStartPage.Size = new System.Drawing.Size(1140, 536);
            this.mStartPage.TabIndex = 1;
            // 
            // selectorPanel
            // 
            this.selectorPanel.Controls.Add(this.btnRuntimes);
            this.selectorPanel.Controls.Add(this.runtimeSelectionPanel);
            this.selectorPanel.Controls.Add(this.cbComparison);
            this.selectorPanel.Controls.Add(this.lbComparison);
            this.selectorPanel.Controls.Add(this.lbSnapshot);
            this.selectorPanel.Controls.Add(this.cbSnapshot);
            this.selectorPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.selectorPanel.Location = new System.Drawing.Point(0, 0);
            this.selectorPanel.Name = "selectorPanel";
            this.selectorPanel.Size = new System.Drawing.Size(1148, 55);
            this.selectorPanel.TabIndex = 0;
            // 
            // btnRuntimes
            // 
            this.btnRuntimes.Image = ImageResources.Runtimes;
            this.btnRuntimes.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleRight;
            this.btnRuntimes.Location = new System.Drawing.Point(659, 3);
            this.btnRuntimes.Name = "btnRuntimes";
            this.btnRuntimes.Size = new System.Drawing.Size(141, 23);
            this.btnRuntimes.TabIndex = 13;
            this.btnRuntimes.Text = "Runtimes/AppDomains";
            // 
            // runtimeSelectionPanel
            // 
            this.runtimeSelectionPanel.Appearance.BackColor = System.Drawing.SystemColors.ControlLight;
            this.runtimeSelectionPanel.Appearance.Options.UseBackColor = true;
            this.runtimeSelectionPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.runtimeSelectionPanel.Controls.Add(this.cbRuntime);
            this.runtimeSelectionPanel.Controls.Add(this.lbAppDomain);
            this.runtimeSelectionPanel.Controls.Add(this.cbAppDomain);
            this.runtimeSelectionPanel.Controls.Add(this.labelControl1);
            this.runtimeSelectionPanel.Location = new System.Drawing.Point(4, 25);
            this.runtimeSelectionPanel.Name = "runtimeSelectionPanel";
            this.runtimeSelectionPanel.Size = new System.Drawing.Size(796, 25);
            this.runtimeSelectionPanel.TabIndex = 11;
            this.runtimeSelectionPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnRuntimeSelectorPaint);
            // 
            // cbRuntime
            // 
            this.cbRuntime.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionBindingSource, "SelectedRuntime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.cbRuntime.EditValue = "(all)";
            this.cbRuntime.Location = new System.Drawing.Point(97, 3);
            this.cbRuntime.Name = "cbRuntime";
            this.cbRuntime.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbRuntime.Properties.NullText = "(all)";
            this.cbRuntime.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbRuntime.Size = new System.Drawing.Size(216, 20);
            this.cbRuntime.TabIndex = 9;
            this.cbRuntime.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.cb_DrawItem);
            // 
            // selectionBindingSource
            // 
            this.selectionBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.SnapshotSelection);
            // 
            // lbAppDomain
            // 
            this.lbAppDomain.Location = new System.Drawing.Point(373, 6);
            this.lbAppDomain.Name = "lbAppDomain";
            this.lbAppDomain.Size = new System.Drawing.Size(58, 13);
            this.lbAppDomain.TabIndex = 6;
            this.lbAppDomain.Text = "AppDomain:";
            // 
            // cbAppDomain
            // 
            this.cbAppDomain.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionBindingSource, "SelectedAppDomain", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.cbAppDomain.EditValue = "(all)";
            this.cbAppDomain.Location = new System.Drawing.Point(437, 3);
            this.cbAppDomain.Name = "cbAppDomain";
            this.cbAppDomain.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbAppDomain.Properties.NullText = "(all)";
            this.cbAppDomain.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbAppDomain.Size = new System.Drawing.Size(216, 20);
            this.cbAppDomain.TabIndex = 7;
            this.cbAppDomain.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.cb_DrawItem);
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(14, 6);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(66, 13);
            this.labelControl1.TabIndex = 8;
            this.labelControl1.Text = ".NET runtime:";
            // 
            // cbComparison
            // 
            this.cbComparison.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionBindingSource, "ComparisonSnapshot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.cbComparison.Location = new System.Drawing.Point(441, 4);
            this.cbComparison.Name = "cbComparison";
            this.cbComparison.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbComparison.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbComparison.Size = new System.Drawing.Size(216, 20);
            this.cbComparison.TabIndex = 5;
            // 
            // lbComparison
            // 
            this.lbComparison.AutoSize = true;
            this.lbComparison.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbComparison.Location = new System.Drawing.Point(325, 7);
            this.lbComparison.Name = "lbComparison";
            this.lbComparison.Size = new System.Drawing.Size(114, 13);
            this.lbComparison.TabIndex = 2;
            this.lbComparison.Text = "Comparison snapshot:";
            // 
            // lbSnapshot
            //
            this.lbSnapshot.AutoSize = true;
            this.lbSnapshot.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbSnapshot.Location = new System.Drawing.Point(8, 7);
            this.lbSnapshot.Name = "lbSnapshot";
            this.lbSnapshot.Size = new System.Drawing.Size(84, 13);
            this.lbSnapshot.TabIndex = 0;
            this.lbSnapshot.Text = "Show snapshot:";
            // 
            // cbSnapshot
            // 
            this.cbSnapshot.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionBindingSource, "SelectedSnapshot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.cbSnapshot.Location = new System.Drawing.Point(101, 4);
            this.cbSnapshot.Name = "cbSnapshot";
            this.cbSnapshot.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbSnapshot.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbSnapshot.Size = new System.Drawing.Size(216, 20);
            this.cbSnapshot.TabIndex = 4;
            // 
            // dlgExe
            // 
            this.dlgExe.DefaultExt = "exe";
            this.dlgExe.Filter = ".NET Application|*.exe";
            this.dlgExe.Title = "Profile Application";
            //
            // ProfileSessionView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.selectorPanel);
            this.Name = "ProfileSessionView";
            this.Size = new System.Drawing.Size(1148, 620);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.pageClassDetails.ResumeLayout(false);
            this.pageRealTime.ResumeLayout(false);
            this.pageOverview.ResumeLayout(false);
            this.pageProfiler.ResumeLayout(false);
            this.pageNativeMemory.ResumeLayout(false);
            this.pageCallStacks.ResumeLayout(false);
            this.pageStart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.selectorPanel)).EndInit();
            this.selectorPanel.ResumeLayout(false);
            this.selectorPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeSelectionPanel)).EndInit();
            this.runtimeSelectionPanel.ResumeLayout(false);
            this.runtimeSelectionPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbRuntime.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectionBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAppDomain.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbComparison.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSnapshot.Properties)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion
    }
}
