/*
 * Dialog that lets the user pick which snapshot headers to save, rename them and choose whether
 * instance data goes with each one. The constructor creates one row panel per header, cloning the
 * geometry and captions of the designer's pnlTemplate. It stacks the rows in pnlSnapshotHolder,
 * resizes the form to fit and then disposes the template. Heap snapshots start checked. After the
 * dialog closes, GetSelectedSnapshots reads the rows back into SnapShotSaveSelection objects.
 */
namespace GaltaVan.Profiler.Gui {
	#region using

	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Resources;
	using System.Windows.Forms;

	using GaltaVan.Profiler;
	using GaltaVan.Profiler.GuiControls;

	#endregion //using

	public class frmSaveSnapshots : frmBase {
		/// <summary>
		/// Cap on the holder panel's height; beyond it the panel's AutoScroll shows a scrollbar.
		/// </summary>
		private const int _PanelMaxHeight = 400;
		private ucSaveSnapshotItem[] _Controls;
		#region Constructor and Destructor

		/// <summary>
		/// Rows overlap by one border height so that neighbouring borders share a line. Example
		/// with a 30 px template and a border height of 1: rows sit at 0, 29 and 58, curPos ends at
		/// 87, and the holder becomes min(87 + 2, 400) = 89 px.
		/// </summary>
		public frmSaveSnapshots(SnapshotHeader[] snapshots) {
			this.InitializeComponent();

			this._Controls = new ucSaveSnapshotItem[snapshots.Length];
			int curPos = 0;
			for (int i = 0; i < snapshots.Length; i++) {
				this._Controls[i] = new ucSaveSnapshotItem(this, snapshots[i],
						snapshots[i].HeaderType == SnapShotHeaderType.HeapSnapshot);
				this._Controls[i].Location = new Point(0, curPos);
				curPos += this._Controls[i].Height - SystemInformation.BorderSize.Height;
			}

			int increaseHeightPixel = Math.Min(curPos + SystemInformation.BorderSize.Height * 2, _PanelMaxHeight);

			// Grows the form by the same amount as the holder (89 − 30 = 59 in the example), so
			// the bottom-anchored buttons move down with it.
			this.Height = this.Height + increaseHeightPixel - this.pnlSnapshotHolder.Height;
			this.pnlSnapshotHolder.Height = increaseHeightPixel;
			// Must come after the loop, because each row constructor reads the bounds and text of
			// the template's controls.
			this.pnlTemplate.Dispose();	// No use for it anymore

			this.pnlSnapshotHolder.Controls.AddRange(this._Controls);
		}

		#endregion //Constructor and Destructor

		#region Methods

		/// <summary>
		/// Returns the checked rows in snapshot order, with the possibly edited name; with no
		/// checked row it returns an empty array.
		/// </summary>
		public SnapShotSaveSelection[] GetSelectedSnapshots() {
			ArrayList res = new ArrayList();

			for (int i = 0; i < this._Controls.Length; i++) {
				ucSaveSnapshotItem ctrl = this._Controls[i];
				if (ctrl.chkSave.Checked) {
					res.Add(new SnapShotSaveSelection(ctrl.SnapshotHeader,
						ctrl.txtName.Text, ctrl.chkSaveInstanceData.Checked));
				}
			}

			return (SnapShotSaveSelection[])res.ToArray(typeof(SnapShotSaveSelection));
		}

