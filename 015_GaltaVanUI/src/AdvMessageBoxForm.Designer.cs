using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace GaltaVan.UI
{
	/// <summary>
	/// Summary description for AdvMessageBoxForm.
	/// </summary>
	public class AdvMessageBoxForm : DevExpress.XtraEditors.XtraForm
	{
		private Button button1;
		private Button button2;
		private Button button3;
		private RichTextLabel textLabel;
		private PictureBox pictureBox;
		private System.ComponentModel.Container components;
		/// <summary>
		/// if you are looking to change the icons it is here.
		/// </summary>
		public static readonly Bitmap InfoBitmap;
		public static readonly Bitmap WarningBitmap;
		public static readonly Bitmap CriticalBitmap;

		static AdvMessageBoxForm()
		{
			InfoBitmap = Properties.Resources.msg_info;
			WarningBitmap = Properties.Resources.msg_warning;
			CriticalBitmap = Properties.Resources.msg_critical;
			InfoBitmap.MakeTransparent();
			WarningBitmap.MakeTransparent();
			CriticalBitmap.MakeTransparent();
		}

		public AdvMessageBoxForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defButton)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			textLabel.Text = text;
			Size newSize = textLabel.Size;
			textLabel.trim();
			newSize = textLabel.Size;

			Bitmap bmp = null;
			switch (icon) {
				case MessageBoxIcon.Exclamation:
					bmp = WarningBitmap;
					break;
				case MessageBoxIcon.Hand:
					bmp = CriticalBitmap;
					break;
				case MessageBoxIcon.Asterisk:
					bmp = InfoBitmap;
					break;
			}

			bool button2Visible = true;
			bool button3Visible = true;

			int visibleCount = 0;

			switch (buttons) {
				case MessageBoxButtons.OK:
					button1.Text = "OK";
					button1.DialogResult = DialogResult.OK;
					button2.Visible = false;
					button3.Visible = false;
					button2Visible = false;
					button3Visible = false;
					visibleCount = 1;
					break;
				case MessageBoxButtons.OKCancel:
					button1.Text = "OK";
					button1.DialogResult = DialogResult.OK;
					button2.Text = "Cancel";
					button2.DialogResult = DialogResult.Cancel;
					button3.Visible = false;
					button3Visible = false;
					CancelButton = button2;
					visibleCount = 2;
					break;
				case MessageBoxButtons.YesNo:
					button1.Text = "Yes";
					button1.DialogResult = DialogResult.Yes;
					button2.Text = "No";
					button2.DialogResult = DialogResult.No;
					button3.Visible = false;
					button3Visible = false;
					visibleCount = 2;
					break;
				case MessageBoxButtons.YesNoCancel:
					button1.Text = "Yes";
					button1.DialogResult = DialogResult.Yes;
					button2.Text = "No";
					button2.DialogResult = DialogResult.No;
					button3.Text = "Cancel";
					button3.DialogResult = DialogResult.Cancel;
					CancelButton = button3;
					visibleCount = 3;
					break;
				case MessageBoxButtons.RetryCancel:
					button1.Text = "Retry";
					button1.DialogResult = DialogResult.Retry;
					button2.Text = "Cancel";
					button2.DialogResult = DialogResult.Cancel;
					button3.Visible = false;
					button3Visible = false;
					CancelButton = button2;
					visibleCount = 2;
					break;
				case MessageBoxButtons.AbortRetryIgnore:
					button1.Text = "Abort";
					button1.DialogResult = DialogResult.Abort;
					button2.Text = "Retry";
					button2.DialogResult = DialogResult.Retry;
					button3.Text = "Ignore";
					button3.DialogResult = DialogResult.Ignore;
					visibleCount = 3;
					break;
			}

			int buttonGap = button2.Left - button1.Right;
			int width = visibleCount * button1.Width + (visibleCount - 1) * buttonGap;
			Rectangle rect = ClientRectangle;
			int left = (rect.Width - width) / 2;

			button1.Left = left;
			left += button1.Width + buttonGap;
			if (button2Visible) {
				button2.Left = left;
				left += button2.Width + buttonGap;
			}
			if (button3Visible) {
				button3.Left = left;
			}

			switch (defButton) {
				case MessageBoxDefaultButton.Button1:
				default:
					AcceptButton = button1;
					button1.Focus();
					break;
				case MessageBoxDefaultButton.Button2:
					AcceptButton = button2;
					button2.Focus();
					break;
				case MessageBoxDefaultButton.Button3:
					AcceptButton = button3;
					button3.Focus();
					break;
			}

			pictureBox.Image = bmp;
			if (caption != null)
				this.Text = caption;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (AcceptButton != null)
				((Control)AcceptButton).Focus();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

    #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.button1 = new System.Windows.Forms.Button();
      this.button2 = new System.Windows.Forms.Button();
      this.button3 = new System.Windows.Forms.Button();
      this.textLabel = new GaltaVan.UI.RichTextLabel();
      this.pictureBox = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // button1
      // 
      this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
      this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.button1.Location = new System.Drawing.Point(114, 66);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(75, 23);
      this.button1.TabIndex = 1;
      this.button1.Text = "button1";
      // 
      // button2
      // 
      this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
      this.button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.button2.Location = new System.Drawing.Point(198, 66);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(75, 23);
      this.button2.TabIndex = 0;
      this.button2.Text = "button2";
      // 
      // button3
      // 
      this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
      this.button3.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.button3.Location = new System.Drawing.Point(282, 66);
      this.button3.Name = "button3";
      this.button3.Size = new System.Drawing.Size(75, 23);
      this.button3.TabIndex = 2;
      this.button3.Text = "button3";
      // 
      // textLabel
      // 
      this.textLabel.HorizontalVisible = GaltaVan.UI.ScrollBarVisible.NEVER;
      this.textLabel.Location = new System.Drawing.Point(60, 16);
      this.textLabel.Name = "textLabel";
      this.textLabel.Size = new System.Drawing.Size(392, 38);
      this.textLabel.TabIndex = 4;
      this.textLabel.VerticalVisible = GaltaVan.UI.ScrollBarVisible.NEVER;
      this.textLabel.WordWrap = true;
      // 
      // pictureBox
      // 
      this.pictureBox.Location = new System.Drawing.Point(16, 16);
      this.pictureBox.Name = "pictureBox";
      this.pictureBox.Size = new System.Drawing.Size(32, 32);
      this.pictureBox.TabIndex = 3;
      this.pictureBox.TabStop = false;
      this.pictureBox.Text = "pictureBox1";
      // 
      // AdvMessageBoxForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(472, 98);
      this.Controls.Add(this.textLabel);
      this.Controls.Add(this.pictureBox);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.button3);
      this.Controls.Add(this.button2);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AdvMessageBoxForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Error";
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
      this.ResumeLayout(false);

		}
    #endregion
	}
}
