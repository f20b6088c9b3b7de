/*
 * Contract for mapping a single double value to a WPF Point.
 */
using System.Windows;

namespace Magnifier
{
    internal interface IPointMapper
    {
        System.Windows.Point MapPoint(double value);
    }
}
