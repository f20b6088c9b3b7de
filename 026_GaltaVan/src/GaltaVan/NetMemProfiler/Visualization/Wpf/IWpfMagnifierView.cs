/*
 * Hosts magnifier visuals: it adds, moves and removes them, and renders a DrawingVisual for a
 * visible rectangle on a given canvas layer.
 */
using System.Windows;
using System.Windows.Media;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal interface IWpfMagnifierView
    {
        void SetMagnifierLocation(UIElement magnifierVisual, Point position);

        void AddMagnifierVisual(UIElement visual);

        void RemoveMagnifierVisual(UIElement visual);

        void RenderVisual(DrawingVisual visual, RectangleD visibleRect, CanvasLayer layer);
    }
}
