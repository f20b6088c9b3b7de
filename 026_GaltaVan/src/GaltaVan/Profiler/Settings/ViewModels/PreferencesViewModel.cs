/*
 * Edits user preferences on the Preferences page. It follows the PreferencesChanged event of
 * whichever UserPreferences object is assigned, unsubscribing from the previous one, and reports
 * each change as a settings change. Theme offers a pseudo theme name for matching the Visual
 * Studio theme alongside the real themes, and maps a choice of it onto the MatchVsTheme flag.
 */
using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Settings.ViewModels;
using System;
using System.Linq.Expressions;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class PreferencesViewModel : SettingsPageViewModel, IPreferencesEditor
    {
        // Route MatchedVSTheme to MatchVSTheme
        private const string MatchedVSThemeName = "MatchedVSTheme";

        protected PreferencesViewModel()
        {
            this.Caption = "Preferences";
        }

        public bool IsVisualStudio => ProfilerApplication.Current.IsVisualStudio;

        UserPreferences? preferences;

        public UserPreferences? Preferences
        {
            get => preferences;
            set
            {
                if (preferences != value)
                {
                    if (preferences != null)
                    {
                        preferences.PreferencesChanged -= preferences_PreferencesChanged;
                    }
                    preferences = value;
                    if (preferences != null)
                    {
                        preferences.PreferencesChanged += preferences_PreferencesChanged;
                    }

                    UpdateState();
                }
            }
        }

        public string? Theme
        {
            // The pseudo name is reported only when matching is on and the host is Visual Studio;
            // otherwise the stored theme is shown, even if MatchVsTheme is set.
            get => Preferences.MatchVsTheme && IsVisualStudio ? MatchedVSThemeName : Preferences.Theme;
            set
            {
                if (value != Theme)
                {
                    // Choosing the pseudo name outside Visual Studio changes nothing. Choosing a
                    // real theme stores it and, inside Visual Studio, turns matching off so the
                    // getter shows that theme.
                    if (value == MatchedVSThemeName)
                    {
                        if (IsVisualStudio)
                        {
                            Preferences.MatchVsTheme = true;
                        }
                    }
                    else
                    {
                        Preferences.Theme = value;
                        if (IsVisualStudio)
                        {
                            Preferences.MatchVsTheme = false;
                        }
                    }
                }
            }
        }

        public static PreferencesViewModel Create()
        {
            return ViewModelSource.Factory(() => new PreferencesViewModel())();
        }

        private void preferences_PreferencesChanged(object? sender, EventArgs e)
        {
            this.SettingsFieldChanged();
        }
    }
}
