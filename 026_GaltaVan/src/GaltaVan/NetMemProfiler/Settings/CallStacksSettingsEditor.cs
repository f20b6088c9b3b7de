/*
 * Enables the view's call-stack controls from the current CallStacksSettings and the read-only
 * flag. With settings present and the editor writable, most controls are on and the native-walk
 * options follow PerformNativeStackWalk; otherwise every control is disabled. Listening to
 * PropertyChanged on the assigned settings lets a toggle of native stack walking update the
 * dependent controls immediately.
 */
using System.ComponentModel;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// Settings editor for CallStacksSettings.
    /// </summary>
    public class CallStacksSettingsEditor
    {
        private ICallStacksSettingsView m_view;
        private Profiler.CallStacksSettings m_settings;
        private bool m_resourceTrackerEnabled;

        private bool m_isReadOnly = false;

        public CallStacksSettingsEditor( ICallStacksSettingsView view )
        {
            ArgumentChecker.NotNull( view, nameof( view ) );
            m_view = view;

            // Runs before any settings are assigned, so the view starts with every control
            // disabled.
            UpdateUIState();
        }

        public bool ResourceTrackerEnabled
        {
            get { return m_resourceTrackerEnabled; }
            set
            {
                if (m_resourceTrackerEnabled != value)
                {
                    m_resourceTrackerEnabled = value;
                    UpdateUIState();
                }
            }
        }

        public Profiler.CallStacksSettings Settings
        {
            get { return m_settings; }
            set
            {
                if (m_settings != value)
                {
                    // The handler is unhooked so a replaced settings object no longer drives this
                    // view. The view gets the new settings only after the handler is attached.
                    if (m_settings != null)
                    {
                        m_settings.PropertyChanged -= settings_PropertyChanged;
                    }

                    m_settings = value;
                    if (m_settings != null)
                    {
                        m_settings.PropertyChanged += settings_PropertyChanged;
                    }

                    m_view.Settings = m_settings;
                    UpdateUIState();
                }
            }
        }

        /// <summary>
        /// Gets/sets whether the profiler settings editor is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set
            {
                if (m_isReadOnly != value)
                {
                    m_isReadOnly = value;
                    UpdateUIState();
                }
            }
        }

        private void UpdateUIState()
        {
            if (m_settings != null && !m_isReadOnly)
            {
                m_view.NativeStacksEnabled = true;
                m_view.HookExportedEnabled = true;
                
                // The walk-limit, include-native and managed-entry controls depend on native stack
                // walking being on. The native-stacks and hook-exported controls stay enabled
                // either way.
                bool performNativeStackWalk = m_settings.PerformNativeStackWalk;
                m_view.MaxStackWalkEnabled = performNativeStackWalk;
                m_view.MaxStackNativeFramesEnabled = performNativeStackWalk;
                m_view.IncludeNativeEnabled = performNativeStackWalk;
                m_view.ManagedEntryEnabled = performNativeStackWalk;

                m_view.IncludeManagedEnabled = true;
                m_view.MaxStackDepthEnabled = true;
                m_view.StackReducerEnabled = true;
            }
            else
            {
                m_view.NativeStacksEnabled = false;
                m_view.MaxStackWalkEnabled = false;
                m_view.MaxStackNativeFramesEnabled = false;
                m_view.IncludeNativeEnabled = false;
                m_view.HookExportedEnabled = false;
                m_view.ManagedEntryEnabled = false;
                m_view.IncludeManagedEnabled = false;
                m_view.MaxStackDepthEnabled = false;
                m_view.StackReducerEnabled = false;
                m_view.StackReducerSettingsEnabled = false;
            }
        }

        private void settings_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            UpdateUIState();
        }
    }
}
