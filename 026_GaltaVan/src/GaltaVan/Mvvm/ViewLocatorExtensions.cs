using System;
using DevExpress.Mvvm.POCO;

namespace GaltaVan.Mvvm
{
    using DevExpress.Mvvm.UI;
    using System;
    using System.Linq;

    public static class ViewLocatorExtensions
    {
        private const string ViewModelSuffix = "ViewModel";
        private const string ViewSuffix = "View";
        private const string ViewModelNamespace = "ViewModels";
        private const string ViewNamespace = "Views";

        /// <summary>
        /// Resolve a view from its view model
        /// </summary>
        /// <remarks>
        /// Based/copied from the extension method IViewLocator.ResolveView(System.Object viewModel) in 
        /// DevExpress.Mvvm.UI assembly. 
        /// This also support use of a registered IViewFromViewModelLocator, to avod difficulties
        /// with getting ViewLocator to use custom viewmodel->view convention.
        /// </remarks>
        public static object ResolveViewFromViewModel(this IViewLocator viewLocator, object viewModel)
        {
            // When no view type is found, this throws InvalidOperationException instead of
            // returning null.
            string typeName = LookupViewTypeNameFromViewModel(viewLocator, viewModel);
            if (!string.IsNullOrEmpty(typeName))
            {
               return viewLocator.ResolveView(typeName);
            }

            throw new InvalidOperationException("View not available for type" + viewModel.GetType());
        }

        /// <summary>
        /// Resolve the type of a view from its view model
        /// </summary>
        /// <remarks>
        /// Based/copied from the extension method IViewLocator.LookupViewTypeNameFromViewModel(System.Object viewModel) in 
        /// DevExpress.Mvvm.UI assembly. 
        /// This also support use of a registered IViewFromViewModelLocator, to avod difficulties
        /// with getting ViewLocator to use custom viewmodel->view convention.
        /// </remarks> 
        public static string LookupViewTypeNameFromViewModel(this IViewLocator viewLocator, object model)
        {
            // A POCO view model is a generated subclass of the declared class, so BaseType
            // restores the type that markings and naming refer to.
            Type viewModelType = model.GetType();
            if (model is IPOCOViewModel)
                viewModelType = viewModelType.BaseType;

            // A locator implementing IViewFromViewModelLocator uses its own lookup, including
            // marked views. Any other locator gets the naming convention only, with names resolved
            // through that locator.
            if (viewLocator is IViewFromViewModelLocator viewFromViewModelLocator)
            {
                var type = viewFromViewModelLocator.LookupViewTypeFromViewModelType(viewModelType);
                // Null when no view type is found, which makes ResolveViewFromViewModel throw.
                return type?.FullName;
            }
            else
            {
                var type = ViewFromViewModelLocator.LookupViewTypeFromViewModelType(viewLocator, viewModelType);
                return type?.FullName;
            }
        }
    }
}
