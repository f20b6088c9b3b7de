/*
 * Declares an internal view contract over unmanaged stack traces, built on the stack trace and
 * base memory data views. It has a settable selected frame with its own change event, a setter for
 * the whole frame array with a clear flag, and fast-forward and unmanaged-frame flags. It also has
 * a settable analysis result, read-only graph and heap graph views, and title and frame-list
 * change events.
 */
using System;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Visualization;

namespace GaltaVan.NetMemProfiler.Views
{
    internal interface IUnmanagedHeapView : IStackTraceView, IBaseMemoryDataView
    {
        UnmanagedStackTrace SelectedStackFrame
        {
            get;
            set;
        }

        void SetStackFrames( UnmanagedStackTrace[] stack, bool clearCalleesCallers );
        bool FastForward
        {
            get;
            set;
        }
        event EventHandler TitleChanged;
        event EventHandler SelectedStackFrameChanged;
        bool ShowUnmanagedFrames
        {
            get;
            set;
        }
        event EventHandler StackFramesChanged;
        GaltaVan.Profiler.Memory.Analysis.AnalysisResult AnalysisResult
        {
            get;
            set;
        }
        IGraphView GraphView
        {
            get;
        }
        IHeapGraphView HeapGraphView
        {
            get;
        }
    }
}
