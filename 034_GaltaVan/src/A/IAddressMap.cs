/*
 * A disposable map keyed by address: items are added per address, the address list can be read or
 * replaced, and each address has a size, name and description.
 */
namespace A
{
    using GaltaVan.Metadata.Managed;
    using System;

    internal interface IAddressMap : IDisposable
    {
        bool IsValid { get; }
        ulong BaseAddress { get; }

        bool TryAdd(ulong address, KZH item);
        ulong[] GetAddresses();
        void SetAddresses(ulong[] addresses);
        ulong GetSize(ulong address);
        string GetName(ulong address);
        string GetDescription(ulong address);
    }
}
