/*
 * Shows a fixed dialog saying a process cannot be attached while concurrent GC is enabled. The
 * attach button closes it with DialogResult.OK and the cancel button or Esc with
 * DialogResult.Cancel, and the caller reads that result. The message label's resource text is a
 * format string that the constructor fills in.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.Util;
using GaltaVan.Profiler.Presenters;
using DevExpress.XtraEditors.Controls;

namespace GaltaVan.NetMemProfiler.Controls
{
	public class ConcurrentGCAttachForm : DevExpress.XtraEditors.XtraForm
	{
		private DevExpress.XtraEditors.LabelControl msgLabel;
		private DevExpress.XtraEditors.HyperLinkEdit learnMoreLink;
		private DevExpress.XtraEditors.SimpleButton dbgAttachButton;
		private DevExpress.XtraEditors.SimpleButton cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

	    public ConcurrentGCAttachForm(string name, int pid)
	    {
	        InitializeComponent();
            // InitializeComponent must run first because it loads the format string; the name
            // fills the first placeholder and the pid, cast to uint, the second, so a pid of -1
            // would print as 4294967295.
            msgLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture, msgLabel.Text, name, (uint)pid);
	    }
		private void learnMoreLink_OpenLink(object sender, OpenLinkEventArgs e)
		{
			// Marking the event handled stops the editor's own link opening, and the help topic
			// opens instead only when a help provider exists.
			e.Handled = true;
			if(ProfilerApplication.Current.HelpProvider != null)
			{
				ProfilerApplication.Current.HelpProvider.ShowHelpTopic(
					"GaltaVan.NetMemProfiler.ApiAttach");
			}
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConcurrentGCAttachForm));
            this.msgLabel = new DevExpress.XtraEditors.LabelControl();
            this.learnMoreLink = new DevExpress.XtraEditors.HyperLinkEdit();
            this.dbgAttachButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.learnMoreLink.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // msgLabel
            // 
            this.msgLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.msgLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.msgLabel.Location = new System.Drawing.Point(12, 12);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(390, 52);
            this.msgLabel.TabIndex = 1;
            this.msgLabel.Text = resources.GetString("msgLabel.Text");
            // 
            // learnMoreLink
            // 
            this.learnMoreLink.EditValue = "Click here for information on how to disable concurrent GC";
            this.learnMoreLink.Location = new System.Drawing.Point(12, 91);
            this.learnMoreLink.Name = "learnMoreLink";
            this.learnMoreLink.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.learnMoreLink.Properties.Appearance.Options.UseBackColor = true;
            this.learnMoreLink.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.learnMoreLink.Properties.Image = ((System.Drawing.Image)(resources.GetObject("learnMoreLink.Properties.Image")));
            this.learnMoreLink.Size = new System.Drawing.Size(337, 22);
            this.learnMoreLink.TabIndex = 2;
            this.learnMoreLink.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.learnMoreLink_OpenLink);
            // 
            // dbgAttachButton
            // 
            this.dbgAttachButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.dbgAttachButton.Location = new System.Drawing.Point(149, 119);
            this.dbgAttachButton.Name = "dbgAttachButton";
            this.dbgAttachButton.Size = new System.Drawing.Size(172, 23);
            this.dbgAttachButton.TabIndex = 3;
            this.dbgAttachButton.Text = "Attach using Debugging Tools";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(327, 119);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            // 
            // ConcurrentGCAttachForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(427, 154);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.dbgAttachButton);
            this.Controls.Add(this.learnMoreLink);
            this.Controls.Add(this.msgLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConcurrentGCAttachForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cannot Attach (concurrent GC enabled) - .NET Memory Profiler";
            ((System.ComponentModel.ISupportInitialize)(this.learnMoreLink.Properties)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
