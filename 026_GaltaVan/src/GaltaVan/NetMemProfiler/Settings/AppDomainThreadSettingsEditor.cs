/*
 * Enables or disables the view's AppDomain and thread controls. They are editable only when the
 * editor is writable, settings are present and native profiling is off. Assigning Settings moves
 * the PropertyChanged subscription from the old object to the new one, so a later change to
 * EnableNativeProfiling refreshes the view at once.
 */
using System.ComponentModel;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// Settings editor for the AppDomain and thread settings of a session.
    /// </summary>
    public class AppDomainThreadSettingsEditor
    {
        private IAppDomainThreadSettingsView m_view;
        private Profiler.SessionSettings m_settings;
        private bool m_isReadonly = false;

        public AppDomainThreadSettingsEditor( IAppDomainThreadSettingsView view )
        {
            ArgumentChecker.NotNull( view, nameof( view ) );
            m_view = view;
        }

        public Profiler.SessionSettings Settings
        {
            get { return m_settings; }
            set
            {
                if (m_settings != value)
                {
                    if (m_settings != null)
                    {
                        m_settings.PropertyChanged -= settings_PropertyChanged;
                    }

                    // The view receives the new settings before the field changes and before
                    // UpdateUIState reads them.
                    m_view.Settings = value;
                    m_settings = value;
                    if (m_settings != null)
                    {
                        m_settings.PropertyChanged += settings_PropertyChanged;
                    }
                    UpdateUIState();
                }
            }
        }

        private void settings_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            UpdateUIState();
        }

        /// <summary>
        /// Gets/sets whether the profiler settings editor is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_isReadonly; }
            set
            {
                if (m_isReadonly != value)
                {
                    m_isReadonly = value;
                    UpdateUIState();
                }
            }
        }

        private void UpdateUIState()
        {
            m_view.AppDomainThreadEnabled = !m_isReadonly && this.Settings != null && 
                !this.Settings.EnableNativeProfiling;
        }

    }
}
