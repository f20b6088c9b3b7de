using System;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// A page of the project/session properties dialog. The dialog validates every page
    /// (ValidateControls) and then applies them (ApplyChanges); a page reports edits through
    /// Changed.
    /// </summary>
    public class SettingsPage : UserControl
    {
        private int uiUpdateCount;

        /// <summary>
        /// Raised when the user has changed a setting on the page.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// The name of the page in the dialog's page tree.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Shows the help topics of the page.
        /// </summary>
        public IHelpProvider HelpProvider { get; set; }

        /// <summary>
        /// True once the user has changed a setting, until the changes are applied.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// True while the page fills its controls from the settings, so the controls' change
        /// events are not taken as edits.
        /// </summary>
        protected bool IsUpdatingUI
        {
            get { return this.uiUpdateCount > 0; }
        }

        protected void BeginUIUpdate()
        {
            this.uiUpdateCount++;
        }

        protected void EndUIUpdate()
        {
            this.uiUpdateCount--;
        }

        /// <summary>
        /// Checks the entered values; with setError the invalid controls are marked. The base page
        /// has nothing to check.
        /// </summary>
        public virtual bool ValidateControls(bool setError)
        {
            return true;
        }

        /// <summary>
        /// Writes the edited values back to the settings the page was given.
        /// </summary>
        public void ApplyChanges()
        {
            DoApply();
            this.IsModified = false;
        }

        protected virtual void DoApply()
        {
        }

        /// <summary>
        /// Enables and disables the controls for the current settings.
        /// </summary>
        protected virtual void UpdateState()
        {
        }

        /// <summary>
        /// Called by a control of the page when the user edits its value.
        /// </summary>
        protected void SettingsFieldChanged()
        {
            if (!this.IsUpdatingUI)
            {
                UpdateState();
                RaiseChanged();
            }
        }

        protected void RaiseChanged()
        {
            this.IsModified = true;
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
