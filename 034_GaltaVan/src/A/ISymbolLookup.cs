/*
 * A disposable lookup from 64-bit addresses to symbols, module bases and names. TryResolve fills a
 * caller-supplied output and reports success as a bool.
 */
using System;

namespace A
{
    internal interface ISymbolLookup : IDisposable
    {
        bool IsValid { get; }

        ulong BaseAddress { get; }

        bool TryResolve(ulong /*DWORD64*/ address, PS output);

        ulong /*DWORD64*/[] GetAddresses();

        void CopyAddresses(ulong /*DWORD64*/[] addresses);

        ulong /*DWORD64*/ GetModuleBase(ulong /*DWORD64*/ address);

        string GetSymbolName(ulong /*DWORD64*/ address);

        string GetModuleName(ulong /*DWORD64*/ address);
    }
}
