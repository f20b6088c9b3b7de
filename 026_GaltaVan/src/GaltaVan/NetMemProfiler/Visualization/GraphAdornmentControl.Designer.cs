namespace GaltaVan.NetMemProfiler.Visualization
{
    partial class GraphAdornmentControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphAdornmentControl));
            this.toolTipPanel = new DevExpress.XtraEditors.PanelControl();
            this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPage1 = new DevExpress.XtraTab.XtraTabPage();
            this.xtraTabPage2 = new DevExpress.XtraTab.XtraTabPage();
            this.instancePathView = new InstancePathView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.expand50of93ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.expand50of93ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.expandFormInstances1093ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.expand10of30ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.expandButtonInstancesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.toolTipPanel)).BeginInit();
            this.toolTipPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).BeginInit();
            this.xtraTabControl1.SuspendLayout();
            this.xtraTabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.instancePathView)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTipPanel
            // 
            this.toolTipPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.toolTipPanel.Controls.Add(this.xtraTabControl1);
            this.toolTipPanel.Controls.Add(this.toolStrip1);
            this.toolTipPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolTipPanel.Location = new System.Drawing.Point(0, 0);
            this.toolTipPanel.Name = "toolTipPanel";
            this.toolTipPanel.Size = new System.Drawing.Size(314, 239);
            this.toolTipPanel.TabIndex = 0;
            // 
            // xtraTabControl1
            // 
            this.xtraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraTabControl1.Location = new System.Drawing.Point(3, 49);
            this.xtraTabControl1.Name = "xtraTabControl1";
            this.xtraTabControl1.SelectedTabPage = this.xtraTabPage1;
            this.xtraTabControl1.Size = new System.Drawing.Size(308, 187);
            this.xtraTabControl1.TabIndex = 0;
            this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPage1,
            this.xtraTabPage2});
            // 
            // xtraTabPage1
            // 
            this.xtraTabPage1.Name = "xtraTabPage1";
            this.xtraTabPage1.Size = new System.Drawing.Size(300, 159);
            this.xtraTabPage1.Text = "Info";
            // 
            // xtraTabPage2
            // 
            this.xtraTabPage2.Controls.Add(this.instancePathView);
            this.xtraTabPage2.Name = "xtraTabPage2";
            this.xtraTabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.xtraTabPage2.Size = new System.Drawing.Size(300, 159);
            this.xtraTabPage2.Text = "Allocation call stack";
            // 
            // instancePathView
            // 
            this.instancePathView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancePathView.EnableUserInput = false;
            this.instancePathView.Location = new System.Drawing.Point(3, 3);
            this.instancePathView.Name = "instancePathView";
            this.instancePathView.RootPath = null;
            this.instancePathView.Size = new System.Drawing.Size(294, 153);
            this.instancePathView.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButton1,
            this.toolStripButton1,
            this.toolStripButton2,
            this.toolStripButton3});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Location = new System.Drawing.Point(3, 3);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(308, 46);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.expand50of93ToolStripMenuItem,
            this.expand50of93ToolStripMenuItem1,
            this.toolStripMenuItem1,
            this.expandFormInstances1093ToolStripMenuItem,
            this.expandButtonInstancesToolStripMenuItem});
            this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(74, 20);
            this.toolStripDropDownButton1.Text = "Expand";
            // 
            // expand50of93ToolStripMenuItem
            // 
            this.expand50of93ToolStripMenuItem.Name = "expand50of93ToolStripMenuItem";
            this.expand50of93ToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.expand50of93ToolStripMenuItem.Text = "Expand 10 (of 93)";
            // 
            // expand50of93ToolStripMenuItem1
            // 
            this.expand50of93ToolStripMenuItem1.Name = "expand50of93ToolStripMenuItem1";
            this.expand50of93ToolStripMenuItem1.Size = new System.Drawing.Size(243, 22);
            this.expand50of93ToolStripMenuItem1.Text = "Expand 50 (of 93)";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(240, 6);
            // 
            // expandFormInstances1093ToolStripMenuItem
            // 
            this.expandFormInstances1093ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.expand10of30ToolStripMenuItem,
            this.expandAllToolStripMenuItem});
            this.expandFormInstances1093ToolStripMenuItem.Name = "expandFormInstances1093ToolStripMenuItem";
            this.expandFormInstances1093ToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.expandFormInstances1093ToolStripMenuItem.Text = "Expand Form instances";
            // 
            // expand10of30ToolStripMenuItem
            // 
            this.expand10of30ToolStripMenuItem.Name = "expand10of30ToolStripMenuItem";
            this.expand10of30ToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.expand10of30ToolStripMenuItem.Text = "Expand 10 (of 30)";
            // 
            // expandAllToolStripMenuItem
            // 
            this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
            this.expandAllToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.expandAllToolStripMenuItem.Text = "Expand all";
            // 
            // expandButtonInstancesToolStripMenuItem
            // 
            this.expandButtonInstancesToolStripMenuItem.Name = "expandButtonInstancesToolStripMenuItem";
            this.expandButtonInstancesToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.expandButtonInstancesToolStripMenuItem.Text = "Expand Button instances (5 of 5)";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(179, 20);
            this.toolStripButton1.Text = "Highlight shortest root paths";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(120, 20);
            this.toolStripButton2.Text = "Align root path";
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton3.Image")));
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(140, 20);
            this.toolStripButton3.Text = "Show instance details";
            // 
            // GraphAdornmentControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolTipPanel);
            this.Name = "GraphAdornmentControl";
            this.Size = new System.Drawing.Size(314, 239);
            ((System.ComponentModel.ISupportInitialize)(this.toolTipPanel)).EndInit();
            this.toolTipPanel.ResumeLayout(false);
            this.toolTipPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).EndInit();
            this.xtraTabControl1.ResumeLayout(false);
            this.xtraTabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.instancePathView)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.PanelControl toolTipPanel;
        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage1;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage2;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem expand50of93ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem expand50of93ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem expandFormInstances1093ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem expand10of30ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem expandAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem expandButtonInstancesToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private InstancePathView instancePathView;
    }
}
