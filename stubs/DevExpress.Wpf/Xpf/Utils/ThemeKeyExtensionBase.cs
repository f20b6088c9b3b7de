// Stand-in for DevExpress WPF Utils themes: a typed theme resource key, usable from XAML, resolved against an assembly.
using System;
using System.Reflection;
using System.Windows;

namespace DevExpress.Xpf.Utils.Themes
{
    public abstract class ThemeKeyExtensionBase<T> : ResourceKey
    {
        public T ResourceKey { get; set; }

        /// <summary>A type whose assembly holds the themed resources.</summary>
        public Type TypeInTargetAssembly { get; set; }

        public override Assembly Assembly => TypeInTargetAssembly?.Assembly ?? GetType().Assembly;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ThemeKeyExtensionBase<T>;
            return other != null && other.GetType() == GetType() && Equals(other.ResourceKey, ResourceKey) && Equals(other.Assembly, Assembly);
        }

        public override int GetHashCode()
        {
            return (ResourceKey?.GetHashCode() ?? 0) ^ GetType().GetHashCode();
        }
    }
}
