// Stand-in for PropertyGridSettings: display metadata of a value, its text read from a resource class by key.
using System;

namespace PropertyGridSettings.Metadata
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class MetadataTypeAttribute : Attribute
    {
        private readonly string key;
        private readonly Type resourceType;

        public MetadataTypeAttribute(string key, Type resourceType)
        {
            this.key = key;
            this.resourceType = resourceType;
        }

        public MetadataTypeAttribute(string key, Type resourceType, object icon) : this(key, resourceType)
        {
            this.Icon = icon;
        }

        public object Icon { get; }

        public string DisplayName => ResourceText.Get(key, resourceType);
    }
}
