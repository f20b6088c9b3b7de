/*
 * Exposes the canvas as a WPF Visual, and pairs BeginLayerDrawing with EndLayerDrawing over a WPF
 * DrawingContext.
 */
using System.Windows.Media;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal interface IWpfCanvasVisualProvider
    {
        Visual CanvasVisual { get; }

        DrawingContext BeginLayerDrawing(CanvasLayer layer, CanvasRenderContents contents, bool freezable);
        void EndLayerDrawing(CanvasLayer layer, DrawingContext drawingContext);
    }
}
