/*
 * Contract for a disposable native symbol source: loads modules by address, holds a settable list
 * of module addresses, and maps addresses to module base, module name and symbol name.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
    internal interface INativeSymbolReader : IDisposable
    {
        bool IsLoaded
        {
            get;
        }

        ulong BaseAddress
        {
            get;
        }

        bool TryLoadModule(ulong address, QE module);

        ulong[] GetModuleAddresses();

        void SetModuleAddresses(ulong[] addresses);

        ulong GetModuleBase(ulong address);

        string GetSymbolName(ulong address);

        string GetModuleName(ulong address);
    }
}
