namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// Strings read from metadata come in buffers ended by a NUL character.
    /// </summary>
    internal static class MetadataStringHelper
    {
        internal static string GetString(string metadataString)
        {
            if (metadataString == null)
                return string.Empty;

            int end = metadataString.IndexOf('\0');
            return end >= 0 ? metadataString.Substring(0, end) : metadataString;
        }
    }
}
