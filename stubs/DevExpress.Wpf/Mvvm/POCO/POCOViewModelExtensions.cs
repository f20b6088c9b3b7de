// Stand-in for DevExpress MVVM: the extension methods through which a POCO view model notifies, refreshes its commands and finds services.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DevExpress.Mvvm.POCO
{
    public static class POCOViewModelExtensions
    {
        static IPOCOViewModel AsPOCO(object viewModel)
        {
            var poco = viewModel as IPOCOViewModel;
            if (poco == null)
                throw new ViewModelSourceException("The object is not a POCO view model created by ViewModelSource: " + viewModel?.GetType());
            return poco;
        }

        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> propertyExpression)
        {
            AsPOCO(viewModel).RaisePropertyChanged(PropertyNames.Of(propertyExpression));
        }

        /// <summary>Notifies that every property changed (empty property name).</summary>
        public static void RaisePropertiesChanged<T>(this T viewModel)
        {
            AsPOCO(viewModel).RaisePropertyChanged(string.Empty);
        }

        public static void RaiseCanExecuteChanged<T>(this T viewModel, Expression<Action<T>> methodExpression)
        {
            AsPOCO(viewModel);
            PocoRuntime.RaiseCanExecuteChanged(viewModel, PropertyNames.Of(methodExpression));
        }

        public static TService GetService<TService>(this object viewModel) where TService : class
        {
            return (TService)PocoRuntime.GetService(AsPOCO(viewModel), typeof(TService), null, (int)ServiceSearchMode.PreferLocal);
        }

        public static TService GetService<TService>(this object viewModel, string key) where TService : class
        {
            return (TService)PocoRuntime.GetService(AsPOCO(viewModel), typeof(TService), key, (int)ServiceSearchMode.PreferLocal);
        }
    }

    public class ViewModelSourceException : Exception
    {
        public ViewModelSourceException(string message) : base(message) { }
    }
}
