/*
 * Maps one coordinate to a double value for the magnifier.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    internal interface IRadialFunction
    {
        double Evaluate(double coord);
    }
}
