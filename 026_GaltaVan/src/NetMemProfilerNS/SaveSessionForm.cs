/*
 * Shows a dialog that lists one row per snapshot header, in which the user chooses which snapshots
 * to save, the name to save each under, and whether to include its instance data. The constructor
 * clones the designer-built template row (panel1 and its four controls) once per header, stacks
 * the clones in the scrolling snapShotPanel, resizes the form to fit and then disposes the
 * template. After the dialog closes, GetSelection turns the rows that are still checked into
 * SnapShotSaveSelection objects.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;

namespace NetMemProfilerNS
{
	/// <summary>
	/// Summary description for SaveSessionForm.
	/// </summary>
	public class SaveSessionForm : Form
	{
		private System.Windows.Forms.Label selectSnapshotLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Panel snapShotPanel;
        private System.Windows.Forms.Panel panel1;
        private System.ComponentModel.Container components = null;
        private CheckBox saveCheck;
        private TextBox saveNameText;
        private CheckBox saveInstanceEnable;
        private Label label3;
        private Button cancelBtn;
        private SnapShotSelectionControl[] selControls;

		/// <summary>
		/// Upper limit, in pixels, on the height of the snapshot list; rows past this height are
		/// reached through the panel's AutoScroll.
		/// </summary>
		private const int controlsHeightMax = 400;

		public SaveSessionForm( SnapshotHeader [] snapHeaders )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Holds one row per header, in the same order as snapHeaders; GetSelection walks this
            // array to build its result.
            selControls = new SnapShotSelectionControl[snapHeaders.Length];

            int totalHeight = 0;
            for( int i = 0 ; i < snapHeaders.Length ; ++i )
            {
                SnapshotHeader snapHeader = snapHeaders[i];
                // The session's file snapshots start out selected for saving, and the Empty header
                // starts out unselected.
                selControls[i] = new SnapShotSelectionControl( this, snapHeader, snapHeader.HeaderType == SnapShotHeaderType.File );
                selControls[i].Location = new Point( 0, totalHeight );
                // Each row moves up by one border height so that neighbouring rows share a single
                // border line: with rows 30 high and a border height of 1, rows sit at 0, 29 and
                // 58, and totalHeight ends at 87.
                totalHeight += selControls[i].Height - SystemInformation.BorderSize.Height;
            }

            // Adds room for the top and bottom borders and then caps the result, e.g. min(87 + 2,
            // 400) = 89.
            int controlsHeight = Math.Min( totalHeight + SystemInformation.BorderSize.Height * 2, 
                controlsHeightMax );
            // The form grows or shrinks by however much the list height differs from the
            // designer's panel, e.g. 89 - 30 = 59 pixels taller.
            this.Height += controlsHeight - snapShotPanel.Height;
            snapShotPanel.Height = controlsHeight;
            // The template row is only read by the SnapShotSelectionControl constructor, so it can
            // go only after every row has been built.
            panel1.Dispose();
            snapShotPanel.Controls.AddRange( selControls );
		}

        /// <summary>
        /// Returns the checked rows in list order, each with its edited name and instance-data
        /// flag; the result is an empty array if nothing is checked.
        /// </summary>
        public SnapShotSaveSelection[] GetSelection()
        {
            ArrayList saveSelection = new ArrayList();
            for( int i = 0 ; i < selControls.Length ; ++i )
            {
                SnapShotSelectionControl control = selControls[i];

                if( control.saveCheck.Checked )
                {
                    saveSelection.Add( new SnapShotSaveSelection( control.snapHeader, control.saveNameText.Text,
                        control.saveInstanceEnable.Checked ) );
                }
            }
            return (SnapShotSaveSelection[])saveSelection.ToArray( typeof( SnapShotSaveSelection ) );
        }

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
            base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.selectSnapshotLabel = new System.Windows.Forms.Label();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.snapShotPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.saveCheck = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.saveNameText = new System.Windows.Forms.TextBox();
            this.saveInstanceEnable = new System.Windows.Forms.CheckBox();
            this.snapShotPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // selectSnapshotLabel
            // 
            this.selectSnapshotLabel.Location = new System.Drawing.Point(10, 10);
            this.selectSnapshotLabel.Name = "selectSnapshotLabel";
            this.selectSnapshotLabel.Size = new System.Drawing.Size(386, 23);
            this.selectSnapshotLabel.TabIndex = 0;
            this.selectSnapshotLabel.Text = "Please indicate which snapshots should be saved in session file.";
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelBtn.Location = new System.Drawing.Point(568, 74);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.TabIndex = 3;
            this.cancelBtn.Text = "Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(486, 74);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            // 
            // snapShotPanel
            // 
            this.snapShotPanel.AutoScroll = true;
            this.snapShotPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                        this.panel1});
            this.snapShotPanel.Location = new System.Drawing.Point(12, 34);
            this.snapShotPanel.Name = "snapShotPanel";
            this.snapShotPanel.Size = new System.Drawing.Size(666, 30);
            this.snapShotPanel.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                 this.saveInstanceEnable,
                                                                                 this.saveNameText,
                                                                                 this.saveCheck,
                                                                                 this.label3});
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(646, 30);
            this.panel1.TabIndex = 0;
            // 
            // saveCheck
            // 
            this.saveCheck.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.saveCheck.Location = new System.Drawing.Point(8, 6);
            this.saveCheck.Name = "saveCheck";
            this.saveCheck.Size = new System.Drawing.Size(50, 16);
            this.saveCheck.TabIndex = 0;
            this.saveCheck.Text = "Save";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Location = new System.Drawing.Point(86, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 16);
            this.label3.TabIndex = 1;
            this.label3.Text = "Name:";
            // 
            // saveNameText
            // 
            this.saveNameText.Location = new System.Drawing.Point(128, 4);
            this.saveNameText.Name = "saveNameText";
            this.saveNameText.Size = new System.Drawing.Size(264, 21);
            this.saveNameText.TabIndex = 2;
            this.saveNameText.Text = "Snapshot 1 at 12:34";
            // 
            // saveInstanceEnable
            // 
            this.saveInstanceEnable.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.saveInstanceEnable.Location = new System.Drawing.Point(400, 6);
            this.saveInstanceEnable.Name = "saveInstanceEnable";
            this.saveInstanceEnable.Size = new System.Drawing.Size(234, 16);
            this.saveInstanceEnable.TabIndex = 3;
            this.saveInstanceEnable.Text = "Include instance data (123,456)";
            // 
            // SaveSessionForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new System.Drawing.Size(688, 108);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.cancelBtn,
                                                                          this.snapShotPanel,
                                                                          this.okButton,
                                                                          this.selectSnapshotLabel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveSessionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Snapshots to Save";
            this.snapShotPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// One row of the list, built in code by copying the style, bounds and captions of the
        /// form's template controls.
        /// </summary>
        private sealed class SnapShotSelectionControl : Panel
        {
            internal SnapshotHeader snapHeader;
            internal CheckBox saveCheck;
            internal Label label3;
            internal TextBox saveNameText;
            internal CheckBox saveInstanceEnable;

            internal SnapShotSelectionControl( SaveSessionForm form, SnapshotHeader snapHeader,
                bool initialSaveEnable )
            {
                this.SuspendLayout();
                
                this.snapHeader = snapHeader;

                // Reads the template panel's settings, so the form's panel1 must still exist when
                // this runs.
                this.BorderStyle = form.panel1.BorderStyle;
                Width = form.panel1.Width;
                Height = form.panel1.Height;

                saveCheck = new CheckBox();
                saveCheck.FlatStyle = form.saveCheck.FlatStyle;
                saveCheck.Bounds = form.saveCheck.Bounds;
                saveCheck.Text = form.saveCheck.Text;
                saveCheck.Checked = initialSaveEnable;
                saveCheck.CheckedChanged += new EventHandler(this.saveCheck_CheckedChanged);
                this.Controls.Add( saveCheck );

                label3 = new Label();
                label3.FlatStyle = form.label3.FlatStyle;
                label3.Bounds = form.label3.Bounds;
                label3.Text = form.label3.Text;
                label3.Enabled = initialSaveEnable;
                this.Controls.Add( label3 );
                
                saveNameText = new TextBox();
                saveNameText.Bounds = form.saveNameText.Bounds;
                // The editable name starts out as the header's own name.
                saveNameText.Text = snapHeader.Name;
                saveNameText.Enabled = initialSaveEnable;
                this.Controls.Add( saveNameText );

                saveInstanceEnable = new CheckBox();
                saveInstanceEnable.FlatStyle = form.saveInstanceEnable.FlatStyle;
                saveInstanceEnable.Bounds = form.saveInstanceEnable.Bounds;
                // The instance-data box is offered only when the header has instance data, and
                // then it starts out checked.
                if ( snapHeader.InstanceDataSize > 0 )
                {
                    // Invariant N0 formatting inserts thousands separators, so a size of 123456
                    // shows as "(123,456 bytes)".
                    saveInstanceEnable.Text = string.Format( System.Globalization.CultureInfo.InvariantCulture,
                        "Include instance data ({0:N0} bytes)",
                        snapHeader.InstanceDataSize );
                    saveInstanceEnable.Checked = true;
                    saveInstanceEnable.Enabled = initialSaveEnable;
                }
                else
                {
                    saveInstanceEnable.Text = "Include instance data";
                    // With no instance data the box stays unchecked and disabled, so GetSelection
                    // reports false for this row.
                    saveInstanceEnable.Enabled = false;
                }
                this.Controls.Add( saveInstanceEnable );

                this.ResumeLayout( true );
            }

            private void saveCheck_CheckedChanged( object sender, EventArgs e )
            {
                bool enable = saveCheck.Checked;
                label3.Enabled = enable;
                saveNameText.Enabled = enable;
                // Re-checking a row enables its instance box again only if the header has instance
                // data, keeping the rule that the constructor applies.
                saveInstanceEnable.Enabled = enable && snapHeader.InstanceDataSize > 0;
            }

        }
	}
}
