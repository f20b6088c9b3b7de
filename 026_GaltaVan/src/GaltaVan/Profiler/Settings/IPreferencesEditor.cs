using GaltaVan.NetMemProfiler;

namespace GaltaVan.Profiler.Settings
{
    /// <summary>
    /// Defines a interface that may be implemented by a property page, which is used to
    /// edit <see cref="UserPreferences"/>.
    /// </summary>
    public interface IPreferencesEditor
    {
        /// <summary>
        /// The preferences being edited.
        /// </summary>
        UserPreferences Preferences { get; set; }
    }
}
