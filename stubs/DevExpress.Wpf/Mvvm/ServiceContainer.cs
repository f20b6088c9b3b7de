// Stand-in for DevExpress MVVM: the service container through which view models find the services that a view registered (no WPF types).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Mvvm
{
    public enum ServiceSearchMode { PreferLocal, LocalOnly, PreferParents }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface IServiceContainer
    {
        object GetService(Type type, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal);
        object GetService(Type type, string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal);
        T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
        T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
        void RegisterService(object service, bool yieldToParent = false);
        void RegisterService(string key, object service, bool yieldToParent = false);
        void UnregisterService(object service);
    }

    /// <summary>
    /// Services registered under an optional key. A lookup searches this container and the one of
    /// the owner's parent view model, in the order the search mode asks for.
    /// </summary>
    public class ServiceContainer : IServiceContainer
    {
        sealed class Entry
        {
            public string Key;
            public object Service;
            public bool YieldToParent;
        }

        readonly object owner;
        readonly List<Entry> entries = new List<Entry>();

        public ServiceContainer(object owner)
        {
            this.owner = owner;
        }

        IServiceContainer ParentContainer
        {
            get
            {
                var parent = (owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
                if (parent == null || ReferenceEquals(parent, owner))
                    return null;
                return parent.ServiceContainer;
            }
        }

        public void RegisterService(object service, bool yieldToParent = false)
        {
            RegisterService(null, service, yieldToParent);
        }

        public void RegisterService(string key, object service, bool yieldToParent = false)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            entries.RemoveAll(e => ReferenceEquals(e.Service, service) || (key != null && e.Key == key));
            entries.Add(new Entry { Key = key, Service = service, YieldToParent = yieldToParent });
        }

        public void UnregisterService(object service)
        {
            entries.RemoveAll(e => ReferenceEquals(e.Service, service));
        }

        public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            return (T)GetService(typeof(T), searchMode);
        }

        public T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            return (T)GetService(typeof(T), key, searchMode);
        }

        public object GetService(Type type, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal)
        {
            return GetService(type, null, searchMode);
        }

        public object GetService(Type type, string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal)
        {
            Func<Entry, bool> match = e => type.IsInstanceOfType(e.Service) && (key == null || e.Key == key);
            Entry local = entries.LastOrDefault(e => match(e) && !e.YieldToParent) ?? entries.LastOrDefault(match);
            if (searchMode == ServiceSearchMode.LocalOnly)
                return local?.Service;
            IServiceContainer parent = ParentContainer;
            object fromParent = null;
            if (parent != null && (searchMode == ServiceSearchMode.PreferParents || local == null || local.YieldToParent))
                fromParent = parent.GetService(type, key, searchMode);
            if (fromParent != null)
                return fromParent;
            return local?.Service;
        }
    }

    public static class ViewModelExtensions
    {
        public static void SetParentViewModel(this object viewModel, object parentViewModel)
        {
            ((ISupportParentViewModel)viewModel).ParentViewModel = parentViewModel;
        }
    }
}
