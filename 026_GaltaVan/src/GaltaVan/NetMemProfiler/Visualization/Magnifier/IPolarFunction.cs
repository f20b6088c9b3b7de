/*
 * Maps an angle to a WPF point for the magnifier.
 */
using System.Windows;

namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    internal interface IPolarFunction
    {
        Point Evaluate(double angle);
    }
}
