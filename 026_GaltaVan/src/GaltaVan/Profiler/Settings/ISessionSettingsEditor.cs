namespace GaltaVan.Profiler.Settings
{
    /// <summary>
    /// Defines a interface that may be implemented by a property page, which is used to
    /// edit <see cref="SessionSettings"/>.
    /// </summary>
    public interface ISessionSettingsEditor : ISessionPropertiesEditor
    {
        /// <summary>
        /// Gets or sets the main settings object. 
        /// </summary>
        SessionSettings Settings { get; set; }
    }
}
