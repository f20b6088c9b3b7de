/*
 * Declares a disposable session view with a title, size and hosted control. Two specializations
 * add either an instance details view or a call stack visualizer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public interface ISessionView : IDisposable {
        string Title { get; }

        Size Size { get; set; }

        Control Control { get; }
    }

    internal interface IInstanceDetailsSessionView : ISessionView {
        InstanceDetailsView InstanceDetailsView { get; }
    }

    internal interface ICallStackSessionView : ISessionView {
        ICallStackFrameVisualizer CallStackFrameVisualizer { get; }
    }
}
