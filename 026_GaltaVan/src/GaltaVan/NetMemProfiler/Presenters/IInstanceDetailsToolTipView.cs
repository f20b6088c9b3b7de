/*
 * Tooltip contract for instance details. A presenter fills in the title, the call stack frames
 * sub-view and the fields sub-view, places the tooltip over an element's bounds with ShowAt, and
 * removes it with Hide.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Metadata.Managed;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IInstanceDetailsToolTipView
    {
        void ShowAt( Rectangle elementBounds );
        void Hide();

        string Title { get; set; }
        ICallStackFramesView CallStacksView { get; }
        IFieldsView FieldsView { get; }

        event EventHandler<TypeInstanceToolTipInfoEventArgs> ShowToolTip;
    }
    
}
