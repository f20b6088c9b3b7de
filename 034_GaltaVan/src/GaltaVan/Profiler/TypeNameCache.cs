using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Finds the types of a profiled process by full name, e.g. to resolve a type stored by name
    /// (in a filter or setting) or a type of another snapshot. The name index is built on first use
    /// and again whenever the process has got new types.
    /// </summary>
    public sealed class TypeNameCache
    {
        private readonly ProfiledProcess process;

        private readonly object syncRoot = new object();

        private Dictionary<string, List<RuntimeType>> typesByName;

        private Dictionary<string, List<RuntimeType>> typesByNameIgnoreCase;

        private int indexedTypesCount = -1;

        internal TypeNameCache(ProfiledProcess process)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            this.process = process;
        }

        /// <summary>
        /// The runtime types (of all runtimes) with the given full name; empty when there is none.
        /// </summary>
        public RuntimeType[] GetTypes(string typeName, bool ignoreCase)
        {
            if (typeName == null)
                return new RuntimeType[0];

            List<RuntimeType> types;
            return this.GetIndex(ignoreCase).TryGetValue(typeName, out types) ? types.ToArray() : new RuntimeType[0];
        }

        /// <summary>
        /// The managed type with the given full name, or null when the process has no such type.
        /// </summary>
        public ManagedType GetMatchingType(string typeName, bool ignoreCase)
        {
            RuntimeType[] types = this.GetTypes(typeName, ignoreCase);
            return types.Length > 0 ? types[0].ManagedType : null;
        }

        /// <summary>
        /// The type of this process with the same full name as <paramref name="type"/> (which may
        /// belong to another process or snapshot), or null.
        /// </summary>
        public ManagedType GetMatchingType(ManagedType type, bool ignoreCase)
        {
            return type != null ? this.GetMatchingType(type.FullName, ignoreCase) : null;
        }

        /// <summary>
        /// The runtime types with the full name of <paramref name="type"/>, and, when
        /// <paramref name="includeSubTypes"/> is set, all types derived from them.
        /// </summary>
        public RuntimeType[] GetSubTypesInfo(Type type, bool ignoreCase, bool includeSubTypes)
        {
            RuntimeType[] types = this.GetTypes(type.FullName, ignoreCase);
            if (!includeSubTypes)
                return types;

            List<RuntimeType> result = new List<RuntimeType>(types);
            foreach (RuntimeType baseType in types)
                result.AddRange(this.process.GetSubClasses(baseType));
            return result.ToArray();
        }

        private Dictionary<string, List<RuntimeType>> GetIndex(bool ignoreCase)
        {
            lock (this.syncRoot)
            {
                RuntimeType[] runtimeTypes = this.process.GetRuntimeTypes();
                if (runtimeTypes.Length != this.indexedTypesCount)
                {
                    this.typesByName = new Dictionary<string, List<RuntimeType>>(StringComparer.Ordinal);
                    this.typesByNameIgnoreCase = new Dictionary<string, List<RuntimeType>>(StringComparer.OrdinalIgnoreCase);
                    foreach (RuntimeType runtimeType in runtimeTypes)
                    {
                        string name = runtimeType.FullName;
                        if (name == null)
                            continue;
                        Add(this.typesByName, name, runtimeType);
                        Add(this.typesByNameIgnoreCase, name, runtimeType);
                    }

                    this.indexedTypesCount = runtimeTypes.Length;
                }

                return ignoreCase ? this.typesByNameIgnoreCase : this.typesByName;
            }
        }

        private static void Add(Dictionary<string, List<RuntimeType>> index, string name, RuntimeType runtimeType)
        {
            List<RuntimeType> types;
            if (!index.TryGetValue(name, out types))
            {
                types = new List<RuntimeType>();
                index.Add(name, types);
            }

            types.Add(runtimeType);
        }
    }
}
