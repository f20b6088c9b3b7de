/*
 * Interface for objects that expose the call stack identifier they are associated with.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;



using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Internal
{
    internal interface ICallStackOwner
    {
		CallStackId CallStackId { get; }
    }
}
