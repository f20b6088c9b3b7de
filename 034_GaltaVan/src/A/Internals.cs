/*
 * Memory-profiling types: a callback over a type instance id with an inclusion flag, a disposable
 * native address resolver, and a record that ties an issue instance to its combined source, links
 * and a tag.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using System.Collections.Concurrent;

namespace A
{
    internal delegate TResult TypeInstanceFunc<TResult>(GaltaVan.Profiler.Memory.TypeInstanceId instanceId, bool isIncluded);

    /// <summary>
    /// Maps native addresses to function start addresses and to function or module names, and
    /// accepts a batch of addresses through Preload.
    /// </summary>
    internal interface INativeAddressResolver : System.IDisposable
    {

        bool IsAvailable { get; }

        ulong BaseAddress { get; }

        bool TryResolve(ulong address, AS info);

        ulong[] GetAddresses();

        void Preload(ulong[] addresses);

        ulong GetFunctionAddress(ulong address);

        string GetFunctionName(ulong address);

        string GetModuleName(ulong address);
    }

    internal struct IssueInstanceInfo
    {
        internal GaltaVan.Profiler.Memory.TypeInstanceId InstanceId;

        internal GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource Source;

        internal GaltaVan.Profiler.Memory.Analysis.IssueLink[] Links;

        internal object Tag;
    }
}
