/*
 * Declares the contracts for the popup panel shown for a graph element. The panel view takes a
 * title, a list of commands with a listener, and a set of pages. Each page exposes a title, a
 * preferred size and the WinForms Control to host, and the field and call-stack page variants
 * expose their sub-views. Show and UpdatePanelBounds place the panel from the button bounds, the
 * element bounds and a placement. MouseLeave passes CancelEventArgs, so a handler can set Cancel.
 * Pages and panels are IDisposable, so whoever creates them must dispose them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Visualization
{

	using GaltaVan.NetMemProfiler.Presenters;
	using GaltaVan.Presenters;
	using GaltaVan.UI;

	public interface IGraphElementPanelPageView : IDisposable
    {
        string Title { get; }
        Size PreferredSize { get; set;}
        Control Control { get; }
    }

    interface IInstanceFieldsPageView : IGraphElementPanelPageView
    {
        IFieldsView FieldsView { get; }
    }

    interface IInstanceCallStackPageView : IGraphElementPanelPageView
    {
        ICallStackFramesView FramesView { get; }
    }

    public interface IGraphElementPanelView : IDisposable
    {
        FormattedText Title { get; set; }
        void SetActiveCommands(IList<CommandData> commands, IUICommandListener commandListener);
        void SetActivePages(IList<GraphElementPanelPage> pages);
        void Show(RectangleD panelButtonBounds, RectangleD elementBounds, GraphElementPanelLocation panelPlacement);
        void ShowContextMenu(ICollection<CommandData> commands, PointD position, IUICommandListener commandListener);
        void UpdatePanelBounds(RectangleD panelButtonBounds, RectangleD elementBounds, GraphElementPanelLocation panelPlacement);
        void Hide();
        Boolean IsHidden { get; }
        Boolean MouseEntered { get; }

        event CancelEventHandler MouseLeave;
        event EventHandler Hidden;
        Boolean IsMouseOver { get; }
    }
}
