using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace S
{
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label aboutVersionLabel;
		private System.Windows.Forms.Label aboutVersionLabel2;
		private System.Windows.Forms.Button aboutOKButton;
		private System.Windows.Forms.Label aboutProductNameLabel;
		protected internal System.Windows.Forms.LinkLabel aboutWWWLinkLabel;
		private System.Windows.Forms.LinkLabel aboutEmailLinkLabel;
		private System.Windows.Forms.Label aboutRegisterToLabel;
		private System.Windows.Forms.Label aboutRegisteredLicensesLabel;
		private System.Windows.Forms.Label aboutActiveUserLabel;
		private System.Windows.Forms.Label aboutRegisterToData;
		private System.Windows.Forms.Label aboutRegisteredLicensesData;
		private System.Windows.Forms.Label aboutActiveUserData;
		private System.ComponentModel.Container components = null;

		public AboutForm()
		{
			InitializeComponent();
		}
	
		/// <summary>
		/// Disposes the designer container only on an explicit dispose, then lets the base form
		/// release its own controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null)
					components.Dispose();
			base.Dispose( disposing );
		}
		/// <summary>
		/// The OK button is both AcceptButton and CancelButton with DialogResult.OK, so Enter and
		/// Escape both close the dialog with OK. The e-mail LinkArea of (8, 22) skips the
		/// 8-character "E-mail: " prefix so that only the 22-character address is clickable.
		/// </summary>
		private void InitializeComponent()
		{
			this.aboutOKButton = new System.Windows.Forms.Button();
			this.aboutProductNameLabel = new System.Windows.Forms.Label();
			this.aboutVersionLabel = new System.Windows.Forms.Label();
			this.aboutVersionLabel2 = new System.Windows.Forms.Label();
			this.aboutWWWLinkLabel = new System.Windows.Forms.LinkLabel();
			this.aboutEmailLinkLabel = new System.Windows.Forms.LinkLabel();
			this.aboutRegisterToLabel = new System.Windows.Forms.Label();
			this.aboutRegisteredLicensesLabel = new System.Windows.Forms.Label();
			this.aboutActiveUserLabel = new System.Windows.Forms.Label();
			this.aboutRegisterToData = new System.Windows.Forms.Label();
			this.aboutRegisteredLicensesData = new System.Windows.Forms.Label();
			this.aboutActiveUserData = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// aboutOKButton
			// 
			this.aboutOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.aboutOKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.aboutOKButton.Location = new System.Drawing.Point(216, 388);
			this.aboutOKButton.Name = "aboutOKButton";
			this.aboutOKButton.Size = new System.Drawing.Size(75, 23);
			this.aboutOKButton.TabIndex = 0;
			this.aboutOKButton.Text = "OK";
			// 
			// aboutProductNameLabel
			// 
			this.aboutProductNameLabel.BackColor = System.Drawing.Color.Transparent;
			this.aboutProductNameLabel.Font = (new System.Drawing.Font("Microsoft Sans Serif", 8F));
			this.aboutProductNameLabel.Location = new System.Drawing.Point(12, 279);
			this.aboutProductNameLabel.Name = "aboutProductNameLabel";
			this.aboutProductNameLabel.Size = new System.Drawing.Size(169, 14);
			this.aboutProductNameLabel.TabIndex = 2;
			this.aboutProductNameLabel.Text = "v0.9.0";
			this.aboutProductNameLabel.Click += new System.EventHandler(this.aboutProductLabel_Click);
			// 
			// MemProfilerCopyrightLabel
			// 
			this.aboutVersionLabel.BackColor = System.Drawing.Color.Transparent;
			this.aboutVersionLabel.Location = new System.Drawing.Point(10, 199);
			this.aboutVersionLabel.Name = "MemProfilerCopyrightLabel";
			this.aboutVersionLabel.Size = new System.Drawing.Size(250, 16);
			this.aboutVersionLabel.TabIndex = 3;
			this.aboutVersionLabel.Text = @"(C) Copyright 2002-2013. Example Vendor Ltd.";
			// 
			// MemProfilerRightsReservedLabel
			// 
			this.aboutVersionLabel2.BackColor = System.Drawing.Color.Transparent;
			this.aboutVersionLabel2.Location = new System.Drawing.Point(25, 216);
			this.aboutVersionLabel2.Name = "MemProfilerRightsReservedLabel";
			this.aboutVersionLabel2.Size = new System.Drawing.Size(112, 14);
			this.aboutVersionLabel2.TabIndex = 4;
			this.aboutVersionLabel2.Text = "All rights reserved.";
			// 
			// MemProfilerWWWLabel
			// 
			this.aboutWWWLinkLabel.BackColor = Color.Transparent;
			this.aboutWWWLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.aboutWWWLinkLabel.Location = new System.Drawing.Point(26, 232);
            this.aboutWWWLinkLabel.Name = "MemProfilerWWWLabel";
            this.aboutWWWLinkLabel.Size = new System.Drawing.Size(200, 14);
			this.aboutWWWLinkLabel.TabIndex = 5;
            this.aboutWWWLinkLabel.TabStop = true;
			this.aboutWWWLinkLabel.Text = "http://www.profiler.example";
			this.aboutWWWLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.aboutWWWLinkLabel_Leave);
			// 
			// MemProfilerEmailLabel
			// 
			this.aboutEmailLinkLabel.BackColor = Color.Transparent;
			this.aboutEmailLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.aboutEmailLinkLabel.LinkArea = new System.Windows.Forms.LinkArea( 8, 22 );
			this.aboutEmailLinkLabel.Location = new System.Drawing.Point(26, 248);
			this.aboutEmailLinkLabel.Name = "MemProfilerEmailLabel";
			this.aboutEmailLinkLabel.Size = new System.Drawing.Size(202, 23);
			this.aboutEmailLinkLabel.TabIndex = 6;
			this.aboutEmailLinkLabel.TabStop = true;
			this.aboutEmailLinkLabel.Text = "E-mail: support@vendor.example";
			this.aboutEmailLinkLabel.UseCompatibleTextRendering = true;
			this.aboutEmailLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.aboutEmailLinkLabel_Leave);
			// 
			// MemProfilerRegisteredToOrganizationLabel
			// 
			this.aboutRegisterToLabel.BackColor = Color.Transparent;
			this.aboutRegisterToLabel.Location = new System.Drawing.Point(12, 122);
			this.aboutRegisterToLabel.Name = "MemProfilerRegisteredToOrganizationLabel";
			this.aboutRegisterToLabel.Size = new System.Drawing.Size(151, 16);
			this.aboutRegisterToLabel.TabIndex = 7;
			this.aboutRegisterToLabel.Text = "Registered to:";
			// 
			// aboutRegisteredLicensesLabel
			// 
			this.aboutRegisteredLicensesLabel.BackColor = System.Drawing.Color.Transparent;
			this.aboutRegisteredLicensesLabel.Location = new System.Drawing.Point(12, 140);
			this.aboutRegisteredLicensesLabel.Name = "aboutRegisteredLicensesLabel";
			this.aboutRegisteredLicensesLabel.Size = new System.Drawing.Size(151, 16);
			this.aboutRegisteredLicensesLabel.TabIndex = 10;
			this.aboutRegisteredLicensesLabel.Text = "Number of licenses:";
			this.aboutRegisteredLicensesLabel.Visible = false;
			// 
			// aboutActiveUserLabel
			// 
			this.aboutActiveUserLabel.BackColor = System.Drawing.Color.Transparent;
			this.aboutActiveUserLabel.Location = new System.Drawing.Point(12, 158);
			this.aboutActiveUserLabel.Name = "aboutActiveUserLabel";
			this.aboutActiveUserLabel.Size = new System.Drawing.Size(100, 16);
			this.aboutActiveUserLabel.TabIndex = 11;
			this.aboutActiveUserLabel.Text = "Active user:";
			this.aboutActiveUserLabel.Visible = false;
			// 
			// aboutRegisterToData
			// 
			this.aboutRegisterToData.AutoEllipsis = true;
			this.aboutRegisterToData.BackColor = System.Drawing.Color.Transparent;
			this.aboutRegisterToData.Location = new System.Drawing.Point(118, 122);
			this.aboutRegisterToData.Name = "aboutRegisterToData";
			this.aboutRegisterToData.Size = new System.Drawing.Size(300, 16);
			this.aboutRegisterToData.TabIndex = 13;
			// 
			// aboutRegisteredLicensesData
			// 
			this.aboutRegisteredLicensesData.BackColor = System.Drawing.Color.Transparent;
			this.aboutRegisteredLicensesData.Location = new System.Drawing.Point(118, 140);
			this.aboutRegisteredLicensesData.Name = "aboutRegisteredLicensesData";
			this.aboutRegisteredLicensesData.Size = new System.Drawing.Size(112, 16);
			this.aboutRegisteredLicensesData.TabIndex = 14;
			this.aboutRegisteredLicensesData.Visible = false;
			// 
			// aboutActiveUserData
			// 
			this.aboutActiveUserData.AutoEllipsis = true;
			this.aboutActiveUserData.BackColor = System.Drawing.Color.Transparent;
			this.aboutActiveUserData.Location = new System.Drawing.Point(118, 158);
			this.aboutActiveUserData.Name = "aboutActiveUserData";
			this.aboutActiveUserData.Size = new System.Drawing.Size(300, 16);
			this.aboutActiveUserData.TabIndex = 15;
			this.aboutActiveUserData.Visible = false;
			// 
			// AboutForm
			// 
			this.AcceptButton = aboutOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = Color.White;
            this.BackgroundImage = SharedPresentation.Resources2.Ke;
			this.CancelButton = aboutOKButton;
			this.ClientSize = new System.Drawing.Size(450, 305);
			this.Controls.Add(this.aboutActiveUserData);
			this.Controls.Add(this.aboutRegisteredLicensesData);
			this.Controls.Add(this.aboutRegisterToData);
			this.Controls.Add(this.aboutActiveUserLabel);
			this.Controls.Add(this.aboutRegisteredLicensesLabel);
			this.Controls.Add(this.aboutRegisterToLabel);
			this.Controls.Add(this.aboutEmailLinkLabel);
			this.Controls.Add(this.aboutWWWLinkLabel);
			this.Controls.Add(this.aboutVersionLabel2);
			this.Controls.Add(this.aboutVersionLabel);
			this.Controls.Add(this.aboutProductNameLabel);
			this.Controls.Add(this.aboutOKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About .NET Memory Profiler";
			this.Click +=new EventHandler(this.aboutOKButton_Click);
			this.ResumeLayout(false);
		}
		private void aboutWWWLinkLabel_Leave(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// UseShellExecute lets the system's default handler open the address. A
			// Win32Exception, such as when no handler is registered, is swallowed so the dialog
			// stays open without an error.
			ProcessStartInfo startInfo = new ProcessStartInfo( "http://www.profiler.example", "" );
			startInfo.UseShellExecute = true;

			try
			{
				Process.Start( startInfo );
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
		}
		private void aboutEmailLinkLabel_Leave(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo( "mailto:support@vendor.example", "" );
			startInfo.UseShellExecute = true;

			try
			{
				Process.Start( startInfo );
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
		}
		private void aboutProductLabel_Click(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Wired to the form's own Click event, so clicking anywhere on the background closes the
		/// dialog.
		/// </summary>
		private void aboutOKButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
