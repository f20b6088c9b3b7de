using System;
using System.Runtime.InteropServices;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// What the profiler's debug engine (given it through InitVsAccess) asks of Visual Studio:
    /// objects made through the local registry, the instance viewer, and notice of the debugger's
    /// breaks and continues. The engine calls it through its vtable, so the members keep this
    /// order. Its proxies are registered under this id by RegisterProxies.
    /// </summary>
    [ComVisible(true)]
    [Guid("8FD7745D-D893-4333-9FCD-68187901DC7A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsAccess
    {
        void CoCreateInstance(Guid clsId, ref Guid pIid, out IntPtr ppUnknown);

        string GetLocalRegistryRoot();

        void GetProcInfo(uint procId, out IntPtr pHandle, out long pFnDebuggerExchangeEntryPoint);

        void ShowInstanceInfo(IntPtr hWnd, uint procId, uint instanceNo);

        void RegisterProxies();

        void OnBreak(uint procId);

        void OnContinue(uint procId);

        void OnContinueForEval(uint procId);
    }
}
