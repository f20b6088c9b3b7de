namespace GaltaVan.Collections
{
    /// <summary>
    /// Supplies named properties, such as those of a launch configuration, for the references
    /// to them in a text.
    /// </summary>
    public interface IPropertiesProvider
    {
        /// <summary>
        /// Returns the text with its property references replaced by their values.
        /// </summary>
        string ExpandProperties(string text);

        /// <summary>
        /// True when the text holds a property reference, so its value is only known once the
        /// properties are expanded.
        /// </summary>
        bool HasAnyProperty(string text);
    }
}
