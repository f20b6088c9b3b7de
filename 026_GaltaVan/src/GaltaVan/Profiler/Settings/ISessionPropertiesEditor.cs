namespace GaltaVan.Profiler.Settings
{
    /// <summary>
    /// Defines a interface that may be implemented by a property page, which is used to
    /// edit <see cref="ProfilerSettings"/>.
    /// </summary>
    public interface ISessionPropertiesEditor
    {
        /// <summary>
        /// Gets or sets the session object container All session attributes are editable..
        /// </summary>
        ActiveSession ActiveSession { get; set; }
    }
}
