// Stand-in for DevExpress MVVM: what the generated POCO view model types call at run time (notification, services, commands, validation).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm.POCO
{
    /// <summary>Which members of a POCO type the generated subclass overrides or adds.</summary>
    internal sealed class PocoTypeInfo
    {
        static readonly Dictionary<Type, PocoTypeInfo> cache = new Dictionary<Type, PocoTypeInfo>();

        public PropertyInfo[] BindableProperties;
        public PropertyInfo[] ServiceProperties;
        public MethodInfo[] CommandMethods;
        public bool ImplementIDataErrorInfo;
        public readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();

        public static PocoTypeInfo For(Type type)
        {
            lock (cache)
            {
                PocoTypeInfo info;
                if (!cache.TryGetValue(type, out info))
                    cache[type] = info = new PocoTypeInfo(type);
                return info;
            }
        }

        static bool Overridable(MethodInfo m)
        {
            return m != null && m.IsVirtual && !m.IsFinal && (m.IsPublic || m.IsFamily || m.IsFamilyOrAssembly);
        }

        PocoTypeInfo(Type type)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo[] properties = type.GetProperties(all).Where(p => p.GetIndexParameters().Length == 0).ToArray();
            // BindableProperty attributes are not read here, so [BindableProperty(false)] does not
            // opt a property out of notification, unlike DevExpress.
            BindableProperties = properties.Where(p =>
            {
                MethodInfo get = p.GetGetMethod(true), set = p.GetSetMethod(true);
                return Overridable(get) && Overridable(set) && get.IsDefined(typeof(CompilerGeneratedAttribute), false);
            }).ToArray();
            ServiceProperties = properties.Where(p =>
            {
                MethodInfo get = p.GetGetMethod(true), set = p.GetSetMethod(true);
                if (!Overridable(get) || !p.PropertyType.IsInterface || set != null && !set.IsPrivate)
                    return false;
                return p.IsDefined(typeof(ServicePropertyAttribute), true) || p.Name.EndsWith("Service", StringComparison.Ordinal)
                    || p.PropertyType.Name.EndsWith("Service", StringComparison.Ordinal);
            }).ToArray();
            var names = new HashSet<string>(type.GetMembers(all).Select(m => m.Name));
            // Command attributes are not read here, so [Command(false)] does not stop a public
            // method from getting a command, unlike DevExpress.
            CommandMethods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition && m.DeclaringType != typeof(object)
                    && m.DeclaringType.Assembly != typeof(PocoTypeInfo).Assembly
                    && (m.ReturnType == typeof(void) || m.ReturnType == typeof(Task)) && m.GetParameters().Length <= 1
                    && !m.GetParameters().Any(p => p.ParameterType.IsByRef)
                    && !names.Contains(CommandName(m)))
                .GroupBy(CommandName).Where(g => g.Count() == 1).Select(g => g.First()).ToArray();
            foreach (MethodInfo m in type.GetMethods(all))
                if (!Methods.ContainsKey(m.Name))
                    Methods[m.Name] = m;
            ImplementIDataErrorInfo = type.GetCustomAttribute<POCOViewModelAttribute>(true)?.ImplementIDataErrorInfo == true;
        }

        public static string CommandName(MethodInfo m)
        {
            string name = m.Name.EndsWith("Async", StringComparison.Ordinal) && m.ReturnType == typeof(Task) ? m.Name.Substring(0, m.Name.Length - 5) : m.Name;
            return name + "Command";
        }

        public MethodInfo Find(string name)
        {
            MethodInfo m;
            return Methods.TryGetValue(name, out m) ? m : null;
        }
    }

    /// <summary>Per-instance state of a generated view model, and the calls its emitted members make.</summary>
    public static class PocoRuntime
    {
        sealed class State
        {
            public PropertyChangedEventHandler PropertyChanged;
            public IServiceContainer Services;
            public object ParentViewModel;
            public readonly Dictionary<string, ICommand> Commands = new Dictionary<string, ICommand>();
        }

        static readonly ConditionalWeakTable<object, State> states = new ConditionalWeakTable<object, State>();

        static State StateOf(object vm)
        {
            return states.GetValue(vm, _ => new State());
        }

        static PocoTypeInfo InfoOf(object vm)
        {
            Type t = vm.GetType();
            return PocoTypeInfo.For(t.Assembly.IsDynamic ? t.BaseType : t);
        }

        /// <summary>After a generated setter: calls OnXChanged and notifies, when the value changed.</summary>
        public static void PropertySet<T>(object vm, T oldValue, T newValue, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
                return;
            // Only OnXChanged is looked up. DevExpress also calls an OnXChanging method before the
            // new value is stored, which this stub never does.
            MethodInfo changed = InfoOf(vm).Find("On" + propertyName + "Changed");
            if (changed != null && changed.ReturnType == typeof(void))
            {
                ParameterInfo[] ps = changed.GetParameters();
                if (ps.Length == 0)
                    changed.Invoke(vm, null);
                else if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(T)))
                    changed.Invoke(vm, new object[] { oldValue });
            }
            Raise(vm, propertyName);
        }

        public static void Raise(object vm, string propertyName)
        {
            if (vm is BindableBase bindable)
            {
                bindable.RaisePropertyChangedCore(propertyName);
                return;
            }
            State state = StateOf(vm);
            if (state.PropertyChanged != null || !(vm is INotifyPropertyChanged) || vm.GetType().GetInterfaceMap(typeof(INotifyPropertyChanged)).TargetMethods[0].DeclaringType.Assembly.IsDynamic)
            {
                state.PropertyChanged?.Invoke(vm, new PropertyChangedEventArgs(propertyName));
                return;
            }
            // The POCO class notifies by itself: use its own raise method, else its event's delegate.
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = vm.GetType(); t != null; t = t.BaseType)
            {
                foreach (string name in new[] { "RaisePropertyChanged", "OnPropertyChanged", "NotifyPropertyChanged" })
                {
                    MethodInfo m = t.GetMethod(name, all | BindingFlags.DeclaredOnly, null, new[] { typeof(string) }, null);
                    if (m != null)
                    {
                        m.Invoke(vm, new object[] { propertyName });
                        return;
                    }
                }
                FieldInfo f = t.GetField(nameof(INotifyPropertyChanged.PropertyChanged), all | BindingFlags.DeclaredOnly);
                if (f != null && typeof(PropertyChangedEventHandler).IsAssignableFrom(f.FieldType))
                {
                    ((PropertyChangedEventHandler)f.GetValue(vm))?.Invoke(vm, new PropertyChangedEventArgs(propertyName));
                    return;
                }
            }
        }

        public static void AddHandler(object vm, PropertyChangedEventHandler handler)
        {
            State s = StateOf(vm);
            s.PropertyChanged += handler;
        }

        public static void RemoveHandler(object vm, PropertyChangedEventHandler handler)
        {
            State s = StateOf(vm);
            s.PropertyChanged -= handler;
        }

        public static IServiceContainer GetServiceContainer(object vm)
        {
            State s = StateOf(vm);
            return s.Services ?? (s.Services = new ServiceContainer(vm));
        }

        public static object GetParentViewModel(object vm)
        {
            return StateOf(vm).ParentViewModel;
        }

        public static void SetParentViewModel(object vm, object parent)
        {
            StateOf(vm).ParentViewModel = parent;
        }

        public static object GetService(object vm, Type serviceType, string key, int searchMode)
        {
            IServiceContainer container = vm is ISupportServices s ? s.ServiceContainer : GetServiceContainer(vm);
            return container.GetService(serviceType, key, (ServiceSearchMode)searchMode);
        }

        /// <summary>The command of a public method: runs it, and asks CanX (when present) for CanExecute.</summary>
        public static ICommand GetCommand(object vm, string methodName)
        {
            State s = StateOf(vm);
            lock (s.Commands)
            {
                ICommand command;
                if (!s.Commands.TryGetValue(methodName, out command))
                    s.Commands[methodName] = command = CreateCommand(vm, methodName);
                return command;
            }
        }

        static ICommand CreateCommand(object vm, string methodName)
        {
            PocoTypeInfo info = InfoOf(vm);
            MethodInfo method = info.CommandMethods.First(m => m.Name == methodName);
            string baseName = PocoTypeInfo.CommandName(method);
            MethodInfo can = info.Find("Can" + baseName.Substring(0, baseName.Length - "Command".Length));
            if (can != null && (can.ReturnType != typeof(bool) || can.GetParameters().Length != method.GetParameters().Length))
                can = null;
            Type parameterType = method.GetParameters().Select(p => p.ParameterType).FirstOrDefault();
            Func<object, object[]> args = p => parameterType == null ? null : new[] { p };
            Func<object, bool> canExecute = can == null ? null : new Func<object, bool>(p => (bool)Invoke(can, vm, args(p)));
            if (method.ReturnType == typeof(Task))
                return new AsyncCommand<object>(p => (Task)Invoke(method, vm, args(p)), canExecute);
            return new DelegateCommand<object>(p => Invoke(method, vm, args(p)), canExecute);
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static void RaiseCanExecuteChanged(object vm, string methodName)
        {
            (GetCommand(vm, methodName) as IDelegateCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>IDataErrorInfo from the validation attributes of the view model's properties.</summary>
        public static string GetPropertyError(object vm, string propertyName)
        {
            PropertyInfo p = vm.GetType().GetProperty(propertyName);
            if (p == null)
                return string.Empty;
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(p.GetValue(vm), new ValidationContext(vm) { MemberName = propertyName }, results);
            return string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage));
        }

        public static string GetError(object vm)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(vm, new ValidationContext(vm), results, true);
            return string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage));
        }
    }
}
