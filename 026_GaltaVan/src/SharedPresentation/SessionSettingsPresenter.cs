/*
 * Keeps a ProfilerView in step with a SessionSettings object and a suspension flag. The view's Q
 * becomes true only when the presenter is not suspended, settings are present and
 * EnableNativeProfiling is off. Replacing Settings moves the PropertyChanged subscription from the
 * old object to the new one. After that, any edit to the current settings, and any change to
 * IsSuspended, recomputes Q through UpdateView.
 */
namespace SharedPresentation
{
    using GaltaVan.NetMemProfiler.Engine;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Control;

    /// <summary>
    /// Manages the session settings associated with a view.
    /// </summary>
    public class SessionSettingsPresenter
    {
        /// <summary>
        /// Creates a new session settings presenter.
        /// </summary>
        /// <param name="view">The view.</param>
        public SessionSettingsPresenter(ProfilerView view)
        {
            ArgumentGuard.md(view, "view");
            this.view = view;
        }

        /// <summary>
        /// Gets or sets the session settings.
        /// </summary>
        public SessionSettings Settings
        {
            get { return this.settings; }

            set
            {
                // Assigning the same instance does nothing, so the handler is never attached twice
                // to one object.
                if (this.settings != value)
                {
                    // Detaching from the old settings first stops an object that has been replaced
                    // from driving this view.
                    if (this.settings != null)
                        this.settings.PropertyChanged -= this.OnSettingsPropertyChanged;

                    this.view.v = value;
                    this.settings = value;

                    if (this.settings != null)
                        this.settings.PropertyChanged += this.OnSettingsPropertyChanged;

                    this.UpdateView();
                }
            }
        }

        private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.UpdateView();
        }

        public bool IsSuspended
        {
            get { return this.isSuspended; }
            set
            {
                if (this.isSuspended != value)
                {
                    this.isSuspended = value;
                    this.UpdateView();
                }
            }
        }

        private void UpdateView()
        {
            // For example, when not suspended, settings with EnableNativeProfiling true give
            // false, and null settings also give false.
            this.view.Q = !this.isSuspended && this.Settings != null && !this.Settings.EnableNativeProfiling;
        }

        private ProfilerView view;
        private SessionSettings settings;
        private bool isSuspended;
    }
}
