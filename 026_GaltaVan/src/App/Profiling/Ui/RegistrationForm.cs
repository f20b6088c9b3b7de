/*
 * Collects a registration name and key and passes them to the native UpdateProfiler function. Each
 * edit in the name or key field calls UpdateProfiler with registration off, and NeedsRegistration
 * grows the form to show the previous-registration panel when the result is 1 or 6 and shrinks it
 * again on 0. OK calls UpdateProfiler with registration on, turns its result code into a message
 * and closes the dialog only on codes 0 and 2.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

namespace App.Profiling.Ui
{

	/// <summary>
	/// Summary description for RegistrationForm.
	/// </summary>
	public class RegistrationForm : DialogBase
	{
		private LabelControl label1;
		private LabelControl label2;
		private LabelControl label4;
		private LabelControl label5;
		private Button OKBtn;
		private Button CancelBtn;
		private System.ComponentModel.Container components;
		private TextBox txtRegNo;
		private TextBox txtRegName;
		private TextBox txtRegKey;
		private TextBox PrevEditionRegKey;
		private Panel upgDlgPanel;
		private LabelControl upgLabel;
		private LabelControl label6;
		private LabelControl label7;
		/// <summary>
		/// Only chooses between the two success messages; exposed as RestartRequired.
		/// </summary>
		private bool m_version4Mode = false;
		/// <summary>
		/// Tracks whether the panel's height is currently added to ClientSize, so repeated text
		/// changes never grow or shrink the form twice.
		/// </summary>
		private bool m_upgradeDialogVisible = false;

		/// <summary>
		/// Called with doRegister false from NeedsRegistration and true from OKBtn_Click; the
		/// returned integer code drives both.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("ProfilerCallBack", EntryPoint = "UpdateProfiler", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		static extern int UpdateProfiler(string regName, string regKey, string regNo, string prevEdtRegKey, bool doRegister);

		public RegistrationForm()
		{
			InitializeComponent();

			System.Drawing.Size sz = ClientSize;
			// The form starts collapsed: the designer height includes the upgrade panel, so its
			// height is subtracted and the panel hidden. At designer scale 344 minus 140 gives
			// 204.
			ClientSize = new System.Drawing.Size(sz.Width, sz.Height - upgDlgPanel.Height);
			upgDlgPanel.Visible = false;
		}
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
		}
		public bool RestartRequired
		{
			get { return m_version4Mode; }
			set { m_version4Mode = value; }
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new DevExpress.XtraEditors.LabelControl();
			this.label2 = new DevExpress.XtraEditors.LabelControl();
			this.label4 = new DevExpress.XtraEditors.LabelControl();
			this.txtRegName = new System.Windows.Forms.TextBox();
			this.txtRegKey = new System.Windows.Forms.TextBox();
			this.label5 = new DevExpress.XtraEditors.LabelControl();
			this.OKBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.upgDlgPanel = new System.Windows.Forms.Panel();
			this.label6 = new DevExpress.XtraEditors.LabelControl();
			this.PrevEditionRegKey = new System.Windows.Forms.TextBox();
			this.txtRegNo = new System.Windows.Forms.TextBox();
			this.label7 = new DevExpress.XtraEditors.LabelControl();
			this.upgLabel = new DevExpress.XtraEditors.LabelControl();
			this.upgDlgPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(14, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(216, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter registration name and registration key.";
			// 
			// label2
			// 
			this.label2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.label2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.label2.Location = new System.Drawing.Point(14, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(260, 39);
			this.label2.TabIndex = 1;
			this.label2.Text = "NOTE! The registration name must be entered exactly the same as the name used whe" +
				"n the license was purchased.";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(14, 88);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(91, 13);
			this.label4.TabIndex = 2;
			this.label4.Text = "Registration name:";
			// 
			// txtRegName
			// 
			this.txtRegName.Location = new System.Drawing.Point(14, 104);
			this.txtRegName.Name = "txtRegName";
			this.txtRegName.Size = new System.Drawing.Size(260, 21);
			this.txtRegName.TabIndex = 3;
			this.txtRegName.TextChanged += new System.EventHandler(this.txtReg_TextChanged);
			// 
			// txtRegKey
			// 
			this.txtRegKey.Location = new System.Drawing.Point(14, 146);
			this.txtRegKey.Name = "txtRegKey";
			this.txtRegKey.Size = new System.Drawing.Size(260, 21);
			this.txtRegKey.TabIndex = 5;
			this.txtRegKey.TextChanged += new System.EventHandler(this.txtReg_TextChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(14, 130);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(82, 13);
			this.label5.TabIndex = 4;
			this.label5.Text = "Registration key:";
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.OKBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OKBtn.Location = new System.Drawing.Point(122, 314);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 7;
			this.OKBtn.Text = "OK";
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CancelBtn.Location = new System.Drawing.Point(202, 314);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(75, 23);
			this.CancelBtn.TabIndex = 8;
			this.CancelBtn.Text = "Cancel";
			// 
			// upgDlgPanel
			// 
			this.upgDlgPanel.Controls.Add(this.label6);
			this.upgDlgPanel.Controls.Add(this.PrevEditionRegKey);
			this.upgDlgPanel.Controls.Add(this.txtRegNo);
			this.upgDlgPanel.Controls.Add(this.label7);
			this.upgDlgPanel.Controls.Add(this.upgLabel);
			this.upgDlgPanel.Location = new System.Drawing.Point(2, 166);
			this.upgDlgPanel.Name = "upgDlgPanel";
			this.upgDlgPanel.Size = new System.Drawing.Size(282, 140);
			this.upgDlgPanel.TabIndex = 6;
			// 
			// label6
			// 
			this.label6.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.label6.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.label6.Location = new System.Drawing.Point(12, 8);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(260, 39);
			this.label6.TabIndex = 0;
			this.label6.Text = "The entered registration key is a key for an upgrade, please enter registration i" +
				"nformation for the previous version below:";
			// 
			// PrevEditionRegKey
			// 
			this.PrevEditionRegKey.Location = new System.Drawing.Point(12, 112);
			this.PrevEditionRegKey.Name = "PrevEditionRegKey";
			this.PrevEditionRegKey.Size = new System.Drawing.Size(260, 21);
			this.PrevEditionRegKey.TabIndex = 4;
			// 
			// txtRegNo
			// 
			this.txtRegNo.Location = new System.Drawing.Point(12, 70);
			this.txtRegNo.Name = "txtRegNo";
			this.txtRegNo.Size = new System.Drawing.Size(260, 21);
			this.txtRegNo.TabIndex = 2;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(12, 96);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(191, 13);
			this.label7.TabIndex = 3;
			this.label7.Text = "Registration key  (for standard edition):";
			// 
			// upgLabel
			// 
			this.upgLabel.Location = new System.Drawing.Point(12, 54);
			this.upgLabel.Name = "upgLabel";
			this.upgLabel.Size = new System.Drawing.Size(197, 13);
			this.upgLabel.TabIndex = 1;
			this.upgLabel.Text = "Registration name (for standard edition):";
			// 
			// RegistrationForm
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(288, 344);
			this.Controls.Add(this.upgDlgPanel);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.txtRegKey);
			this.Controls.Add(this.txtRegName);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegistrationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter Registration Key";
			this.upgDlgPanel.ResumeLayout(false);
			this.upgDlgPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		private void OKBtn_Click(object sender, EventArgs e)
		{
			int result = UpdateProfiler(txtRegName.Text, txtRegKey.Text, txtRegNo.Text, PrevEditionRegKey.Text, true);
			// Codes 0 and 2 close the dialog with OK; 1, 3, 4 and any other value show a message
			// and leave it open for correction.
			if (result == 0)
			{ // Register success
				if (m_version4Mode)
					MessageBox.Show(this, "Registration successful.\r\n\r\nYou need to restart the program for the new registration information to take effect.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				else
					MessageBox.Show(this, "Registration successful.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				DialogResult = DialogResult.OK;
			}
			else if (result == 1)
			{ // Upgrade register failed
				MessageBox.Show(this, "Registration failed. Registration information for previous version is missing or invalid.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if (result == 2)
			{ // Extension successful
				MessageBox.Show(this, "Evaluation period has been successfully extended.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				DialogResult = DialogResult.OK;
			}
			else if (result == 3)
			{ // Extension expired
				MessageBox.Show(this, "The extended evaluation has already expired.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else if (result == 4)
			{ // Extension too short
				MessageBox.Show(this, "The current evaluation period is longer than the extended, extension is ignored.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{ // Register failed
				MessageBox.Show(this, "Registration failed. Check that registration name and key are entered correctly.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void NeedsRegistration()
		{
			// Only name and key are passed here, with empty previous-registration fields.
			int checkResult = UpdateProfiler(txtRegName.Text, txtRegKey.Text, "", "", false);
			// Codes 1 and 6 differ only in the panel texts; any code other than 0, 1 or 6 leaves
			// the panel as it is.
			if ((checkResult == 1 || checkResult == 6))
			{
				if (!m_upgradeDialogVisible)
				{
					System.Drawing.Size sz = ClientSize;
					// Example at designer scale: the 140-pixel panel grows a collapsed 204-high
					// form back to 344.
					ClientSize = new System.Drawing.Size(sz.Width, sz.Height + upgDlgPanel.Height);

					if (checkResult == 1)
					{
						label6.Text = "The entered registration key is a key for an upgrade, please enter registration information for the previous version below:";
						upgLabel.Text = "Registration name (for v2.x):";
						label7.Text = "Registration key (for v2.x):";
					}
					else
					{
						label6.Text = "The entered registration key is a key for an edition upgrade, please enter registration information for the standard edition below:";
						upgLabel.Text = "Registration name (for standard edition):";
						label7.Text = "Registration key (for standard edition):";
					}

					upgDlgPanel.Visible = true;
					m_upgradeDialogVisible = true;
				}
			}
			else if(checkResult == 0)
			{
				if (m_upgradeDialogVisible)
				{
					System.Drawing.Size sz = ClientSize;
					ClientSize = new System.Drawing.Size(sz.Width, sz.Height - upgDlgPanel.Height);
					upgDlgPanel.Visible = false;

					m_upgradeDialogVisible = false;
				}
			}
		}

		private void txtReg_TextChanged(object sender, EventArgs e)
		{
			// Both name and key fields share this handler, so every keystroke in either one
			// re-runs the native check.
			NeedsRegistration();
		}

	}
}
