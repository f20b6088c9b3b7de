using System;
using System.ComponentModel;
using System.Windows.Forms;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// A settings page that edits session settings. The page edits a copy (EditSettings, which its
    /// controls are bound to through SettingsBinding) and writes it back to Settings when applied.
    /// While a session is running (IsActiveSession) a page locks what can't change during it.
    /// </summary>
    public class SessionSettingsPage : SettingsPage, ISessionSettingsEditor
    {
        private SessionSettings settings;
        private SessionSettings editSettings;
        private ActiveSession activeSession;
        private readonly BindingSource settingsBinding = new BindingSource();

        /// <summary>
        /// The settings the page applies its edits to.
        /// </summary>
        public SessionSettings Settings
        {
            get { return this.settings; }
            set
            {
                if (this.settings != value)
                {
                    if (this.editSettings != null)
                        this.editSettings.PropertyChanged -= EditSettings_PropertyChanged;

                    this.settings = value;
                    this.editSettings = value != null ? value.Clone() : null;
                    if (this.editSettings != null)
                        this.editSettings.PropertyChanged += EditSettings_PropertyChanged;

                    this.settingsBinding.DataSource = (object)this.editSettings ?? typeof(SessionSettings);
                    OnSettingsAssigned(EventArgs.Empty);
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// The copy of Settings that the page's controls edit.
        /// </summary>
        protected SessionSettings EditSettings
        {
            get { return this.editSettings; }
        }

        /// <summary>
        /// The data source the page's controls are bound to (EditSettings).
        /// </summary>
        protected BindingSource SettingsBinding
        {
            get { return this.settingsBinding; }
        }

        public ActiveSession ActiveSession
        {
            get { return this.activeSession; }
            set
            {
                if (this.activeSession != value)
                {
                    this.activeSession = value;
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// True while a session runs; no session, or the Idle and Stopped states, leave the page
        /// editable.
        /// </summary>
        public bool IsActiveSession
        {
            get
            {
                return this.activeSession != null && this.activeSession.State != ActiveSessionState.Idle && this.activeSession.State != ActiveSessionState.Stopped;
            }
        }

        /// <summary>
        /// Copies all edited values back to Settings; pages that own only some of the settings
        /// override it.
        /// </summary>
        protected override void DoApply()
        {
            if (this.settings != null && this.editSettings != null)
            {
                this.settings.Assign(this.editSettings);
            }
        }

        /// <summary>
        /// Called when new settings have been given to the page.
        /// </summary>
        protected virtual void OnSettingsAssigned(EventArgs e)
        {
        }

        /// <summary>
        /// Called when a value of EditSettings has changed.
        /// </summary>
        protected virtual void OnSettingsChanged()
        {
        }

        private void EditSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnSettingsChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.editSettings != null)
                    this.editSettings.PropertyChanged -= EditSettings_PropertyChanged;
                this.settingsBinding.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
