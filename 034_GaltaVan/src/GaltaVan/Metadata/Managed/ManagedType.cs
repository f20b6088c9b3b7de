using System;
using System.Collections.Generic;
using System.IO;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A managed type as read from the profiled runtime's metadata: its id, name and namespace,
    /// element type and the special kinds (delegate, disposable, GC handle pseudo type, ...) it belongs to.
    /// </summary>
    public class ManagedType
    {
        private ManagedTypeId id;
        private string typeNamespace;
        private string name;
        private bool isPublic;
        private CorElementType corElementType;
        private bool isResolved;
        private TypeName typeName;
        private readonly List<RuntimeType> runtimeTypes = new List<RuntimeType>();

        protected ManagedType()
        {
        }

        /// <summary>
        /// A type known only by its id, its metadata not read (yet).
        /// </summary>
        internal ManagedType(ManagedTypeId id)
            : this(id, string.Empty, string.Empty, false, CorElementType.CLASS, false)
        {
        }

        protected ManagedType(ManagedTypeId id, string typeNamespace, string name, bool isPublic, CorElementType elementType, bool isResolved)
        {
            Initialize(id, typeNamespace, name, isPublic, elementType, isResolved);
        }

        protected void Initialize(ManagedTypeId id, string typeNamespace, string name, bool isPublic, CorElementType elementType, bool isResolved)
        {
            this.id = id;
            this.typeNamespace = typeNamespace ?? string.Empty;
            this.name = name ?? string.Empty;
            this.isPublic = isPublic;
            this.corElementType = elementType;
            this.isResolved = isResolved;
            this.typeName = null;
        }

        public ManagedTypeId Id
        {
            get { return id; }
        }

        /// <summary>False for a type known only by its id, whose metadata is not read yet.</summary>
        internal bool IsResolved => this.isResolved;

        internal bool IsPublic => this.isPublic;

        public string Name
        {
            get { return name; }
        }

        public string Namespace
        {
            get { return typeNamespace; }
        }

        /// <summary>
        /// The declaring (outer) type of a nested type, else null.
        /// </summary>
        public ManagedType DeclaringType { get; internal set; }

        public ManagedAssembly Assembly { get; internal set; }

        /// <summary>
        /// The module that declares the type; null while unknown.
        /// </summary>
        public ManagedModule Module { get; internal set; }

        public CorElementType CorElementType
        {
            get { return corElementType; }
        }

        /// <summary>
        /// The kind (low bits) and flags of this type; see <see cref="SpecialType"/>.
        /// </summary>
        internal SpecialType SpecialType { get; set; }

        public TypeName TypeName
        {
            get
            {
                if (typeName == null)
                {
                    typeName = new TypeName(Assembly?.AssemblyName, DeclaringType?.TypeName, DeclaringType != null ? string.Empty : typeNamespace,
                                            name, corElementType, null, true);
                }
                return typeName;
            }
        }

        /// <summary>
        /// Name with its declaring types, e.g. "Outer.Inner", without the namespace.
        /// </summary>
        public string NestedName
        {
            get { return TypeName.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNestedName | TypeNameOptions.IncludeGenericArguments); }
        }

        public string FullName
        {
            get { return TypeName.ToString(SyntaxLanguage.Reflection, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments); }
        }

        public string GetFullName(SyntaxLanguage language)
        {
            return TypeName.ToString(language, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments);
        }

        /// <summary>
        /// The full name, with the language's built-in names (int, string, ...) for the primitive types.
        /// </summary>
        public string GetBuiltInTypeName(SyntaxLanguage language)
        {
            return TypeName.ToString(language, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInTypeNames);
        }

        /// <summary>
        /// The runtime types (e.g. the constructed generics) loaded from this type.
        /// </summary>
        public RuntimeType[] RuntimeTypes
        {
            get { return runtimeTypes.ToArray(); }
        }

        internal void AddRuntimeType(RuntimeType runtimeType)
        {
            runtimeTypes.Add(runtimeType);
        }

        public virtual bool IsGenericParameter
        {
            get { return false; }
        }

        public bool ContainsGenericParameters
        {
            get { return IsGenericParameter || name.IndexOf('`') >= 0 && TypeName.GenericArguments.Count == 0; }
        }

        public bool IsArray
        {
            get { return corElementType == CorElementType.SZARRAY || corElementType == CorElementType.ARRAY; }
        }

        public bool HasElementType
        {
            get { return IsArray || corElementType == CorElementType.PTR || corElementType == CorElementType.BYREF; }
        }

        public bool IsValueType
        {
            get { return corElementType == CorElementType.VALUETYPE || IsElementTypePrimitive(corElementType); }
        }

        public bool IsPrimitive
        {
            get { return IsElementTypePrimitive(corElementType); }
        }

        public bool IsNumeric
        {
            get { return IsElementTypeNumeric(corElementType); }
        }

        public bool IsInterface { get; internal set; }

        /// <summary>
        /// Public, and declared (if nested) in types that are all externally visible as well.
        /// </summary>
        public bool IsExternallyVisible
        {
            get { return isPublic && (DeclaringType == null || DeclaringType.IsExternallyVisible); }
        }

        private SpecialType Kind
        {
            get { return SpecialType & SpecialType.TypeMask; }
        }

        public bool IsGCHandlePseudoType
        {
            get { return Kind == SpecialType.GCHandlePseudoType; }
        }

        public bool IsDelegate
        {
            get { return Kind == SpecialType.Delegate || (SpecialType & SpecialType.IsDelegate) != 0; }
        }

        public bool IsDisposable
        {
            get { return Kind == SpecialType.IDisposable || (SpecialType & SpecialType.Disposable) != 0; }
        }

        public bool HasFinalizer
        {
            get { return (SpecialType & SpecialType.HasFinalizer) != 0; }
        }

        public bool IsCompilerGenerated
        {
            get { return (SpecialType & SpecialType.CompilerGenerated) != 0; }
        }

        /// <summary>
        /// A compiler-generated class holding the captured variables of a lambda or anonymous method.
        /// </summary>
        public bool IsClosure()
        {
            return IsCompilerGenerated && corElementType != CorElementType.VALUETYPE
                && (name.Contains("DisplayClass") || name.Contains("AnonStorey"));
        }

        public static bool IsElementTypePrimitive(CorElementType elementType)
        {
            return (elementType >= CorElementType.BOOLEAN && elementType <= CorElementType.R8)
                || elementType == CorElementType.I || elementType == CorElementType.U;
        }

        public static bool IsElementTypeNumeric(CorElementType elementType)
        {
            return (elementType >= CorElementType.I1 && elementType <= CorElementType.R8)
                || elementType == CorElementType.I || elementType == CorElementType.U;
        }

        /// <summary>
        /// Element types stored as object references (classes, strings, arrays, boxed generic parameters).
        /// </summary>
        public static bool IsElementTypeClass(CorElementType elementType)
        {
            switch (elementType)
            {
                case CorElementType.CLASS:
                case CorElementType.STRING:
                case CorElementType.OBJECT:
                case CorElementType.SZARRAY:
                case CorElementType.ARRAY:
                case CorElementType.GENERICINST:
                case CorElementType.VAR:
                case CorElementType.MVAR:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes the type's id, names and element type; subclasses write what they hold instead.
        /// </summary>
        internal virtual void Write(BinaryWriter writer)
        {
            writer.Write(id.ToUInt32());
            writer.Write(typeNamespace);
            writer.Write(name);
            writer.Write(isPublic);
            writer.Write((int)corElementType);
            writer.Write(isResolved);
        }

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// The type's name as written in the given language.
        /// </summary>
        public string ToString(SyntaxLanguage language, TypeNameOptions options)
        {
            return this.TypeName.ToString(language, options);
        }
    }
}
