// Stand-in for DevExpress WPF Core serialization: the arguments of the layout save/restore callbacks of grids, columns and bands.
using System;
using System.Windows;

namespace DevExpress.Xpf.Core.Serialization
{
    /// <summary>Identifies a serialized property by name and the dependency property behind it (if any).</summary>
    public class SerializationPropertyInfo
    {
        public SerializationPropertyInfo(string name, DependencyProperty dependencyProperty)
        {
            Name = name;
            DependencyProperty = dependencyProperty;
        }

        public string Name { get; }
        public DependencyProperty DependencyProperty { get; }
    }

    public class AllowPropertyEventArgs : RoutedEventArgs
    {
        public AllowPropertyEventArgs(string propertyName, DependencyProperty dependencyProperty)
        {
            Property = new SerializationPropertyInfo(propertyName, dependencyProperty);
            DependencyProperty = dependencyProperty;
            Allow = true;
        }

        public SerializationPropertyInfo Property { get; }
        public DependencyProperty DependencyProperty { get; }
        public bool Allow { get; set; }
    }

    public class CustomShouldSerializePropertyEventArgs : RoutedEventArgs
    {
        public CustomShouldSerializePropertyEventArgs(string propertyName, DependencyProperty dependencyProperty)
        {
            Property = new SerializationPropertyInfo(propertyName, dependencyProperty);
            DependencyProperty = dependencyProperty;
        }

        public SerializationPropertyInfo Property { get; }
        public DependencyProperty DependencyProperty { get; }
        public bool? CustomShouldSerialize { get; set; }
    }

    public class StartDeserializingEventArgs : RoutedEventArgs
    {
    }

    public class EndDeserializingEventArgs : RoutedEventArgs
    {
    }
}
