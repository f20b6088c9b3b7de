using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Runtime
{
    /// <summary>
    /// A .NET runtime loaded in the profiled process, known by its version; it also knows its own
    /// runtime types for the primitive element types (object, string, int, native int, ...).
    /// </summary>
    public class ManagedRuntime
    {
        private readonly Version version;
        private readonly Dictionary<CorElementType, RuntimeType> primitiveTypes = new Dictionary<CorElementType, RuntimeType>();

        internal ManagedRuntime(Version version)
        {
            this.version = version;
        }

        public Version Version
        {
            get { return version; }
        }

        /// <summary>
        /// The id that the profiled process gives the runtime's app domain, which the remote
        /// real-time service filters by; 0 (all of them) until the session sets it.
        /// </summary>
        public uint AppDomainId { get; internal set; }

        /// <summary>
        /// Records a runtime type of this runtime; the core library's types of the primitive
        /// element types are kept for <see cref="GetPrimitiveType"/>.
        /// </summary>
        internal void AddRuntimeType(RuntimeType runtimeType)
        {
            CorElementType elementType = runtimeType.CorElementType;
            bool primitive = ManagedType.IsElementTypePrimitive(elementType)
                || elementType == CorElementType.STRING || elementType == CorElementType.OBJECT;
            if (primitive && (runtimeType.Assembly == null || runtimeType.Assembly.IsMsCorLib)
                && !primitiveTypes.ContainsKey(elementType))
            {
                primitiveTypes.Add(elementType, runtimeType);
            }
        }

        /// <summary>
        /// This runtime's type for a primitive element type, or null when the runtime has not loaded it.
        /// </summary>
        public RuntimeType GetPrimitiveType(CorElementType elementType)
        {
            RuntimeType runtimeType;
            primitiveTypes.TryGetValue(elementType, out runtimeType);
            return runtimeType;
        }

        public override string ToString()
        {
            return ".NET runtime " + version;
        }
    }
}
