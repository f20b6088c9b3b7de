// Stand-in for DevExpress MVVM: ViewModelSource builds, with Reflection.Emit, a runtime subclass of a POCO view model whose
// virtual auto-properties notify, whose virtual service properties find registered services and whose public methods get commands.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm.POCO
{
    /// <summary>Implemented by every generated view model type.</summary>
    public interface IPOCOViewModel
    {
        void RaisePropertyChanged(string propertyName);
    }

    public static class ViewModelSource
    {
        static readonly ConcurrentDictionary<Type, Type> proxies = new ConcurrentDictionary<Type, Type>();
        static readonly Lazy<ModuleBuilder> module = new Lazy<ModuleBuilder>(() =>
            AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DevExpress.Mvvm.POCO.Proxies"), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("DevExpress.Mvvm.POCO.Proxies"));

        /// <summary>Creates the view model through its parameterless constructor (which may be protected).</summary>
        public static T Create<T>() where T : class
        {
            return (T)Activator.CreateInstance(GetPOCOType(typeof(T)));
        }

        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            return Factory(constructorExpression)();
        }

        public static Func<T> Factory<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            return Compile<Func<T>>(constructorExpression);
        }

        public static Func<T1, T> Factory<T1, T>(Expression<Func<T1, T>> constructorExpression) where T : class
        {
            return Compile<Func<T1, T>>(constructorExpression);
        }

        public static Func<T1, T2, T> Factory<T1, T2, T>(Expression<Func<T1, T2, T>> constructorExpression) where T : class
        {
            return Compile<Func<T1, T2, T>>(constructorExpression);
        }

        public static Func<T1, T2, T3, T> Factory<T1, T2, T3, T>(Expression<Func<T1, T2, T3, T>> constructorExpression) where T : class
        {
            return Compile<Func<T1, T2, T3, T>>(constructorExpression);
        }

        public static Func<T1, T2, T3, T4, T> Factory<T1, T2, T3, T4, T>(Expression<Func<T1, T2, T3, T4, T>> constructorExpression) where T : class
        {
            return Compile<Func<T1, T2, T3, T4, T>>(constructorExpression);
        }

        /// <summary>
        /// Rewrites "new T(args)" (with an optional member-init list) into "new Proxy(args)" and compiles it.
        /// </summary>
        static TDelegate Compile<TDelegate>(LambdaExpression lambda)
        {
            Expression body = lambda.Body;
            MemberInitExpression init = body as MemberInitExpression;
            NewExpression newExpression = init != null ? init.NewExpression : body as NewExpression;
            if (newExpression == null)
                throw new ArgumentException("The expression must be a constructor call.", nameof(lambda));
            Type proxy = GetPOCOType(newExpression.Type);
            Type[] parameterTypes = newExpression.Constructor.GetParameters().Select(p => p.ParameterType).ToArray();
            ConstructorInfo ctor = proxy.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameterTypes, null);
            Expression created = Expression.New(ctor, newExpression.Arguments);
            if (init != null)
                created = Expression.MemberInit((NewExpression)created, init.Bindings);
            created = Expression.Convert(created, lambda.ReturnType);
            return Expression.Lambda<TDelegate>(created, lambda.Parameters).Compile();
        }

        public static Type GetPOCOType(Type type)
        {
            return proxies.GetOrAdd(type, BuildProxy);
        }

        static Type BuildProxy(Type baseType)
        {
            if (baseType.IsSealed || !baseType.IsClass)
                throw new ArgumentException("A POCO view model type must be a non-sealed class: " + baseType, nameof(baseType));
            lock (module)
            {
                TypeBuilder tb = module.Value.DefineType(baseType.FullName + "_" + Guid.NewGuid().ToString("N"),
                    TypeAttributes.Public | TypeAttributes.Class, baseType);
                var info = PocoTypeInfo.For(baseType);
                foreach (ConstructorInfo baseCtor in baseType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (baseCtor.IsPrivate || baseCtor.IsAssembly && !baseCtor.IsFamilyOrAssembly)
                        continue;
                    Type[] ps = baseCtor.GetParameters().Select(p => p.ParameterType).ToArray();
                    ConstructorBuilder cb = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ps);
                    ILGenerator il = cb.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    for (int i = 0; i < ps.Length; i++)
                        il.Emit(OpCodes.Ldarg, i + 1);
                    il.Emit(OpCodes.Call, baseCtor);
                    il.Emit(OpCodes.Ret);
                }
                foreach (PropertyInfo p in info.BindableProperties)
                    OverrideSetter(tb, p);
                foreach (PropertyInfo p in info.ServiceProperties)
                    OverrideServiceGetter(tb, p);
                foreach (MethodInfo m in info.CommandMethods)
                    DefineCommandProperty(tb, m);
                ImplementInterfaces(tb, baseType, info);
                return tb.CreateType();
            }
        }

        const MethodAttributes OverrideAttributes = MethodAttributes.Virtual | MethodAttributes.HideBySig;

        static MethodAttributes Visibility(MethodInfo m)
        {
            return m.Attributes & MethodAttributes.MemberAccessMask;
        }

        static void OverrideSetter(TypeBuilder tb, PropertyInfo p)
        {
            MethodInfo getter = p.GetGetMethod(true), setter = p.GetSetMethod(true);
            MethodBuilder mb = tb.DefineMethod(setter.Name, OverrideAttributes | MethodAttributes.SpecialName | Visibility(setter),
                typeof(void), new[] { p.PropertyType });
            ILGenerator il = mb.GetILGenerator();
            LocalBuilder old = il.DeclareLocal(p.PropertyType);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, getter);
            il.Emit(OpCodes.Stloc, old);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, setter);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldloc, old);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, p.Name);
            il.Emit(OpCodes.Call, typeof(PocoRuntime).GetMethod(nameof(PocoRuntime.PropertySet)).MakeGenericMethod(p.PropertyType));
            il.Emit(OpCodes.Ret);
            tb.DefineMethodOverride(mb, setter);
        }

        static void OverrideServiceGetter(TypeBuilder tb, PropertyInfo p)
        {
            MethodInfo getter = p.GetGetMethod(true);
            var attribute = p.GetCustomAttribute<ServicePropertyAttribute>(true);
            MethodBuilder mb = tb.DefineMethod(getter.Name, OverrideAttributes | MethodAttributes.SpecialName | Visibility(getter),
                p.PropertyType, Type.EmptyTypes);
            ILGenerator il = mb.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldtoken, p.PropertyType);
            il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            if (attribute?.Key != null)
                il.Emit(OpCodes.Ldstr, attribute.Key);
            else
                il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldc_I4, (int)(attribute?.SearchMode ?? ServiceSearchMode.PreferLocal));
            il.Emit(OpCodes.Call, typeof(PocoRuntime).GetMethod(nameof(PocoRuntime.GetService)));
            il.Emit(OpCodes.Castclass, p.PropertyType);
            il.Emit(OpCodes.Ret);
            tb.DefineMethodOverride(mb, getter);
        }

        static void DefineCommandProperty(TypeBuilder tb, MethodInfo m)
        {
            string name = PocoTypeInfo.CommandName(m);
            PropertyBuilder pb = tb.DefineProperty(name, PropertyAttributes.None, typeof(System.Windows.Input.ICommand), Type.EmptyTypes);
            MethodBuilder getter = tb.DefineMethod("get_" + name, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                typeof(System.Windows.Input.ICommand), Type.EmptyTypes);
            ILGenerator il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, m.Name);
            il.Emit(OpCodes.Call, typeof(PocoRuntime).GetMethod(nameof(PocoRuntime.GetCommand)));
            il.Emit(OpCodes.Ret);
            pb.SetGetMethod(getter);
        }

        static void ImplementInterfaces(TypeBuilder tb, Type baseType, PocoTypeInfo info)
        {
            tb.AddInterfaceImplementation(typeof(IPOCOViewModel));
            Forward(tb, typeof(IPOCOViewModel).GetMethod(nameof(IPOCOViewModel.RaisePropertyChanged)), nameof(PocoRuntime.Raise));
            if (!typeof(INotifyPropertyChanged).IsAssignableFrom(baseType))
            {
                tb.AddInterfaceImplementation(typeof(INotifyPropertyChanged));
                EventInfo e = typeof(INotifyPropertyChanged).GetEvent(nameof(INotifyPropertyChanged.PropertyChanged));
                EventBuilder eb = tb.DefineEvent(typeof(INotifyPropertyChanged).FullName + "." + e.Name, EventAttributes.None, typeof(PropertyChangedEventHandler));
                eb.SetAddOnMethod(Forward(tb, e.GetAddMethod(), nameof(PocoRuntime.AddHandler)));
                eb.SetRemoveOnMethod(Forward(tb, e.GetRemoveMethod(), nameof(PocoRuntime.RemoveHandler)));
            }
            if (!typeof(ISupportServices).IsAssignableFrom(baseType))
            {
                tb.AddInterfaceImplementation(typeof(ISupportServices));
                PropertyInfo p = typeof(ISupportServices).GetProperty(nameof(ISupportServices.ServiceContainer));
                PropertyBuilder pb = tb.DefineProperty(typeof(ISupportServices).FullName + "." + p.Name, PropertyAttributes.None, p.PropertyType, Type.EmptyTypes);
                pb.SetGetMethod(Forward(tb, p.GetGetMethod(), nameof(PocoRuntime.GetServiceContainer)));
            }
            if (!typeof(ISupportParentViewModel).IsAssignableFrom(baseType))
            {
                tb.AddInterfaceImplementation(typeof(ISupportParentViewModel));
                PropertyInfo p = typeof(ISupportParentViewModel).GetProperty(nameof(ISupportParentViewModel.ParentViewModel));
                PropertyBuilder pb = tb.DefineProperty(typeof(ISupportParentViewModel).FullName + "." + p.Name, PropertyAttributes.None, p.PropertyType, Type.EmptyTypes);
                pb.SetGetMethod(Forward(tb, p.GetGetMethod(), nameof(PocoRuntime.GetParentViewModel)));
                pb.SetSetMethod(Forward(tb, p.GetSetMethod(), nameof(PocoRuntime.SetParentViewModel)));
            }
            if (info.ImplementIDataErrorInfo && !typeof(IDataErrorInfo).IsAssignableFrom(baseType))
            {
                tb.AddInterfaceImplementation(typeof(IDataErrorInfo));
                foreach (PropertyInfo p in typeof(IDataErrorInfo).GetProperties())
                {
                    PropertyBuilder pb = tb.DefineProperty(typeof(IDataErrorInfo).FullName + "." + p.Name, PropertyAttributes.None, p.PropertyType,
                        p.GetIndexParameters().Select(x => x.ParameterType).ToArray());
                    pb.SetGetMethod(Forward(tb, p.GetGetMethod(), p.Name == "Error" ? nameof(PocoRuntime.GetError) : nameof(PocoRuntime.GetPropertyError)));
                }
            }
        }

        /// <summary>Implements an interface method privately by calling PocoRuntime.runtimeMethod(this, args...).</summary>
        static MethodBuilder Forward(TypeBuilder tb, MethodInfo interfaceMethod, string runtimeMethod)
        {
            Type[] ps = interfaceMethod.GetParameters().Select(p => p.ParameterType).ToArray();
            MethodBuilder mb = tb.DefineMethod(interfaceMethod.DeclaringType.FullName + "." + interfaceMethod.Name,
                MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName,
                interfaceMethod.ReturnType, ps);
            ILGenerator il = mb.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            for (int i = 0; i < ps.Length; i++)
                il.Emit(OpCodes.Ldarg, i + 1);
            il.Emit(OpCodes.Call, typeof(PocoRuntime).GetMethod(runtimeMethod));
            il.Emit(OpCodes.Ret);
            tb.DefineMethodOverride(mb, interfaceMethod);
            return mb;
        }
    }
}
