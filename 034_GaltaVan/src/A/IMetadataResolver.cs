/*
 * Lookup contract that turns numeric or typed ids into profiler metadata objects such as type
 * fields, functions, modules, managed and runtime types, runtimes, app domains, assemblies and
 * call stacks, and exposes an Is64Bit flag.
 */
using System;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Runtime;

namespace A {
    internal interface IMetadataResolver : AQ {
        #region Properties
        bool Is64Bit {
            get;
        }
        #endregion Properties

        #region Methods
        TypeField GetTypeField(UInt32 id);
        FunctionBase GetFunction(UInt32 id);
        ManagedType GetManagedType(ManagedTypeId typeId);
        UnmanagedResource GetUnmanagedResource(UInt32 id);
        ModuleBase GetModule(UInt32 id);
        ManagedRuntime GetRuntime(UInt32 id);
        RuntimeType GetRuntimeType(RuntimeTypeId typeId);
        ManagedAppDomain GetAppDomain(UInt32 id);
        /// <summary>
        /// Searches within one runtime by name and element type rather than by id.
        /// </summary>
        RuntimeType FindRuntimeType(ManagedRuntime runtime, string name, CorElementType elementType);
        ManagedAssembly GetAssembly(UInt32 id);
        /// <summary>
        /// Maps one CallStackId to another of the same type; GetCallStack takes the same id type.
        /// </summary>
        CallStackId TranslateCallStackId(CallStackId callStackId);
        CallStack GetCallStack(CallStackId callStackId);
        #endregion Methods
    }
}
