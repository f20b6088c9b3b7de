/*
 * Combines the zoomable and graph view contracts, adding a method that takes a rectangle of bounds
 * and a node-activation event.
 */
using System;
using System.Drawing;
using GaltaVan.NetMemProfiler.Visualization;

namespace GaltaVan.NetMemProfiler.Views
{
    public interface IHeapGraphView : IZoomableView, IGraphView
    {
        void EnsureVisible( Rectangle bounds );

        event EventHandler<GraphNodeEventArgs> NodeActivated;
    }
}
