namespace GaltaVan.NetMemProfiler.BaseUI {
    /// <summary>
    /// Defines the location of the config editor editor.
    /// </summary>
    public enum ConfigEditorLocations {
        /// <summary>
        /// Corner of the host where the config editor is placed.
        /// </summary>
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight,
    }
}
