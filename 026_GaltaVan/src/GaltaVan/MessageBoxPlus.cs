/*
 * Shows message boxes whose answers can be remembered per registry value name under the current
 * user's hive. Show reads the stored DialogResult for the given name. None means nothing is
 * stored, so it builds a TristateMsgBoxForm, shows it modally, and writes the chosen result back
 * only if the "don't show again" box was ticked. Any other stored value is returned at once
 * without a dialog. The shorter overloads wrap plain strings as FormattedText and fill in a null
 * parent or Button1 before calling the full overload. The form maps the requested buttons onto
 * three fixed button slots, centres the visible ones and picks one of three shared bitmaps as the
 * icon.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

using GaltaVan.UI;

namespace GaltaVan
{
    /// <summary>
    /// Helper methods for displaying message boxes.
    /// </summary>
    public sealed class MessageBoxPlus
    {
        /// <summary>
        /// Opened once for the whole process, and every Show call reads and writes integer values
        /// under this subkey. REGPATH is a constant, so using it here before its declaration is
        /// valid.
        /// </summary>
        static private RegAccess regAccess = RegAccess.InitializeRegistryForCurrentUser(REGPATH + @"\OptionalMessages");

        private MessageBoxPlus()
        {
        }

        private const string REGPATH = @"Software\ExampleVendor\MemProfiler3";

        /// <summary>
        /// Returns true when no answer has been stored yet, so the message will be shown; false
        /// when a stored answer makes Show skip the dialog.
        /// </summary>
        public static bool WantOptionalMessage(string registryKeyName)
        {
            // A missing value falls back to None, which serves as the "never answered" marker.
            DialogResult result = (DialogResult)regAccess.GetValue(registryKeyName, (int)DialogResult.None);
            return result == DialogResult.None;
        }

        /// <summary>
        /// Displays an optional message box, if it hasn't already be cancelled by the user.
        /// </summary>
        /// <param name="registryKeyName">A name of a key in the registry. If the value in this key is not DialogResult.None, 
        /// the messagebox will not be shown.
        /// </param>
        public static DialogResultEx Show(string registryKeyName, IWin32Window parent, GaltaVan.Presenters.FormattedText text, string caption,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defButton)
        {
            // Any stored value other than None skips the form entirely.
            DialogResult result = (DialogResult)regAccess.GetValue(registryKeyName, (int)DialogResult.None);

            if (result == DialogResult.None)
            {
                using (TristateMsgBoxForm msgBoxForm = new TristateMsgBoxForm(text, caption, buttons,
                    icon, defButton))
                {
                    // The result is the DialogResult of the clicked button, or Cancel if the
                    // window is closed from its title bar.
                    result = msgBoxForm.ShowDialog(parent);
                    // The answer persists only when the checkbox is ticked, so later calls with
                    // the same name return it without showing the form. The checkbox is read here,
                    // inside the using block, before the form is disposed.
                    if (msgBoxForm.ShowOption)
                        regAccess.SetValue(registryKeyName, (int)result);

                    return new DialogResultEx(result);
                }
            }
            else
                return new DialogResultEx(result, true);
        }

        public static DialogResultEx Show(string registryKeyName, IWin32Window parent, 
            string text, string caption, 
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defButton)
        {
            // Wrapping the string as plain FormattedText sends it down the form's Text path rather
            // than its RTF path.
            return Show(registryKeyName, parent, GaltaVan.Presenters.FormattedText.FromPlain(text), caption, buttons, icon, defButton);
        }

        public static DialogResultEx Show(string registryKeyName, GaltaVan.Presenters.FormattedText text,
            string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Passes no parent window and makes the first button the default.
            return Show(registryKeyName, null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResultEx Show(string registryKeyName, string text,
            string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(registryKeyName, null, GaltaVan.Presenters.FormattedText.FromPlain(text), caption, buttons, icon,
                MessageBoxDefaultButton.Button1);
        }

        public static DialogResultEx Show(string registryKeyName, IWin32Window parent, string text,
            string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Routes through the string overload with a parent, which then wraps the text as
            // plain.
            return Show(registryKeyName, parent, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }
    }

    /// <summary>
    /// Used as the return value of the Show methods of the MessageBoxPlus class.
    /// </summary>
    public struct DialogResultEx
    {
        private DialogResult result;
        /// <summary>
        /// True only for results that Show returned from the registry without displaying the form.
        /// </summary>
        private bool wasCancelled;

        /// <summary>
        /// Results from a dialog that was actually shown are always marked as not suppressed.
        /// </summary>
        public DialogResultEx(DialogResult result)
        {
            this.result = result;
            this.wasCancelled = false;
        }

        internal DialogResultEx(DialogResult result, bool wasCancelled)
        {
            this.result = result;
            this.wasCancelled = wasCancelled;
        }

        public DialogResult Result
        {
            get { return result; }
        }

        public bool WasCancelled
        {
            get { return wasCancelled; }
        }
    }

    /// <summary>
    /// Message box form with an option to not show the message again.
    /// </summary>
    sealed class TristateMsgBoxForm : BaseForm
    {
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button abortButton;
        private GaltaVan.UI.RichTextLabel messageText;
        private System.Windows.Forms.PictureBox messageIcon;
        private CheckBox showOptionCheckbox;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// These bitmaps are shared by every instance and are made transparent once in the static
        /// constructor, not per dialog.
        /// </summary>
        public static readonly Bitmap bmInformation;
        public static readonly Bitmap bmError;
        public static readonly Bitmap bmWarning;

        static TristateMsgBoxForm()
        {
            bmInformation = ResNetMemProfilerBase.Icon32;
            bmError = ResNetMemProfilerBase.Error;
            bmWarning = ResNetMemProfilerBase.WarningLg;

            bmInformation.MakeTransparent();
            bmError.MakeTransparent();
            bmWarning.MakeTransparent();
        }

        public TristateMsgBoxForm(GaltaVan.Presenters.FormattedText text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defButton)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Only Rtf and Plain are accepted. Any other format throws from the constructor before
            // the dialog can be shown.
            if (text.TextFormat == GaltaVan.Presenters.TextFormat.Rtf)
                messageText.RTF = text.Text;
            else if (text.TextFormat == GaltaVan.Presenters.TextFormat.Plain)
                messageText.Text = text.Text;
            else
                throw new ArgumentException("text must either be plain or RTF", "text");

            Bitmap bm = null;
            // Warning, Error and Information share the values of Exclamation, Hand and Asterisk.
            // Every other icon, such as Question or None, leaves bm null and shows no image.
            switch (icon)
            {
                case MessageBoxIcon.Exclamation:
                    bm = bmWarning;
                    break;
                case MessageBoxIcon.Hand://Error
                    bm = bmError;
                    break;
                case MessageBoxIcon.Asterisk://Information
                    bm = bmInformation;
                    break;
            }

            // These flags mirror the Visible settings because Control.Visible reads false until
            // the form itself is shown, so the layout code below cannot rely on it.
            bool okVisible = true;
            bool cancVisible = true;
            bool abortVisible = true;

            // The three buttons act as slots, with okButton always first, cancelButton second and
            // abortButton third. Each case relabels the slots and assigns the DialogResult each
            // one returns.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    okButton.Text = "OK";
                    okButton.DialogResult = DialogResult.OK;

                    cancelButton.Visible = false;
                    abortButton.Visible = false;

                    cancVisible = abortVisible = false;
                    break;
                case MessageBoxButtons.OKCancel:
                    okButton.Text = "OK";
                    okButton.DialogResult = DialogResult.OK;

                    cancelButton.Text = "Cancel";
                    cancelButton.DialogResult = DialogResult.Cancel;

                    abortButton.Visible = false;
                    abortVisible = false;
                    this.CancelButton = cancelButton;

                    break;
                // No CancelButton is set for YesNo, so Escape does not choose an answer.
                case MessageBoxButtons.YesNo:
                    okButton.Text = "Yes";
                    okButton.DialogResult = DialogResult.Yes;

                    cancelButton.Text = "No";
                    cancelButton.DialogResult = DialogResult.No;

                    abortButton.Visible = false;
                    abortVisible = false;

                    break;
                case MessageBoxButtons.YesNoCancel:
                    okButton.Text = "Yes";
                    okButton.DialogResult = DialogResult.Yes;

                    cancelButton.Text = "No";
                    cancelButton.DialogResult = DialogResult.No;

                    abortButton.Text = "Cancel";
                    abortButton.DialogResult = DialogResult.Cancel;
                    this.CancelButton = abortButton;

                    break;
                case MessageBoxButtons.RetryCancel:
                    okButton.Text = "Retry";
                    okButton.DialogResult = DialogResult.Retry;

                    cancelButton.Text = "Cancel";
                    cancelButton.DialogResult = DialogResult.Cancel;

                    abortButton.Visible = false;
                    abortVisible = false;
                    this.CancelButton = cancelButton;
                    break;
                // AbortRetryIgnore uses all three slots and sets no CancelButton.
                case MessageBoxButtons.AbortRetryIgnore:
                    okButton.Text = "Abort";
                    okButton.DialogResult = DialogResult.Abort;

                    cancelButton.Text = "Retry";
                    cancelButton.DialogResult = DialogResult.Retry;

                    abortButton.Text = "Ignore";
                    abortButton.DialogResult = DialogResult.Ignore;
                    break;
            }

            // The gap comes from the designer positions: 198 - (114 + 75) = 9 pixels.
            int gap = cancelButton.Left - okButton.Right;
            int numCont = 0;
            if (okVisible)
                ++numCont;
            if (cancVisible)
                ++numCont;
            if (abortVisible)
                ++numCont;
            // With the designer sizes, three buttons take 3*75 + 2*9 = 243 pixels, two take 159
            // and one takes 75.
            int okCancLen = numCont * okButton.Width + (numCont - 1) * gap;

            Rectangle ca = this.ClientRectangle;
            // For a client width of 472, three buttons start at (472-243)/2 = 114, two at 156 and
            // one at 198. Each button then follows the previous one at its width plus the gap.
            int left = (ca.Width - okCancLen) / 2;
          
            okButton.Left = left;
            left += okButton.Width + gap;

            if (cancVisible)
            {
                cancelButton.Left = left;
                left += cancelButton.Width + gap;
            }

            if (abortVisible)
                abortButton.Left = left;

            // The default button is chosen by slot position, matching the order of the slots
            // above.
            switch (defButton)
            {
                case MessageBoxDefaultButton.Button1:
                    this.AcceptButton = okButton;
                    okButton.Focus();
                    break;
                case MessageBoxDefaultButton.Button2:
                    this.AcceptButton = cancelButton;
                    cancelButton.Focus();
                    break;
                case MessageBoxDefaultButton.Button3:
                    this.AcceptButton = abortButton;
                    abortButton.Focus();
                    break;
            }
            messageIcon.Image = bm;
            
            // A null caption keeps the designer's title.
            if (caption != null)
                this.Text = caption;
        }

        /// <summary>
        /// Focus calls made in the constructor happen before the window exists. Setting
        /// ActiveControl here makes the accept button actually receive focus when the dialog opens.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (this.AcceptButton != null)
                this.ActiveControl = (Control)AcceptButton;
        }

        /// <summary>
        /// Read by MessageBoxPlus.Show after ShowDialog returns, to decide whether to persist the
        /// answer.
        /// </summary>
        public bool ShowOption
        {
            get { return showOptionCheckbox.Checked; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.abortButton = new System.Windows.Forms.Button();
            this.messageText = new GaltaVan.UI.RichTextLabel();
            this.messageIcon = new System.Windows.Forms.PictureBox();
            this.showOptionCheckbox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.messageIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(114, 105);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "button1";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(198, 105);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "button2";
            // 
            // abortButton
            // 
            this.abortButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.abortButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.abortButton.Location = new System.Drawing.Point(282, 105);
            this.abortButton.Name = "abortButton";
            this.abortButton.Size = new System.Drawing.Size(75, 23);
            this.abortButton.TabIndex = 4;
            this.abortButton.Text = "button3";
            // 
            // messageText
            // 
            this.messageText.HorizontalVisible = ((GaltaVan.UI.ScrollBarVisible)(GaltaVan.UI.ScrollBarVisible.Hidden));
            this.messageText.Location = new System.Drawing.Point(60, 16);
            this.messageText.Name = "messageText";
            this.messageText.Size = new System.Drawing.Size(392, 57);
            this.messageText.TabIndex = 0;
            this.messageText.VerticalVisible = ((GaltaVan.UI.ScrollBarVisible)(GaltaVan.UI.ScrollBarVisible.Hidden));
            this.messageText.WordWrap = true;
            // 
            // messageIcon
            // 
            this.messageIcon.Location = new System.Drawing.Point(16, 16);
            this.messageIcon.Name = "messageIcon";
            this.messageIcon.Size = new System.Drawing.Size(32, 32);
            this.messageIcon.TabIndex = 3;
            this.messageIcon.TabStop = false;
            this.messageIcon.Text = "pictureBox1";
            // 
            // showOptionCheckbox
            // 
            this.showOptionCheckbox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showOptionCheckbox.Location = new System.Drawing.Point(60, 79);
            this.showOptionCheckbox.Name = "showOptionCheckbox";
            this.showOptionCheckbox.Size = new System.Drawing.Size(314, 24);
            this.showOptionCheckbox.TabIndex = 1;
            this.showOptionCheckbox.Text = "Don\'t show this message again";
            // 
            // TristateMsgBoxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 137);
            this.Controls.Add(this.showOptionCheckbox);
            this.Controls.Add(this.messageText);
            this.Controls.Add(this.messageIcon);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.abortButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TristateMsgBoxForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Error";
            ((System.ComponentModel.ISupportInitialize)(this.messageIcon)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
