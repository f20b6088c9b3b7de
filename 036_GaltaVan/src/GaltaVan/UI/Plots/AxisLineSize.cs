/*
 * Holds two float values and four text sizes for an axis line, all starting at zero; it has no
 * logic of its own.
 */
using GaltaVan.UI.Plots;
using GaltaVan.Util;
using System.Drawing;

namespace GaltaVan.UI.Plots
{
internal sealed class AxisLineSize
{
    internal float _in = 0.0f;

    internal float _out = 0.0f;

    /// <summary>
    /// Each SizeF starts from an integer Size through the implicit Size-to-SizeF conversion.
    /// </summary>
    internal SizeF lowTextSize = new Size(0, 0);

    internal SizeF maxTextSize = new Size(0, 0);

    internal SizeF highTextSize = new Size(0, 0);

    internal SizeF axisTextSize = new Size(0, 0);
}
}
