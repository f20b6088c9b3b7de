/*
 * Sortable call stack browser that adds a stack-depth picker, whose changes arrive through
 * StackDepthChanged, and a nested frames view.
 */
using System;
using System.Collections.ObjectModel;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ICallStacksBrowserView : ISortableProfilerBrowserView
    {
        ReadOnlyCollection<StackDepthItem> StackDepthEntries { get; set; }
        StackDepthItem SelectedStackDepthItem { get; set; }
        string StackDepthText { get; set; }

        event EventHandler StackDepthChanged;

        ICallStackFramesView FramesView { get; }
    }
}
