/*
 * Shows a fixed beta-notice dialog over a splash background, with an OK button and a link that
 * opens a web page through the shell. After designer setup, the constructor shifts the window and
 * installs a splash bitmap sized to the client area. OnLoad then hides the title-bar buttons, so
 * OK, which is both the accept and the cancel button, is the visible way to close.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using GaltaVan.NetMemProfiler.Properties;
using System.Diagnostics;

namespace GaltaVan.NetMemProfiler.Controls
{
    public class PreviewForm : GaltaVan.NetMemProfiler.Controls.BaseForm
	{
        private DevExpress.XtraEditors.LabelControl evaluationLabel;
        private System.Windows.Forms.Button okButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private DevExpress.XtraEditors.HyperLinkEdit hyperLinkEdit1;
		public PreviewForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Calculate new location of form, so it's centered on the screen
			Rectangle bounds = this.ClientRectangle;
			// Both rectangles are in screen coordinates, so the differences below are the frame
			// thicknesses: diffY is the caption plus top border and diffB is the bottom border.
			bounds = RectangleToScreen(bounds);

			Rectangle frmBnds = Bounds;
			int diffY = bounds.Top - frmBnds.Top;
			int diffB = frmBnds.Bottom - bounds.Bottom;
			// The window moves by half the difference; with a 30-pixel top frame and a 4-pixel
			// bottom border, Y changes by (4 - 30) / 2 = -13.
			frmBnds.Y += (diffB - diffY) / 2;

			int diffX = bounds.Left - frmBnds.Left;
			int diffR = frmBnds.Right - bounds.Right;
			frmBnds.X += (diffR - diffX) / 2;

			// Manual placement keeps Windows from replacing these computed bounds with its
			// designer-set CenterScreen position.
			this.StartPosition = FormStartPosition.Manual;
			Bounds = frmBnds;

			// Load correct splash image
			Bitmap bm = Resources.mpSplashBlank;
			// Font scaling can change the client size, so the splash is stretched into a new
			// bitmap of exactly that size; for example, 450x305 becomes 563x381 at 125 percent.
			if (bm.Size != this.ClientSize)
				bm = new Bitmap(bm, this.ClientSize);
			BackgroundImage = bm;
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Hiding the control box on load removes the title bar's close, minimize and maximize
            // buttons.
            ControlBox = false;
        }

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl( factor, specified );
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
		}

		private void daysLeftLabel_Resize(object sender, EventArgs e)
		{
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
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
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewForm));
            this.evaluationLabel = new DevExpress.XtraEditors.LabelControl();
            this.okButton = new System.Windows.Forms.Button();
            this.hyperLinkEdit1 = new DevExpress.XtraEditors.HyperLinkEdit();
            ((System.ComponentModel.ISupportInitialize)(this.hyperLinkEdit1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // evaluationLabel
            // 
            this.evaluationLabel.AllowHtmlString = true;
            this.evaluationLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.evaluationLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.evaluationLabel.Location = new System.Drawing.Point(8, 119);
            this.evaluationLabel.Name = "evaluationLabel";
            this.evaluationLabel.Size = new System.Drawing.Size(380, 39);
            this.evaluationLabel.TabIndex = 2;
            this.evaluationLabel.Text = "Thanks for using this beta of <b>.NET Memory Profiler 4.6</b>. If you have any sug" +
    "gestions, comments, or problems related to the beta, please contact us at suppor" +
    "t@vendor.example.\r\n";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(188, 261);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            // 
            // hyperLinkEdit1
            // 
            this.hyperLinkEdit1.EditValue = "Learn more about the new features of .NET Memory Profiler 4.6";
            this.hyperLinkEdit1.Location = new System.Drawing.Point(8, 211);
            this.hyperLinkEdit1.Name = "hyperLinkEdit1";
            this.hyperLinkEdit1.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.hyperLinkEdit1.Properties.Appearance.Options.UseBackColor = true;
            this.hyperLinkEdit1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.hyperLinkEdit1.Size = new System.Drawing.Size(328, 18);
            this.hyperLinkEdit1.TabIndex = 1;
            this.hyperLinkEdit1.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.hyperLinkEdit1_OpenLink);
            // 
            // PreviewForm
            // 
            this.AcceptButton = this.okButton;
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayoutStore = System.Windows.Forms.ImageLayout.Tile;
            this.BackgroundImageStore = global::GaltaVan.NetMemProfiler.Properties.Resources.mpSplashBlank;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(450, 305);
            this.Controls.Add(this.hyperLinkEdit1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.evaluationLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreviewForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ".NET Memory Profiler Beta";
            ((System.ComponentModel.ISupportInitialize)(this.hyperLinkEdit1.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void hyperLinkEdit1_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // Marking the event handled suppresses the editor's default navigation; the fixed
            // address opens through shell execution instead.
            e.Handled = true;
            ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("http://profiler.example/beta", "");
            startInfo.UseShellExecute = true;

            try
            {
                Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            { }
        }
	}
}
