/*
 * A read-only dialog that shows the text a bug report will carry; its one button closes it with
 * OK, and Enter and Escape both trigger it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
	/// <summary>
	/// Shows the information that will be included in a bug report.
	/// </summary>
	internal class BugReportDetailsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbReportMsg;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		public BugReportDetailsForm(FogBugz.BugReport report, string extraInformation)
		{
			InitializeComponent();

			// The description sits on its own line; the report's extra information and the
			// caller's extraInformation follow joined with no separator.
			tbReportMsg.Text = report.Description + Environment.NewLine
							 + report.ExtraInformation + extraInformation;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.closeButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.tbReportMsg = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point(164, 288);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 0;
			this.closeButton.Text = "Close";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(10, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(328, 26);
			this.label1.TabIndex = 1;
			this.label1.Text = "The following information will be included in the bug report:";
			// 
			// tbReportMsg
			// 
			this.tbReportMsg.Location = new System.Drawing.Point(10, 48);
			this.tbReportMsg.Multiline = true;
			this.tbReportMsg.Name = "tbReportMsg";
			this.tbReportMsg.ReadOnly = true;
			this.tbReportMsg.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbReportMsg.Size = new System.Drawing.Size(400, 210);
			this.tbReportMsg.TabIndex = 2;
			this.tbReportMsg.WordWrap = false;
			// 
			// BugReportDetailsForm
			// 
			this.AcceptButton = this.closeButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(420, 322);
			this.Controls.Add(this.tbReportMsg);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BugReportDetailsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = ".NET Memory Profiler Bug Report";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	}
}
