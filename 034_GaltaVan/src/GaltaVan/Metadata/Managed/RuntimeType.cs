using System;
using System.Collections.Generic;
using System.Reflection;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A type as loaded by the profiled runtime (e.g. one constructed generic of a managed type):
    /// its runtime id, the managed type it is made from and its base runtime type.
    /// </summary>
    public class RuntimeType
    {
        private readonly ManagedRuntime runtime;
        private readonly RuntimeTypeId id;
        private readonly ManagedType managedType;
        private readonly RuntimeType baseType;
        private readonly List<TypeField> fields = new List<TypeField>();
        private StructuredField[] structuredReferenceFields;

        internal RuntimeType(ManagedRuntime runtime, RuntimeTypeId id, ManagedType managedType, RuntimeType baseType)
        {
            this.runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
            this.id = id;
            this.managedType = managedType ?? throw new ArgumentNullException(nameof(managedType));
            this.baseType = baseType;
            managedType.AddRuntimeType(this);
            runtime.AddRuntimeType(this);
        }

        /// <summary>
        /// The runtime that loaded this type.
        /// </summary>
        public ManagedRuntime Runtime
        {
            get { return runtime; }
        }

        public RuntimeTypeId Id
        {
            get { return id; }
        }

        public RuntimeTypeId TypeId
        {
            get { return id; }
        }

        public ManagedType ManagedType
        {
            get { return managedType; }
        }

        /// <summary>
        /// The runtime type this type derives from; null for System.Object, interfaces and the pseudo types.
        /// </summary>
        public RuntimeType BaseType
        {
            get { return baseType; }
        }

        /// <summary>
        /// The runtime's handle of the type, which the m_handle field of its System.Type instances
        /// holds; 0 when it is not known.
        /// </summary>
        public ulong TypeHandle { get; internal set; }

        public TypeName TypeName
        {
            get { return managedType.TypeName; }
        }

        public string FullName
        {
            get { return managedType.FullName; }
        }

        public ManagedAssembly Assembly
        {
            get { return managedType.Assembly; }
        }

        public CorElementType CorElementType
        {
            get { return managedType.CorElementType; }
        }

        public bool IsArray
        {
            get { return managedType.IsArray; }
        }

        /// <summary>
        /// The runtime type of the components of an array type; null for other types, and where
        /// the session data holds no component type.
        /// </summary>
        public RuntimeType ElementType { get; internal set; }

        public bool IsValueType
        {
            get { return managedType.IsValueType; }
        }

        public bool IsPrimitive
        {
            get { return managedType.IsPrimitive; }
        }

        public bool IsNumeric
        {
            get { return managedType.IsNumeric; }
        }

        public bool IsInterface
        {
            get { return managedType.IsInterface; }
        }

        public bool IsGCHandlePseudoType
        {
            get { return managedType.IsGCHandlePseudoType; }
        }

        /// <summary>
        /// A type whose base type is System.Enum.
        /// </summary>
        public TypeSpecialType SpecialType
        {
            get { return managedType.IsInterface ? TypeSpecialType.Interface : managedType.IsValueType ? TypeSpecialType.ValueType : TypeSpecialType.Class; }
        }

        public bool IsEnum
        {
            get { return baseType != null && baseType.MatchesMsCorLibType("System.Enum"); }
        }

        /// <summary>
        /// True when this is the type of the given full name (e.g. "System.DateTime") from the runtime's core library.
        /// </summary>
        public bool MatchesMsCorLibType(string fullName)
        {
            return managedType.Assembly != null && managedType.Assembly.IsMsCorLib
                && string.Equals(managedType.FullName, fullName, StringComparison.Ordinal);
        }

        /// <summary>
        /// True when this type derives, directly or through its base types, from <paramref name="type"/>.
        /// </summary>
        public bool IsSubClassOf(RuntimeType type)
        {
            if (type == null)
                return false;
            for (RuntimeType current = baseType; current != null; current = current.baseType)
            {
                if (current == type)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when an instance of <paramref name="type"/> can be stored in a location of this type:
        /// the same type or one derived from it.
        /// </summary>
        public bool IsAssignableFrom(RuntimeType type)
        {
            return type != null && (type == this || type.IsSubClassOf(this));
        }

        /// <summary>
        /// Adds a field declared by this type, as the metadata of the session is read.
        /// </summary>
        internal void AddField(TypeField field)
        {
            fields.Add(field);
            structuredReferenceFields = null;
        }

        /// <summary>
        /// The fields declared by this type (not its base types) that match the Static/Instance and
        /// Public/NonPublic flags, as System.Type.GetFields with DeclaredOnly.
        /// </summary>
        public IEnumerable<TypeField> EnumFields(BindingFlags bindingFlags)
        {
            foreach (TypeField field in fields)
            {
                if (Matches(field, bindingFlags))
                    yield return field;
            }
        }

        /// <summary>
        /// All fields declared by this type, static and instance.
        /// </summary>
        public IEnumerable<TypeField> EnumFields()
        {
            return fields;
        }

        public TypeField[] GetFields(BindingFlags bindingFlags)
        {
            return new List<TypeField>(EnumFields(bindingFlags)).ToArray();
        }

        public TypeField[] GetInstanceFields()
        {
            return GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public bool HasFields(BindingFlags bindingFlags)
        {
            foreach (TypeField field in EnumFields(bindingFlags))
                return true;
            return false;
        }

        /// <summary>
        /// The declared field of the given name that matches the flags; null when there is none.
        /// </summary>
        public TypeField GetField(string name, BindingFlags bindingFlags)
        {
            foreach (TypeField field in EnumFields(bindingFlags))
            {
                if (field.Name == name)
                    return field;
            }
            return null;
        }

        /// <summary>
        /// The instance fields that hold references, base type fields first; a value type field
        /// contributes one entry for each reference field inside it. Built once, so callers may
        /// compare the entries by identity.
        /// </summary>
        public StructuredField[] GetStructuredReferenceFields()
        {
            StructuredField[] result = structuredReferenceFields;
            if (result == null)
            {
                List<StructuredField> list = new List<StructuredField>();
                if (baseType != null)
                    list.AddRange(baseType.GetStructuredReferenceFields());
                foreach (TypeField field in EnumFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (ManagedType.IsElementTypeClass(field.ElementType))
                    {
                        list.Add(new StructuredField(field, null));
                    }
                    else if (field.ElementType == CorElementType.VALUETYPE && field.FieldType != null && field.FieldType != this)
                    {
                        foreach (StructuredField nested in field.FieldType.GetStructuredReferenceFields())
                            list.Add(new StructuredField(field, nested));
                    }
                }
                structuredReferenceFields = result = list.ToArray();
            }
            return result;
        }

        /// <summary>
        /// The reference field at <paramref name="fieldIndex"/> of an instance of this type: an entry of
        /// GetStructuredReferenceFields, or for an array the element slot of that index (taken as a
        /// flat index; no caller hands in a layout yet), with the index kept when
        /// <paramref name="includeArrayIndices"/> is set. Null for an index out of range.
        /// </summary>
        internal StructuredField GetReferenceField(int fieldIndex, ArrayLayout arrayLayout, bool includeArrayIndices)
        {
            if (IsArray)
            {
                int[] indices = includeArrayIndices ? new int[] { fieldIndex } : null;
                return new StructuredField(new ArrayIndexField(this, CorElementType.CLASS, null, indices), null);
            }
            StructuredField[] referenceFields = GetStructuredReferenceFields();
            return fieldIndex >= 0 && fieldIndex < referenceFields.Length ? referenceFields[fieldIndex] : null;
        }

        private static bool Matches(TypeField field, BindingFlags bindingFlags)
        {
            BindingFlags kind = field.IsStatic ? BindingFlags.Static : BindingFlags.Instance;
            BindingFlags access = (field.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Public
                ? BindingFlags.Public : BindingFlags.NonPublic;
            return (bindingFlags & kind) != 0 && (bindingFlags & access) != 0;
        }

        public override string ToString()
        {
            return managedType.ToString();
        }

        public string ToString(SyntaxLanguage language, TypeNameOptions options)
        {
            return managedType.ToString(language, options);
        }
    }
}
