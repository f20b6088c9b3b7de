/*
 * Presenter holding a settable call stack; its owner must dispose it.
 */
using GaltaVan.Profiler;
using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ICallStackPresenter : IDisposable
    {
        ConstructedCallStack CallStack { get; set; }
    }
}
