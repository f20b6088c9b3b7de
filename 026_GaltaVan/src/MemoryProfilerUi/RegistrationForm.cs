/*
 * A dialog that takes a registration name and key and hands them to the native UpdateProfiler
 * export of ProfilerCallBack. Each edit of either field calls that export with fActivate false,
 * and the code it returns decides whether the upgrade panel asks for the earlier registration. OK
 * calls the export again with fActivate true and the earlier fields, then turns the result code
 * into a message. The form starts with the panel hidden and its height reduced by the panel's
 * height. upgradePanelVisible tracks that state, so each height change is applied only once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MemoryProfilerUi
{
	public class RegistrationForm : DialogBaseForm
	{
		private DevExpress.XtraEditors.LabelControl introLabel;
		private DevExpress.XtraEditors.LabelControl noteLabel;
		private DevExpress.XtraEditors.LabelControl nameLabel;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.TextBox keyTextBox;
		private DevExpress.XtraEditors.LabelControl keyLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox previousKeyTextBox;
		private System.Windows.Forms.TextBox previousNameTextBox;
		private System.Windows.Forms.Panel upgradePanel;
		private DevExpress.XtraEditors.LabelControl upgradeLabel;
		private DevExpress.XtraEditors.LabelControl previousKeyLabel;
		private DevExpress.XtraEditors.LabelControl previousNameLabel;
		/// <summary>
		/// Mirrors upgradePanel.Visible, so the client height changes only when the panel actually
		/// shows or hides.
		/// </summary>
		private bool upgradePanelVisible = false;
		/// <summary>
		/// Set by the caller, and it only chooses which success message OnOkClick shows.
		/// </summary>
		private bool requiresRestart = false;
		internal static byte[] buffer;

		/// <summary>
		/// All four strings are passed to native code as UTF-16 pointers. The int that comes back
		/// is a status code, read by OnOkClick and UpdateUpgradePanel.
		/// </summary>
		[DllImport( "ProfilerCallBack", EntryPoint="UpdateProfiler")] 
		 private static extern int UpdateProfiler(
			 [MarshalAs(UnmanagedType.LPWStr)] 
			 string bstrRegName, 
			 [MarshalAs(UnmanagedType.LPWStr)] 
			 string bstrRegKey, 
			 [MarshalAs(UnmanagedType.LPWStr)] 
			 string bstrUpgradeRegName,
			 [MarshalAs(UnmanagedType.LPWStr)] 
			 string bstrUpgradeRegKey, 
			 bool fActivate);

		public RegistrationForm()
		{
			InitializeComponent();

			// Resize form to different heights (show/hide upgrade edit boxes).
			Size _size = this.ClientSize;
			// At design size the form is 344 high and the panel 140, so the form starts 204 high.
			this.ClientSize = new Size(_size.Width, _size.Height - upgradePanel.Height);
			
			upgradePanel.Visible = false;
		}

		protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			base.ScaleControl (factor, specified);
		}

		public bool RequiresRestart
		{
			get {return requiresRestart;}
			set {requiresRestart = value;}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.introLabel = new DevExpress.XtraEditors.LabelControl();
			this.noteLabel = new DevExpress.XtraEditors.LabelControl();
			this.nameLabel = new DevExpress.XtraEditors.LabelControl();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.keyTextBox = new System.Windows.Forms.TextBox();
			this.keyLabel = new DevExpress.XtraEditors.LabelControl();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.upgradePanel = new System.Windows.Forms.Panel();
			this.upgradeLabel = new DevExpress.XtraEditors.LabelControl();
			this.previousKeyTextBox = new System.Windows.Forms.TextBox();
			this.previousNameTextBox = new System.Windows.Forms.TextBox();
			this.previousKeyLabel = new DevExpress.XtraEditors.LabelControl();
			this.previousNameLabel = new DevExpress.XtraEditors.LabelControl();
			this.upgradePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// introLabel
			// 
			this.introLabel.Location = new System.Drawing.Point(14, 16);
			this.introLabel.Name = "G";
			this.introLabel.Size = new System.Drawing.Size(216, 13);
			this.introLabel.TabIndex = 0;
			this.introLabel.Text = "Enter registration name and registration key.";
			// 
			// noteLabel
			// 
			this.noteLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.noteLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.noteLabel.Location = new System.Drawing.Point(14, 34);
			this.noteLabel.Name = "l";
			this.noteLabel.Size = new System.Drawing.Size(260, 39);
			this.noteLabel.TabIndex = 1;
			this.noteLabel.Text = "NOTE! The registration name must be entered exactly the same as the name used whe" +
				"n the license was purchased.";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(14, 88);
			this.nameLabel.Name = "h";
			this.nameLabel.Size = new System.Drawing.Size(91, 13);
			this.nameLabel.TabIndex = 2;
			this.nameLabel.Text = "Registration name:";
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(14, 104);
			this.nameTextBox.Name = "u";
			this.nameTextBox.Size = new System.Drawing.Size(260, 21);
			this.nameTextBox.TabIndex = 3;
			this.nameTextBox.TextChanged += new System.EventHandler(this.OnNameTextChanged);
			// 
			// keyTextBox
			// 
			this.keyTextBox.Location = new System.Drawing.Point(14, 146);
			this.keyTextBox.Name = "r";
			this.keyTextBox.Size = new System.Drawing.Size(260, 21);
			this.keyTextBox.TabIndex = 5;
			this.keyTextBox.TextChanged += new System.EventHandler(this.OnKeyTextChanged);
			// 
			// keyLabel
			// 
			this.keyLabel.Location = new System.Drawing.Point(14, 130);
			this.keyLabel.Name = "x";
			this.keyLabel.Size = new System.Drawing.Size(82, 13);
			this.keyLabel.TabIndex = 4;
			this.keyLabel.Text = "Registration key:";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(122, 314);
			this.okButton.Name = "q";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.OnOkClick);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(202, 314);
			this.cancelButton.Name = "f";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			// 
			// upgradePanel
			// 
			this.upgradePanel.Controls.Add(this.upgradeLabel);
			this.upgradePanel.Controls.Add(this.previousKeyTextBox);
			this.upgradePanel.Controls.Add(this.previousNameTextBox);
			this.upgradePanel.Controls.Add(this.previousKeyLabel);
			this.upgradePanel.Controls.Add(this.previousNameLabel);
			this.upgradePanel.Location = new System.Drawing.Point(2, 166);
			this.upgradePanel.Name = "E";
			this.upgradePanel.Size = new System.Drawing.Size(282, 140);
			this.upgradePanel.TabIndex = 6;
			// 
			// upgradeLabel
			// 
			this.upgradeLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.upgradeLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.upgradeLabel.Location = new System.Drawing.Point(12, 8);
			this.upgradeLabel.Name = "J";
			this.upgradeLabel.Size = new System.Drawing.Size(260, 39);
			this.upgradeLabel.TabIndex = 0;
			this.upgradeLabel.Text = "The entered registration key is a key for an upgrade, please enter registration i" +
				"nformation for the previous version below:";
			// 
			// previousKeyTextBox
			// 
			this.previousKeyTextBox.Location = new System.Drawing.Point(12, 112);
			this.previousKeyTextBox.Name = "i";
			this.previousKeyTextBox.Size = new System.Drawing.Size(260, 21);
			this.previousKeyTextBox.TabIndex = 4;
			// 
			// previousNameTextBox
			// 
			this.previousNameTextBox.Location = new System.Drawing.Point(12, 70);
			this.previousNameTextBox.Name = "t";
			this.previousNameTextBox.Size = new System.Drawing.Size(260, 21);
			this.previousNameTextBox.TabIndex = 2;
			// 
			// previousKeyLabel
			// 
			this.previousKeyLabel.Location = new System.Drawing.Point(12, 96);
			this.previousKeyLabel.Name = "d";
			this.previousKeyLabel.Size = new System.Drawing.Size(191, 13);
			this.previousKeyLabel.TabIndex = 3;
			this.previousKeyLabel.Text = "Registration key  (for standard edition):";
			// 
			// previousNameLabel
			// 
			this.previousNameLabel.Location = new System.Drawing.Point(12, 54);
			this.previousNameLabel.Name = "P";
			this.previousNameLabel.Size = new System.Drawing.Size(197, 13);
			this.previousNameLabel.TabIndex = 1;
			this.previousNameLabel.Text = "Registration name (for standard edition):";
			// 
			// RegistrationForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(288, 344);
			this.Controls.Add(this.upgradePanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.keyTextBox);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.keyLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.noteLabel);
			this.Controls.Add(this.introLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WWm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter Registration Key";
			this.upgradePanel.ResumeLayout(false);
			this.upgradePanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Codes 0 (registered) and 2 (evaluation extended) close the dialog with OK. Codes 1, 3, 4
		/// and any other value show a message and leave the form open for correction. The earlier
		/// name and key are passed even when the panel is hidden.
		/// </summary>
		private void OnOkClick(object sender, EventArgs e)
		{
			int _result = UpdateProfiler(nameTextBox.Text, keyTextBox.Text, previousNameTextBox.Text, previousKeyTextBox.Text, true);

			// Check profiler update result code
			if (_result == 0)
			{
				// Successfully registered 
				if (requiresRestart)
				{
					MessageBox.Show(this, "Registration successful.\r\n\r\nYou need to restart the program for the new registration information to take effect.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(this, "Registration successful.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				DialogResult = DialogResult.OK;
				return;
			}
			else if (_result == 1)
			{
				// Upgrade registration, missing/invalid Old registration key
				MessageBox.Show(this, "Registration failed. Registration information for previous version is missing or invalid.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			else if (_result == 2)
			{
				// Evaluation Extended sucessfully
				MessageBox.Show(this, "Evaluation period has been successfully extended.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				DialogResult = DialogResult.OK;
				return;
			}
			else if (_result == 3)
			{
				// Evaluation already extended, will not extend again
				MessageBox.Show(this, "The extended evaluation has already expired.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			else if (_result == 4)
			{
				// the current evaluation period is longer than the one extended with the key, the extension is ignored
				MessageBox.Show(this, "The current evaluation period is longer than the extended, extension is ignored.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			else
			{
				// Registration failed
				MessageBox.Show(this, "Registration failed. Check that registration name and key are entered correctly.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}			
		}

		/// <summary>
		/// Runs the native check with empty earlier fields and fActivate false. Codes 1 and 6 show
		/// the panel with wording for an earlier-version or edition upgrade, 0 hides it, and any
		/// other code leaves it as it is.
		/// </summary>
		private void UpdateUpgradePanel()
		{
			int upgRequired = UpdateProfiler(nameTextBox.Text, keyTextBox.Text, "", "", false);

			if (upgRequired == 1 || upgRequired == 6)
			{
				if (upgradePanelVisible == false)
				{
					// Resize form to different heights (show/hide upgrade edit boxes).
					Size _size = this.ClientSize;
					// At design size this grows the client height from 204 back to 344.
					this.ClientSize = new Size(_size.Width, _size.Height + upgradePanel.Height);
					if (upgRequired == 1)
					{
						upgradeLabel.Text = "The entered registration key is a key for an upgrade, please enter registration information for the previous version below:";
						previousNameLabel.Text = "Registration name (for v2.x):";
						previousKeyLabel.Text = "Registration key (for v2.x):";
					}
					else
					{
						upgradeLabel.Text = "The entered registration key is a key for an edition upgrade, please enter registration information for the standard edition below:";
						previousNameLabel.Text = "Registration name (for standard edition):";
						previousKeyLabel.Text = "Registration key (for standard edition):";
					}
					upgradePanel.Visible = true;
					upgradePanelVisible = true;
					return;		
				}
			}
			else if (upgRequired == 0)
			{
				if (upgradePanelVisible == true)
				{
					// Resize form
					Size _size = this.ClientSize;
					this.ClientSize = new Size(_size.Width, _size.Height - upgradePanel.Height);
					upgradePanel.Visible = false;
					upgradePanelVisible = false;
				}
			}		
		}

		/// <summary>
		/// Every keystroke in either field runs the native check again.
		/// </summary>
		private void OnNameTextChanged(object sender, System.EventArgs e)
		{
			this.UpdateUpgradePanel();
		}

		private void OnKeyTextChanged(object sender, System.EventArgs e)
		{
			this.UpdateUpgradePanel();
		}
	}
}
