// Stand-in for PropertyGridSettings: looks a text up by key in a strongly typed resource class.
using System;
using System.Reflection;
using System.Resources;

namespace PropertyGridSettings.Metadata
{
    internal static class ResourceText
    {
        /// <summary>
        /// Reads the key from the static ResourceManager property of the resource class; the key
        /// itself when the class or the key gives no text.
        /// </summary>
        internal static string Get(string key, Type resourceType)
        {
            PropertyInfo property = resourceType?.GetProperty("ResourceManager",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (property?.GetValue(null, null) is ResourceManager manager)
            {
                try
                {
                    string text = manager.GetString(key);
                    if (text != null)
                        return text;
                }
                catch (MissingManifestResourceException)
                {
                }
            }
            return key;
        }
    }
}
