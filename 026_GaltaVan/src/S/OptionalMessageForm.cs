/*
 * Builds the dialog behind OptionalMessageBox: a message in RTF or plain text, an icon, up to
 * three buttons that mirror MessageBoxButtons, and a "Don't show this message again" checkbox. The
 * constructor first runs the designer layout. It then overwrites the button texts and results,
 * hides unused buttons, centres the visible ones and picks the accept and cancel buttons.
 * OnHandleCreated later makes the accept button active, and the caller reads DontShowAgain after
 * ShowDialog returns.
 */
namespace S {
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using Microsoft.Win32;

	using GaltaVan.UI;
	using GaltaVan.Presenters;

	internal sealed class OptionalMessageForm : BaseDialogForm
	{
		private System.Windows.Forms.Button firstButton;
		private System.Windows.Forms.Button secondButton;
		private System.Windows.Forms.Button thirdButton;
		private GaltaVan.UI.RichTextLabel messageLabel;
		private PictureBox iconPictureBox;
		private CheckBox dontShowAgainCheckBox;
		private System.ComponentModel.Container components;

		public static readonly Bitmap InformationIcon;
		public static readonly Bitmap WarningIcon;
		public static readonly Bitmap ErrorIcon;
		/// <summary>
		/// Runs once before first use. The three bitmaps are shared by every dialog, so
		/// MakeTransparent is applied to each of them only once.
		/// </summary>
		static OptionalMessageForm()
		{
			InformationIcon = GaltaVan.UI.Properties.Resources.msg_info;
			WarningIcon = GaltaVan.UI.Properties.Resources.msg_warning;
			ErrorIcon = GaltaVan.UI.Properties.Resources.msg_critical;
			InformationIcon.MakeTransparent();
			WarningIcon.MakeTransparent();
			ErrorIcon.MakeTransparent();
		}
		public OptionalMessageForm(
			FormattedText text, 
			string caption, 
			MessageBoxButtons buttons, 
			MessageBoxIcon icon, 
			MessageBoxDefaultButton defaultButton)
		{
			InitializeComponent();

			// Any format other than Rtf or Plain makes the constructor throw ArgumentException.
			if(text.TextFormat == TextFormat.Rtf)
			{
				messageLabel.RTF = text.Text;
			}
			else if(text.TextFormat == TextFormat.Plain)
			{
				messageLabel.Text = text.Text;
			}
			else
			{
				throw new ArgumentException("text must either be plain or RTF","text");
			}
			
			Bitmap iconImage = null;
			// Hand, Exclamation and Asterisk share values with Error/Stop, Warning and
			// Information, so those map too. Question and None leave the picture empty.
			switch(icon)
			{
				case MessageBoxIcon.Hand:
					iconImage = ErrorIcon;
					break;
				case MessageBoxIcon.Exclamation:
					iconImage = WarningIcon;
					break;
				case MessageBoxIcon.Asterisk:
					iconImage = InformationIcon;
					break;
			}

			bool showSecond = true;
			bool showThird = true;
			int buttonCount;
			switch(buttons)
			{
				// Unrecognised button sets fall through to a single OK button. showSecond and
				// showThird drive the placement below, and buttonCount drives the total width.
				case MessageBoxButtons.OK:
				default:
						firstButton.Text = "OK";
						firstButton.DialogResult = DialogResult.OK;
						secondButton.Visible = false;
						thirdButton.Visible = false;
						showSecond = false;
						showThird = false;
						buttonCount = 1;
						break;
				case MessageBoxButtons.AbortRetryIgnore:
						firstButton.Text = "Abort";
						firstButton.DialogResult = DialogResult.Abort;
						secondButton.Text = "Retry";
						secondButton.DialogResult = DialogResult.Retry;
						thirdButton.Text = "Ignore";
						thirdButton.DialogResult = DialogResult.Ignore;
						buttonCount = 3;
						break;
				case MessageBoxButtons.OKCancel:
						firstButton.Text = "OK";
						firstButton.DialogResult = DialogResult.OK;
						secondButton.Text = "Cancel";
						secondButton.DialogResult = DialogResult.Cancel;
						thirdButton.Visible = false;
						showThird = false;
						// Only OKCancel, YesNoCancel and RetryCancel set CancelButton, so only in
						// those sets does Esc press the Cancel button.
						this.CancelButton = secondButton;
						buttonCount = 2;
						break;
				case MessageBoxButtons.YesNo:
						firstButton.Text = "Yes";
						firstButton.DialogResult = DialogResult.Yes;
						secondButton.Text = "No";
						secondButton.DialogResult = DialogResult.No;
						thirdButton.Visible = false;
						showThird = false;
						buttonCount = 2;
						break;
				case MessageBoxButtons.YesNoCancel:
						firstButton.Text = "Yes";
						firstButton.DialogResult = DialogResult.Yes;
						secondButton.Text = "No";
						secondButton.DialogResult = DialogResult.No;
						thirdButton.Text = "Cancel";
						thirdButton.DialogResult = DialogResult.Cancel;
						this.CancelButton = thirdButton;
						buttonCount = 3;
						break;
				case MessageBoxButtons.RetryCancel:
						firstButton.Text = "Retry";
						firstButton.DialogResult = DialogResult.Retry;
						secondButton.Text = "Cancel";
						secondButton.DialogResult = DialogResult.Cancel;
						thirdButton.Visible = false;
						showThird = false;
						this.CancelButton = secondButton;
						buttonCount = 2;
						break;
			}
			
			// The gap comes from the designer positions: 198 - (114 + 75) = 9. With three buttons,
			// totalWidth = 3*75 + 2*9 = 243, and a 472-wide client gives left = (472 - 243)/2 =
			// 114. With one button, width 75 gives left 198.
			int spacing = secondButton.Left - firstButton.Right;
			int totalWidth = (buttonCount*firstButton.Width) + (buttonCount - 1)*spacing;
			

			Rectangle clientRect = this.ClientRectangle;

			int left = (clientRect.Width - totalWidth)/2;

			
			// Each visible button goes one button width plus the gap to the right of the previous
			// one. Hidden buttons keep their designer position.
			firstButton.Left = left;
			left += firstButton.Width + spacing;
			if(showSecond)
			{
				secondButton.Left = left;
				left += secondButton.Width + spacing;
			}
			if(showThird)
			{
				thirdButton.Left = left;
			}
			// AcceptButton makes Enter press the chosen button. OnHandleCreated repeats the focus
			// choice through ActiveControl once the window exists.
			switch(defaultButton)
			{
				case MessageBoxDefaultButton.Button1:
				default:
					this.AcceptButton = firstButton;
					firstButton.Focus();
					break;
				case MessageBoxDefaultButton.Button2:
					this.AcceptButton = secondButton;
					secondButton.Focus();
					break;
				case MessageBoxDefaultButton.Button3:
					this.AcceptButton = thirdButton;
					thirdButton.Focus();
					break;
			}

			iconPictureBox.Image = iconImage;
			// A null caption keeps the designer's title text.
			if(caption != null)
			{
				this.Text = caption;
			}
		}

