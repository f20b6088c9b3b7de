/*
 * Shows a message dialog with a "Don't show this message again" check box and remembers the chosen
 * answer for each provider string. Each Show helper of OptionalMessageBox ends in ShowMessage,
 * which first reads the shared Store for the provider. Any value other than DialogResult.None is
 * returned at once as a saved result. Otherwise an OptionalMessageForm is built and shown modally,
 * and if the box was ticked its result is handed to Store.Kt. OptionalMessageForm maps the button,
 * icon and default-button choices onto three fixed buttons and a picture box, and MessageResult
 * carries the answer together with whether it came from the store.
 */
using System;
using System.Windows.Forms;
using GaltaVan.Presenters;
using GaltaVan.UI;
using GaltaVan.Util;
using System.Text;

namespace App.Profiling.Ui
{
	sealed class ProfilerNative
	{
		/// <summary>
		/// The two StringBuilder arguments are marshaled as UTF-16 buffers whose capacity is the
		/// space the native side can fill; the lengths and an error code come back through the out
		/// parameters.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("ProfilerCallBack", EntryPoint="GetRegName")]
		internal static extern bool GetRegName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] System.Text.StringBuilder base_reg_name, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] System.Text.StringBuilder app_reg_name, out int base_reg_nameCount, out int app_reg_nameCount, out int err);

		private ProfilerNative()
		{
		}
	}

	public sealed class OptionalMessageBox
	{
		private const string RegistryRoot = "Software\\ExampleSoft\\MemProfiler3";

		private OptionalMessageBox()
		{
		}

		/// <summary>
		/// Returns true when Store.KF, given DialogResult.None as its second argument, yields any
		/// other value for provider. This is the same test ShowMessage uses to decide whether to
		/// skip the dialog.
		/// </summary>
		public static bool HasStoredAnswer(string provider)
		{
			System.Windows.Forms.DialogResult f =
				(System.Windows.Forms.DialogResult) Store.KF(provider,
						(int) System.Windows.Forms.DialogResult.None);

			return f != System.Windows.Forms.DialogResult.None;
		}

		public static MessageResult ShowMessage(string provider,
							IWin32Window owner,
							FormattedText text,
							string caption,
							MessageBoxButtons buttons,
							MessageBoxIcon icon,
							MessageBoxDefaultButton defaultButton)
		{
            System.Windows.Forms.DialogResult dia =
				(System.Windows.Forms.DialogResult) Store.KF(provider,
					(int) System.Windows.Forms.DialogResult.None);

            // None means nothing usable came back for this provider, so the user must be asked.
            if (dia == System.Windows.Forms.DialogResult.None)
			{
				using (OptionalMessageForm e =
					new OptionalMessageForm(text, caption, buttons, icon, defaultButton))
				{
                    // ShowDialog blocks until a button that carries a DialogResult is pressed or
                    // the form is closed. Closing with the title-bar box yields Cancel, and Cancel
                    // is what gets stored if the check box was ticked.
                    dia = e.ShowDialog(owner);
					// Read while the form is still alive, before the using block disposes it.
					if (e.DontShowAgain)
					{
                        // Only a ticked check box passes the answer on, so an unticked dialog
                        // appears again on the next call.
                        Store.Kt(provider, (int)dia);
					}

                    return new MessageResult(dia);
				}
			}
			else
			{
				// Saved answer: no dialog is shown and IsFromSavedSetting is true.
				return new MessageResult(dia, true);
			}
		}

        public static MessageResult ShowPlainMessageFull(string provider,
                            IWin32Window owner,
					        string text, 
					        string caption, 
					        MessageBoxButtons buttons, 
					        MessageBoxIcon icon, 
					        MessageBoxDefaultButton defaultButton)
		{
            return ShowMessage(provider, owner, 
				GaltaVan.Presenters.FormattedText.FromPlain(text), 
				caption, 
				buttons, 
                icon, defaultButton);
		}

        /// <summary>
        /// Passes a null owner and makes the first button the default.
        /// </summary>
        public static MessageResult ShowFormattedMessageNoOwner(string provider,
                                 FormattedText text,
                                 string caption,
					             MessageBoxButtons buttons, 
					             MessageBoxIcon icon)
		{
            return ShowMessage(provider, null, 
				text, 
				caption, 
				buttons, 
                icon,
				MessageBoxDefaultButton.Button1);
		}

        public static MessageResult ShowPlainMessageNoOwner(string provider,
                                 string text,
                                 string caption,
					             MessageBoxButtons buttons, 
					             MessageBoxIcon icon)
		{
            return ShowMessage(provider, null, 
				GaltaVan.Presenters.FormattedText.FromPlain(text), 
				caption, 
				buttons, 
                icon,
				MessageBoxDefaultButton.Button1);
		}

        public static MessageResult ShowPlainMessageWithOwner(string provider,
                                 IWin32Window owner,
                                 string text,
                                 string caption,
					             MessageBoxButtons buttons, 
					             MessageBoxIcon icon)
		{
            // Goes through ShowPlainMessageFull, which wraps text with FormattedText.FromPlain
            // before ShowMessage.
            return ShowPlainMessageFull(provider, owner, 
				text, 
				caption, 
				buttons, 
				icon,
				MessageBoxDefaultButton.Button1);
		}

        /// <summary>
        /// Static field initializer, so it exists before any method of the class first runs, and
        /// every call for a provider consults this one instance.
        /// </summary>
        private static RegistryStore Store =
			RegistryStore.sL("Software\\ExampleSoft\\MemProfiler3\\OptionalMessages");
	}

	/// <summary>
	/// Describes a message box result.
	/// </summary>
	/// <remarks>This structure is basically a copy of DialogResult,
	/// with an additional property for whether the result was from a 
	/// previously saved setting.</remarks>
    public struct MessageResult
	{
        private System.Windows.Forms.DialogResult result;
		private bool fromSavedSetting;

        /// <summary>
        /// Used for answers from the live dialog. A default MessageResult likewise holds
        /// DialogResult.None (0) and false.
        /// </summary>
        public MessageResult(System.Windows.Forms.DialogResult dialogResult)
		{
            this.result = dialogResult;
			this.fromSavedSetting = false;
		}

        internal MessageResult(System.Windows.Forms.DialogResult dialogResult, 
			bool wasPreviouslySet)
		{
            this.result = dialogResult;
			this.fromSavedSetting = wasPreviouslySet;
		}

        /// <summary>
		/// Specifies the dialog result value returned from ShowMessage.
		/// This result is usually returned from a button on the form, such as 
		/// the OK button.
		/// </summary>
        public System.Windows.Forms.DialogResult Result
		{
			get
			{
                return this.result;
			}
		}

		/// <summary>
		/// Gets whether the result was from a previously saved setting. 
		/// </summary>
		public bool IsFromSavedSetting
		{
			get
			{
				return this.fromSavedSetting;
			}
		}
	}

	sealed class OptionalMessageForm : DialogBase
	{
		/// <summary>
		/// Shared by all forms. The static constructor calls MakeTransparent on these bitmaps once,
		/// changing them in place for every later use.
		/// </summary>
		public static readonly System.Drawing.Bitmap InformationIcon;
		public static readonly System.Drawing.Bitmap WarningIcon;
		public static readonly System.Drawing.Bitmap ErrorIcon;

		private System.Windows.Forms.Button firstButton;
		private System.Windows.Forms.Button secondButton;
		private System.Windows.Forms.Button thirdButton;
		private RichTextLabel messageLabel;
		private System.Windows.Forms.PictureBox iconPictureBox;
		private System.Windows.Forms.CheckBox dontShowAgainCheckBox;
		private System.ComponentModel.Container components = null;

		static OptionalMessageForm()
		{
			InformationIcon = ImageResources.Vq;
			WarningIcon = ImageResources.Vr;
			ErrorIcon = ImageResources.VP;

			InformationIcon.MakeTransparent();
			WarningIcon.MakeTransparent();
			ErrorIcon.MakeTransparent();
		}

		public OptionalMessageForm(FormattedText text,
                                 string caption,
					             MessageBoxButtons buttons,
					             MessageBoxIcon icon,
					             MessageBoxDefaultButton defaultButton)
		{

            this.InitializeComponent();

            // Only RTF and Plain are accepted; any other format throws before the buttons are set
            // up.
            if (text.TextFormat == TextFormat.RTF)
            {
                messageLabel.RTF = text.Text;
            }
            else if (text.TextFormat == TextFormat.Plain)
            {
                messageLabel.Text = text.Text;
            }
            else
            {
                throw new System.ArgumentException(
                    "text must either be plain or RTF",
                    "text");
            }

            System.Drawing.Bitmap bmp = null;
			// Warning, Error and Information are aliases of Exclamation, Hand and Asterisk, so
			// they land here too. Question and None leave bmp null, so the picture box stays
			// empty.
			switch (icon)
			{
				case MessageBoxIcon.Exclamation:
				    bmp = WarningIcon;
					break;
				case MessageBoxIcon.Hand:
				    bmp = ErrorIcon;
					break;
				case MessageBoxIcon.Asterisk:
					bmp = InformationIcon;
					break;
			}

			// Tell the layout step below which buttons still need positioning; hidden buttons are
			// skipped there.
			bool showTwo = true;
			bool showThree = true;
			int buttonCount;
			switch (buttons)
			{
				case MessageBoxButtons.OK:
					firstButton.Text = "OK";
					firstButton.DialogResult = System.Windows.Forms.DialogResult.OK;
					secondButton.Visible = false;
					thirdButton.Visible = false;
					showTwo = false;
					showThree = false;
					buttonCount = 1;
					break;
				case MessageBoxButtons.OKCancel:
					firstButton.Text = "OK";
					firstButton.DialogResult = System.Windows.Forms.DialogResult.OK;
					secondButton.Text = "Cancel";
					secondButton.DialogResult =
						System.Windows.Forms.DialogResult.Cancel;
					thirdButton.Visible = false;
					showThree = false;
					// Escape maps to a button only in the OKCancel, YesNoCancel and RetryCancel
					// cases, because those are the only ones that assign CancelButton.
					this.CancelButton = secondButton;
					buttonCount = 2;
					break;
				case MessageBoxButtons.YesNo:
					firstButton.Text = "Yes";
					firstButton.DialogResult =
						System.Windows.Forms.DialogResult.Yes;
					secondButton.Text = "No";
					secondButton.DialogResult = System.Windows.Forms.DialogResult.No;
					thirdButton.Visible = false;
					showThree = false;
					buttonCount = 2;
					break;
				case MessageBoxButtons.YesNoCancel:
					firstButton.Text = "Yes";
					firstButton.DialogResult =
						System.Windows.Forms.DialogResult.Yes;
					secondButton.Text = "No";
					secondButton.DialogResult = System.Windows.Forms.DialogResult.No;
					thirdButton.Text = "Cancel";
					thirdButton.DialogResult =
						System.Windows.Forms.DialogResult.Cancel;
					this.CancelButton = thirdButton;
					buttonCount = 3;
					break;
				case MessageBoxButtons.RetryCancel:
					firstButton.Text = "Retry";
					firstButton.DialogResult =
						System.Windows.Forms.DialogResult.Retry;
					secondButton.Text = "Cancel";
					secondButton.DialogResult =
						System.Windows.Forms.DialogResult.Cancel;
					thirdButton.Visible = false;
					showThree = false;
					this.CancelButton = secondButton;
					buttonCount = 2;
					break;
				case MessageBoxButtons.AbortRetryIgnore:
					firstButton.Text = "Abort";
					firstButton.DialogResult =
						System.Windows.Forms.DialogResult.Abort;
					secondButton.Text = "Retry";
					secondButton.DialogResult =
						System.Windows.Forms.DialogResult.Retry;
					thirdButton.Text = "Ignore";
					thirdButton.DialogResult =
						System.Windows.Forms.DialogResult.Ignore;
					buttonCount = 3;
					break;
				default:
					firstButton.Text = "OK";
					firstButton.DialogResult = System.Windows.Forms.DialogResult.OK;
					secondButton.Visible = false;
					thirdButton.Visible = false;
					showTwo = false;
					showThree = false;
					buttonCount = 1;
					break;
			}
			
			// Spacing must be measured from the designer positions before any button moves.
			// Example: 198 - (114 + 75) = 9, so three buttons need 3*75 + 2*9 = 243. In the
			// 472-wide client area that gives left = (472 - 243) / 2 = 114, and the buttons land
			// at 114, 198 and 282. A single button gives (472 - 75) / 2 = 198.
			int spacing = secondButton.Left - firstButton.Right;
			int totalSpacing = buttonCount * firstButton.Width + (buttonCount-1) * spacing;
			System.Drawing.Rectangle formSize = this.ClientRectangle;
			
			int left = (formSize.Width-totalSpacing) / 2;
			firstButton.Left = left;
			left += firstButton.Width + spacing;
			if (showTwo)
			{
				secondButton.Left = left;
				left += secondButton.Width + spacing;
			}
			if (showThree)
			{
				thirdButton.Left = left;
			}

			// Focus here runs before the form has a handle, so OnHandleCreated repeats the choice
			// through ActiveControl.
			switch (defaultButton)
			{
				case MessageBoxDefaultButton.Button1:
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
				default:
					this.AcceptButton = firstButton;
					firstButton.Focus();
					break;
			}
		
			iconPictureBox.Image = bmp;
			// A null caption keeps the designer title "Error".
			if(caption!=null)
				this.Text = caption;
		}

		/// <summary>
		/// Once the handle exists, makes the default button the active control so that Enter and
		/// the initial focus agree. AcceptButton is an IButtonControl, hence the cast to Control.
		/// </summary>
		protected override void OnHandleCreated(System.EventArgs e)
		{
			base.OnHandleCreated (e);
            if (this.AcceptButton != null)
            {
			    this.ActiveControl = this.AcceptButton as Control;
            }
		}

        /// <summary>
        /// Meaningful after ShowDialog returns and before disposal; ShowMessage reads it inside its
        /// using block.
        /// </summary>
        public bool DontShowAgain
		{
			get
			{
				return this.dontShowAgainCheckBox.Checked;
			}
		
		}

        protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Fixed layout whose button positions (width 75, 9 pixels apart) are what the constructor
        /// reads back to recentre the buttons. BeginInit/EndInit and SuspendLayout/ResumeLayout
        /// batch the property changes.
        /// </summary>
        private void InitializeComponent()
		{
			this.firstButton = new System.Windows.Forms.Button();
			this.secondButton = new System.Windows.Forms.Button();
			this.thirdButton = new System.Windows.Forms.Button();
			this.messageLabel = new RichTextLabel();
			this.iconPictureBox = new System.Windows.Forms.PictureBox();
			this.dontShowAgainCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// firstButton
			// 
			this.firstButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.firstButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.firstButton.Location = new System.Drawing.Point(114, 105);
			this.firstButton.Name = "firstButton";
			this.firstButton.Size = new System.Drawing.Size(75, 23);
			this.firstButton.TabIndex = 2;
			this.firstButton.Text = "button1";
			// 
			// secondButton
			// 
			this.secondButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.secondButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.secondButton.Location = new System.Drawing.Point(198, 105);
			this.secondButton.Name = "secondButton";
			this.secondButton.Size = new System.Drawing.Size(75, 23);
			this.secondButton.TabIndex = 3;
			this.secondButton.Text = "button2";
			// 
			// thirdButton
			// 
			this.thirdButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.thirdButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.thirdButton.Location = new System.Drawing.Point(282, 105);
			this.thirdButton.Name = "thirdButton";
			this.thirdButton.Size = new System.Drawing.Size(75, 23);
			this.thirdButton.TabIndex = 4;
			this.thirdButton.Text = "button3";
			// 
			// messageLabel
			// 
			this.messageLabel.HorizontalVisible = ScrollBarVisible.Never;
			this.messageLabel.Location = new System.Drawing.Point(60, 16);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(392, 57);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.VerticalVisible = ScrollBarVisible.Never;
			this.messageLabel.WordWrap = true;
			// 
			// iconPictureBox
			// 
			this.iconPictureBox.Location = new System.Drawing.Point(16, 16);
			this.iconPictureBox.Name = "iconPictureBox";
			this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
			this.iconPictureBox.TabIndex = 3;
			this.iconPictureBox.TabStop = false;
			this.iconPictureBox.Text = "pictureBox1";
			// 
			// dontShowAgainCheckBox
			// 
			this.dontShowAgainCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dontShowAgainCheckBox.Location = new System.Drawing.Point(60, 79);
			this.dontShowAgainCheckBox.Name = "dontShowAgainCheckBox";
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
			this.Name = "OptionalMessageForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error";
			((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
