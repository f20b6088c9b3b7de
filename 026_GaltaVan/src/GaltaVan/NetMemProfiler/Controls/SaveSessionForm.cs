/*
 * Builds a dialog that lists one row per snapshot header so the user can pick which snapshots to
 * save, rename them and choose whether to keep instance data. The designer lays out a single
 * template row. The constructor copies that row's geometry and text into one SnapshotPanel per
 * header, stacks the rows, resizes the dialog and then disposes the template. After the dialog
 * closes, GetSnapShotSaveSelections reads the checked rows back in header order.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;

#endregion

namespace GaltaVan.NetMemProfiler.Controls
{
	public class SaveSessionForm : BaseForm
	{
		#region Private Constants

		/// <summary>
		/// Caps the height of the scrolling area; allSnapShotsPanel has AutoScroll set, so rows
		/// beyond this height are reached by scrolling.
		/// </summary>
		private const int MaxPanelHeight = 400;

		#endregion

		#region Private Member Variables

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Panel allSnapShotsPanel;
		private System.Windows.Forms.Panel tmplSnapshotPanel;
		private System.Windows.Forms.CheckBox tmplIncludeDataCheckbox;
		private System.Windows.Forms.TextBox tmplNameTextBox;
		private System.Windows.Forms.CheckBox tmplSaveCheckbox;
		private System.Windows.Forms.Label tmplNameLabel;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds one row per header, in the order of the constructor's array, and is read back by
		/// GetSnapShotSaveSelections.
		/// </summary>
		private SnapshotPanel[] panels;

		#endregion

		#region Constructors

		public SaveSessionForm(SnapshotHeader[] snapShotHeaders)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.panels = new SnapshotPanel[snapShotHeaders.Length];

			int y = 0;
			for(int i = 0; i < snapShotHeaders.Length; i++)
			{
				// Only the session's file snapshots start out checked for saving. The Empty header
				// starts unchecked, with its name and data controls disabled.
				this.panels[i] = new SnapshotPanel(this, snapShotHeaders[i], snapShotHeaders[i].HeaderType == SnapShotHeaderType.File);
				this.panels[i].Location = new Point(0, y);
				// Each row overlaps the previous one by a border height so that neighbouring
				// FixedSingle borders draw as one line; with a 30-pixel row and a 1-pixel border
				// the rows sit at y = 0, 29, 58.
				y += this.panels[i].Height - SystemInformation.BorderSize.Height;
			}

			// Adds two border heights back for the outer edges; with three such rows, y = 87 gives
			// 89, well under the cap.
			int panelHeight = Math.Min(y + SystemInformation.BorderSize.Height * 2,MaxPanelHeight);
			// Grows the form by the same amount the scroll area grows from its designer height, so
			// the bottom-anchored buttons stay below it; this must run before the panel height
			// changes because the difference uses the old height.
			this.Height += panelHeight - this.allSnapShotsPanel.Height;
			this.allSnapShotsPanel.Height = panelHeight;

			// Every row has already copied its values from the template, so the template is
			// removed and does not show among the real rows.
			this.tmplSnapshotPanel.Dispose();
			this.allSnapShotsPanel.Controls.AddRange(this.panels);
		}

		#endregion

		#region Public Methods

		public SnapShotSaveSelection[] GetSnapShotSaveSelections()
		{
			ArrayList selections = new ArrayList();

			for(int i = 0; i < this.panels.Length; i++)
			{
				SnapshotPanel panel = this.panels[i];
				// Unchecked rows are skipped, so if nothing is checked the result is an empty
				// array.
				if(panel.cbSave.Checked)
				{
					selections.Add(
						new SnapShotSaveSelection(
						panel.m_header,
						panel.tbName.Text,
						panel.cbIncludeInstanceData.Checked));
				}
			}

			// Passing the element type makes ToArray return a typed array that the cast accepts.
			return (SnapShotSaveSelection[])selections.ToArray(typeof(SnapShotSaveSelection));
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Cleanup any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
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
			this.label2 = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.allSnapShotsPanel = new System.Windows.Forms.Panel();
			this.tmplSnapshotPanel = new System.Windows.Forms.Panel();
			this.tmplIncludeDataCheckbox = new System.Windows.Forms.CheckBox();
			this.tmplNameTextBox = new System.Windows.Forms.TextBox();
			this.tmplSaveCheckbox = new System.Windows.Forms.CheckBox();
			this.tmplNameLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.allSnapShotsPanel.SuspendLayout();
			this.tmplSnapshotPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(10, 10);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(386, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "Please indicate which snapshots should be saved in session file.";
			// 
			// okButton
			// 
			this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(486, 74);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			// 
			// allSnapShotsPanel
			// 
			this.allSnapShotsPanel.AutoScroll = true;
			this.allSnapShotsPanel.Controls.Add(this.tmplSnapshotPanel);
			this.allSnapShotsPanel.Location = new System.Drawing.Point(12, 34);
			this.allSnapShotsPanel.Name = "allSnapShotsPanel";
			this.allSnapShotsPanel.Size = new System.Drawing.Size(666, 30);
			this.allSnapShotsPanel.TabIndex = 1;
			// 
			// tmplSnapshotPanel
			// 
			this.tmplSnapshotPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tmplSnapshotPanel.Controls.Add(this.tmplIncludeDataCheckbox);
			this.tmplSnapshotPanel.Controls.Add(this.tmplNameTextBox);
			this.tmplSnapshotPanel.Controls.Add(this.tmplSaveCheckbox);
			this.tmplSnapshotPanel.Controls.Add(this.tmplNameLabel);
			this.tmplSnapshotPanel.Location = new System.Drawing.Point(0, 0);
			this.tmplSnapshotPanel.Name = "tmplSnapshotPanel";
			this.tmplSnapshotPanel.Size = new System.Drawing.Size(646, 30);
			this.tmplSnapshotPanel.TabIndex = 0;
			// 
			// tmplIncludeDataCheckbox
			// 
			this.tmplIncludeDataCheckbox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.tmplIncludeDataCheckbox.Location = new System.Drawing.Point(400, 6);
			this.tmplIncludeDataCheckbox.Name = "tmplIncludeDataCheckbox";
			this.tmplIncludeDataCheckbox.Size = new System.Drawing.Size(234, 16);
			this.tmplIncludeDataCheckbox.TabIndex = 3;
			this.tmplIncludeDataCheckbox.Text = "Include instance data (123,456)";
			// 
			// tmplNameTextBox
			// 
			this.tmplNameTextBox.Location = new System.Drawing.Point(128, 4);
			this.tmplNameTextBox.Name = "tmplNameTextBox";
			this.tmplNameTextBox.Size = new System.Drawing.Size(264, 21);
			this.tmplNameTextBox.TabIndex = 2;
			this.tmplNameTextBox.Text = "Snapshot 1 at 12:34";
			// 
			// tmplSaveCheckbox
			// 
			this.tmplSaveCheckbox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.tmplSaveCheckbox.Location = new System.Drawing.Point(8, 6);
			this.tmplSaveCheckbox.Name = "tmplSaveCheckbox";
			this.tmplSaveCheckbox.Size = new System.Drawing.Size(50, 16);
			this.tmplSaveCheckbox.TabIndex = 0;
			this.tmplSaveCheckbox.Text = "Save";
			// 
			// tmplNameLabel
			// 
			this.tmplNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.tmplNameLabel.Location = new System.Drawing.Point(86, 6);
			this.tmplNameLabel.Name = "tmplNameLabel";
			this.tmplNameLabel.Size = new System.Drawing.Size(42, 16);
			this.tmplNameLabel.TabIndex = 1;
			this.tmplNameLabel.Text = "Name:";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(568, 74);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// SaveSessionForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(688, 108);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.allSnapShotsPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.label2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveSessionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Snapshots to Save";
			this.allSnapShotsPanel.ResumeLayout(false);
			this.tmplSnapshotPanel.ResumeLayout(false);
			this.tmplSnapshotPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion


		#region Private Class SnapshotPanel

		/// <summary>
		/// Represents one snapshot row, built from the owner's template controls and keeping the
		/// header it stands for.
		/// </summary>
		private class SnapshotPanel : Panel
		{
			#region Public Member Variables

			internal SnapshotHeader m_header;
			internal CheckBox cbSave;
			internal Label lblName;
			internal TextBox tbName;
			internal CheckBox cbIncludeInstanceData;

			#endregion

			#region Internal Constructors

			internal SnapshotPanel(SaveSessionForm owner, SnapshotHeader header, bool defaultSave)
			{
				this.SuspendLayout();

				this.m_header = header;

				this.BorderStyle = owner.tmplSnapshotPanel.BorderStyle;
				this.Width = owner.tmplSnapshotPanel.Width;
				this.Height = owner.tmplSnapshotPanel.Height;

				// Add the save checkbox
				cbSave = new CheckBox();
				cbSave.FlatStyle = owner.tmplSaveCheckbox.FlatStyle;
				cbSave.Bounds = owner.tmplSaveCheckbox.Bounds;
				cbSave.Text = owner.tmplSaveCheckbox.Text;
				cbSave.Checked = defaultSave;
				cbSave.CheckedChanged += new EventHandler(cbSave_CheckedChanged);
				this.Controls.Add(cbSave);

				lblName = new Label();
				lblName.FlatStyle = owner.tmplNameLabel.FlatStyle;
				lblName.Bounds = owner.tmplNameLabel.Bounds;
				lblName.Text = owner.tmplNameLabel.Text;
				lblName.Enabled = defaultSave;
				this.Controls.Add(lblName);

				tbName = new TextBox();
				tbName.Bounds = owner.tmplNameTextBox.Bounds;
				tbName.Text = header.Name;
				tbName.Enabled = defaultSave;
				this.Controls.Add(tbName);

				cbIncludeInstanceData = new CheckBox();
				cbIncludeInstanceData.FlatStyle = owner.tmplIncludeDataCheckbox.FlatStyle;
				cbIncludeInstanceData.Bounds = owner.tmplIncludeDataCheckbox.Bounds;
				// The data option starts checked only when the header has instance data; otherwise
				// it stays disabled whatever defaultSave is.
				if(header.InstanceDataSize > 0)
				{
					cbIncludeInstanceData.Text = String.Format(ProfilerCultureInfo.CurrentCulture,"Include instance data ({0:N0} bytes)", header.InstanceDataSize );
					cbIncludeInstanceData.Checked = true;
					cbIncludeInstanceData.Enabled = defaultSave;
				}
				else
				{
					cbIncludeInstanceData.Text = "Include instance data";
					cbIncludeInstanceData.Enabled = false;
				}
				this.Controls.Add(cbIncludeInstanceData);

				this.ResumeLayout(true);
			}

			/// <summary>
			/// Reapplies the constructor's rule: name and data controls are usable only while the
			/// row is marked for saving, and the data option also needs instance data.
			/// </summary>
			private void cbSave_CheckedChanged(object sender, EventArgs e)
			{
				bool enabled = this.cbSave.Checked;

				this.lblName.Enabled = enabled;
				this.tbName.Enabled = enabled;
				this.cbIncludeInstanceData.Enabled = enabled && (this.m_header.InstanceDataSize > 0);
			}

			#endregion
		}

		#endregion
		#endregion
	}
}
