// Stand-in for PropertyGridSettings: a description read from a resource class by key.
using System;
using System.ComponentModel;

namespace PropertyGridSettings.Metadata
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string key;
        private readonly Type resourceType;

        public LocalizedDescriptionAttribute(string key, Type resourceType)
        {
            this.key = key;
            this.resourceType = resourceType;
        }

        public override string Description => ResourceText.Get(key, resourceType);
    }
}
