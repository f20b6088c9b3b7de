using System;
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

        internal RuntimeTypeId T
        {
            get { return id; }
        }

        internal RuntimeTypeId O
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

        public override string ToString()
        {
            return managedType.ToString();
        }
    }
}
