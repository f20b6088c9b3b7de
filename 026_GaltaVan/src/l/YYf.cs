/*
 * Shows a fixed dialog that asks for a snapshot name and lets the caller show, enable and read an
 * include-instance-data option. Closing with OK is refused while the trimmed name is empty.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace L
{
	public class YYf : BY
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelPrompt;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.CheckBox includeInstancesCheck;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Kept separately because the check box only shows it inside formatted text.
		/// </summary>
		private long instanceSize;

		public YYf()
		{
			InitializeComponent();
		}

		public string SnapshotName
		{
			// Trimmed, so a name of only spaces reads as empty, matching the check in OnClosing.
			get	{	return textBoxName.Text.Trim(); }
			set	{	textBoxName.Text = value; }
		}

		public long InstanceSize
		{
			get
			{
				return instanceSize;
			}
			set
			{
				// The size is formatted with N0 under YtY.G, giving group separators and no
				// decimals, and that text replaces the designer's placeholder caption.
				includeInstancesCheck.Text = string.Format( YtY.G, "Include instance data ({0:N0} bytes)", new Object[]{value} );
				// A size of zero or less disables the option, though its current checked state is
				// left unchanged.
				includeInstancesCheck.Enabled = (value > 0L );
				instanceSize = value;
			}
		}

		public bool SnapshotIncludeInstances
		{
			get { return includeInstancesCheck.Checked; }
			set { includeInstancesCheck.Checked = value; }
		}

		public bool ShowIncludeInstances
		{
			get { return includeInstancesCheck.Visible; }
			set { includeInstancesCheck.Visible = value; }
		}


		#region Component Designer generated code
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			buttonOK = new System.Windows.Forms.Button();
			buttonCancel = new System.Windows.Forms.Button();
			labelPrompt = new System.Windows.Forms.Label();
			textBoxName = new System.Windows.Forms.TextBox();
			includeInstancesCheck = new System.Windows.Forms.CheckBox();
			SuspendLayout();
			// 
			// buttonOK
			// 
			buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			buttonOK.Location = new System.Drawing.Point(130, 80);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new System.Drawing.Size(75, 23);
			buttonOK.TabIndex = 3;
			buttonOK.Text = "OK";
			buttonOK.Click += new System.EventHandler(this.OnButtonOKClick);
			// 
			// buttonCancel
			// 
			buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			buttonCancel.Location = new System.Drawing.Point(208, 80);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size(75, 23);
			buttonCancel.TabIndex = 4;
			buttonCancel.Text = "Cancel";
			// 
			// labelPrompt
			// 
			labelPrompt.FlatStyle = System.Windows.Forms.FlatStyle.System;
			labelPrompt.Location = new System.Drawing.Point(10, 10);
			labelPrompt.Name = "labelPrompt";
			labelPrompt.Size = new System.Drawing.Size(100, 14);
			labelPrompt.TabIndex = 0;
			labelPrompt.Text = "Name of snapshot:";
			// 
			// textBoxName
			// 
			textBoxName.Location = new System.Drawing.Point(12, 28);
			textBoxName.Name = "textBoxName";
			textBoxName.Size = new System.Drawing.Size(270, 21);
			textBoxName.TabIndex = 1;
			// 
			// includeInstancesCheck
			// 
			includeInstancesCheck.Location = new System.Drawing.Point(12, 54);
			includeInstancesCheck.Name = "includeInstancesCheck";
			includeInstancesCheck.Size = new System.Drawing.Size(262, 16);
			includeInstancesCheck.TabIndex = 2;
			includeInstancesCheck.Text = "Include instance data (123,456 bytes)";
			// 
			// YYf
			// 
			AcceptButton = buttonOK;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(292, 112);
			Controls.Add(includeInstancesCheck);
			Controls.Add(textBoxName);
			Controls.Add(labelPrompt);
			Controls.Add(buttonCancel);
			Controls.Add(buttonOK);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "YYf";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Enter Name of Snapshot";
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion

		protected override void OnClosing(CancelEventArgs ce)
		{
			// The OK button and the Enter key (through AcceptButton) both set DialogResult to OK;
			// Cancel skips this check.
			if (DialogResult == System.Windows.Forms.DialogResult.OK && textBoxName.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "You must enter a name of the snapshot.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
				// Cancelling the close keeps the dialog open so the user can type a name.
				ce.Cancel = true;
			}
		}

		private void OnButtonOKClick(object sender, System.EventArgs ea)
		{
		}
	}
}