		/// <summary>
		/// Runs after the base handler so that the default button is the active control when the
		/// dialog first appears.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);

			if(this.AcceptButton != null)
			{
                this.ActiveControl = (Control)(this.AcceptButton);
			}
		}

		/// <summary>
		/// Read by OptionalMessageBox.Show right after ShowDialog returns, while the form is still
		/// undisposed.
		/// </summary>
		public bool DontShowAgain
		{
			get
			{
				return dontShowAgainCheckBox.Checked;
			}
		}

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
		private void InitializeComponent()
		{
            this.firstButton = new System.Windows.Forms.Button(); ;
            this.secondButton = new System.Windows.Forms.Button();
			this.thirdButton = new System.Windows.Forms.Button();
			this.messageLabel = new GaltaVan.UI.RichTextLabel();
			this.iconPictureBox = new System.Windows.Forms.PictureBox();
			this.dontShowAgainCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// firstButton
			// 
			this.firstButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.firstButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.firstButton.Location = new System.Drawing.Point(114, 105);
			this.firstButton.Name = "a";
			this.firstButton.Size = new System.Drawing.Size(75, 23);
			this.firstButton.TabIndex = 2;
			this.firstButton.Text = "button1";
			// 
			// secondButton
			// 
			this.secondButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.secondButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.secondButton.Location = new System.Drawing.Point(198, 105);
			this.secondButton.Name = "Q";
			this.secondButton.Size = new System.Drawing.Size(75, 23);
			this.secondButton.TabIndex = 3;
			this.secondButton.Text = "button2";
			// 
			// thirdButton
			// 
			this.thirdButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.thirdButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.thirdButton.Location = new System.Drawing.Point(282, 105);
			this.thirdButton.Name = "F";
			this.thirdButton.Size = new System.Drawing.Size(75, 23);
			this.thirdButton.TabIndex = 4;
			this.thirdButton.Text = "button3";
			// 
			// messageLabel
			// 
			this.messageLabel.HorizontalVisible = GaltaVan.UI.ScrollBarVisible.NEVER;
			this.messageLabel.Location = new System.Drawing.Point(60, 16);
			this.messageLabel.Name = "c";
			this.messageLabel.Size = new System.Drawing.Size(392, 57);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.VerticalVisible = GaltaVan.UI.ScrollBarVisible.NEVER;
			this.messageLabel.WordWrap = true;
			// 
			// iconPictureBox
			// 
			this.iconPictureBox.Location = new System.Drawing.Point(16, 16);
			this.iconPictureBox.Name = "t";
			this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
			this.iconPictureBox.TabIndex = 3;
			this.iconPictureBox.TabStop = false;
			this.iconPictureBox.Text = "pictureBox1";
			// 
			// dontShowAgainCheckBox
			// 
			this.dontShowAgainCheckBox.Location = new System.Drawing.Point(60, 79);
			this.dontShowAgainCheckBox.Name = "w";
			this.dontShowAgainCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dontShowAgainCheckBox.Size = new System.Drawing.Size(314, 24);
			this.dontShowAgainCheckBox.TabIndex = 1;
			this.dontShowAgainCheckBox.Text = "Don\'t show this message again";
			// 
			// OptionalMessageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(472, 137);
			this.Controls.Add(this.dontShowAgainCheckBox);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.iconPictureBox);
			this.Controls.Add(this.firstButton);
			this.Controls.Add(this.thirdButton);
			this.Controls.Add(this.secondButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "hAz";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error";
			((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
