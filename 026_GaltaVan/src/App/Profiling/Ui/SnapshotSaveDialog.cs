/*
 * Builds a dialog with one row per snapshot header, where the user ticks which snapshots go into a
 * session file, renames them, and decides whether to include instance data. A hidden-at-runtime
 * template row made in the designer supplies each row's size, border, bounds, styles and captions.
 * The constructor copies that template into SnapshotRow panels, stacks them, sizes the scrolling
 * panel and then disposes the template. After the dialog closes, GetSelectedSnapshots reads the
 * rows back into SnapShotSaveSelection objects.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;

namespace App.Profiling.Ui
{
	/// <summary>
	/// Dialog for selecting which snapshots should be saved in a session file.
	/// </summary>
	public class SnapshotSaveDialog : DialogBase
	{
		/// <summary>
		/// Cap in pixels on the snapshot list height; past it, panel1's AutoScroll shows a
		/// scrollbar instead of growing the dialog.
		/// </summary>
		private const int m_panelHeight = 400;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel SnapshotPanel;
		private System.Windows.Forms.CheckBox snapshotNameCheckBox;
		private System.Windows.Forms.TextBox snapshotSaveNameTextBox;
		private System.Windows.Forms.CheckBox snapshotInstanceCheckBox;
		private System.Windows.Forms.Label SaveAsSnapshotLabel;
		private System.Windows.Forms.Button cancelButton;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds the rows in header order; GetSelectedSnapshots walks this array, so the order of
		/// results follows the order passed in.
		/// </summary>
		private SnapshotRow[] snapshotPanes;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SnapshotSaveDialog( SnapshotHeader [] snapshotInfos )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Only real-time headers start ticked; every other snapshot starts unticked with its
            // name box disabled.
            this.snapshotPanes = new SnapshotRow[snapshotInfos.Length];
            int curLoc = 0;
            for( int i = 0; i < snapshotInfos.Length; i++ )
            {
                this.snapshotPanes[i] =
                         new SnapshotRow(
                                this,
                                snapshotInfos[i],
                                snapshotInfos[i].HeaderType == SnapShotHeaderType.RealTime );
                this.snapshotPanes[i].Location = new System.Drawing.Point( 0, curLoc );
                // Each next row starts one border height higher than the previous row's bottom, so
                // neighbouring borders overlap into a single line. Example: with a 30-pixel row
                // and a 1-pixel border, three rows end at curLoc 87.
                curLoc += this.snapshotPanes[i].Height - SystemInformation.BorderSize.Height;
            }

            // The panel height adds room for the top and bottom border, then is capped at
            // m_panelHeight. Continuing the example, 87 + 2 = 89.
            int newPanelHeight = Math.Min( curLoc + SystemInformation.BorderSize.Height*2, m_panelHeight );

            // The dialog grows by the same amount the panel grows, so the buttons anchored to the
            // bottom stay below the list. From the designer height of 30, that is 59 pixels.
            this.Height += newPanelHeight - this.panel1.Height;
            this.panel1.Height = newPanelHeight;

            // Remove the template panel, and add snapshot panels
            this.SnapshotPanel.Dispose();
            // The rows read the template's properties while they are built, so the template can
            // only be disposed after all rows exist, as done just above.
            this.panel1.Controls.AddRange( this.snapshotPanes );
		}

        /// <summary>
        /// Method returning the selections made by the user
        /// </summary>
        public SnapShotSaveSelection[] GetSelectedSnapshots()
        {
            // An empty header array, or no ticked rows, gives an empty array rather than null.
            System.Collections.ArrayList allSelections = new ArrayList();
            for( int i = 0; i < this.snapshotPanes.Length; i++ )
            {
                SnapshotRow curPane = this.snapshotPanes[i];
                // Unticked rows are skipped whatever their name or data checkbox shows. For ticked
                // rows, the edited text in the name box becomes the saved name.
                if( curPane.selectCheck.Checked )
                {
                    allSelections.Add( new SnapShotSaveSelection(curPane.Header,
                                   curPane.nameBox.Text,
                                   curPane.includeDataCheck.Checked ) );
                }
            }
            return (SnapShotSaveSelection[]) allSelections.ToArray( typeof( SnapShotSaveSelection ) );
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
            this.label1 = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SnapshotPanel = new System.Windows.Forms.Panel();
            this.snapshotInstanceCheckBox = new System.Windows.Forms.CheckBox();
            this.snapshotSaveNameTextBox = new System.Windows.Forms.TextBox();
            this.snapshotNameCheckBox = new System.Windows.Forms.CheckBox();
            this.SaveAsSnapshotLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SnapshotPanel.SuspendLayout();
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
            // okButton
            // 
            this.okButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point( 486, 74 );
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size( 75, 23 );
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add( this.SnapshotPanel );
            this.panel1.Location = new System.Drawing.Point( 12, 34 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size( 666, 30 );
            this.panel1.TabIndex = 1;
            // 
            // SnapshotPanel
            // 
            this.SnapshotPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SnapshotPanel.Controls.Add( this.snapshotInstanceCheckBox );
            this.SnapshotPanel.Controls.Add( this.snapshotSaveNameTextBox );
            this.SnapshotPanel.Controls.Add( this.snapshotNameCheckBox );
            this.SnapshotPanel.Controls.Add( this.SaveAsSnapshotLabel );
            this.SnapshotPanel.Location = new System.Drawing.Point( 0, 0 );
            this.SnapshotPanel.Name = "SnapshotPanel";
            this.SnapshotPanel.Size = new System.Drawing.Size( 646, 30 );
            this.SnapshotPanel.TabIndex = 0;
            // 
            // snapshotInstanceCheckBox
            // 
            this.snapshotInstanceCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.snapshotInstanceCheckBox.Location = new System.Drawing.Point( 400, 6 );
            this.snapshotInstanceCheckBox.Name = "snapshotInstanceCheckBox";
            this.snapshotInstanceCheckBox.Size = new System.Drawing.Size( 234, 16 );
            this.snapshotInstanceCheckBox.TabIndex = 3;
            this.snapshotInstanceCheckBox.Text = "Include instance data (123,456)";
            // 
            // snapshotSaveNameTextBox
            // 
            this.snapshotSaveNameTextBox.Location = new System.Drawing.Point( 128, 4 );
            this.snapshotSaveNameTextBox.Name = "snapshotSaveNameTextBox";
            this.snapshotSaveNameTextBox.Size = new System.Drawing.Size( 264, 21 );
            this.snapshotSaveNameTextBox.TabIndex = 2;
            this.snapshotSaveNameTextBox.Text = "Snapshot 1 at 12:34";
            // 
            // snapshotNameCheckBox
            // 
            this.snapshotNameCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.snapshotNameCheckBox.Location = new System.Drawing.Point( 8, 6 );
            this.snapshotNameCheckBox.Name = "snapshotNameCheckBox";
            this.snapshotNameCheckBox.Size = new System.Drawing.Size( 50, 16 );
            this.snapshotNameCheckBox.TabIndex = 0;
            this.snapshotNameCheckBox.Text = "Save";
            // 
            // SaveAsSnapshotLabel
            // 
            this.SaveAsSnapshotLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SaveAsSnapshotLabel.Location = new System.Drawing.Point( 86, 6 );
            this.SaveAsSnapshotLabel.Name = "SaveAsSnapshotLabel";
            this.SaveAsSnapshotLabel.Size = new System.Drawing.Size( 42, 16 );
            this.SaveAsSnapshotLabel.TabIndex = 1;
            this.SaveAsSnapshotLabel.Text = "Name:";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point( 568, 74 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            // 
            // SnapshotSaveDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size( 688, 108 );
            this.Controls.Add( this.cancelButton );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SnapshotSaveDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Snapshots to Save";
            this.panel1.ResumeLayout( false );
            this.SnapshotPanel.ResumeLayout( false );
            this.SnapshotPanel.PerformLayout();
            this.ResumeLayout( false );

        }
		#endregion

        /// <summary>
        /// A copy of the designer's template row bound to one SnapshotHeader. Its fields are
        /// internal so the dialog can read the choices directly.
        /// </summary>
        private sealed class SnapshotRow : System.Windows.Forms.Panel
        {
            internal GaltaVan.Profiler.SnapshotHeader Header;
            internal System.Windows.Forms.CheckBox selectCheck;
            internal System.Windows.Forms.Label nameLabel;
            internal System.Windows.Forms.TextBox nameBox;
            internal System.Windows.Forms.CheckBox includeDataCheck;

            internal SnapshotRow( SnapshotSaveDialog form1, GaltaVan.Profiler.SnapshotHeader snapshotInfo, bool useSnapshot )
            {
                this.SuspendLayout();
                this.Header = snapshotInfo;
                // Size, border and child bounds come from the template, so changing the layout in
                // the designer changes every row.
                this.BorderStyle = form1.SnapshotPanel.BorderStyle;
                this.Width = form1.SnapshotPanel.Width;
                this.Height = form1.SnapshotPanel.Height;
                this.selectCheck = new System.Windows.Forms.CheckBox();
                this.selectCheck.FlatStyle = form1.snapshotNameCheckBox.FlatStyle;
                this.selectCheck.Bounds = form1.snapshotNameCheckBox.Bounds;
                this.selectCheck.Text = form1.snapshotNameCheckBox.Text;
                this.selectCheck.Checked = useSnapshot;
                this.selectCheck.CheckedChanged += new System.EventHandler( this.selectCheck_CheckedChanged );
                this.Controls.Add( this.selectCheck );

                this.nameLabel = new System.Windows.Forms.Label();
                this.nameLabel.FlatStyle =
                    form1.SaveAsSnapshotLabel.FlatStyle;
                this.nameLabel.Bounds =
                    form1.SaveAsSnapshotLabel.Bounds;
                this.nameLabel.Text =
                    form1.SaveAsSnapshotLabel.Text;
                this.nameLabel.Enabled = useSnapshot;
                this.Controls.Add( this.nameLabel );

                this.nameBox = new System.Windows.Forms.TextBox();
                this.nameBox.Bounds =
                    form1.snapshotSaveNameTextBox.Bounds;
                this.nameBox.Text = snapshotInfo.Name;
                this.nameBox.Enabled = useSnapshot;
                this.Controls.Add( this.nameBox );

                this.includeDataCheck = new System.Windows.Forms.CheckBox();
                this.includeDataCheck.FlatStyle = form1.snapshotInstanceCheckBox.FlatStyle;
                this.includeDataCheck.Bounds = form1.snapshotInstanceCheckBox.Bounds;
                // With instance data, the caption shows its size with thousands separators from
                // CultureHelper.FormatCulture and the box starts ticked. Example: 123456 shows as
                // 123,456 bytes in a comma-grouping culture.
                if( snapshotInfo.InstanceDataSize > 0 )
                {
                    this.includeDataCheck.Text = string.Format( CultureHelper.FormatCulture,
                    "Include instance data ({0:N0} bytes)", snapshotInfo.InstanceDataSize );
                    this.includeDataCheck.Checked = true;
                    this.includeDataCheck.Enabled = useSnapshot;
                }
                else
                {
                    // With no instance data the box stays unticked and disabled, so its Checked
                    // value is always false for this row.
                    this.includeDataCheck.Text = "Include instance data";
                    // No instance data, so disable the checkbox
                    this.includeDataCheck.Enabled = false;
                }


                this.Controls.Add( this.includeDataCheck );

                this.ResumeLayout( true );
            }

            private void selectCheck_CheckedChanged( object sender, System.EventArgs e )
            {
                // Ticking the row enables its name controls. The data checkbox is enabled only
                // when the row is ticked and the header has instance data, matching the rule used
                // in the constructor.
                bool enabled = this.selectCheck.Checked;
                this.nameLabel.Enabled = enabled;
                this.nameBox.Enabled = enabled;
                this.includeDataCheck.Enabled =
                    enabled && this.Header.InstanceDataSize > 0;
            }
        }

	}
}
