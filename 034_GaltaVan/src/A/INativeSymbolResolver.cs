/*
 * Disposable interface for address lookup: it holds a list of addresses, reports its load state
 * and base address, and returns a symbol start, symbol name and module name for each address.
 */
namespace A
{

    internal interface INativeSymbolResolver : System.IDisposable
    {
        bool IsLoaded { get; }
        ulong BaseAddress { get; }
        bool TryResolve(ulong address, VN symbol);

        ulong[] GetAddresses();

        void AddAddresses(ulong[] addresses);

        ulong GetSymbolStart(ulong address);

        string GetSymbolName(ulong address);

        string GetModuleName(ulong address);
    }
}
