/*
 * Contract for rendering WPF UI elements either at a given point or without one, attaching
 * elements, and a call taking a DrawingVisual, bounds and a d.CanvasLayer.
 */
using System.Windows;

namespace Magnifier
{
    internal interface IVisualRenderer
    {
        void RenderAt(System.Windows.UIElement element, System.Windows.Point location);
        
        void Render(System.Windows.UIElement element);
        
        void Attach(System.Windows.UIElement element);
        
        void ProgressUi(System.Windows.Media.DrawingVisual visual, GaltaVan.UI.RectangleD bounds, d.CanvasLayer options);
    }
}
