// Stand-in for DevExpress MVVM UI: the view locator, which finds a view type by name in the given assemblies and creates the view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    public interface IViewLocator
    {
        object ResolveView(string name);
        Type ResolveViewType(string name);
    }

    public class ViewLocator : IViewLocator
    {
        static IViewLocator defaultLocator;
        readonly IEnumerable<Assembly> assemblies;

        public static IViewLocator Default
        {
            get { return defaultLocator ?? (defaultLocator = new ViewLocator(Application.Current)); }
            set { defaultLocator = value; }
        }

        public ViewLocator(params Assembly[] assemblies) : this((IEnumerable<Assembly>)assemblies) { }

        public ViewLocator(IEnumerable<Assembly> assemblies)
        {
            // Distinct: the program's views and windows are built into one assembly here, which a start may name twice.
            this.assemblies = (assemblies ?? Enumerable.Empty<Assembly>()).Distinct().ToArray();
        }

        public ViewLocator(Application application)
            : this(application != null ? new[] { application.GetType().Assembly } : AppDomain.CurrentDomain.GetAssemblies())
        {
        }

        /// <summary>The public types of the assemblies, searched by full name or short name.</summary>
        protected IEnumerable<Type> GetTypes()
        {
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                    yield return type;
            }
        }

        public virtual Type ResolveViewType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return GetTypes().FirstOrDefault(t => t.FullName == name) ?? GetTypes().FirstOrDefault(t => t.Name == name);
        }

        public virtual object ResolveView(string name)
        {
            Type type = ResolveViewType(name);
            if (type == null)
                throw new InvalidOperationException("View not found: " + name);
            return Activator.CreateInstance(type);
        }
    }
}
