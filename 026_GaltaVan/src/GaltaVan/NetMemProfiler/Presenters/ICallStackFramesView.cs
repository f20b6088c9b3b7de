/*
 * Contract for a view that lists call stack frames, with formatting options, a selection style,
 * and one or more selected frames reported through SelectionChanged.
 */
using System;

using GaltaVan.Metadata;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ICallStackFramesView : IUICommandProvider
    {
        void SetFrames(CallStackFrame[] frames, bool truncated);
        bool HasSourceInfo { get; set; }
        FunctionStringOptions FunctionStringOptions { get; set; }
        ConsecutiveSelectionStyle SelectionStyle { get; set; }

        event EventHandler SelectionChanged;

        CallStackFrame SelectedFrame { get; set; }
        CallStackFrame[] GetSelectedFrames();
    }
}
