/*
 * Edits a SessionSettings object on a settings page and tracks whether the session in
 * ActiveSession is running, so the page can tell when editing is allowed. Assigning Settings moves
 * the SettingsChanged subscription from the old object to the new one. It then runs the assignment
 * hook, change handling and state refresh inside one BeginUIUpdate/EndUIUpdate pair. Later edits
 * raised by the settings object pass through editSettings_SettingsChanged into field-change
 * handling and a validation called with false.
 */
namespace GaltaVan.Profiler.Settings.ViewModels
{
    using System;

    public class SessionSettingsViewModel : SettingsPageViewModel, ISessionSettingsEditor, ISessionPropertiesEditor
    {
        private ActiveSession activeSession;
        private SessionSettings settings;

        public SessionSettingsViewModel()
        {
        }

        public SessionSettings Settings
        {
            get
            {
                return this.settings;
            }

            set
            {
                // Assigning the same instance does nothing, so no second handler is attached and
                // no notifications are raised.
                if (this.settings != value)
                {
                    if (this.settings != null)
                    {
                        this.settings.SettingsChanged -= this.editSettings_SettingsChanged;
                    }

                    this.BeginUIUpdate();
                    try
                    {
                        this.settings = value;
                        if (this.settings != null)
                        {
                            this.settings.SettingsChanged += this.editSettings_SettingsChanged;
                        }

                        this.OnSettingsAssigned(EventArgs.Empty);
                        this.OnSettingsChanged();
                        this.UpdateState();
                        RaisePropertyChanged(nameof(this.Settings));
                    }
                    finally
                    {
                        // This sits in finally so the UI update bracket is closed even if a
                        // handler or notification throws.
                        this.EndUIUpdate();
                    }
                }
            }
        }

        public bool IsActiveSession
        {
            get
            {
                // A null session counts as inactive; any state other than Idle or Stopped counts
                // as active.
                return this.activeSession != null ? this.activeSession.State != ActiveSessionState.Idle && this.activeSession.State != ActiveSessionState.Stopped : false;
            }
        }

        public bool IsModifiableSession
        {
            get { return !this.IsActiveSession; }
        }

        public ActiveSession ActiveSession
        {
            get { return activeSession; }
            set
            {
                if (this.activeSession != value)
                {
                    this.activeSession = value;
                    // Both properties are derived from activeSession, so both are raised whenever
                    // it changes.
                    RaisePropertyChanged(nameof(this.IsActiveSession));
                    RaisePropertyChanged(nameof(this.IsModifiableSession));
                    this.UpdateState();
                }
            }
        }

        protected virtual void OnSettingsAssigned(EventArgs e)
        {
        }

        private void editSettings_SettingsChanged(object sender, EventArgs e)
        {
            this.SettingsFieldChanged();
            this.Validate(false);
        }
    }
}
