/*
 * Shows the allocation call stacks for a set of type instances in a fixed-size dialog. The
 * designer-built controls are handed to an AllocationStacksController through an
 * AllocationStackDlgView, and the controller loads and displays the entries. The constructor first
 * creates the controls, then builds the controller around them. It sets the leak and dispose
 * display flags before the first RetrieveAndUpdateEntries call. Dispose releases the controller
 * along with the designer components.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler
{
	public class AllocationStacksDlg : ProfilerDialog
	{
        private CheckBox hideZeroSortValuesBtn;
        private Label sortLabel;
        private Label depthLabel;
        private GroupBox stackGroup;
        private Panel stackPanel;
        private ObjectBrowserControl allocationStacks;
        private InfoControl allocationStackTraceInfo;
        private ComboBox allocationStackDepthCombo;

        private System.ComponentModel.IContainer components;
        private AllocationStacksController controller;
        private Button closeButton;
        private ListNavigator stackNavigator;

        private DevExpress.XtraEditors.ComboBoxEdit allocationSortOrderCombo;
        
        public AllocationStacksDlg( ProfilerSourceInfo sourceInfo, MemProfSession session, TypeInstanceId[] instanceIds, bool showDispose )
        {
            this.InitializeComponent();
            // The view wraps the control fields themselves, so InitializeComponent must run first
            // or the view would receive null references.
            this.controller = new AllocationStacksController( sourceInfo, new AllocationStackDlgView( this.allocationStacks, this.stackNavigator, this.allocationSortOrderCombo, this.allocationStackDepthCombo, this.hideZeroSortValuesBtn, this.allocationStackTraceInfo ), instanceIds );
            controller.ShowMemLeakInformation = sourceInfo.OverviewInfo.PrimarySession.HasMemoryLeaks;
            controller.ShowDispose = showDispose;
            controller.RetrieveAndUpdateEntries();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // The dialog creates the controller in its constructor and owns it, so the
                // controller is released here.
                controller.Dispose();
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.hideZeroSortValuesBtn = new System.Windows.Forms.CheckBox();
            this.sortLabel = new System.Windows.Forms.Label();
            this.depthLabel = new System.Windows.Forms.Label();
            this.stackGroup = new System.Windows.Forms.GroupBox();
            this.stackPanel = new System.Windows.Forms.Panel();
            this.allocationStacks = new ObjectBrowserControl();
            this.allocationStackTraceInfo = new InfoControl();
            this.allocationStackDepthCombo = new System.Windows.Forms.ComboBox();
            this.closeButton = new System.Windows.Forms.Button();
            this.stackNavigator = new ListNavigator();
            this.allocationSortOrderCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.stackGroup.SuspendLayout();
            this.stackPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.allocationStacks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocationSortOrderCombo.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // hideZeroSortValuesBtn
            // 
            this.hideZeroSortValuesBtn.Checked = true;
            this.hideZeroSortValuesBtn.CheckState = System.Windows.Forms.CheckState.Checked;
            this.hideZeroSortValuesBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.hideZeroSortValuesBtn.Location = new System.Drawing.Point(324, 9);
            this.hideZeroSortValuesBtn.Name = "hideZeroSortValuesBtn";
            this.hideZeroSortValuesBtn.Size = new System.Drawing.Size(182, 24);
            this.hideZeroSortValuesBtn.TabIndex = 2;
            this.hideZeroSortValuesBtn.Text = "Hide stacks with zero sort value";
            // 
            // sortLabel
            // 
            this.sortLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.sortLabel.Location = new System.Drawing.Point(12, 11);
            this.sortLabel.Name = "sortLabel";
            this.sortLabel.Size = new System.Drawing.Size(86, 18);
            this.sortLabel.TabIndex = 0;
            this.sortLabel.Text = "Sort stacks by:";
            // 
            // depthLabel
            // 
            this.depthLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.depthLabel.Location = new System.Drawing.Point(12, 35);
            this.depthLabel.Name = "depthLabel";
            this.depthLabel.Size = new System.Drawing.Size(100, 14);
            this.depthLabel.TabIndex = 3;
            this.depthLabel.Text = "Stack depth:";
            // 
            // stackGroup
            // 
            this.stackGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.stackGroup.Controls.Add(this.stackPanel);
            this.stackGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.stackGroup.Location = new System.Drawing.Point(12, 61);
            this.stackGroup.Name = "stackGroup";
            this.stackGroup.Size = new System.Drawing.Size(495, 312);
            this.stackGroup.TabIndex = 5;
            this.stackGroup.TabStop = false;
            this.stackGroup.Text = "Call stack:";
            // 
            // stackPanel
            // 
            this.stackPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.stackPanel.Controls.Add(this.allocationStacks);
            this.stackPanel.Controls.Add(this.allocationStackTraceInfo);
            this.stackPanel.Location = new System.Drawing.Point(4, 20);
            this.stackPanel.Name = "stackPanel";
            this.stackPanel.Size = new System.Drawing.Size(485, 290);
            this.stackPanel.TabIndex = 10;
            // 
            // allocationStacks
            // 
            this.allocationStacks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.allocationStacks.FullRowSelect = false;
            this.allocationStacks.HorizontalScrollbar = true;
            this.allocationStacks.Location = new System.Drawing.Point(0, 0);
            this.allocationStacks.Name = "allocationStacks";
            this.allocationStacks.ImageList = null;
            this.allocationStacks.Size = new System.Drawing.Size(485, 268);
            this.allocationStacks.TabIndex = 0;
            // 
            // allocationStackTraceInfo
            // 
            this.allocationStackTraceInfo.BackColor = System.Drawing.SystemColors.Info;
            this.allocationStackTraceInfo.BaseText = "";
            this.allocationStackTraceInfo.FullText = "infoControl1 in allocation stacks";
            this.allocationStackTraceInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.allocationStackTraceInfo.ForeColor = System.Drawing.SystemColors.InfoText;
            this.allocationStackTraceInfo.Collapsible = false;
            this.allocationStackTraceInfo.ImageMargin = new System.Windows.Forms.Padding(1);
            this.allocationStackTraceInfo.Location = new System.Drawing.Point(0, 268);
            this.allocationStackTraceInfo.MaxLines = int.MaxValue;
            this.allocationStackTraceInfo.Name = "allocationStackTraceInfo";
            this.allocationStackTraceInfo.Size = new System.Drawing.Size(485, 22);
            this.allocationStackTraceInfo.TabIndex = 1;
            this.allocationStackTraceInfo.Text = "infoControl1 in allocation stacks";
            this.allocationStackTraceInfo.TextMargin = new System.Windows.Forms.Padding(4);
            // 
            // allocationStackDepthCombo
            // 
            this.allocationStackDepthCombo.Items.AddRange(new object[] {
            "1 (Method)",
            "2",
            "3",
            "4",
            "All"});
            this.allocationStackDepthCombo.Location = new System.Drawing.Point(116, 33);
            this.allocationStackDepthCombo.Name = "allocationStackDepthCombo";
            this.allocationStackDepthCombo.Size = new System.Drawing.Size(202, 21);
            this.allocationStackDepthCombo.TabIndex = 4;
            this.allocationStackDepthCombo.Text = "All";
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.closeButton.Location = new System.Drawing.Point(222, 381);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 8;
            this.closeButton.Text = "Close";
            // 
            // stackNavigator
            // 
            this.stackNavigator.Buttons.Append.Visible = false;
            this.stackNavigator.Buttons.CancelEdit.Visible = false;
            this.stackNavigator.Buttons.Edit.Visible = false;
            this.stackNavigator.Buttons.EndEdit.Visible = false;
            this.stackNavigator.Buttons.NextPage.Visible = false;
            this.stackNavigator.Buttons.PrevPage.Visible = false;
            this.stackNavigator.Buttons.Remove.Visible = false;
            this.stackNavigator.Location = new System.Drawing.Point(116, 59);
            this.stackNavigator.Name = "stackNavigator";
            this.stackNavigator.Size = new System.Drawing.Size(202, 20);
            this.stackNavigator.TabIndex = 11;
            this.stackNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.stackNavigator.TextStringFormat = "N/A of 12,345";
            // 
            // allocationSortOrderCombo
            // 
            this.allocationSortOrderCombo.Location = new System.Drawing.Point(116, 9);
            this.allocationSortOrderCombo.Name = "allocationSortOrderCombo";
            this.allocationSortOrderCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.allocationSortOrderCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.allocationSortOrderCombo.Size = new System.Drawing.Size(202, 20);
            this.allocationSortOrderCombo.TabIndex = 12;
            // 
            // AllocationStacksDlg
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(518, 411);
            this.Controls.Add(this.allocationSortOrderCombo);
            this.Controls.Add(this.stackNavigator);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.allocationStackDepthCombo);
            this.Controls.Add(this.hideZeroSortValuesBtn);
            this.Controls.Add(this.sortLabel);
            this.Controls.Add(this.depthLabel);
            this.Controls.Add(this.stackGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AllocationStacksDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Allocation Call Stacks for Selected Root Path";
            this.stackGroup.ResumeLayout(false);
            this.stackPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.allocationStacks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocationSortOrderCombo.Properties)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
    }
}
