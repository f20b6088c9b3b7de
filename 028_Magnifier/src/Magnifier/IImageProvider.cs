/*
 * Contract for turning a d.CanvasImage request into a WPF ImageSource.
 */
using System.Windows.Media;

namespace Magnifier
{
    internal interface IImageProvider
    {
        System.Windows.Media.ImageSource CreateImage(d.CanvasImage request);
    }
}
