/*
 * Receives canvas mouse events (move, enter, leave, down, up, click, wheel), translates mouse
 * positions, and picks the WPF cursor to show for a given event.
 */
using System.Windows.Input;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface ICanvasMouseHandler
    {
        void MouseMove(CanvasMouseEventArgs e);

        void MouseEnter(CanvasMouseEventArgs e);

        void MouseLeave(CanvasMouseEventArgs e);

        void MouseDown(CanvasMouseButtonEventArgs e);

        void MouseUp(CanvasMouseButtonEventArgs e);

        void MouseClick(CanvasMouseButtonEventArgs e);

        void MouseWheel(CanvasMouseWheelEventArgs e);

        PointD TranslateMousePosition(PointD mousePt);

        Cursor GetMouseCursor(CanvasMouseEventArgs e);
    }
}
