/*
 * Looks up a WPF ImageSource by image name.
 */
using System.Windows.Media;
using System.Windows;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal interface IWpfImageResolver
    {
        ImageSource ResolveWpfImage(string imageName);
    }
}
