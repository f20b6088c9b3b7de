using System;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A managed type that can be stored with a filter and found again in another comparison. It
    /// is kept by its comparable name (namespace, name, generic arguments and assembly, without
    /// version), which is resolved again in each comparison; the type itself is kept only for the
    /// comparison it came from.
    /// </summary>
    public sealed class PersistableType : IEquatable<PersistableType>
    {
        private const TypeNameOptions PersistedNameOptions = TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeAssembly
            | TypeNameOptions.ForComparison | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.IncludeInternalAssemblies;

        private readonly string typeName;
        private readonly ProfilerComparison comparison;
        private readonly ManagedType type;

        public PersistableType(ProfilerComparison comparison, ManagedType type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            this.comparison = comparison;
            this.type = type;
            this.typeName = type.TypeName.ToString(SyntaxLanguage.IL, PersistedNameOptions);
        }

        public PersistableType(string typeName)
        {
            this.typeName = typeName;
        }

        internal static PersistableType Create(ProfilerComparison comparison, ManagedType type)
        {
            return new PersistableType(comparison, type);
        }

        public string TypeName
        {
            get { return this.typeName; }
        }

        public bool IsPersistable
        {
            get { return !string.IsNullOrEmpty(this.typeName); }
        }

        /// <summary>
        /// The type in the given comparison, or null when the comparison has no such type.
        /// </summary>
        public ManagedType GetType(ProfilerComparison comparison)
        {
            if (this.type != null && comparison == this.comparison)
                return this.type;

            return comparison.TypeNameCache.GetMatchingType(this.typeName, false);
        }

        /// <summary>
        /// Instances of both types: the same type, or null when the types differ.
        /// </summary>
        public PersistableType CombineWith(PersistableType other)
        {
            return this.Equals(other) ? this : null;
        }

        public string ToString(SyntaxLanguage language, TypeNameOptions options)
        {
            if (this.type != null)
                return this.type.TypeName.ToString(language, options);

            return this.typeName;
        }

        public override string ToString()
        {
            return this.typeName;
        }

        public bool Equals(PersistableType other)
        {
            return other != null && string.Equals(this.typeName, other.typeName, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PersistableType);
        }

        public override int GetHashCode()
        {
            return this.typeName == null ? 0 : StringComparer.Ordinal.GetHashCode(this.typeName);
        }
    }
}
