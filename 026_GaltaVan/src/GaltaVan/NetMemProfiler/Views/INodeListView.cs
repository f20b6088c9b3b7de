/*
 * Declares a view contract with settable session, selected stack frame, fast-forward flag,
 * function string options and node list. It also has a getter and setter pair for the whole stack
 * frame array and a title-change event.
 */
using System;
using GaltaVan.Metadata;

namespace GaltaVan.NetMemProfiler.Views
{
    public interface INodeListView : IView
    {
        GaltaVan.Profiler.ProfilerSession Session
        {
            get;
            set;
        }

        CallStackFrame SelectedStackFrame
        {
            get;
            set;
        }

        CallStackFrame[] GetStackFrames();
        void SetStackFrames( CallStackFrame[] stack, bool clearCalleesCallers );

        bool FastForward
        {
            get;
            set;
        }

        FunctionStringOptions FunctionStringOptions
        {
            get;
            set;
        }

        NodeList NodeList
        {
            get;
            set;
        }

        event EventHandler TitleChanged;
    }
}
