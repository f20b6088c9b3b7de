using System;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Marks a window or control as the view shown for the given view model type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ViewForAttribute : Attribute
    {
        public ViewForAttribute(Type viewModelType)
        {
            this.ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; private set; }
    }
}
