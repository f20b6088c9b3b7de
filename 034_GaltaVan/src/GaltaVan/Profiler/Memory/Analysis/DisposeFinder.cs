/*
 * Uses reflection to find the non-interface types that implement IDisposable and, for one such
 * type, the dispose-related methods it declares itself. FindDisposeMethods gathers a parameterless
 * Dispose, Dispose(bool), the method bound to IDisposable.Dispose, and any extra methods named as
 * strings in the Name(bool,int) form. It resolves those strings through FindMethod and GetType.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Scans for IDisposable information in .NET assemblies.
    /// </summary>
    internal static class DisposeFinder
    {
        /// <summary>
        /// Finds the potentially disposable types in a .NET assembly.
        /// </summary>
        /// <param name="assembly">The .NET assembly.</param>
        public static IList<Type> GetDisposableTypes(Assembly assembly)
        {
            List<Type> result = new List<Type>();
            foreach (Type type in assembly.GetTypes())
            {
                // Interfaces are skipped. Any class or struct whose full interface list contains
                // IDisposable, whether implemented directly or inherited, is returned, abstract
                // ones included.
                if (!type.IsInterface)
                {
                    Type disposeType = GetInterfaceDisposeType(type);

                    foreach (Type interfaceType in type.GetInterfaces())
                    {
                        if (interfaceType.Equals(typeof(IDisposable)))
                        {
                            result.Add(type);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        private static Type GetInterfaceDisposeType(Type type)
        {
            foreach (Type interfaceType in type.GetInterfaces())
            {
                if (interfaceType.Equals(typeof(IDisposable)))
                {
                    return interfaceType;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns only methods declared by type itself, in the order Dispose(), Dispose(bool),
        /// interface-bound method, then extra methods. A type without IDisposable gives an empty
        /// array.
        /// </summary>
        public static MethodInfo[] FindDisposeMethods(Type type, ICollection<string> additionalMethods, out bool unsafeCalledToSuppress)
        {
            unsafeCalledToSuppress = false;

            Type disposeType = GetInterfaceDisposeType(type);
            List<MethodInfo> result = new List<MethodInfo>();
            if (disposeType != null)
            {
                // Looking for a Dispose() method that might directly implement IDisposable.Dispose
                MethodInfo methodInfo = type.GetMethod("Dispose",
                                                       BindingFlags.Instance | BindingFlags.Public |
                                                           BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                // Instance methods of any visibility count, but only when declared on this type,
                // so a Dispose() inherited unchanged from a base is not reported.
                if (methodInfo != null && methodInfo.DeclaringType.Equals(type))
                {
                    result.Add(methodInfo);
                }

                // Looking for a Dispose(bool) method
                MethodInfo overridedMethodInfo = type.GetMethod("Dispose", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                       null, new Type[]{typeof(bool)}, null);
                if (overridedMethodInfo != null && overridedMethodInfo.DeclaringType.Equals(type))
                {
                    result.Add(overridedMethodInfo);
                }

                // Looking for explicitly implemented System.IDisposable.Dispose
                var dispInterfaceMap = type.GetInterfaceMap(disposeType);
                MethodInfo[] dispMethods = dispInterfaceMap.TargetMethods;
                if (dispMethods.Length == 1) // Should always be one, since IDisposable doesn't support method overloading
                {
                    MethodInfo interfaceDisposeMethod = dispMethods[0];
                    if (interfaceDisposeMethod.DeclaringType.Equals(type) && !interfaceDisposeMethod.Equals(methodInfo))
                    {
                        result.Add(interfaceDisposeMethod);
                    }
                }

                if (additionalMethods != null)
                {
                    // Process any additional methods
                    foreach (var additionalMethod in additionalMethods)
                    {
                        MethodInfo method = FindMethod(type, additionalMethod);
                        // A name resolving to a method already in the list is skipped and does not
                        // set the flag; each newly added method sets unsafeCalledToSuppress.
                        if (method != null && !result.Contains(method))
                        {
                            result.Add(method);
                            unsafeCalledToSuppress = true;
                        }
                    }
                }
            }
            
            return result.ToArray();
        }

        /// <summary>
        /// Parses Name(types) into the matching instance method declared on type, or null. Example:
        /// "Release(bool,int)" splits into "Release", "bool,int" and an empty tail, then Release is
        /// looked up with bool and int parameters; "Close" without parentheses gives one token and
        /// null.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string methodName)
        {
            MethodInfo methodInfo = null;
            
            string[] tokens = methodName.Split('(', ')');
            if (tokens.Length == 3)
            {
                // Last item should be an empty string
                string name = tokens[0];
                string parameterTypes = tokens[1];

                Type[] types;
                if (parameterTypes.Length > 0)
                {
                    var typeNames = parameterTypes.Split(',');
                    types = new Type[typeNames.Length];
                    for (int i = 0; i < types.Length; i++)
                    {
                        // One unresolvable parameter name abandons the lookup, so the result is
                        // null rather than a method with fewer parameters.
                        Type paramType = GetType(typeNames[i]);
                        if (paramType != null)
                        {
                            types[i] = paramType;
                        }
                        else
                        {
                            types = null;
                            break;
                        }
                    }
                }
                else
                {
                    types = Type.EmptyTypes;
                }

                if (types != null)
                {
                    methodInfo = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                   null, types, null);
                    // An inherited match is dropped, following the same declared-on-type rule as
                    // the standard Dispose methods.
                    if (methodInfo != null && methodInfo.DeclaringType != type)
                    {
                        methodInfo = null;
                    }
                }
            }

            return methodInfo;
        }

        /// <summary>
        /// Maps the two keywords GetMethodSignature emits; any other name goes to Type.GetType,
        /// which returns null for a type it cannot find.
        /// </summary>
        private static Type GetType(string typeName)
        {
            switch (typeName)
            {
                case "int":
                    return typeof(int);
                case "bool":
                    return typeof(bool);
                default:
                    return Type.GetType(typeName);
            }
        }

        /// <summary>
        /// Overload with no extra method names, so the flag stays false and is discarded.
        /// </summary>
        public static MethodInfo[] FindDisposeMethods(Type type)
        {
            return FindDisposeMethods(type, null, out bool unsafeCalledToSuppress);
        }
    }
}
