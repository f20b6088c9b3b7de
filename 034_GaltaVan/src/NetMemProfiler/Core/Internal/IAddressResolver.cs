/*
 * Disposable contract that maps raw addresses to module base, module name and symbol name, with
 * TryResolve filling an MJ and a settable address list.
 */
using System;

namespace NetMemProfiler.Core.Internal
{
    internal interface IAddressResolver : IDisposable
    {
        bool IsOpen { get; }
        ulong BaseAddress { get; }
        bool TryResolve(ulong address, MJ info);
        ulong[] GetAddresses();
        void SetAddresses(ulong[] addresses);
        ulong GetModuleBase(ulong address);
        string GetModuleName(ulong address);
        string GetSymbolName(ulong address);
    }
}
