using System;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// A page of the settings editor. Edits of the page's fields raise Changed, except while the
    /// page itself loads new data (between BeginUIUpdate and EndUIUpdate).
    /// </summary>
    public abstract class SettingsPageViewModel : ObservableBaseWithError
    {
        private int uiUpdateCount;

        public string Caption { get; protected set; }

        public NetMemProfiler.IHelpProvider HelpProvider { get; set; }

        public IPropertiesProvider PropertiesProvider { get; set; }

        public bool IsModified { get; private set; }

        /// <summary>
        /// Raised when the user has changed a field of the page.
        /// </summary>
        public event EventHandler Changed;

        protected void BeginUIUpdate()
        {
            this.uiUpdateCount++;
        }

        protected void EndUIUpdate()
        {
            this.uiUpdateCount--;
        }

        /// <summary>
        /// Called when a field of the edited data has changed; marks the page modified and
        /// refreshes what the page derives from the settings (OnSettingsChanged) and its state,
        /// unless the change comes from a UI update.
        /// </summary>
        protected void SettingsFieldChanged()
        {
            if (this.uiUpdateCount > 0)
                return;

            this.IsModified = true;
            this.Changed?.Invoke(this, EventArgs.Empty);
            this.OnSettingsChanged();
            this.UpdateState();
        }

        protected virtual void OnSettingsChanged()
        {
        }

        protected virtual void UpdateState()
        {
        }

        internal protected virtual void ApplyChanges()
        {
            this.IsModified = false;
        }
    }
}
