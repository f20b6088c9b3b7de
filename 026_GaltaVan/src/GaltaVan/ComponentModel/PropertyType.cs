namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Explicit values keep stored or exchanged property types stable if members are reordered.
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// Unknown property type, the source probably did not support this value.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// A user specified (custom) property.
        /// </summary>
        User = 1,

        /// <summary>
        /// An internal property, not normally shown to the user.
        /// </summary>
        Internal = 2
    }
}
