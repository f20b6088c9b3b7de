/*
 * Declares a disposable store keyed by ulong addresses. Entries go in one at a time through
 * TryAdd, and addresses go in as a batch through AddRange. Each stored address can be listed,
 * counted, resolved, named or described.
 */
using GaltaVan.Threading;
using DQV;
using System;
using System.Diagnostics.Contracts;

namespace GaltaVan.Profiler.Memory.Buffers
{
    using GaltaVan.Collections;
    using GaltaVan.Profiler.Memory;

    internal interface IAddressBuffer : IDisposable
    {
        bool HasEntries { get; }
        bool TryAdd(ulong address, TF entry);

        ulong[] GetAddresses();
        ulong Count { get; }
        void AddRange(ulong[] addresses);
        ulong Resolve(ulong address);


        string GetName(ulong address);
        string GetDescription(ulong address);
    }
}
