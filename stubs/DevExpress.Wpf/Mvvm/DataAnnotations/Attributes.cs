// Stand-in for DevExpress MVVM: the attributes (and metadata builder) that tell ViewModelSource how to build a POCO view model.
using System;

namespace DevExpress.Mvvm.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class POCOViewModelAttribute : Attribute
    {
        public bool ImplementIDataErrorInfo { get; set; }
    }

    /// <summary>Marks a virtual property that ViewModelSource overrides to return a registered service.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class ServicePropertyAttribute : Attribute
    {
        public ServicePropertyAttribute() : this(ServiceSearchMode.PreferLocal) { }

        public ServicePropertyAttribute(ServiceSearchMode searchMode)
        {
            SearchMode = searchMode;
        }

        public ServiceSearchMode SearchMode { get; set; }
        public string Key { get; set; }
    }

    /// <summary>The fluent metadata of a view model type, which its static BuildMetadata method fills.</summary>
    public class MetadataBuilder<T>
    {
    }
}
