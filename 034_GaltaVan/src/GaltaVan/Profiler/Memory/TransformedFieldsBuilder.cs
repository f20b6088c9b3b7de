using System;
using System.Collections.Generic;
using System.Reflection;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Handed to <see cref="IFormattedFieldProvider.RegisterFieldTransforms"/>: registers the provider
    /// for the runtime types of the process that it formats, with the pseudo fields it shows for them,
    /// in the references filter.
    /// </summary>
    public class TransformedFieldsBuilder
    {
        private readonly ProfiledProcess process;
        private readonly ReferencesFilter referencesFilter;
        /// <summary>
        /// Set only while Register runs; registrations made outside it store a null provider.
        /// </summary>
        private IFormattedFieldProvider provider;
        private RuntimeType currentType;
        private Dictionary<string, TypeField> currentFields;

        public TransformedFieldsBuilder(ProfiledProcess process, ReferencesFilter referencesFilter)
        {
            this.process = process;
            this.referencesFilter = referencesFilter;
        }

        public ProfiledProcess Process
        {
            get { return this.process; }
        }

        /// <summary>
        /// Lets <paramref name="fieldProvider"/> register the types it formats.
        /// </summary>
        public void Register(IFormattedFieldProvider fieldProvider)
        {
            this.provider = fieldProvider;
            try
            {
                fieldProvider.RegisterFieldTransforms(this);
            }
            finally
            {
                // Cleared in finally so a throwing provider leaves no stale provider behind.
                this.provider = null;
            }
        }

        public IEnumerable<RuntimeType> GetRuntimeTypes(string typeName)
        {
            return FindRuntimeTypes(this.process, typeName);
        }

        public IEnumerable<RuntimeType> FindRuntimeTypes(string typeName)
        {
            // Same lookup as GetRuntimeTypes.
            return FindRuntimeTypes(this.process, typeName);
        }

        /// <summary>
        /// The type of the given name ("Namespace.Name, Assembly"), preferably in the runtime of the
        /// type being registered; null when the process has not loaded it.
        /// </summary>
        public RuntimeType ResolveTypeSafe(string typeName)
        {
            // Outside a Begin/End pair the runtime is null, so ResolveType prefers a type with a
            // null runtime, else the first match.
            return ResolveType(this.process, typeName, this.currentType?.Runtime);
        }

        public void RegisterFormattedFieldProvider(RuntimeType runtimeType)
        {
            // No pseudo fields go with this registration.
            this.referencesFilter.SetFormattedFieldProvider(runtimeType, new FormattedFieldProviderData(this.provider, null));
        }

        public void BeginRegisterFormattedFieldProvider(RuntimeType runtimeType)
        {
            // Must pair with EndRegisterFormattedFieldProvider; a second Begin replaces the type
            // and fields held without storing them.
            this.currentType = runtimeType;
            this.currentFields = new Dictionary<string, TypeField>();
        }

        public void EndRegisterFormattedFieldProvider()
        {
            // Called without Begin, this passes a null type and null fields.
            this.referencesFilter.SetFormattedFieldProvider(this.currentType, new FormattedFieldProviderData(this.provider, this.currentFields));
            this.currentType = null;
            this.currentFields = null;
        }

        /// <summary>
        /// A pseudo field of a reference type known only by name (not loaded as a runtime type); its
        /// value is shown as the object it holds (e.g. the method of a delegate).
        /// </summary>
        public void RegisterPseudoField(TypeName fieldType, string name)
        {
            // The field is stored as a class with no runtime type.
            this.AddPseudoField(name, CorElementType.Class, null);
        }

        public void RegisterPseudoField<T>(string name)
        {
            CorElementType elementType = GetElementType(typeof(T));
            // Needs a Begin first: the primitive type is taken from the current type's runtime.
            this.AddPseudoField(name, elementType, this.currentType.Runtime.GetPrimitiveType(elementType));
        }

        public void RegisterPseudoField(string typeName, string name)
        {
            RuntimeType fieldType = this.ResolveTypeSafe(typeName);
            // An unresolved type name gives a value type field with no runtime type.
            this.AddPseudoField(name, fieldType != null ? fieldType.CorElementType : CorElementType.ValueType, fieldType);
        }

        private void AddPseudoField(string name, CorElementType elementType, RuntimeType fieldType)
        {
            // A name already registered for this type is replaced.
            this.currentFields[name] = new TypeField(0, this.currentType, name, FieldAttributes.Public, 0, elementType, fieldType, true, false);
        }

        private static CorElementType GetElementType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return CorElementType.BOOLEAN;
                case TypeCode.Char: return CorElementType.CHAR;
                case TypeCode.SByte: return CorElementType.I1;
                case TypeCode.Byte: return CorElementType.U1;
                case TypeCode.Int16: return CorElementType.I2;
                case TypeCode.UInt16: return CorElementType.U2;
                case TypeCode.Int32: return CorElementType.I4;
                case TypeCode.UInt32: return CorElementType.U4;
                case TypeCode.Int64: return CorElementType.I8;
                case TypeCode.UInt64: return CorElementType.U8;
                case TypeCode.Single: return CorElementType.R4;
                case TypeCode.Double: return CorElementType.R8;
                case TypeCode.String: return CorElementType.STRING;
                // Object, Decimal, DateTime and every other type map to Class.
                default: return CorElementType.Class;
            }
        }

        internal static RuntimeType[] FindRuntimeTypes(ProfiledProcess process, string typeName)
        {
            // "System.String, mscorlib" gives full name "System.String" and assembly "mscorlib";
            // text after a second comma is ignored.
            string[] parts = typeName.Split(',');
            string fullName = parts[0].Trim();
            string assemblyName = parts.Length > 1 ? parts[1].Trim() : null;
            return process.GetRuntimeTypes(t => string.Equals(t.ManagedType.FullName, fullName, StringComparison.Ordinal)
                && (assemblyName == null || (t.Assembly != null && (assemblyName == "mscorlib" ? t.Assembly.IsMsCorLib
                    : string.Equals(t.Assembly.AssemblyName?.Name, assemblyName, StringComparison.OrdinalIgnoreCase)))));
        }

        internal static RuntimeType ResolveType(ProfiledProcess process, string typeName, Profiler.Runtime.ManagedRuntime runtime)
        {
            RuntimeType[] types = FindRuntimeTypes(process, typeName);
            foreach (RuntimeType type in types)
            {
                // A type of the given runtime wins; otherwise the first found; null when none is
                // found.
                if (type.Runtime == runtime)
                    return type;
            }
            return types.Length > 0 ? types[0] : null;
        }
    }
}
