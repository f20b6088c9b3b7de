/*
 * WPF form of the canvas container, adding a transform, an input element, a cursor and the
 * magnifier view.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal interface IWpfCanvasContainer : ICanvasContainer
    {
        Transform Transform { get; set; }

        IInputElement InputElement { get; }

        Cursor Cursor { get; set; }

        IWpfMagnifierView MagnifierView { get; }
    }
}
