// Stand-in for PropertyGridSettings: the label an editor shows, read from a resource class by key.
using System;

namespace PropertyGridSettings.Metadata
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class EditorLabelAttribute : Attribute
    {
        private readonly string key;
        private readonly Type resourceType;

        public EditorLabelAttribute(string key, Type resourceType)
        {
            this.key = key;
            this.resourceType = resourceType;
        }

        public string Label => ResourceText.Get(key, resourceType);
    }
}
