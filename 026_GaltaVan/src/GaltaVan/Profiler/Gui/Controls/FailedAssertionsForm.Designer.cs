using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Framework.Fundamental.FundamentalDocument;

namespace GaltaVan.Profiler.Gui.Controls {
    partial class FailedAssertionsForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private DevExpress.XtraEditors.SimpleButton cmdOk;
        private DevExpress.XtraEditors.LabelControl lcInstanceAssertions;
        private FailedAssertionsControl failedAssertionsControl1;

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

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.lcInstanceAssertions = new DevExpress.XtraEditors.LabelControl();
            this.failedAssertionsControl1 = new FailedAssertionsControl();
            this.cmdOk = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // lcInstanceAssertions
            // 
            this.lcInstanceAssertions.Appearance.Options.UseTextOptions = true;
            this.lcInstanceAssertions.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lcInstanceAssertions.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lcInstanceAssertions.Location = new System.Drawing.Point(10, 11);
            this.lcInstanceAssertions.Name = "lcInstanceAssertions";
            this.lcInstanceAssertions.Size = new System.Drawing.Size(535, 26);
            this.lcInstanceAssertions.TabIndex = 0;
            this.lcInstanceAssertions.Text = "The following failed assertions have identified instance #1234 (System.Windows.Fo" +
                "rms.TextBox) as a potential memory leak.";
            // 
            // failedAssertionsControl1
            // 
            this.failedAssertionsControl1.AllowSortingGroups = false;
            this.failedAssertionsControl1.Location = new System.Drawing.Point(6, 43);
            this.failedAssertionsControl1.Name = "failedAssertionsControl1";
            this.failedAssertionsControl1.Size = new System.Drawing.Size(536, 274);
            this.failedAssertionsControl1.TabIndex = 1;
            // 
            // cmdOk
            // 
            this.cmdOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOk.Location = new System.Drawing.Point(239, 323);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(76, 26);
            this.cmdOk.TabIndex = 2;
            this.cmdOk.Text = "Close";
            // 
            // FailedAssertionsForm
            // 
            this.AcceptButton = this.cmdOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdOk;
            this.ClientSize = new System.Drawing.Size(554, 355);
            this.Controls.Add(this.failedAssertionsControl1);
            this.Controls.Add(this.cmdOk);
            this.Controls.Add(this.lcInstanceAssertions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FailedAssertionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Instance Memory Leak Assertions";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
