namespace GaltaVan.NetMemProfiler.Controls
{
    partial class SingleProcessBrowserForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tryAgainButton = new DevExpress.XtraEditors.SimpleButton();
            this.titleLabel = new DevExpress.XtraEditors.LabelControl();
            this.useIEButton = new DevExpress.XtraEditors.SimpleButton();
            this.msgLabel = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // tryAgainButton
            // 
            this.tryAgainButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.tryAgainButton.Location = new System.Drawing.Point(113, 128);
            this.tryAgainButton.Name = "tryAgainButton";
            this.tryAgainButton.Size = new System.Drawing.Size(75, 23);
            this.tryAgainButton.TabIndex = 0;
            this.tryAgainButton.Text = "Try again";
            // 
            // titleLabel
            // 
            this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Appearance.Options.UseFont = true;
            this.titleLabel.Appearance.Options.UseTextOptions = true;
            this.titleLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.titleLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.titleLabel.Location = new System.Drawing.Point(12, 12);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(306, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "The default web browser \'{0}\' is already running.";
            // 
            // useIEButton
            // 
            this.useIEButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.useIEButton.Location = new System.Drawing.Point(194, 128);
            this.useIEButton.Name = "useIEButton";
            this.useIEButton.Size = new System.Drawing.Size(124, 23);
            this.useIEButton.TabIndex = 2;
            this.useIEButton.Text = "Use Internet Explorer";
            // 
            // msgLabel
            // 
            this.msgLabel.Appearance.Options.UseTextOptions = true;
            this.msgLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.msgLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.msgLabel.Location = new System.Drawing.Point(12, 46);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(306, 52);
            this.msgLabel.TabIndex = 3;
            this.msgLabel.Text = "The default web browser \'{0}\' is already running. Silverlight profiling requires" +
    " a new instance of the browser to be started. Close all \'{0}\' windows and try ag" +
    "ain, or use \'Internet Explorer\' instead.";
            // 
            // SingleProcessBrowserForm
            // 
            this.AcceptButton = this.tryAgainButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.tryAgainButton;
            this.ClientSize = new System.Drawing.Size(330, 163);
            this.Controls.Add(this.msgLabel);
            this.Controls.Add(this.useIEButton);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.tryAgainButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SingleProcessBrowserForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = ".NET Memory Profiler - Browser Already Running";
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.SimpleButton tryAgainButton;
        private DevExpress.XtraEditors.LabelControl titleLabel;
        private DevExpress.XtraEditors.SimpleButton useIEButton;
        private DevExpress.XtraEditors.LabelControl msgLabel;
    }
}
