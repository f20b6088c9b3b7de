/*
 * Interface for reading debug information by method definition handle: sequence point offsets,
 * where a method's source info is found (None, Local or Other), the source info itself, and PDB
 * details; it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection.Metadata;

namespace GaltaVan.Metadata.Managed.DebugInfo
{
    public interface IDebugInfoProvider : IDisposable
    {
        IReadOnlyList<Int32> GetSequencePointOffsets(MethodDefinitionHandle method);

        MethodSourceInfoLocation HasMethodSourceInfo(MethodDefinitionHandle methodDefHandle);

        MethodSourceInfo GetMethodSourceInfo(MethodDefinitionHandle methodDefHandle);

        PdbInfo PdbInfo { get; }
    }

    public enum MethodSourceInfoLocation
    {
        None, 
        Local, 
        Other
    }
}
