/*
 * Declares a disposable plot view and a ViewportChangeReason enum that tags each viewport move.
 * The view takes a title, context commands and series data. It moves its viewport either directly
 * or with animation and raises events around viewport changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan.Presenters;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public enum ViewportChangeReason {
        None = 0,
        Zoom = 1,
        Pan = 2,
        Reset = 3,
        Undo = 4,
        Redo = 5,
    }

    public interface IPlotView : IDisposable {
        FormattedText Title { get; set; }

        void SetContextCommands( IList<CommandData> commands, IUICommandListener listener );

        void SetSeries( IList<PlotSeriesData> series );

        void SetViewport( RectangleD dataBounds, RectangleD viewBounds, ViewportChangeReason reason );

        void AnimateViewport( RectangleD dataBounds, RectangleD viewBounds, ViewportChangeReason reason );

        void Redraw();

        bool IsZoomed { get; }

        /// <summary>
        /// The CancelEventHandler gives subscribers a Cancel flag for the viewport change that is
        /// about to happen.
        /// </summary>
        event CancelEventHandler ViewportChanging;

        event EventHandler ViewportChanged;

        bool HasData { get; }
    }
}
