/*
 * Declares a view event delegate and the enums shared by the views. Every enum relies on implicit
 * numbering from zero except where a value is given, so reordering members changes their
 * underlying values.
 */
using System;

namespace GaltaVan.NetMemProfiler.Views
{
    public delegate void ViewEventHandler( object sender, ViewEventArgs e );

    public enum DisplayMode
    {
        Default,
        Compact,
        Detailed
    }

    internal enum UpdateMode
    {
        Immediate,
        Deferred
    }

    public enum SettingsScope
    {
        Default,
        Project,
        User
    }

    internal enum StackFrameMode
    {
        Callers,
        Callees
    }

    internal enum HeapViewMode
    {
        Allocations,
        Handles
    }

    public enum DataColumn
    {
        None,
        Name,
        Count,
        Delta,
        Size,
        SizeDelta,
        Instances,
        Allocations,
        Generation,
        Age,
        /// <summary>
        /// None through Age take 0 to 9 implicitly, while Custom is fixed at 32768, well clear of
        /// the built-in columns.
        /// </summary>
        Custom = 32768
    }

    public enum SelectionKind
    {
        None,
        Single,
        Multiple
    }

    public enum ProfilingTargetState
    {
        NotStarted,
        Running,
        Stopped
    }
}
