/*
 * Asks for a snapshot name in a modal dialog and, optionally, whether to include instance data. OK
 * and Cancel set DialogResult, and OnClosing stops an OK close while the trimmed name is empty.
 * Callers set InstanceDataSize, InstanceDataVisible and IncludeInstanceData before showing the
 * dialog, and read SnapshotName and IncludeInstanceData afterwards.
 */
namespace App.Profiling.Ui
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using GaltaVan;
	
    public class SnapshotNameDialog : DialogBase
    {
        #region User interface controls

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.CheckBox includeInstanceDataCheck;
        #endregion

        #region Private members
        private System.ComponentModel.Container components = null;
        private long instanceDataSize;
        #endregion

        #region Constructor, disposer
        public SnapshotNameDialog()
		{
			InitializeComponent();
		}

        protected override void Dispose( bool disposing )
        {
            if( disposing && this.components != null )
            {
                this.components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.includeInstanceDataCheck = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(130, 80);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OnOK);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(208, 80);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            // 
            // label1
            // 
            this.nameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.nameLabel.Location = new System.Drawing.Point(10, 10);
            this.nameLabel.Name = "label1";
            this.nameLabel.Size = new System.Drawing.Size(100, 14);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name of snapshot:";
            // 
            // textBox1
            // 
            this.nameTextBox.Location = new System.Drawing.Point(12, 28);
            this.nameTextBox.Name = "textBox1";
            this.nameTextBox.Size = new System.Drawing.Size(270, 21);
            this.nameTextBox.TabIndex = 1;
            this.nameTextBox.Text = "";
            // 
            // includeInstanceDataCheck
            // 
            this.includeInstanceDataCheck.Location = new System.Drawing.Point(12, 54);
            this.includeInstanceDataCheck.Name = "includeInstanceDataCheck";
            this.includeInstanceDataCheck.Size = new System.Drawing.Size(262, 16);
            this.includeInstanceDataCheck.TabIndex = 2;
            this.includeInstanceDataCheck.Text = "Include instance data (123,456 bytes)";
            // 
            // SnapshotNameEditorForm
            // 
            this.AcceptButton=this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 112);
            this.Controls.Add(this.includeInstanceDataCheck);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SnapshotNameEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter Name of Snapshot";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		
		/// <summary>
		/// Trim makes a whitespace-only name count as empty; setting e.Cancel keeps the dialog open
		/// after the message so the name can be corrected, while a Cancel close is never blocked.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Make sure that the snapshot name is not empty...
            if (DialogResult == DialogResult.OK &&
                this.nameTextBox.Text.Trim().Length == 0)
            {
                MessageBox.Show(
                    this,
                    "You must enter a name of the snapshot.",
                    ".NET Memory Profiler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                e.Cancel = true;
            }
		}

        #region Public Accessors
        public string SnapshotName
        {
            // The getter trims but the setter does not, so setting "  a " reads back as "a".
            get { return nameTextBox.Text.Trim(); }
            set { nameTextBox.Text = value; }
        }

        public long InstanceDataSize
        {
            get => instanceDataSize;
            set
            {
                // N0 adds group separators and no decimals, so 123456 shows as 123,456 under a
                // culture that groups with commas; the check box is enabled only for a size above
                // zero.
                includeInstanceDataCheck.Text = string.Format(CultureHelper.FormatCulture, "Include instance data ({0:N0} bytes)", value);
                includeInstanceDataCheck.Enabled = value > 0;
                instanceDataSize = value;
            }
        }

        public bool IncludeInstanceData
        {
            get { return includeInstanceDataCheck.Checked; }
            set { includeInstanceDataCheck.Checked = value; }
        }

        public bool InstanceDataVisible
        {
            get { return includeInstanceDataCheck.Visible; }
            set { includeInstanceDataCheck.Visible = value; }
        }
		#endregion

        private void OnOK(object sender, System.EventArgs e)
        {
        }
	}
}
