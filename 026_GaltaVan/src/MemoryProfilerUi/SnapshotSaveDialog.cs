/*
 * Lists snapshot headers, one row each, so the user can choose which to save, rename them, and
 * decide whether to keep instance data. The designer builds a single template row, panelSnapshot.
 * The constructor copies its layout into one SnapshotRowPanel per header, stacks the rows inside
 * panelSnapshots, resizes the panel and form, and then disposes the template. After the dialog
 * closes, GetSelections reads the rows back into SnapShotSaveSelection objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;

namespace MemoryProfilerUi
{
	public class SnapshotSaveDialog : DialogBaseForm
	{
        /// <summary>
        /// Caps the scroll panel height; rows beyond it are reached by scrolling because
        /// panelSnapshots has AutoScroll.
        /// </summary>
        private const int SNAPSHOT_PANEL_MAXHEIGHT = 400;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Panel panelSnapshots;
        private System.Windows.Forms.Panel panelSnapshot;
        private System.Windows.Forms.CheckBox checkBoxIncluded;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.CheckBox checkBoxIncludeSnapshot;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Button buttonCancel;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// One row per header, in the order of the constructor's headers array.
        /// </summary>
        private SnapshotRowPanel[] snapshotPanels;

		public SnapshotSaveDialog(SnapshotHeader[] headers)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.snapshotPanels = new SnapshotRowPanel[headers.Length];

            int yPos = 0;
            for (int iHeader=0;iHeader<headers.Length;++iHeader)
            {
                // Only baseline snapshots start ticked for saving.
                bool isBaseline = (headers[iHeader].HeaderType == SnapShotHeaderType.Baseline);
                this.snapshotPanels[iHeader] = new SnapshotRowPanel(this, headers[iHeader], isBaseline );
                this.snapshotPanels[iHeader].Location = new Point( 0, yPos );
                // Each row overlaps the previous one by a border height, so adjacent single-line
                // borders share one line. With 30-pixel rows and a 1-pixel border, rows sit at y
                // 0, 29 and 58.
                yPos += this.snapshotPanels[iHeader].Height - SystemInformation.BorderSize.Height;
            }

            // For three such rows, yPos is 87 and the new height is 89; the form grows by 89 minus
            // the designer's 30, which is 59 pixels.
            int newPanelHeight = Math.Min(yPos + SystemInformation.BorderSize.Height * 2, SNAPSHOT_PANEL_MAXHEIGHT );
            this.Height += newPanelHeight - this.panelSnapshots.Height;
            this.panelSnapshots.Height = newPanelHeight;

            // The template can go only now, because every row copies its bounds and styles from
            // it.
            this.panelSnapshot.Dispose();

            this.panelSnapshots.Controls.AddRange(this.snapshotPanels);
        }

        /// <summary>
        /// Returns only ticked rows, in header order, with the row's current name text. If nothing
        /// is ticked, the array is empty.
        /// </summary>
        public SnapShotSaveSelection[] GetSelections()
        {
            List<SnapShotSaveSelection> savedSnapShots = new List<SnapShotSaveSelection>();
            for(int iSnapshot=0;iSnapshot<this.snapshotPanels.Length;++iSnapshot)
            {
                SnapshotRowPanel snapshotPanel = this.snapshotPanels[iSnapshot];
                if (snapshotPanel.SelectCheck.Checked)
                {
                    savedSnapShots.Add(
                        new SnapShotSaveSelection( 
                          snapshotPanel.Header,
                          snapshotPanel.NameBox.Text,
                          snapshotPanel.IncludeInstanceCheck.Checked )
                    );
                }
            }
            return savedSnapShots.ToArray();
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.panelSnapshots = new System.Windows.Forms.Panel();
            this.panelSnapshot = new System.Windows.Forms.Panel();
            this.checkBoxIncluded = new System.Windows.Forms.CheckBox();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.checkBoxIncludeSnapshot = new System.Windows.Forms.CheckBox();
            this.labelName = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelSnapshots.SuspendLayout();
            this.panelSnapshot.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(386, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please indicate which snapshots should be saved in session file.";
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonSave.Location = new System.Drawing.Point(486, 74);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 2;
            this.buttonSave.Text = "OK";
            // 
            // panelSnapshots
            // 
            this.panelSnapshots.AutoScroll = true;
            this.panelSnapshots.Controls.Add(this.panelSnapshot);
            this.panelSnapshots.Location = new System.Drawing.Point(12, 34);
            this.panelSnapshots.Name = "panelSnapshots";
            this.panelSnapshots.Size = new System.Drawing.Size(666, 30);
            this.panelSnapshots.TabIndex = 1;
            // 
            // panelSnapshot
            // 
            this.panelSnapshot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelSnapshot.Controls.Add(this.checkBoxIncluded);
            this.panelSnapshot.Controls.Add(this.textBoxName);
            this.panelSnapshot.Controls.Add(this.checkBoxIncludeSnapshot);
            this.panelSnapshot.Controls.Add(this.labelName);
            this.panelSnapshot.Location = new System.Drawing.Point(0, 0);
            this.panelSnapshot.Name = "panelSnapshot";
            this.panelSnapshot.Size = new System.Drawing.Size(646, 30);
            this.panelSnapshot.TabIndex = 0;
            // 
            // checkBoxIncluded
            // 
            this.checkBoxIncluded.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxIncluded.Location = new System.Drawing.Point(400, 6);
            this.checkBoxIncluded.Name = "checkBoxIncluded";
            this.checkBoxIncluded.Size = new System.Drawing.Size(234, 16);
            this.checkBoxIncluded.TabIndex = 3;
            this.checkBoxIncluded.Text = "Include instance data (123,456)";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(128, 4);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(264, 21);
            this.textBoxName.TabIndex = 2;
            this.textBoxName.Text = "Snapshot 1 at 12:34";
            // 
            // checkBoxIncludeSnapshot
            // 
            this.checkBoxIncludeSnapshot.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxIncludeSnapshot.Location = new System.Drawing.Point(8, 6);
            this.checkBoxIncludeSnapshot.Name = "checkBoxIncludeSnapshot";
            this.checkBoxIncludeSnapshot.Size = new System.Drawing.Size(50, 16);
            this.checkBoxIncludeSnapshot.TabIndex = 0;
            this.checkBoxIncludeSnapshot.Text = "Save";
            // 
            // labelName
            // 
            this.labelName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelName.Location = new System.Drawing.Point(86, 6);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(42, 16);
            this.labelName.TabIndex = 1;
            this.labelName.Text = "Name:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(568, 74);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            // 
            // SnapshotSaveDialog
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(688, 108);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.panelSnapshots);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SnapshotSaveDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Snapshots to Save";
            this.panelSnapshots.ResumeLayout(false);
            this.panelSnapshot.ResumeLayout(false);
            this.panelSnapshot.PerformLayout();
            this.ResumeLayout(false);
        }
		#endregion

        #region SnapshotRowPanel private class
        /// <summary>
        /// Row built by copying the template controls' bounds, text and flat style, with its own
        /// handler that keeps the controls' enabled states in step with the Save box.
        /// </summary>
        private sealed class SnapshotRowPanel : System.Windows.Forms.Panel
        {
            internal SnapshotHeader Header;
            internal CheckBox SelectCheck;
            internal Label NameLabel;
            internal TextBox NameBox;
            internal CheckBox IncludeInstanceCheck;

            /// <summary>
            /// defaultCheck sets the initial Save tick and whether the name and instance-data
            /// controls start enabled.
            /// </summary>
            internal SnapshotRowPanel(SnapshotSaveDialog parent, SnapshotHeader snapshotHeader, bool defaultCheck)
            {
                this.SuspendLayout();
                this.Header = snapshotHeader;
                this.BorderStyle = parent.panelSnapshot.BorderStyle;
                this.Width = parent.panelSnapshot.Width;
                this.Height = parent.panelSnapshot.Height;

                this.SelectCheck = new CheckBox();
                this.SelectCheck.FlatStyle = parent.checkBoxIncludeSnapshot.FlatStyle;
                this.SelectCheck.Bounds = parent.checkBoxIncludeSnapshot.Bounds;
                this.SelectCheck.Text = parent.checkBoxIncludeSnapshot.Text;
                this.SelectCheck.Checked = defaultCheck;
                this.SelectCheck.CheckedChanged += new System.EventHandler(checkedChanged);
                this.Controls.Add(SelectCheck);

                this.NameLabel = new Label();
                this.NameLabel.FlatStyle = parent.labelName.FlatStyle;
                this.NameLabel.Bounds = parent.labelName.Bounds;
                this.NameLabel.Text = parent.labelName.Text;
                this.NameLabel.Enabled = defaultCheck;
                this.Controls.Add(NameLabel);

                this.NameBox = new TextBox();
                this.NameBox.Bounds = parent.textBoxName.Bounds;
                this.NameBox.Text = snapshotHeader.Name;
                this.NameBox.Enabled = defaultCheck;
                this.Controls.Add(NameBox);

                this.IncludeInstanceCheck = new CheckBox();
                this.IncludeInstanceCheck.FlatStyle = parent.checkBoxIncluded.FlatStyle;
                this.IncludeInstanceCheck.Bounds = parent.checkBoxIncluded.Bounds;
                // Instance data is ticked by default only when there is some. With size 0, the box
                // stays unticked and disabled for good.
                if (snapshotHeader.InstanceDataSize > 0)
                {
                    this.IncludeInstanceCheck.Text = 
String.Format( Localization.C, "Include instance data ({0:N0} bytes)", snapshotHeader.InstanceDataSize );
                    this.IncludeInstanceCheck.Checked = true;
                    this.IncludeInstanceCheck.Enabled = defaultCheck;
                }
                else
                {
                    this.IncludeInstanceCheck.Text = "Include instance data";
                    this.IncludeInstanceCheck.Enabled = false;
                }
                this.Controls.Add(IncludeInstanceCheck);

                this.ResumeLayout(true);
            }

            /// <summary>
            /// Re-enables the row's name controls when Save is ticked. The instance-data box is
            /// enabled only if the header has instance data.
            /// </summary>
            private void checkedChanged(object sender, EventArgs e)
            {
                bool enabled = this.SelectCheck.Checked;
                this.NameLabel.Enabled = enabled;
                this.NameBox.Enabled = enabled;
                this.IncludeInstanceCheck.Enabled = (enabled && this.Header.InstanceDataSize > 0);
            }
        }
        #endregion
    }
}
