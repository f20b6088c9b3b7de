/*
 * Dialog that hands a registration name and key to the native UpdateProfiler export. While the
 * user types, a checking call (last argument false) reports whether the key needs registration
 * details from an earlier version or edition. Codes 1 and 6 grow the form to show the upgrade
 * panel, and 0 shrinks it again. OK makes the committing call (last argument true) and maps its
 * return code to a message; only codes 0 and 2 close the dialog with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ProfilerUi;

namespace ProfilerUi
{
	public class RegistrationKeyForm : BaseDialogForm
	{
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.LabelControl labelControl4;
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Button cmdCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox txtRegName;
		private System.Windows.Forms.TextBox txtRegKey;
		private System.Windows.Forms.TextBox txtOldRegName;
		private System.Windows.Forms.TextBox txtOldRegKey;
		private System.Windows.Forms.Panel upgradeErrFrame;
		private DevExpress.XtraEditors.LabelControl labelControl5;
		private DevExpress.XtraEditors.LabelControl lblOldRegName;
		private DevExpress.XtraEditors.LabelControl lblOldRegKey;
		/// <summary>
		/// True while the upgrade panel's height is included in the client size; keeps each grow
		/// paired with one shrink.
		/// </summary>
		private bool added=false;
		/// <summary>
		/// Set only through UpgradeRequired and read only by OnOk to choose the message that asks
		/// for a restart.
		/// </summary>
		private bool showOldRegFields=false;

		/// <summary>
		/// Native entry point with Unicode strings; the final flag is true to commit (OnOk) and
		/// false to only check the key (CheckIfValidRegUpgrade).
		/// </summary>
		[DllImport("ProfilerCallBack",CharSet=CharSet.Unicode)]
		static extern int UpdateProfiler(string sRegName, string sRegKey,string regNameHistorical, string regKeyHistorical, bool bReg);

		public RegistrationKeyForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The designer lays the form out with the panel included, so the panel's height is
			// subtracted to start collapsed: 344 − 140 = 204.
			System.Drawing.Size size=this.ClientSize;
			this.ClientSize = new System.Drawing.Size(size.Width, size.Height - upgradeErrFrame.Height);
			upgradeErrFrame.Visible = false;
		}
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl (factor, specified);
		}

		public bool UpgradeRequired
		{
			get{ return this.showOldRegFields;}
			set{ this.showOldRegFields = value;}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.txtRegName = new System.Windows.Forms.TextBox();
			this.txtRegKey = new System.Windows.Forms.TextBox();
			this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
			this.cmdOk = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.upgradeErrFrame = new System.Windows.Forms.Panel();
			this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
			this.txtOldRegName = new System.Windows.Forms.TextBox();
			this.txtOldRegKey = new System.Windows.Forms.TextBox();
			this.lblOldRegName = new DevExpress.XtraEditors.LabelControl();
			this.lblOldRegKey = new DevExpress.XtraEditors.LabelControl();
			this.upgradeErrFrame.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point(14, 16);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(216, 13);
			this.labelControl1.TabIndex = 0;
			this.labelControl1.Text = "Enter registration name and registration key.";
			// 
			// labelControl2
			// 
			this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl2.Location = new System.Drawing.Point(14, 34);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(260, 39);
			this.labelControl2.TabIndex = 1;
			this.labelControl2.Text = "NOTE! The registration name must be entered exactly the same as the name used whe"+
				"n the license was purchased.";
			// 
			// labelControl3
			// 
			this.labelControl3.Location = new System.Drawing.Point(14, 88);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(91, 13);
			this.labelControl3.TabIndex = 2;
			this.labelControl3.Text = "Registration name:";
			// 
			// txtRegName
			// 
			this.txtRegName.Location = new System.Drawing.Point(14, 104);
			this.txtRegName.Name = "txtRegName";
			this.txtRegName.Size = new System.Drawing.Size(260, 21);
			this.txtRegName.TabIndex = 3;
			this.txtRegName.TextChanged += new System.EventHandler(this.txtRegName_TextChanged);
			// 
			// txtRegKey
			// 
			this.txtRegKey.Location = new System.Drawing.Point(14, 146);
			this.txtRegKey.Name = "txtRegKey";
			this.txtRegKey.Size = new System.Drawing.Size(260, 21);
			this.txtRegKey.TabIndex = 5;
			this.txtRegKey.TextChanged += new System.EventHandler(this.txtRegKey_TextChanged);
			// 
			// labelControl4
			// 
			this.labelControl4.Location = new System.Drawing.Point(14, 130);
			this.labelControl4.Name = "labelControl4";
			this.labelControl4.Size = new System.Drawing.Size(82, 13);
			this.labelControl4.TabIndex = 4;
			this.labelControl4.Text = "Registration key:";
			// 
			// cmdOk
			// 
			this.cmdOk.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.cmdOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cmdOk.Location = new System.Drawing.Point(122, 314);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(75, 23);
			this.cmdOk.TabIndex = 7;
			this.cmdOk.Text = "OK";
			this.cmdOk.Click += new System.EventHandler(this.OnOk);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cmdCancel.Location = new System.Drawing.Point(202, 314);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 23);
			this.cmdCancel.TabIndex = 8;
			this.cmdCancel.Text = "Cancel";
			// 
			// upgradeErrFrame
			// 
			this.upgradeErrFrame.Controls.Add(this.labelControl5);
			this.upgradeErrFrame.Controls.Add(this.txtOldRegName);
			this.upgradeErrFrame.Controls.Add(this.txtOldRegKey);
			this.upgradeErrFrame.Controls.Add(this.lblOldRegName);
			this.upgradeErrFrame.Controls.Add(this.lblOldRegKey);
			this.upgradeErrFrame.Location = new System.Drawing.Point(2, 166);
			this.upgradeErrFrame.Name = "upgradeErrFrame";
			this.upgradeErrFrame.Size = new System.Drawing.Size(282, 140);
			this.upgradeErrFrame.TabIndex = 6;
			// 
			// labelControl5
			// 
			this.labelControl5.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl5.Location = new System.Drawing.Point(12, 8);
			this.labelControl5.Name = "labelControl5";
			this.labelControl5.Size = new System.Drawing.Size(260, 39);
			this.labelControl5.TabIndex = 0;
			this.labelControl5.Text = "The entered registration key is a key for an upgrade, please enter registration i"+
				"nformation for the previous version below:";
			// 
			// txtOldRegName
			// 
			this.txtOldRegName.Location = new System.Drawing.Point(12, 112);
			this.txtOldRegName.Name = "txtOldRegName";
			this.txtOldRegName.Size = new System.Drawing.Size(260, 21);
			this.txtOldRegName.TabIndex = 4;
			// 
			// txtOldRegKey
			// 
			this.txtOldRegKey.Location = new System.Drawing.Point(12, 70);
			this.txtOldRegKey.Name = "txtOldRegKey";
			this.txtOldRegKey.Size = new System.Drawing.Size(260, 21);
			this.txtOldRegKey.TabIndex = 2;
			// 
			// lblOldRegName
			// 
			this.lblOldRegName.Location = new System.Drawing.Point(12, 96);
			this.lblOldRegName.Name = "lblOldRegName";
			this.lblOldRegName.Size = new System.Drawing.Size(191, 13);
			this.lblOldRegName.TabIndex = 3;
			this.lblOldRegName.Text = "Registration key  (for standard edition):";
			// 
			// lblOldRegKey
			// 
			this.lblOldRegKey.Location = new System.Drawing.Point(12, 54);
			this.lblOldRegKey.Name = "lblOldRegKey";
			this.lblOldRegKey.Size = new System.Drawing.Size(197, 13);
			this.lblOldRegKey.TabIndex = 1;
			this.lblOldRegKey.Text = "Registration name (for standard edition):";
			// 
			// RegistrationKeyForm
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(288, 344);
			this.Controls.Add(this.upgradeErrFrame);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.txtRegKey);
			this.Controls.Add(this.txtRegName);
			this.Controls.Add(this.labelControl4);
			this.Controls.Add(this.labelControl3);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.labelControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegistrationKeyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter Registration Key";
			this.upgradeErrFrame.ResumeLayout(false);
			this.upgradeErrFrame.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void OnOk(object sender, System.EventArgs e)
		{
			// The third argument, regNameHistorical, is read from txtOldRegKey and the fourth from
			// txtOldRegName. The labels above those boxes are lblOldRegKey and lblOldRegName,
			// which say "name" and "key" respectively.
			int errCode = UpdateProfiler(txtRegName.Text, txtRegKey.Text,txtOldRegKey.Text,txtOldRegName.Text,true);
			// Return codes: 0 registered, 1 earlier-version details missing or invalid, 2
			// evaluation extended, 3 extension expired, 4 extension ignored; any other value is a
			// generic failure. Only 0 and 2 set DialogResult and close the dialog.
			if(errCode == 0)
			{
				if(this.showOldRegFields)
					MessageBox.Show(this, "Registration successful.\r\n\r\nYou need to restart the program for the new registration information to take effect.", 
						".NET Memory Profiler",MessageBoxButtons.OK, MessageBoxIcon.Information);
				else
					MessageBox.Show(this, "Registration successful.", ".NET Memory Profiler",
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				this.DialogResult = DialogResult.OK;
			}
			else if(errCode == 1)
			{
				MessageBox.Show(this, "Registration failed. Registration information for previous version is missing or invalid.", 
					".NET Memory Profiler",MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if(errCode == 2)
			{
				MessageBox.Show(this, "Evaluation period has been successfully extended.", ".NET Memory Profiler",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				this.DialogResult = DialogResult.OK;
			}
			else if(errCode == 3)
			{
				MessageBox.Show(this, "The extended evaluation has already expired.", ".NET Memory Profiler",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else if(errCode == 4)
			{
				MessageBox.Show(this, "The current evaluation period is longer than the extended, extension is ignored.", ".NET Memory Profiler",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(this, "Registration failed. Check that registration name and key are entered correctly.", 
					".NET Memory Profiler",MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Runs on every edit of the name or key. Codes 1 (upgrade from an earlier version) and 6
		/// (edition upgrade) show the panel, 0 hides it, and any other code leaves the panel as it
		/// is.
		/// </summary>
		private void CheckIfValidRegUpgrade()
		{
			int errCode = UpdateProfiler(txtRegName.Text, txtRegKey.Text,"","",false);
			if(errCode == 1 || errCode == 6)
			{
				// The guard stops the form from growing twice. While the panel is already shown, a
				// switch between codes 1 and 6 leaves its texts unchanged.
				if(!added)
				{
					System.Drawing.Size size=this.ClientSize;
					// Example: 204 + 140 restores the full 344-pixel client height.
					this.ClientSize = new System.Drawing.Size(size.Width, size.Height + upgradeErrFrame.Height);
					if(errCode == 1)
					{	
						lblOldRegKey.Text = "Registration name (for v2.x):";
						lblOldRegName.Text = "Registration key (for v2.x):";
						labelControl5.Text = "The entered registration key is a key for an upgrade, please enter registration "+
							"information for the previous version below:";

					}
					else //Attempting to enter registration information for standard edition.
					{
						labelControl5.Text = "The entered registration key is a key for an edition upgrade, please enter registration"+
							" information for the standard edition below:";
						lblOldRegKey.Text = "Registration name (for standard edition):";
						lblOldRegName.Text = "Registration key (for standard edition):";
					}
					
					upgradeErrFrame.Visible = true;
					added = true;
				}
			}
			else if(errCode == 0)
			{
				// Shrinks only if the panel was added, so repeated 0 results do not keep reducing
				// the height.
				if(added)
				{
					//Resize the window to its original size:
					System.Drawing.Size size=this.ClientSize;
					this.ClientSize = new System.Drawing.Size(size.Width, size.Height - upgradeErrFrame.Height);
					upgradeErrFrame.Visible = false;
					added = false;
				}
			}
		}

		private void txtRegName_TextChanged(object sender, System.EventArgs e)
		{
			CheckIfValidRegUpgrade();		
		}

		private void txtRegKey_TextChanged(object sender, System.EventArgs e)
		{
			CheckIfValidRegUpgrade();
		}

	}
}