		#endregion //Methods

		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Panel pnlSnapshotHolder;
		private System.Windows.Forms.Panel pnlTemplate;
		private System.Windows.Forms.CheckBox chkSaveInstanceData;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.CheckBox chkSave;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.pnlSnapshotHolder = new System.Windows.Forms.Panel();
			this.pnlTemplate = new System.Windows.Forms.Panel();
			this.chkSaveInstanceData = new System.Windows.Forms.CheckBox();
			this.txtName = new System.Windows.Forms.TextBox();
			this.chkSave = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlSnapshotHolder.SuspendLayout();
			this.pnlTemplate.SuspendLayout();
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
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(486, 74);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// pnlSnapshotHolder
			// 
			this.pnlSnapshotHolder.AutoScroll = true;
			this.pnlSnapshotHolder.Controls.Add(this.pnlTemplate);
			this.pnlSnapshotHolder.Location = new System.Drawing.Point(12, 34);
			this.pnlSnapshotHolder.Name = "pnlSnapshotHolder";
			this.pnlSnapshotHolder.Size = new System.Drawing.Size(666, 30);
			this.pnlSnapshotHolder.TabIndex = 1;
			// 
			// pnlTemplate
			// 
			this.pnlTemplate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlTemplate.Controls.Add(this.chkSaveInstanceData);
			this.pnlTemplate.Controls.Add(this.txtName);
			this.pnlTemplate.Controls.Add(this.chkSave);
			this.pnlTemplate.Controls.Add(this.label3);
			this.pnlTemplate.Location = new System.Drawing.Point(0, 0);
			this.pnlTemplate.Name = "pnlTemplate";
			this.pnlTemplate.Size = new System.Drawing.Size(646, 30);
			this.pnlTemplate.TabIndex = 0;
			// 
			// chkSaveInstanceData
			// 
			this.chkSaveInstanceData.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSaveInstanceData.Location = new System.Drawing.Point(400, 6);
			this.chkSaveInstanceData.Name = "chkSaveInstanceData";
			this.chkSaveInstanceData.Size = new System.Drawing.Size(234, 16);
			this.chkSaveInstanceData.TabIndex = 3;
			this.chkSaveInstanceData.Text = "Include instance data (123,456)";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(128, 4);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(264, 21);
			this.txtName.TabIndex = 2;
			this.txtName.Text = "Snapshot 1 at 12:34";
			// 
			// chkSave
			// 
			this.chkSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSave.Location = new System.Drawing.Point(8, 6);
			this.chkSave.Name = "chkSave";
			this.chkSave.Size = new System.Drawing.Size(50, 16);
			this.chkSave.TabIndex = 0;
			this.chkSave.Text = "Save";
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
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(568, 74);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// frmSaveSnapshots
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(688, 108);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.pnlSnapshotHolder);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSaveSnapshots";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Snapshots to Save";
			this.pnlSnapshotHolder.ResumeLayout(false);
			this.pnlTemplate.ResumeLayout(false);
			this.pnlTemplate.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Private nested classes
		/// <summary>
		/// One row of the dialog. Its fields are internal so that GetSelectedSnapshots can read the
		/// user's choices.
		/// </summary>
		private sealed class ucSaveSnapshotItem : Panel {
			internal SnapshotHeader SnapshotHeader;
			internal CheckBox chkSave;
			internal Label lblName;
			internal TextBox txtName;
			internal CheckBox chkSaveInstanceData;

			internal ucSaveSnapshotItem(frmSaveSnapshots form, SnapshotHeader snapshotHeader, bool checkedByDefault) {
				this.SuspendLayout();
				this.SnapshotHeader = snapshotHeader;

				this.BorderStyle = form.pnlTemplate.BorderStyle;
				this.Width = form.pnlTemplate.Width;
				this.Height = form.pnlTemplate.Height;

				// Add controls to the panel

				this.chkSave = new CheckBox();
				this.chkSave.FlatStyle = form.chkSave.FlatStyle;
				this.chkSave.Bounds = form.chkSave.Bounds;
				this.chkSave.Text = form.chkSave.Text;
				// checkedByDefault sets both the Save check and whether the name controls start
				// enabled.
				this.chkSave.Checked = checkedByDefault;
				this.chkSave.CheckedChanged += new EventHandler(this.chkSave_CheckedChanged);
				this.Controls.Add(this.chkSave);

				this.lblName = new Label();
				this.lblName.FlatStyle = form.label3.FlatStyle;
				this.lblName.Bounds = form.label3.Bounds;
				this.lblName.Text = form.label3.Text;
				this.lblName.Enabled = checkedByDefault;
				this.Controls.Add(this.lblName);


				this.txtName = new TextBox();
				this.txtName.Bounds = form.txtName.Bounds;
				this.txtName.Text = snapshotHeader.Name;
				this.txtName.Enabled = checkedByDefault;
				this.Controls.Add(this.txtName);

				this.chkSaveInstanceData = new CheckBox();
				this.chkSaveInstanceData.FlatStyle = form.chkSaveInstanceData.FlatStyle;
				this.chkSaveInstanceData.Bounds = form.chkSaveInstanceData.Bounds;
				// Example: 123456 bytes gives "Include instance data (123,456 bytes)" in a culture
				// that groups with commas; the box starts checked whenever there is data.
				if (snapshotHeader.InstanceDataSize > 0) {
					this.chkSaveInstanceData.Text = string.Format(Strings.Culture, "Include instance data ({0:N0} bytes)",
							snapshotHeader.InstanceDataSize);
					this.chkSaveInstanceData.Checked = true;
					this.chkSaveInstanceData.Enabled = checkedByDefault;
				} else {
					this.chkSaveInstanceData.Text = "Include instance data";
					this.chkSaveInstanceData.Enabled = false;
				}
				this.Controls.Add(this.chkSaveInstanceData);

				this.ResumeLayout(true);
			}

			private void chkSave_CheckedChanged(object sender, EventArgs e) {
				bool enabled = this.chkSave.Checked;
				this.lblName.Enabled = enabled;
				this.txtName.Enabled = enabled;
				// Instance data can be toggled only when the row is being saved and the snapshot
				// actually has instance data.
				this.chkSaveInstanceData.Enabled = enabled && this.SnapshotHeader.InstanceDataSize > 0;
			}
		}
		#endregion //Private Classes
	}
}
