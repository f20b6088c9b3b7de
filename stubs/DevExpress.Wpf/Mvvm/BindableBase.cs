// Stand-in for DevExpress MVVM: BindableBase and ViewModelBase, objects that raise PropertyChanged and find services (no WPF types).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> propertyBag = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return PropertyNames.Of(expression);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
        {
            RaisePropertyChanged(PropertyNames.Of(expression));
        }

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            foreach (string name in propertyNames)
                RaisePropertyChanged(name);
        }

        internal void RaisePropertyChangedCore(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, propertyName, null);
        }

        protected bool SetProperty<T>(ref T storage, T value, string propertyName, Action changedCallback)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            changedCallback?.Invoke();
            return true;
        }

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression)
        {
            return SetProperty(ref storage, value, PropertyNames.Of(expression), null);
        }

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression, Action changedCallback)
        {
            return SetProperty(ref storage, value, PropertyNames.Of(expression), changedCallback);
        }

        protected T GetProperty<T>(Expression<Func<T>> expression)
        {
            return GetValue<T>(PropertyNames.Of(expression));
        }

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value)
        {
            return SetValue(value, PropertyNames.Of(expression));
        }

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            object value;
            return propertyBag.TryGetValue(propertyName, out value) ? (T)value : default(T);
        }

        protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(GetValue<T>(propertyName), value))
                return false;
            propertyBag[propertyName] = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>Reads the member name out of a property or method lambda.</summary>
    internal static class PropertyNames
    {
        internal static string Of(LambdaExpression expression)
        {
            Expression body = expression.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            if (body is MemberExpression member)
                return member.Member.Name;
            if (body is MethodCallExpression call)
                return call.Method.Name;
            throw new ArgumentException("Expected a property or method expression.", nameof(expression));
        }
    }

    public abstract class ViewModelBase : BindableBase, ISupportServices, ISupportParentViewModel
    {
        static bool? isInDesignMode;
        IServiceContainer serviceContainer;
        object parentViewModel;

        /// <summary>Always false outside a designer.</summary>
        public static bool IsInDesignMode
        {
            // Unless it is set, this stays false even inside a designer, whereas DevExpress
            // detects the designer itself.
            get { return isInDesignMode ?? false; }
            set { isInDesignMode = value; }
        }

        protected ViewModelBase() { }

        protected IServiceContainer ServiceContainer
        {
            get { return serviceContainer ?? (serviceContainer = new ServiceContainer(this)); }
        }

        IServiceContainer ISupportServices.ServiceContainer => ServiceContainer;

        object ISupportParentViewModel.ParentViewModel
        {
            get { return parentViewModel; }
            set
            {
                if (parentViewModel == value)
                    return;
                parentViewModel = value;
                OnParentViewModelChanged(value);
            }
        }

        protected virtual void OnParentViewModelChanged(object parentViewModel) { }

        protected T GetService<T>() where T : class
        {
            return ServiceContainer.GetService<T>();
        }

        protected T GetService<T>(string key) where T : class
        {
            return ServiceContainer.GetService<T>(key);
        }

        protected T GetService<T>(ServiceSearchMode searchMode) where T : class
        {
            return ServiceContainer.GetService<T>(searchMode);
        }
    }
}
