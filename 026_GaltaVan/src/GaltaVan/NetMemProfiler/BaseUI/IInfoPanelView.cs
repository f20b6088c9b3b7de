/*
 * Declares an info panel view with a formatted header and description, link and tooltip text, and
 * a link-click event.
 */
using System;

using GaltaVan.Presenters;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public interface IInfoPanelView {
        FormattedText Header { get; set; }

        FormattedText Description { get; set; }

        string LinkText { get; set; }

        string ToolTipText { get; set; }

        event EventHandler<InfoLinkEventArgs> LinkClicked;
    }
}
