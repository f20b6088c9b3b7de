/*
 * Asks for a snapshot name and whether to include instance data, and refuses to close with OK
 * while the name is blank. InstanceDataSize and InstanceDataVisible shape the check box, while
 * SnapshotName and IncludeInstanceData carry the answers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MemoryProfilerUi
{
	public class SnapshotNameDialog : DialogBaseForm
	{
		private Button okButton;

		private Button cancelButton;

		private Label promptLabel;

		private TextBox nameTextBox;

		private CheckBox includeInstanceDataCheckBox;

		private Container components;

		private long instanceDataSize;

		public SnapshotNameDialog()
		{
			this.InitializeComponent();
		}

		public string SnapshotName
		{
			get
			{
				// The name is returned trimmed, so "  Heap A " gives "Heap A".
				return this.nameTextBox.Text.Trim();
			}
			set
			{
				this.nameTextBox.Text = value;
			}
		}

		public long InstanceDataSize
		{
			get
			{
				return this.instanceDataSize;
			}
			set
			{
				// The caption uses N0 with Localization.Culture, so 123456 shows as "123,456"
				// under a culture with comma grouping. A size of zero or less disables the box but
				// leaves Checked unchanged.
				this.includeInstanceDataCheckBox.Text = string.Format(Localization.Culture, "Include instance data ({0:N0} bytes)", new object[]
				{
					value
				});
				this.includeInstanceDataCheckBox.Enabled = (value > 0L);
				this.instanceDataSize = value;
			}
		}

		public bool IncludeInstanceData
		{
			get
			{
				return this.includeInstanceDataCheckBox.Checked;
			}
			set
			{
				this.includeInstanceDataCheckBox.Checked = value;
			}
		}

		public bool InstanceDataVisible
		{
			get
			{
				return this.includeInstanceDataCheckBox.Visible;
			}
			set
			{
				this.includeInstanceDataCheckBox.Visible = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.promptLabel = new Label();
			this.nameTextBox = new TextBox();
			this.includeInstanceDataCheckBox = new CheckBox();
			base.SuspendLayout();
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.FlatStyle = FlatStyle.System;
			this.okButton.Location = new Point(130, 80);
			this.okButton.Name = "btnOk";
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new EventHandler(this.OkButton_Click);
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.FlatStyle = FlatStyle.System;
			this.cancelButton.Location = new Point(208, 80);
			this.cancelButton.Name = "btnCancel";
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.promptLabel.FlatStyle = FlatStyle.System;
			this.promptLabel.Location = new Point(10, 10);
			this.promptLabel.Name = "lblPrompt";
			this.promptLabel.Size = new Size(100, 14);
			this.promptLabel.TabIndex = 0;
			this.promptLabel.Text = "Name of snapshot:";
			this.nameTextBox.Location = new Point(12, 28);
			this.nameTextBox.Name = "txtName";
			this.nameTextBox.Size = new Size(270, 21);
			this.nameTextBox.TabIndex = 1;
			this.includeInstanceDataCheckBox.Location = new Point(12, 54);
			this.includeInstanceDataCheckBox.Name = "chkIncludeInstanceData";
			this.includeInstanceDataCheckBox.Size = new Size(262, 16);
			this.includeInstanceDataCheckBox.TabIndex = 2;
			this.includeInstanceDataCheckBox.Text = "Include instance data (123,456 bytes)";
			base.AcceptButton = this.okButton;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = this.cancelButton;
			base.ClientSize = new Size(292, 112);
			base.Controls.Add(this.includeInstanceDataCheckBox);
			base.Controls.Add(this.nameTextBox);
			base.Controls.Add(this.promptLabel);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.okButton);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "frmEnterDescription";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Enter Name of Snapshot";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Only an OK result is checked, so Cancel, Escape or the close box close without a
			// name; a name of spaces alone counts as blank.
			if (base.DialogResult == DialogResult.OK && this.nameTextBox.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "You must enter a name of the snapshot.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				e.Cancel = true;
			}
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
		}
	}
}
