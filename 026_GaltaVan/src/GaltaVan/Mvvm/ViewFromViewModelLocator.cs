/*
 * Maps a view model type to its view type, extending the DevExpress ViewLocator. At construction,
 * each type from GetTypes that carries ViewForAttribute is recorded against the view model type it
 * names, and lookups check that table before any naming convention. Without a registration, the
 * static lookup first swaps a ViewModels namespace segment for Views and the ViewModel suffix for
 * View. It then tries the suffix swap alone, resolving each candidate name through the locator.
 * The static form also works with any IViewLocator.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using DevExpress.Mvvm.UI;

namespace GaltaVan.Mvvm
{
    public class ViewFromViewModelLocator : ViewLocator, IViewFromViewModelLocator
    {
        private const string ViewModelSuffix = "ViewModel";
        private const string ViewSuffix = "View";

        private const string ViewModelNamespace = "ViewModels";
        private const string ViewNamespace = "Views";


        /// <summary>
        /// Filled once by the constructors; Add throws if a second view claims the same view model
        /// type.
        /// </summary>
        private Dictionary<Type, Type> registeredViewTypes =
            new Dictionary<Type, Type>();

        public ViewFromViewModelLocator(params Assembly[] assemblies)
            : base(assemblies)
        {
            RegisterAttributedTypes();
        }

        public ViewFromViewModelLocator(IEnumerable<Assembly> assemblies)
            : base(assemblies)
        {
            RegisterAttributedTypes();
        }

        public ViewFromViewModelLocator(System.Windows.Application application)
            : base(application)
        {
            RegisterAttributedTypes();
        }

        /// <summary>
        /// An explicit ViewForAttribute registration takes priority over the naming conventions.
        /// </summary>
        public Type LookupViewTypeFromViewModelType(Type modelType)
        {
            if (registeredViewTypes.TryGetValue(modelType, out Type viewType))
                return viewType;

            return LookupViewTypeFromViewModelType(this, modelType);
        }

        internal static Type LookupViewTypeFromViewModelType(IViewLocator viewLocator, Type modelType)
        {
            Type viewType;

            string typeName = modelType.FullName;

            string viewTypeName = typeName;

            // Handle the case where the view and view model
            // ar pure namespace in the same full type name, and as in:
            // ApplicationNamespace.ViewModels.VariousNamespace ...
            int viewModelNamespaceIndex = typeName.LastIndexOf(ViewModelNamespace + ".");
            // The match must start the name or follow a dot, so a segment such as "MyViewModels."
            // is not taken for the ViewModels namespace.
            if(viewModelNamespaceIndex == 0 ||
                (viewModelNamespaceIndex > 0 && typeName[viewModelNamespaceIndex - 1] == '.'))
            { 
                // For example, "App.ViewModels.Orders.OrderViewModel" finds "ViewModels." at index
                // 4 and becomes "App.Views.Orders.OrderViewModel", then
                // "App.Views.Orders.OrderView" after the suffix swap. A name without the ViewModel
                // suffix is tried with only the namespace swapped.
                viewTypeName = typeName.Substring(0, viewModelNamespaceIndex) + ViewNamespace +
                    typeName.Substring(viewModelNamespaceIndex + ViewModelNamespace.Length);
                viewTypeName = GetViewTypeNameFromViewModelTypeName(viewTypeName) ?? viewTypeName;

                viewType = viewLocator.ResolveViewType(viewTypeName);
                if (viewType != null)
                    return viewType;
            }

            // Handle the case where the view model and view are in the same namespace, as for example in:
            // ApplicationNamespace.UI.TypeViewModel
            // ApplicationNamespace.UI.TypeView
            string res = GetViewTypeNameFromViewModelTypeName(viewTypeName);
            // For "App.UI.TypeViewModel" no namespace swap applies, and "App.UI.TypeView" is
            // resolved. This step works on viewTypeName, which already carries any namespace swap
            // made above.
            if (!String.IsNullOrEmpty(res))
            {
                viewType = viewLocator.ResolveViewType(res);
                if (viewType != null)
                    return viewType;
            }

            // Returns null when no convention yields a resolvable type.
            return null;
        }

        private void RegisterAttributedTypes()
        {
            foreach (Type type in GetTypes())
            {
                ViewForAttribute viewForAttribute = type.GetCustomAttribute<ViewForAttribute>();
                if(viewForAttribute != null)
                {
                    registeredViewTypes.Add(viewForAttribute.ViewModelType, type);
                }
            }
        }


        /// <summary>
        /// Only a trailing "ViewModel" is replaced; a name without it gives null.
        /// </summary>
        private static string GetViewTypeNameFromViewModelTypeName(string typeName)
        {
            if (typeName.EndsWith(ViewModelSuffix))
                return typeName.Substring(0, typeName.Length - ViewModelSuffix.Length) + ViewSuffix;

            return null;
        }
    }
}
