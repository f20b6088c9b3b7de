using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GaltaVan.Collections
{
    /// <summary>
    /// The standard properties of a launch configuration: a %NAME% reference is replaced by the
    /// given property of that name, else by the environment variable of this machine. On a remote
    /// machine the local environment does not apply, so only the given properties are expanded.
    /// Unknown references are kept as written (e.g. %date%, which the session file name expands).
    /// </summary>
    public class StdPropertiesProvider : IPropertiesProvider
    {
        private static readonly Regex PropertyReference = new Regex(@"%([^%\s]+)%");

        private readonly IDictionary<string, string> properties;
        private readonly bool isRemote;

        public StdPropertiesProvider(IDictionary<string, string> properties, bool isRemote)
        {
            this.properties = properties != null
                ? new Dictionary<string, string>(properties, StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.isRemote = isRemote;
        }

        public string ExpandProperties(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            return PropertyReference.Replace(text, m =>
            {
                string name = m.Groups[1].Value;
                string value;
                if (this.properties.TryGetValue(name, out value))
                    return value;
                if (!this.isRemote)
                {
                    value = Environment.GetEnvironmentVariable(name);
                    if (value != null)
                        return value;
                }

                return m.Value;
            });
        }

        public bool HasAnyProperty(string text)
        {
            return !string.IsNullOrEmpty(text) && PropertyReference.IsMatch(text);
        }
    }
}
