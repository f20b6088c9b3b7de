namespace GaltaVan.UI {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using GaltaVan;
    using GaltaVan.UI;

    /// <summary>
    /// This class drops in as a replacement for the normal .NET Framework
    /// <see cref="System.Windows.Forms.MessageBox">MessageBox</see>.<newpara/>
    /// It shows a custom modal message box form, optionally owned by a 
    /// supplied window.
    /// </summary>
    /// <example>
    /// Example:<br/>
    /// <code>
    ///  DialogResult rslt =   
    ///      AdvMessageBox.Show(owner, sMsg, caption, 
    ///                         System.Windows.Forms.MessageBoxButtons.OKCancel, 
    ///                         MessageBoxIcon.Warning, 
    ///                         MessageBoxDefaultButton.Button1);
    /// </code>
    /// </example>
    public class AdvMessageBox: IDisposable
    {
        #region Constructors and Destructor
        /// <summary>
        /// Non-static constructor which allows customization of icon, buttons, 
        /// default button and other properties before dialog is shown.
        /// </summary>
        public AdvMessageBox(string text, string caption,
                             MessageBoxButtons buttons,	
                             MessageBoxIcon icon,
                             MessageBoxDefaultButton defButton) {
            this.text = text;
            this.caption = caption;
            this.buttons = buttons;
            this.icon = icon;
            this.defButton = defButton;
        }
        #endregion // Constructors and Destructor

        #region Implementation of IDisposable
        /// <summary>
        /// Closes this AdvMessageBox, if it is currently shown.
        /// </summary>
        void IDisposable.Dispose() {
            Close();
        }

        #endregion // Implementation of IDisposable

        #region Public Methods

        /// <summary>
        /// Convenience static method which offers familiar MessageBox syntax and usage.
        /// </summary>
        /// <param name="owner">
        /// Owner window, if any. Null shows the message box without an owner.
        /// </param>
        /// <param name="icon">
        /// Icon to be used on the message box.
        /// </param>
        /// <param name="buttons">
        /// Button options, must be one of standard MS options.
        /// </param>
        /// <param name="defButton">
        /// Default button of the form.
        /// </param>
        public static DialogResult Show(IWin32Window owner, string msg, 
                                        string title, 
                                        MessageBoxButtons buttons, 
                                        MessageBoxIcon icon, 
                                        MessageBoxDefaultButton defButton) {            
            AdvMessageBox box = new AdvMessageBox(msg, title, buttons, 
                                                  icon, defButton);
            return box.Show(owner);
        }
        
        /// <summary>
        /// Convenience static method which shows the message box without an owner.
        /// </summary>
        public static DialogResult Show(string msg, string title, 
                                        MessageBoxButtons buttons, 
                                        MessageBoxIcon icon, 
                                        MessageBoxDefaultButton defButton) {
            return Show(null, msg, title, buttons, icon, defButton);
        }

        /// <summary>
        /// Show this dialog, using supplied owner.
        /// </summary>
        public DialogResult Show(System.Windows.Forms.IWin32Window owner) {
            // A box shows at most one form at a time; a second Show while the first dialog is
            // still open, such as from an event raised during it, fails here instead of replacing
            // the form that Close would act on.
            if (form != null) {
                throw new System.InvalidOperationException(
                                 "Cannot show an already shown MessageBox");
            }

            DialogResult rslt;
            // The form is kept in a field while the modal loop runs so that Close or Dispose,
            // called from elsewhere during that time, can reach it. The using block disposes it
            // once ShowDialog returns.
            using(form = new AdvMessageBoxForm(text, caption, buttons, icon, 
                                               defButton)) {
                // A null owner takes the ownerless overload, so the static Show without an owner
                // and Show() both end up here.
                if (owner != null) 
                    rslt = form.ShowDialog(owner);
                else
                    rslt = form.ShowDialog();
            }

            // Clearing the field lets the same instance be shown again later.
            form = null;
            return rslt;
        } // Show()

        /// <summary>
        /// Show this dialog, without a reference to the owner.
        /// </summary>
        public DialogResult Show() {
            return Show((System.Windows.Forms.IWin32Window)null);
        } // Show()

        /// <summary>
        /// Closes this AdvMessageBox, if it is currently shown.
        /// </summary>
        public void Close() {
            // Close is also reached through IDisposable.Dispose, and nothing happens when no
            // dialog is showing.
            if(form!=null) {
                form.Close();
                form.Dispose();
            }
            form = null;
        }

        #endregion // Public Methods

        #region Private Members

        // Instance members
        private string text;
        private string caption;
        private MessageBoxButtons buttons;
        private MessageBoxIcon icon;
        private MessageBoxDefaultButton defButton;

        private AdvMessageBoxForm form;

        #endregion // Private members

    } // CLASS AdvMessageBox
}
