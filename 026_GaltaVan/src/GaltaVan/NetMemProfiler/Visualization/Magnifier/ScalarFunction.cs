/*
 * Delegate form of a double-to-double function in the magnifier.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    internal delegate double ScalarFunction(double coor);
}
