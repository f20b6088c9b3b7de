/*
 * Dialog form behind MessageDialog that works like a standard message box but adds a "don't show
 * again" checkbox and can display RTF. The constructor fills the label, picks an icon, relabels
 * three fixed buttons to suit the requested MessageBoxButtons, centres the visible ones and
 * chooses the accept button. OnHandleCreated then gives that button focus. Callers read the result
 * from ShowDialog and DontShowAgain before disposing the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.UI;
using GaltaVan.Presenters;

namespace ProfilerUi
{
	internal sealed class MessageForm : BaseDialogForm
	{
        /// <summary>
        /// Loaded and made transparent once in the static constructor, then shared by all
        /// instances.
        /// </summary>
        public static readonly Bitmap InfoIcon;
        public static readonly Bitmap WarningIcon;
        public static readonly Bitmap ErrorIcon;
        /// <summary>
        /// The three buttons are slots, not roles: okButton is always the first button,
        /// cancelButton the second and helpButton the third, and the constructor sets their text
        /// and DialogResult for each button set.
        /// </summary>
        private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button helpButton;
		private GaltaVan.UI.RichTextLabel messageLabel;
        private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.CheckBox doNotShow;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;

        static MessageForm()
        {
            InfoIcon = ButtonImages.DialogInformation;
            WarningIcon = ButtonImages.DialogWarning;
            ErrorIcon = ButtonImages.Critical;
            InfoIcon.MakeTransparent();
            WarningIcon.MakeTransparent();
            ErrorIcon.MakeTransparent();
        }

        public MessageForm(FormattedText text,
            string caption, MessageBoxButtons buttons, MessageBoxIcon icons,
            MessageBoxDefaultButton defButton)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();


            // Only Rtf and Plain are accepted; any other TextFormat throws ArgumentException
            // before the form can be shown.
            if (text.TextFormat == TextFormat.Rtf)
                messageLabel.RTF = (string)text.Text;
            else if (text.TextFormat == TextFormat.Plain)
                messageLabel.Text = text.Text;
            else
                throw new ArgumentException("text must either be plain or RTF", "text");


            Bitmap currButton = null;

            // MessageBoxIcon has aliases, so Warning, Error, Stop and Asterisk also reach these
            // cases; Question and None leave the picture empty.
            switch (icons)
            {
                case MessageBoxIcon.Exclamation:
                    currButton = WarningIcon;
                    break;

                case MessageBoxIcon.Hand:
                    currButton = ErrorIcon;
                    break;

                case MessageBoxIcon.Information:
                    currButton = InfoIcon;
                    break;
            }

            bool showButton2 = true;
            bool showButton3 = true;
            int buttonCount;

            // Unknown values fall into the OK case. Escape closes the dialog only where
            // CancelButton is assigned (OKCancel, YesNoCancel, RetryCancel); in YesNo and
            // AbortRetryIgnore no button is tied to it.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                default:
                    okButton.Text = "OK";
                    okButton.DialogResult = DialogResult.OK;
                    cancelButton.Visible = false;
                    helpButton.Visible = false;
                    showButton2 = false;
                    showButton3 = false;
                    buttonCount = 1;
                    break;

                case MessageBoxButtons.OKCancel:
                    okButton.Text = "OK";
                    okButton.DialogResult = DialogResult.OK;
                    cancelButton.Text = "Cancel";
                    cancelButton.DialogResult = DialogResult.Cancel;
                    helpButton.Visible = false;
                    showButton3 = false;
                    CancelButton = cancelButton;
                    buttonCount = 2;
                    break;

                case MessageBoxButtons.YesNo:
                    okButton.Text = "Yes";
                    okButton.DialogResult = DialogResult.Yes;
                    cancelButton.Text = "No";
                    cancelButton.DialogResult = DialogResult.No;
                    helpButton.Visible = false;
                    showButton3 = false;
                    buttonCount = 2;
                    break;

                case MessageBoxButtons.YesNoCancel:
                    okButton.Text = "Yes";
                    okButton.DialogResult = DialogResult.Yes;
                    cancelButton.Text = "No";
                    cancelButton.DialogResult = DialogResult.No;
                    helpButton.Text = "Cancel";
                    helpButton.DialogResult = DialogResult.Cancel;
                    CancelButton = helpButton;
                    buttonCount = 3;
                    break;

                case MessageBoxButtons.RetryCancel:
                    okButton.Text = "Retry";
                    okButton.DialogResult = DialogResult.Retry;
                    cancelButton.Text = "Cancel";
                    cancelButton.DialogResult = DialogResult.Cancel;
                    helpButton.Visible = false;
                    showButton3 = false;
                    CancelButton = cancelButton;
                    buttonCount = 2;
                    break;

                case MessageBoxButtons.AbortRetryIgnore:
                    okButton.Text = "Abort";
                    okButton.DialogResult = DialogResult.Abort;
                    cancelButton.Text = "Retry";
                    cancelButton.DialogResult = DialogResult.Retry;
                    helpButton.Text = "Ignore";
                    helpButton.DialogResult = DialogResult.Ignore;
                    buttonCount = 3;
                    break;
            }

            // With the designer positions the gap is 198 - (114 + 75) = 9 pixels; every button is
            // assumed to be as wide as okButton.
            int buttonMargin = cancelButton.Left - okButton.Right;
            int totalButtonWidth = (buttonCount * okButton.Width) + ((buttonCount - 1) * buttonMargin);

            Rectangle clientRect = this.ClientRectangle;
			// The row is centred in the client area: at a width of 472, three buttons give (472 -
			// 243) / 2 = 114, two give (472 - 159) / 2 = 156, and one gives (472 - 75) / 2 = 198.
			int left = (clientRect.Width - totalButtonWidth) / 2;
			
            okButton.Left = left;
			left += (okButton.Width + buttonMargin);

            // Hidden buttons are not moved, so left only advances past buttons that are shown.
            if (showButton2)
			{
				cancelButton.Left = left;
				left += (cancelButton.Width + buttonMargin);
			}
			
            if (showButton3)
			{
				helpButton.Left = left;
			}

            // Button2 and Button3 mean the second and third slots, whatever their labels; the
            // Focus calls run before the window exists, so OnHandleCreated repeats the choice
            // through ActiveControl.
            switch (defButton)
            {
                case MessageBoxDefaultButton.Button2:
                    this.AcceptButton = cancelButton;
                    cancelButton.Focus();
                    break;

                case MessageBoxDefaultButton.Button3:
                    this.AcceptButton = helpButton;
                    helpButton.Focus();
                    break;

                case MessageBoxDefaultButton.Button1:
                default:
                    this.AcceptButton = okButton;
                    okButton.Focus();
                    break;
            }

            pictureBox.Image = currButton;
			
            // A null caption keeps the designer title, "Error".
            if (caption != null)
            {
                this.Text = caption;
            }
        }

        /// <summary>
        /// Runs once the window handle exists and makes the accept button the active control, so it
        /// has focus when the dialog opens.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (AcceptButton != null)
                ActiveControl = (Control)AcceptButton;
        }

        /// <summary>
        /// Meaningful after ShowDialog returns and before disposal; MessageDialog stores the result
        /// only when this is true.
        /// </summary>
        public bool DontShowAgain
		{
			get
			{
				return doNotShow.Checked;
			}
		}
        
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            // InitializeComponent never fills components, so the null check leaves disposal to the
            // base class.
            if (disposing && components != null)
                components.Dispose();
			base.Dispose(disposing);
		}
        
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.messageLabel = new GaltaVan.UI.RichTextLabel();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.doNotShow = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(114, 105);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "button1";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(198, 105);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "button2";
			// 
			// helpButton
			// 
			this.helpButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.helpButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.helpButton.Location = new System.Drawing.Point(282, 105);
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size(75, 23);
			this.helpButton.TabIndex = 4;
			this.helpButton.Text = "button3";
			// 
			// messageLabel
			// 
			this.messageLabel.HorizontalVisible = GaltaVan.UI.ScrollBarVisible.Always;
			this.messageLabel.Location = new System.Drawing.Point(60, 16);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(392, 57);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.VerticalVisible = GaltaVan.UI.ScrollBarVisible.Always;
			this.messageLabel.WordWrap = true;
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
			// doNotShow
			// 
			this.doNotShow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.doNotShow.Location = new System.Drawing.Point(60, 79);
			this.doNotShow.Name = "doNotShow";
			this.doNotShow.Size = new System.Drawing.Size(314, 24);
			this.doNotShow.TabIndex = 1;
			this.doNotShow.Text = "Don\'t show this message again";
			// 
			// MessageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(472, 137);
			this.Controls.Add(this.doNotShow);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
